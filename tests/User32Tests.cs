/*
 * Tests the grid and the read-only group from the program's Windows Forms library through real
 * input and native window handles. The grid test hosts a three-row NDataGrid on a Ui form and
 * moves the pointer with xdotool, holding the left Control key so that moves select rows; a
 * finally block releases the key so it does not stay down for later tests. The group test switches
 * text boxes' colours on and off and reads native window state through GetWindowLong.
 */
using System;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Dalsadex.WinForms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The library's calls into user32, answered by the stand-in under Mono.
    /// </summary>
    public class User32Tests
    {
        private static void MoveTo(NDataGrid grid, int row)
        {
            // The pointer goes to the middle of the row's first cell, in screen coordinates,
            // without clicking.
            Rectangle cell = grid.GetCellBounds(row, 0);
            Point screen = grid.PointToScreen(new Point(cell.X + cell.Width / 2, cell.Y + cell.Height / 2));
            Ui.Xdotool("mousemove " + screen.X + " " + screen.Y);
        }

        [Fact]
        public void MouseMoveWithTheAutoSelectKeySelectsTheRowAlone()
        {
            DataTable table = new DataTable("t");
            table.Columns.Add("Name");
            table.Rows.Add("a");
            table.Rows.Add("b");
            table.Rows.Add("c");
            NDataGrid grid = new NDataGrid();
            grid.Bounds = new Rectangle(0, 0, 300, 200);
            grid.DataSource = table;
            using (Form form = Ui.Show(grid))
            {
                // Without the key held, hovering over a row leaves it unselected.
                MoveTo(grid, 1);
                Assert.False(grid.IsSelected(1));
                Ui.Xdotool("keydown Control_L");
                try
                {
                    // With Control held, each move selects the row under the pointer alone, so
                    // moving to row 0 drops row 2.
                    MoveTo(grid, 2);
                    Assert.True(grid.IsSelected(2));
                    MoveTo(grid, 0);
                    Assert.True(grid.IsSelected(0));
                    Assert.False(grid.IsSelected(2));

                    // Mono follows a real click with a move, so the press is handed in alone.
                    Rectangle cell = grid.GetCellBounds(1, 0);
                    // OnMouseDown is protected, so it is called by reflection with a press 5
                    // pixels inside row 1's first cell.
                    MethodInfo onMouseDown = typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
                    onMouseDown.Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, cell.Y + 5, 0) });
                    // A single press (click count 1) does not select the row, while a count of 2
                    // does.
                    Assert.False(grid.IsSelected(1));
                    onMouseDown.Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 2, cell.X + 5, cell.Y + 5, 0) });
                    Assert.True(grid.IsSelected(1));
                }
                finally
                {
                    Ui.Xdotool("keyup Control_L");
                }
            }
        }

        [Fact]
        public void ReadOnlyGroupGivesItsControlsTheReadOnlyColoursAndTakesThemBack()
        {
            // Three boxes with known colours: one stays in the group, one is hidden when the group
            // turns read-only, and one is added and removed again.
            TextBox member = new TextBox(), hidden = new TextBox(), outside = new TextBox();
            foreach (TextBox box in new TextBox[] { member, hidden, outside })
            {
                box.BackColor = Color.White;
                box.ForeColor = Color.Blue;
            }
            using (ReadOnlyGroup group = new ReadOnlyGroup())
            using (Form form = Ui.Show(member, hidden, outside))
            {
                group.ReadOnlyBackColor = Color.LightGray;
                group.ReadOnlyForeColor = Color.DimGray;
                group.SetIsInGroup(member, true);
                group.SetIsInGroup(hidden, true);
                group.SetIsInGroup(outside, true);
                group.SetIsInGroup(outside, false);
                hidden.Visible = false;

                // Turning read-only on colours visible members only; the hidden one keeps white
                // until it is shown, and the removed box is never touched.
                group.ReadOnly = true;
                Assert.Equal(Color.LightGray, member.BackColor);
                Assert.Equal(Color.DimGray, member.ForeColor);
                Assert.Equal(Color.White, hidden.BackColor);
                hidden.Visible = true;
                Assert.Equal(Color.LightGray, hidden.BackColor);
                Assert.Equal(Color.White, outside.BackColor);

                // Turning it off restores each member's own colours, including the one that was
                // coloured when it was shown.
                group.ReadOnly = false;
                Assert.Equal(Color.White, member.BackColor);
                Assert.Equal(Color.Blue, member.ForeColor);
                Assert.Equal(Color.White, hidden.BackColor);

                // Showing a control again leaves it disabled when the program disabled it.
                member.Enabled = false;
                member.Visible = false;
                member.Visible = true;
                // Index -16 with mask 0x08000000 reads a flag from the native window style, and
                // that flag must still be set after the disabled box is hidden and shown again.
                Assert.NotEqual(0, GetWindowLong(member.Handle, -16) & 0x08000000);
            }
        }

        /// <summary>
        /// Imported so the test reads the native window state directly rather than through Control
        /// properties.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int idx);
    }
}
