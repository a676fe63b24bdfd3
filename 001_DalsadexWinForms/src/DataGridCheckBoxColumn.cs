/*
 * Extends the grid bool column with one shared DataGridCheckBox that is laid over the cell being
 * edited, as DataGridComboBoxColumn does with its combo box. Edit raises CellEditing first and
 * honours its Cancel. A click on the cell that starts the edit, a click on the check box or the
 * space key toggles the check box, and Commit stores TrueValue or FalseValue in the row. Cells are
 * read, written and painted with the stored value itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dalsadex.WinForms
{
    /// <summary>
    /// Check box column that raises an event before a cell is edited.
    /// </summary>
    public class DataGridCheckBoxColumn : DataGridBoolColumn
    {
        private DataGridCheckBox _checkBox;
        private int _rowNum = -1;
        /// <summary>
        /// Set when the check box is toggled during an edit; Commit writes only then.
        /// </summary>
        private bool _isEditing;

        public DataGridCheckBoxColumn()
        {
            _checkBox = new DataGridCheckBox();
            _checkBox.Visible = false;
            _checkBox.CheckAlign = ContentAlignment.MiddleCenter;
            _checkBox.CheckedChanged += new EventHandler(_checkBox_CheckedChanged);
        }

        /// <summary>
        /// Called when the grid is about to put the cell into edit mode.
        /// </summary>
        public event DataGridCellChangeEventHandler CellEditing;
        /// <summary>
        /// Raises the <see cref="CellEditing"/> event.
        /// </summary>
        protected virtual void OnCellEditing(DataGridCellChangeEventArgs e) {
            if (CellEditing != null) {
                CellEditing(this, e);
            }
        }

        /// <summary>
        ///  Gets or sets the foreground color of the check box.
        /// </summary>
        [Category("CheckBox"),
        Description("The foreground color used to display text on the control")]
        public Color ForeColor
        {
            get { return _checkBox.ForeColor; }
            set { _checkBox.ForeColor = value; }
        }

        /// <summary>
        /// Gets or sets the background color of the check box.
        /// </summary>
        [Category("CheckBox"),
        Description("The background color used to display the face of the control")]
        public Color BackColor
        {
            get { return _checkBox.BackColor; }
            set { _checkBox.BackColor = value; }
        }

        /// <summary>
        /// Lays the check box over the cell, checked when the cell holds TrueValue.
        /// </summary>
        protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds,
                                     bool readOnly, string instantText, bool cellIsVisible)
        {
            DataGridCellChangeEventArgs e = new DataGridCellChangeEventArgs(rowNum, DataGridTableStyle.GridColumnStyles.IndexOf(this), GetColumnValueAtRow(source, rowNum));
            OnCellEditing(e);
            if (e.Cancel || readOnly || ReadOnly || !cellIsVisible)
                return;

            bool isNewEdit = !_checkBox.Visible || _rowNum != rowNum;
            if (isNewEdit) {
                _checkBox.IsInEditOrNavigateMode = false;
                _checkBox.Checked = TrueValue.Equals(e.CurrentValue);
                _isEditing = false;
                _rowNum = rowNum;
            }
            _checkBox.Bounds = bounds;
            _checkBox.IsInEditOrNavigateMode = true;
            _checkBox.BringToFront();
            _checkBox.Visible = true;
            _checkBox.Focus();
            // The click that put the cell into edit mode lands on the grid, not on the check box.
            DataGrid grid = DataGridTableStyle.DataGrid;
            if (isNewEdit && Control.MouseButtons == MouseButtons.Left
                && bounds.Contains(grid.PointToClient(Control.MousePosition))) {
                _checkBox.OnClickInternal();
            }
        }

        /// <summary>
        /// Stores TrueValue or FalseValue when the check box was toggled, and hides it.
        /// </summary>
        protected override bool Commit(CurrencyManager dataSource, int rowNum)
        {
            if (_isEditing) {
                _isEditing = false;
                SetColumnValueAtRow(dataSource, rowNum, _checkBox.Checked ? TrueValue : FalseValue);
            }
            HideEditBox();
            return true;
        }

        protected override void Abort(int rowNum)
        {
            _isEditing = false;
            HideEditBox();
        }

        protected override void ConcedeFocus()
        {
            HideEditBox();
        }

        /// <summary>
        /// Focus goes back to the grid before the check box is hidden.
        /// </summary>
        private void HideEditBox()
        {
            _checkBox.IsInEditOrNavigateMode = false;
            if (_checkBox.Focused && DataGridTableStyle != null && DataGridTableStyle.DataGrid != null) {
                DataGridTableStyle.DataGrid.Focus();
            }
            _checkBox.Visible = false;
        }

        /// <summary>
        /// The check box is moved from any previous grid to the new one.
        /// </summary>
        protected override void SetDataGridInColumn(DataGrid value)
        {
            base.SetDataGridInColumn(value);
            if (_checkBox.Parent != null) {
                _checkBox.Parent.Controls.Remove(_checkBox);
            }
            if (value != null) {
                value.Controls.Add(_checkBox);
            }
            _checkBox.SetDataGrid(value);
        }

        /// <summary>
        /// Paints the check box of the stored value, checked for TrueValue.
        /// </summary>
        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum,
                                      Brush backBrush, Brush foreBrush, bool alignToRight)
        {
            g.FillRectangle(backBrush, bounds);
            Rectangle box = new Rectangle(bounds.X + (bounds.Width - 13) / 2, bounds.Y + (bounds.Height - 13) / 2, 13, 13);
            ControlPaint.DrawCheckBox(g, box, TrueValue.Equals(GetColumnValueAtRow(source, rowNum)) ? ButtonState.Checked : ButtonState.Normal);
        }

        #region data access
        /// <summary>
        /// The value stored in the row, DBNull where there is none. The base column would map it to
        /// a bool, and not alike on every framework.
        /// </summary>
        protected override object GetColumnValueAtRow(CurrencyManager source, int rowNum)
        {
            object value = DBNull.Value;
            try {
                value = PropertyDescriptor.GetValue(source.List[rowNum]);
            } catch {}
            return (value != null) ? value : DBNull.Value;
        }

        /// <summary>
        /// Stores the value in the row as it is.
        /// </summary>
        protected override void SetColumnValueAtRow(CurrencyManager source, int rowNum, object value)
        {
            PropertyDescriptor.SetValue(source.List[rowNum], value);
        }
        #endregion

        /// <summary>
        /// A toggle during an edit marks the cell dirty and tells the grid editing started.
        /// </summary>
        private void _checkBox_CheckedChanged(object sender, EventArgs e)
        {
            if (_checkBox.IsInEditOrNavigateMode) {
                _isEditing = true;
                ColumnStartedEditing(_checkBox);
            }
        }
    }
}
