/*
 * Defines the handler signature for the combo box column's cell editing and value-change events.
 */
using System.Windows.Forms;

namespace Dalsadex.WinForms {
    public delegate void DataGridCellChangeEventHandler(object sender, DataGridCellChangeEventArgs e);
}
