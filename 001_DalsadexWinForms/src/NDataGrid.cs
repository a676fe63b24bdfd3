/*
 * Extends the WinForms DataGrid with key-driven row selection. While AutoSelectKey is held, a
 * multi-click or a mouse move over a row makes that row the only selected one. Mouse down and
 * mouse move both run the base handling first, then HandleAutoSelect. TableStyles is exposed again
 * only to attach the designer editor that offers NDataGridTableStyle.
 */
namespace Dalsadex.WinForms
{
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Drawing;
    using System.Drawing.Design;
	using System.Runtime.InteropServices;
    using System.ComponentModel.Design;

	[DefaultEvent("DoubleClick")]
	[ToolboxBitmap(typeof(DataGrid))]
	[DefaultProperty("DataSource")]
	public class NDataGrid : DataGrid
	{
        private System.Windows.Forms.Keys _autoSelectKey = System.Windows.Forms.Keys.LControlKey;

        public NDataGrid()
			: base() 
		{
		}

		protected virtual void HandleAutoSelect(System.Windows.Forms.MouseEventArgs e)
		{
			DataGrid.HitTestInfo hti = this.HitTest(e.X, e.Y);
			// Hits on headers or on empty space give a negative row and are ignored.
			if (hti.Row >= 0)
			{
				// GetKeyState sets the sign bit while the key is down, so a negative result means
				// it is held. A single click (Clicks 1) is left to the base grid; a double click
				// (2) or a move (0) selects.
				if ((e.Clicks != 1) && !this.IsSelected(hti.Row)
					&& (GetKeyState((int)this.AutoSelectKey) < 0)) 
				{
					// Clearing first leaves exactly this one row selected.
					this.ResetSelection();
					this.Select(hti.Row);
				}
			}
		}

        #region OnXMouse - Overwrite base class, it is good way for doing so.
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseDown(e);
            HandleAutoSelect(e);
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // A move counts no clicks; Mono's move events carry the last click count instead.
            HandleAutoSelect(new System.Windows.Forms.MouseEventArgs(e.Button, 0, e.X, e.Y, e.Delta));
        }
        #endregion
                
        [DefaultValue(System.Windows.Forms.Keys.LControlKey), Description("Key combination with the mouse to automatic row selection.")]
        public System.Windows.Forms.Keys AutoSelectKey
        {
            get { return this._autoSelectKey; }
            set { this._autoSelectKey = value; }
        }

        [Editor(typeof(NDataGridTableStylesCollection), typeof(UITypeEditor))]
        public new GridTableStylesCollection TableStyles
        {
            get { return base.TableStyles; }
        }

        [DllImport("user32.dll")]
        private static extern short GetKeyState(int nVirtKey);
                
	}
}
