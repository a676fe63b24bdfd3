/*
 * Defines the handler signature for the combo box column's CellPainting event.
 */
using System.Windows.Forms;

namespace Dalsadex.WinForms {
    public delegate void DataGridCellPaintEventHandler(object sender, DataGridCellPaintEventArgs e);
}
