/*
 * A checkbox used as the cell editor of a grid boolean column. It stores its owning grid and an
 * edit-or-navigate flag that is set from outside, swallows the Tab key, and lets code in the same
 * assembly raise its Click.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;

using System.Windows.Forms;

namespace Dalsadex.WinForms
{
    /// <summary>
    /// The checkbox in the DataGridBoolColumn's cells.
    /// </summary>
    [DesignTimeVisible(false), ToolboxItem(false)]
    public class DataGridCheckBox :	NCheckBox
    {
        private DataGrid _dataGrid;
        private bool _isInEditOrNavigateMode;

        /// <summary>
        /// Set data grid for check box 
        /// </summary>
        /// <param name="parentGrid">DataGrid</param>
        public void SetDataGrid(DataGrid parentGrid) {
            _dataGrid = parentGrid;
        }

        public bool IsInEditOrNavigateMode {
            get {
                return _isInEditOrNavigateMode;
            }
            set {
                _isInEditOrNavigateMode = value;
            }
        }

        /// <summary>
        /// Process the TAB key.
        /// </summary>
        /// <param name="msg">The message to process.</param>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode=true)]
        protected override bool ProcessKeyMessage(ref Message msg) {
            // The key code is read from WParam; returning true for Tab marks it as handled, so the
            // base checkbox processing never sees it.
            Keys keyData = (Keys)(int)msg.WParam;
            if(keyData == Keys.Tab)
                return true;
            else
                return base.ProcessKeyMessage (ref msg);
        }

        internal void OnClickInternal()
        {
            // Exposes the protected OnClick so a click can be simulated without user input.
            OnClick(EventArgs.Empty);
        }
    }
}
