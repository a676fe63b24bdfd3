/*
 * The library's check box; DataGridCheckBox builds the grid's cell editor on it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Dalsadex.WinForms
{
    /// <summary>
    /// CheckBox of the library.
    /// </summary>
    [ToolboxBitmap(typeof(CheckBox))]
    public class NCheckBox : CheckBox
    {
    }
}
