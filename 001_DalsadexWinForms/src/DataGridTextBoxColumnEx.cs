/*
 * Extends the grid text column so that a form can react to each cell without subclassing. Edit,
 * Commit and Paint each build event args holding the row, the column's index in its table style
 * and the stored value, then raise an event. They then honour the handler's Cancel flag, or its
 * brushes and font, before calling the base behaviour. Reads are wrapped so they never yield null,
 * and writes go straight to a DataView row. Several editor settings are forwarded to the hosted
 * TextBox.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Dalsadex.WinForms
{
    /// <summary>
    /// Text box column that raises events for painting, editing and committing cells.
    /// </summary>
    public class DataGridTextBoxColumnEx : DataGridTextBoxColumn
    {

        /// <summary>
        /// Called when the grid is about to paint a cell in this column. 
        /// </summary>
        public event DataGridCellPaintEventHandler CellPainting;
        /// <summary>
        /// Raises the <see cref="CellPainting"/> event.
        /// </summary>
        protected virtual void OnCellPainting(DataGridCellPaintEventArgs e) {
            // Raising is skipped when no handler is attached, so the caller's default behaviour
            // applies unchanged.
            if (CellPainting != null) {
                CellPainting(this, e);
            }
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
        /// Called before the grid is about to take the value from the cell’s TextBox and put it into the data set.
        /// </summary>
        public event DataGridCellChangeEventHandler CellValueChanging;
        /// <summary>
        /// Raises the <see cref="CellValueChanging"/> event.
        /// </summary>
        protected virtual void OnCellCommitting(DataGridCellChangeEventArgs e) {
            if (CellValueChanging != null) {
                CellValueChanging(this, e);
            }
        }

        /// <summary>
        /// Called after the grid has taken the value from the cell’s TextBox and put it into the data set.
        /// </summary>
        public event DataGridCellChangeEventHandler CellValueChanged;
        /// <summary>
        /// Raises the <see cref="CellValueChanged"/> event.
        /// </summary>
        protected virtual void OnCellCommitted(DataGridCellChangeEventArgs e) {
            if (CellValueChanged != null) {
                CellValueChanged(this, e);
            }
        }


        /// <summary>
        /// Puts a cell into edit mode.
        /// </summary>
        protected override void Edit(CurrencyManager source, 
                                     int rowNum, Rectangle bounds, 
                                     bool readOnly, string instantText,
                                     bool cellIsVisible)
        {
            // The column index is the position of this column in its table style's
            // GridColumnStyles; a handler that sets Cancel keeps the cell out of edit mode.
            DataGridCellChangeEventArgs e = new DataGridCellChangeEventArgs(rowNum, DataGridTableStyle.GridColumnStyles.IndexOf(this), GetColumnValueAtRow(source, rowNum));
            OnCellEditing(e);
            if (!e.Cancel) {
                base.Edit(source, rowNum, bounds, readOnly, instantText, cellIsVisible);
            }
        }

        /// <summary>
        /// Updates the data cell from the cell’s hosting control.
        /// </summary>
        protected override bool Commit(CurrencyManager dataSource, int rowNum)
        {
            bool commitOK = true;
            // The args carry the TextBox text as the proposed value and the stored value as the
            // current one.
            DataGridCellChangeEventArgs e = 
                new DataGridCellChangeEventArgs(rowNum, DataGridTableStyle.GridColumnStyles.IndexOf(this),
                                                TextBox.Text, GetColumnValueAtRow(dataSource, rowNum));
            // A cancelled commit skips the write and the after event, and the method still returns
            // true.
            OnCellCommitting(e);
            if (!e.Cancel) {
                commitOK = base.Commit(dataSource, rowNum);
                // After the write, the grid's current row is set back to the committed row when
                // the currency manager's position differs from it.
                if (rowNum != dataSource.Position) {
                    DataGridTableStyle.DataGrid.CurrentRowIndex = rowNum;
                }
                // The same args are reused for the after event with CurrentValue set to the
                // proposed text: with stored 'abc' and typed 'abd', CellValueChanging sees current
                // 'abc' and proposed 'abd', while CellValueChanged sees 'abd' for both. A failed
                // write raises no after event.
                e.Cancel = false;
                e.CurrentValue = e.ProposedValue;
                if (commitOK) {
                    OnCellCommitted(e);
                }
            }
            return commitOK;
        }

        /// <summary>
        /// Initiates the painting of
        /// a column cell (overload)
        /// </summary>
        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, 
                                      int rowNum, Brush backBrush, Brush foreBrush,
                                      bool alignToRight)
        {
            // A CellPainting handler may replace the back and fore brushes and may supply a font;
            // without a font, the base painter draws the cell with whatever brushes result.
            object cellValue = GetColumnValueAtRow(source, rowNum);
            int columnIndex = DataGridTableStyle.GridColumnStyles.IndexOf(this);
            DataGridCellPaintEventArgs e = new DataGridCellPaintEventArgs(rowNum, columnIndex, cellValue);
            OnCellPainting(e);
            if (e != null) {
                if (e.BackBrush != null)
                    backBrush = e.BackBrush;
                if (e.ForeBrush != null)
                    foreBrush = e.ForeBrush;
            }
            if (e != null && e.TextFont != null)
            { // custom paint         
                // Custom painting fills the cell, then cuts the text to the characters that fit,
                // using the rounded-up width of 'c' as the width of every character: a 100-pixel
                // cell with a 7-pixel 'c' shows at most 14 characters.
                g.FillRectangle(backBrush, bounds);
                // width of one char
                int charWidth = 
                    Convert.ToInt32(Math.Ceiling(g.MeasureString("c", e.TextFont, 20, StringFormat.GenericTypographic).Width));
                string text = e.CellValue.ToString();
                int visibleLength = Math.Min(text.Length, bounds.Width / charWidth);
                // The text is drawn at the cell's left edge, two pixels down, with no alignment or
                // wrapping.
                g.DrawString(text.Substring(0, visibleLength),
                    e.TextFont, foreBrush, bounds.X, bounds.Y+2); //2-logical y offset of text
            }
            else
            {
                base.Paint(g, bounds, source, rowNum, backBrush, foreBrush, alignToRight);
            }
            // The args are disposed here only when the handler asked for it through
            // DisposeByPainter.
            if (e != null && e.DisposeByPainter)
                e.Dispose();
        }


        #region data access

        /// <summary>
        /// Gets the value of a specified column within the container.
        /// </summary>
        protected override object GetColumnValueAtRow(CurrencyManager source, int rowNum)
        {
            object value;
            // Any exception from the base read is caught and, like a null result, turns into
            // DBNull, so Edit, Commit and Paint never receive null.
            value = System.DBNull.Value;
            try {
                value = base.GetColumnValueAtRow(source, rowNum);
            } catch {}
            if (value != null)
                return value;
            else
                return System.DBNull.Value;
        }


        /// <summary>
        /// Sets the value of a specified column within the container.
        /// </summary>
        protected override void SetColumnValueAtRow(CurrencyManager source, int rowNum, object value)
        {
            // Writes happen only when the bound list is a DataView; for any other list the value
            // is not stored.
            DataView view = source.List as DataView;
            if (view != null) {
                
                // The count taken before the write shows whether the write shrank or grew the
                // view.
                int oldCount = source.Count;
                try {
                    base.SetColumnValueAtRow(source, rowNum, value);
                } catch {}
                // check for updating to close OldRow
                if (source.Count < oldCount) {
                    // When the view shrank, a new row holding the value in this column is added
                    // and ended through AddNew, BeginEdit and EndEdit, and then the manager is
                    // refreshed.
                    DataRowView drv = view.AddNew();
                    drv.BeginEdit();
                    drv[this.MappingName] = value;
                    drv.EndEdit();
                    // remove new row
                    if (source.Count > oldCount) {
                        view.Delete(oldCount);
                    }
                    source.Refresh();
                } else {
                    // Otherwise the value is written directly into the view row by the column's
                    // MappingName. An error here is passed on, so Commit reports the failed write.
                    object oldValue = view[rowNum][this.MappingName];
                    if (oldValue != value) {
                        view[rowNum][this.MappingName] = value;
                    }
                    // remove new row
                    if (source.Count > oldCount) {
                        // If the view now holds more rows than before, the row at the old
                        // count, which is the first extra row, is deleted before refreshing.
                        view.Delete(oldCount);
                    }
                    source.Refresh();
                }
            }
        }
        #endregion

        #region TextBox Editor
        /// <summary>
        /// Specifies the maximum number of characters that can be entered into the control.
        /// </summary>
        [Category("TextBox"),
        DefaultValue(0),
        Description("Specifies the maximum number of characters that can be entered into the control.")]
        public int MaxLength
        {
            // These properties read and write the hosted TextBox directly, so they affect the
            // editor shown while a cell is edited, not the painted cells, which use the brushes
            // from Paint.
            get { return base.TextBox.MaxLength; }
            set { base.TextBox.MaxLength = value; }
        }

        /// <summary>
        /// Gets or sets whether the TextBox control modifies the case of characters as they are typed.
        /// </summary>
        [Category("TextBox")]
        [DefaultValue(CharacterCasing.Normal)]
        public CharacterCasing CharacterCasing 
        {
            get { return base.TextBox.CharacterCasing; }
            set { base.TextBox.CharacterCasing = value; }
        }

        /// <summary>
        /// Gets or sets the shortcut menu associated with the control.
        /// </summary>
        [Category("TextBox"),
        DefaultValue(null),
        Description("Gets or sets the shortcut menu associated with the control.")]
        public ContextMenu ContextMenu
        {
            // The shortcut menu and colours likewise belong to the editing TextBox only.
            get { return base.TextBox.ContextMenu; }
            set { base.TextBox.ContextMenu = value; }
        }

        /// <summary>
        ///  Gets or sets the foreground color of the TextBox control.
        /// </summary>
        [Category("TextBox"),
        Description("The foreground color used to display text on the control")]
        public Color ForeColor
        {
            get { return base.TextBox.ForeColor; }
            set { base.TextBox.ForeColor = value; }
        }

        /// <summary>
        /// Gets or sets the background color of the TextBox control. 
        /// </summary>
        [Description("The background color used to display the face of the control")]
        [Category("TextBox")]
        public Color BackColor
        {
            get { return base.TextBox.BackColor; }
            set { base.TextBox.BackColor = value; }
        }

        #endregion
    }
}
