using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Dalsadex.WinForms {
    /// <summary>
    /// A DataGridColumnStyle that paints each cell as display text looked up from the combo box
    /// list, and shows one shared combo box over the current cell while editing. The combo box is a
    /// child of the grid, not of the cell, so it is hidden on scroll and on loss of focus.
    /// </summary>
    public class DataGridComboBoxColumn : DataGridColumnStyle {

        #region "Custom Events"
        //Cell Painting        
        public event DataGridCellPaintEventHandler CellPainting;
        protected virtual void OnCellPainting(DataGridCellPaintEventArgs e) {
            if (CellPainting != null) {
                CellPainting(this, e);
            }
        }

        //Cell Editing
        /// <summary>
        /// Raised before beginning the EDIT event
        /// </summary>
        public event DataGridCellChangeEventHandler CellEditing;
        /// <summary>
        /// Raises a DataGridCellChangeEvent event.
        /// Equivalent to 'DataGrid.BeginEdit'
        /// </summary>
        /// <param name="e">Data within the event</param>
        protected virtual void OnCellEditing(DataGridCellChangeEventArgs e) {
            if (CellEditing != null) {
                CellEditing(this, e);
            }
        }


        /// <summary>
        /// Raised before exitting the Edit event, after all the editing event has completed
        /// </summary>
        public event DataGridCellChangeEventHandler CellValueChanging;

        /// <summary>
        /// Raises a DataGridCellEventChange event
        /// Equivalent to 'DataGrid.EndEdit'
        /// </summary>
        /// <param name="e">A DataGridCellChangeEventArgs that contains the cell row and column indexes</param>

        protected virtual void OnCellCommitting(DataGridCellChangeEventArgs e) {
            if (CellValueChanging != null) {
                CellValueChanging(this, e);
            }
        }


        /// <summary>
        /// Raises after leaving edit mode
        /// </summary>
        public event DataGridCellChangeEventHandler CellValueChanged;


        /// <summary>
        /// Raises a DataGridCellEventChange event
        /// Equivalent to 'DataGrid.EndEdit'
        /// </summary>
        /// <param name="e">A DataGridCellChangeEventArgs that contains the cell row and column indexes</param>
        protected virtual void OnCellCommitted(DataGridCellChangeEventArgs e) {
            if (CellValueChanged != null) {
                CellValueChanged(this, e);
            }
        }
        #endregion

        /// <summary>
        /// SolidBrush to use when painting the background of a cell
        /// </summary>
        private SolidBrush _backBrush = (SolidBrush)SystemBrushes.Window;

        /// <summary>
        /// SolidBrush to use when painting the foreground of a cell
        /// </summary>
        private SolidBrush _foreBrush = (SolidBrush)SystemBrushes.WindowText;

        #region "Private Variables"
        /// object that contains the data about the list items for the text box
        private CurrencyManager _source;

        /// Displays the row number of the Cell that's in.
        private int _rowNum;

        /// Displays the column number of the cell that's in.
        private int _colNum;

        /// Displays the text that is in the cell when it is in EditMode
        private string _oldText;

        /// Holds the DataGridItem combobox control.
        private DataGridComboBox _comboBox;

        /// The margin between the width of the Cell and the width of the TextBox column.
        private int _widthMargin;

        /// The margin between the heighet of the cell and the height of the TextBox column.
        private int _heightMargin;

        /// <summary>
        /// Set when the user picks or types a new entry while the combo box is in edit mode; Commit
        /// writes back to the row only when this is true.
        /// </summary>
        private bool _isEditing;

        /// <summary>
        /// Last text seen in the combo box; Commit matches it against the list to find the value to
        /// store, and Edit reselects it when the cell is re-entered before commit.
        /// </summary>
        private string _lastText;
        #endregion

        public DataGridComboBoxColumn() {
            //create our comboboxes
            _comboBox = new DataGridComboBox();
            // Starts false so the first Edit call captures source, column and old text; EndEdit
            // sets it true again after a commit or abort.
            _comboBox.IsInEditOrNavigateMode = false;

            //hide it right away
            _comboBox.Visible = false;
            // The column defaults to rejecting typed text that matches no list entry.
            _comboBox.DisableEntryNotInList = true;

            _comboBox.SelectionChangeCommitted += new EventHandler(_comboBox_SelectionChangeCommitted);
            _comboBox.TextChanged += new EventHandler(_comboBox_TextChanged);

            //Sets the widthMargin to 2 pixels.
            _widthMargin = 2;
            //Sets the heightMargin to 1 pixels.
            _heightMargin = 1;

            _lastText = string.Empty;
            _oldText = String.Empty;

        }

        #region "Properties"

        //The comboBox that is being used for the column
        [Browsable(false)]
        protected virtual DataGridComboBox DataGridComboBox { get { return _comboBox; } }

        //Gets the combo box.
        [Browsable(false)]
        public virtual NComboBox ComboBox { get { return _comboBox; } }

        #region ComboBox Specific properties

        [DefaultValue(ComboBoxStyle.DropDown),
        Description("Controls the appearance and functionality of the combo box"),
        Category("ComboBox"), RefreshProperties(RefreshProperties.Repaint)]
        public ComboBoxStyle DropDownStyle {
            set { DataGridComboBox.DropDownStyle = value; }
            get { return DataGridComboBox.DropDownStyle; }
        }

        [DefaultValue(true), Category("ComboBox"),
        Description("Determine whether the edit portion supports autocompletion or not, applies only when DropDownStyle is DropDown")]
        public bool AutoComplete {
            set { DataGridComboBox.AutoComplete = value; }
            get { return DataGridComboBox.AutoComplete; }
        }

        [DefaultValue(true), Category("ComboBox"),
        Description("Disable data entry/typing if value is not in list.  Only work if AutoComplete is enabled.")]
        public bool DisableEntryNotInList {
            set { DataGridComboBox.DisableEntryNotInList = value; }
            get { return DataGridComboBox.DisableEntryNotInList; }
        }


        [Category("ComboBox"),
        Description("The foreground color used to display text on the control")]
        public Color ForeColor {
            get { return DataGridComboBox.ForeColor; }
            set { DataGridComboBox.ForeColor = value; }
        }


        [Category("ComboBox"),
        Description("The background color used to display the face of the control")]
        public Color BackColor {
            get { return DataGridComboBox.BackColor; }
            set { DataGridComboBox.BackColor = value; }
        }

        [Category("ComboBox"), DefaultValue(100),
        Description("Gets or sets the width of the of the drop-down portion of a combo box")]
        public int DropDownWidth {
            set { DataGridComboBox.DropDownWidth = value; }
            get { return DataGridComboBox.DropDownWidth; }
        }

        [Category("Layout"), DefaultValue(100),
        Localizable(true)]
        public override int Width {
            get { return base.Width; }
            set { base.Width = value; }
        }

        [DefaultValue(8), Category("ComboBox"),
        Description("The maximum number of entries to display in the drop down list")]
        public int MaxDropDownItems {
            set { DataGridComboBox.MaxDropDownItems = value; }
            get { return DataGridComboBox.MaxDropDownItems; }
        }

        [DefaultValue(0), Category("ComboBox"),
        Description("Specifies the maximum number of characters that can be entered into the combo box")]
        public int MaxLength {
            set { DataGridComboBox.MaxLength = value; }
            get { return DataGridComboBox.MaxLength; }
        }

        [DefaultValue(CharacterCasing.Normal),
        Description("Determines whether the edit portion modifies the case of characters as they are typed and also the case of the characters in the list portion"),
        Category("ComboBox")]
        public CharacterCasing CharacterCasing {
            set { DataGridComboBox.CharacterCasing = value; }
            get { return DataGridComboBox.CharacterCasing; }
        }

        [DefaultValue(null),
        Description("Gets or sets the shortcut menu associated with the combo box"),
        Category("ComboBox")]
        public ContextMenu ContextMenu {
            set { DataGridComboBox.ContextMenu = value; }
            get { return DataGridComboBox.ContextMenu; }
        }
        #endregion

        #region ComboBoxData related properties

        [DefaultValue(null),
        Description("Indicates the list that this control will use to get it's items"),
        Category("ComboBoxData"), TypeConverter("System.Windows.Forms.Design.DataSourceConverter, System.Design"),
        RefreshProperties(RefreshProperties.Repaint)]
        public object DataSource {
            get { return DataGridComboBox.DataSource; }
            set { DataGridComboBox.DataSource = value; }
        }



        [DefaultValue(""),
        Description("Indicates the property to display for the items in the control"),
        Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", "System.Drawing.Design.UITypeEditor,System.Drawing"),
        Category("ComboBoxData"), TypeConverter("System.Windows.Forms.Design.DataMemberFieldConverter, System.Design")]
        public string DisplayMember {
            set { DataGridComboBox.DisplayMember = value; }
            get { return DataGridComboBox.DisplayMember; }
        }



        [Description("Indicates the property to use as the actual value for the items in the control"),
        Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", "System.Drawing.Design.UITypeEditor,System.Drawing"),
        Category("ComboBoxData"), DefaultValue("")]
        public string ValueMember {
            set { DataGridComboBox.ValueMember = value; }
            get { return DataGridComboBox.ValueMember; }
        }
        #endregion

        #endregion

        #region "Subclassed Methods"

        /// <summary>
        /// Focus is handed back to the grid before hiding, otherwise keyboard focus would stay on
        /// an invisible control.
        /// </summary>
        protected virtual void HideEditBox() {
            if (DataGridComboBox.Focused) {
                //move focus to the datagrid
                if (base.DataGridTableStyle != null && base.DataGridTableStyle.DataGrid != null
                    && base.DataGridTableStyle.DataGrid.CanFocus) {
                    base.DataGridTableStyle.DataGrid.Focus();
                }
            }
            //hide the combobox
            DataGridComboBox.Visible = false;
        }


        /// <summary>
        /// Assumes the column is attached to a grid; DataGridTableStyle and its DataGrid are used
        /// without null checks here.
        /// </summary>
        protected virtual void EndEdit() {
            //unsubscribe from the DataGrid Scroll event because we are about to hide the combobox
            base.DataGridTableStyle.DataGrid.Scroll -= new EventHandler(DataGrid_Scroll);
            // Reset to true so that EnterNullValue, which checks this flag, can act again on the
            // next edit.
            DataGridComboBox.IsInEditOrNavigateMode = true;

            //blank the Cell text box and repaint
            Invalidate();

            //Blank the Datagrid text box
            base.DataGridTableStyle.DataGrid.Invalidate();

            //refresh source to get the latest changes
            if (_source != null) {
                _source.Refresh();
            }
        }

        /// <summary>
        /// Reads the value for the row saved by the last Edit, not for the row being painted.
        /// </summary>
        protected virtual string GetDisplayText() {
            //gets the value from the datasource to show in the textbox
            object value = GetColumnValueAtRow(_source, _rowNum);
            if (value == null)
                value = DBNull.Value;
            return GetDisplayText(value);
        }

        /// <summary>
        /// Value to text: with ValueMember empty the raw value's ToString is shown; otherwise the
        /// list row whose ValueMember equals the value supplies its DisplayMember. No match, or a
        /// list that is not a DataView, falls back to NullText.
        /// </summary>
        protected virtual string GetDisplayText(object value) {
            //use the ValueMember of the ComboBox
            String valueMember = DataGridComboBox.ValueMember;
            object displayValue = NullText;

            if (value == null || value == DBNull.Value) {
                //keep as null
                displayValue = NullText;
            }
            else {
                //convert the value to the display value 
                if (valueMember.Length > 0) {
                    try {
                        // The lookup scans the list linearly on every paint, so cost grows with
                        // list size times visible rows.
                        CurrencyManager dsource = (DataGridTableStyle.DataGrid.BindingContext[_comboBox.DataSource] as CurrencyManager);
                        //iterate through the anonymous ``type'' and find the displayValue 
                        DataView dview = dsource.List as DataView;
                        for (int i = 0; i < dview.Count; i++) {
                            // Comparison uses Equals on the stored value, so the types must match:
                            // an Int32 5 does not equal an Int64 5 and would show NullText.
                            if ((value == null && dview[i][_comboBox.ValueMember] == null)
                                || (value.Equals(dview[i][_comboBox.ValueMember]))) {
                                displayValue = dview[i][_comboBox.DisplayMember];
                                break;
                            }
                        }
                    }
                    catch {
                        //ignore the exception
                    }
                }
                else {
                    //return the actual value
                    return value.ToString();
                }
            }
            return displayValue.ToString();
        }

        protected virtual void PaintText(Graphics g, Rectangle bounds, String displayText, bool alignToRight) {
            //Check that the brush hasn't changed.
            DetectBrushChanges();

            //Call the overloaded method with the default back/forebrushes.
            PaintText(g, bounds, displayText, _backBrush, _foreBrush, alignToRight);
        }

        /// PaintText:
        /// 
        /// Draws the borders and paints the textBounds in the cell.
        protected virtual void PaintText(Graphics g, Rectangle textBounds, String displayText, Brush backBrush, Brush foreBrush, bool alignToRight) {
            //Calculates the bounds of the text cell.
            Rectangle bounds = textBounds;

            StringFormat sf = new StringFormat();

            if (alignToRight)
                sf.FormatFlags |= StringFormatFlags.DirectionRightToLeft;

            switch (Alignment) {
                case HorizontalAlignment.Left:
                    sf.Alignment = StringAlignment.Near;
                    break;
                case HorizontalAlignment.Center:
                    sf.Alignment = StringAlignment.Center;
                    break;
                default:
                    sf.Alignment = StringAlignment.Far;
                    break;
            }

            sf.FormatFlags |= StringFormatFlags.NoWrap;

            //Fill cell square with the color that was passed in.
            g.FillRectangle(backBrush, bounds);

            //Sets the bounds so that it is inside of the cell borders.
            bounds.Offset(0, 2 * _heightMargin);
            bounds.Height -= 2 * _heightMargin;

            g.DrawString(displayText, DataGridTableStyle.DataGrid.Font, foreBrush, bounds, sf);
            sf.Dispose();
        }

        /// <summary>
        /// Brushes are replaced only when the table style colors differ, so repeated paints do not
        /// allocate new brushes.
        /// </summary>
        private void DetectBrushChanges() {
            if (this.DataGridTableStyle != null) {
                if (!_backBrush.Color.Equals(DataGridTableStyle.BackColor)) {
                    this._backBrush = new SolidBrush(DataGridTableStyle.BackColor);
                }
                if (!_foreBrush.Color.Equals(DataGridTableStyle.ForeColor)) {
                    this._foreBrush = new SolidBrush(DataGridTableStyle.ForeColor);
                }
            }
        }

        /// <summary>
        /// Puts NullText in the combo box and marks the cell as edited. The IsInEditOrNavigateMode
        /// check means this runs at most once until EndEdit sets the flag again.
        /// </summary>
        protected override void EnterNullValue() {
            //when the property is set to null, the editbox RESETS itself and finishes editing
            //helps when we want to reset the value to blank
            if (!ReadOnly && DataGridComboBox.Visible && DataGridComboBox.IsInEditOrNavigateMode) {  //EnterNullValue gets called slot of time, don't reset it too often
                DataGridComboBox.Text = NullText;
                DataGridComboBox.IsInEditOrNavigateMode = false;

                if (base.DataGridTableStyle != null && base.DataGridTableStyle.DataGrid != null)
                    base.ColumnStartedEditing(ComboBox);
            }
        }

        ///
        /// Abort:
        /// 
        /// Causes a cell to leave EditMode (if it is in it), causing the text box to be hidden.        
        /// 
        protected override void Abort(int rowNum) {
            //Hide the TextBox when leaving a cell.
            HideEditBox();
            EndEdit();
        }

        /// Commit:
        /// 
        /// Commits the data from the TextBox to the DataGrid (on Mouse Click).
        /// 
        protected override bool Commit(CurrencyManager dataSource, int rowNum) {
            // The proposed value is the combo box selection before it is re-resolved from
            // _lastText; the current value is the stored cell value.
            DataGridCellChangeEventArgs cell = new DataGridCellChangeEventArgs(rowNum, _colNum, this.DataGridComboBox.SelectedValue, GetColumnValueAtRow(dataSource, rowNum));
            OnCellCommitting(cell);

            // A handler that sets Cancel leaves the combo box visible and still returns true, so
            // the grid treats the commit as done.
            if (!cell.Cancel) {
                //hide the box...
                DataGridComboBox.Visible = false;

                //is the data dirty?
                if (_isEditing) {
                    //no longer editing             
                    _isEditing = false;

                    //get and set it
                    try {
                        object value = null;

                        try {
                            if (DataGridComboBox.ValueMember.Length > 0) {
                                // Resolves the typed or picked text back to its list entry; no
                                // exact match gives index -1, a null SelectedValue, and stores
                                // DBNull.
                                DataGridComboBox.SelectedIndex = DataGridComboBox.FindStringExact(_lastText);
                                value = DataGridComboBox.SelectedValue;
                            }
                        }
                        catch { }

                        if (value == null)
                            value = DBNull.Value;

                        object cellValue = DBNull.Value;
                        try {
                            cellValue = DataGridTableStyle.DataGrid[rowNum, _colNum];
                        }
                        catch { }

                        // Compares references, so boxed values always count as different and the
                        // write happens nearly every time.
                        if (value != cellValue)
                            SetColumnValueAtRow(dataSource, rowNum, value);
                    }
                    catch {
                        // Returning false keeps the grid in edit mode on this cell.
                        return false; //couldn't set it... DataSource verification likely changed.
                    }

                    //ensure the DataGrid refreshes the correct selected row for when a user changes a new value, but doesn't leave the cell
                    if (dataSource.Position != rowNum) {
                        // Moves the grid's current row to the edited row so it shows the new value
                        // when the user stays in the cell.
                        DataGridTableStyle.DataGrid.CurrentRowIndex = rowNum;
                    }

                    EndEdit();
                }

                // Handlers of CellValueChanged see Cancel false and CurrentValue equal to the
                // proposed value.
                cell.Cancel = false;
                cell.CurrentValue = cell.ProposedValue;
                OnCellCommitted(cell);
            }
            return true;
        }

        /// <summary>
        /// If the base write leaves fewer rows than before, such as a new row being dropped, the
        /// value is added through a fresh row instead. Any extra row beyond the original count is
        /// deleted so the count stays as it was.
        /// </summary>
        protected override void SetColumnValueAtRow(CurrencyManager source, int rowNum, object value) {
            DataView dv = source.List as DataView;

            if (dv != null) {
                int count = source.Count;

                try {
                    base.SetColumnValueAtRow(source, rowNum, value);
                }
                catch { }

                if (source.Count < count) {
                    DataRowView drv = dv.AddNew();
                    drv.BeginEdit();
                    drv[this.MappingName] = value;
                    drv.EndEdit();

                    //restore the 'new' count
                    if (source.Count > count)
                        dv.Delete(count);

                    source.Refresh();
                }
                else {
                    //SetColumnValue ... an error is passed on to Commit
                    //always set the value so the boundcolumn updates
                    object val = dv[rowNum][this.MappingName];
                    if (val != value)
                        dv[rowNum][this.MappingName] = value;

                    //restore the 'new' count
                    if (source.Count > count)
                        dv.Delete(count);

                    source.Refresh();
                }
            }
        }

        
        protected override void ConcedeFocus() {
            //This is called when the control should loose focus
            HideEditBox();
        }

        /// Edit:
        /// 
        /// this method makes the ListBox combobox appear in the cell.
        protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible) {
            // Raised before the read-only checks, so handlers run for read-only cells too and can
            // cancel positioning.
            DataGridCellChangeEventArgs cea = new DataGridCellChangeEventArgs(rowNum, _colNum, GetColumnValueAtRow(source, rowNum));
            OnCellEditing(cea);

            if (!cea.Cancel) {
                if (!readOnly && !this.ReadOnly) {

                    // clear everything out
                    if (!DataGridComboBox.IsInEditOrNavigateMode) {
                        DataGridComboBox.IsInEditOrNavigateMode = true;
                        _source = source;
                        // The column index is found by searching the table style each time a fresh
                        // edit starts; it is -1 if this column is not in GridColumnStyles.
                        _colNum = this.DataGridTableStyle.GridColumnStyles.IndexOf(this);
                        _oldText = GetDisplayText();

                    }
                    if (cellIsVisible) {
                        // Example: a 100x20 cell at (0,0) becomes a 98x18 box at (2,2) with
                        // margins 2 and 1.
                        bounds.Offset(_widthMargin, 2 * _heightMargin);
                        bounds.Width -= _widthMargin;
                        bounds.Height -= 2 * _heightMargin;
                        DataGridComboBox.Bounds = bounds;
                        DataGridComboBox.BringToFront();
                        DataGridComboBox.Visible = true;
                        DataGridComboBox.Focus();

                        //When the DataGrid scrolls, always hide the combobox because it will not scroll along with the DataGrid control.
                        //Removed first, so that repeated edits subscribe it once.
                        DataGridTableStyle.DataGrid.Scroll -= new EventHandler(DataGrid_Scroll);
                        DataGridTableStyle.DataGrid.Scroll += new EventHandler(DataGrid_Scroll);
                    }
                }

                if (DataGridComboBox.Visible) {
                    _rowNum = rowNum;

                    // While an uncommitted change exists the pending text is reselected, not the
                    // stored value.
                    string text = _isEditing ? _lastText : GetDisplayText();

                    try {
                        DataGridComboBox.SelectedIndex = DataGridComboBox.FindStringExact(text);
                    }
                    catch {
                        DataGridComboBox.SelectedIndex = -1;
                    }

                    base.DataGridTableStyle.DataGrid.Invalidate();
                }
            }
        }

        protected override int GetMinimumHeight() {
            // Example: FontHeight 13 gives 13 + 1 + 3 = 17 px.
            return FontHeight + _heightMargin + 3;
        }

        protected override int GetPreferredHeight(Graphics g, object value) {
            int lines = 0;
            int index = 0;

            try {
                string s = GetDisplayText(value);
                // Counts lines by NewLine occurrences. The search starts at index + 1, so a break
                // at position 0 is missed, and empty text counts zero lines.
                while (index != -1 &&
                    index < s.Length) {
                    index = s.IndexOf(Environment.NewLine, index + 1);
                    ++lines;
                }
            }
            catch { }

            // Example: two lines at FontHeight 13 gives 27 px.
            return FontHeight * lines + _heightMargin;

        }

        /// GetPreferredSize:
        /// 
        /// Gets the size that the control is preferred to be.
        /// the height is the Height of the text and the width is the 
        /// Width of the text.
        protected override Size GetPreferredSize(Graphics g, object value) {
            Size preferredSize = Size.Ceiling(
                g.MeasureString(GetDisplayText(value), DataGridTableStyle.DataGrid.Font));

            // Add extra space for borders and margins.

            preferredSize.Width += _widthMargin * 2
                    + (DataGridTableStyle.GridLineStyle == DataGridLineStyle.Solid ? 1 : 0);
            preferredSize.Height += _heightMargin;
            return preferredSize;
        }

        /// Paint:
        /// 
        /// Paints the cell without right-to-left alignment.
        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum) {
            Paint(g, bounds, source, rowNum, false);
        }

        ///
        /// Paint:
        /// 
        /// 
        /// Draws the borders and paints the text replacing references to the text.
        /// 
        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, bool alignToRight) {
            string displayText = GetDisplayText(GetColumnValueAtRow(source, rowNum));

            PaintText(g, bounds, displayText, alignToRight);
        }

        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight) {
            string displayText = GetDisplayText(GetColumnValueAtRow(source, rowNum));

            PaintText(g, bounds, displayText, backBrush, foreBrush, alignToRight);

        }

        /// <summary>
        /// The combo box is moved from any previous grid to the new one so it can be laid over that
        /// grid's cells.
        /// </summary>
        protected override void SetDataGridInColumn(DataGrid value) {
            base.SetDataGridInColumn(value);
            if (ComboBox.Parent != null) {
                ComboBox.Parent.Controls.Remove(ComboBox);
            }
            if (value != null) {
                value.Controls.Add(ComboBox);
            }
            DataGridComboBox.SetDataGrid(value);
        }

        protected override object GetColumnValueAtRow(CurrencyManager source, int rowNum) {
            object val = DBNull.Value;

            try {
                val = base.GetColumnValueAtRow(source, rowNum);
            }
            catch { }

            // Unreadable or null values become DBNull, so callers only need to test for DBNull.
            return (val != null) ? val : DBNull.Value;
        }
        #endregion

        /// DataGrid_Scroll:
        /// 
        /// Because the combobox isn't bound to the datagrid, it does not scroll with 
        /// the datagrid.  It must be hidden by the datagrid when the scroll event occurs.
        ///
        private void DataGrid_Scroll(object sender, EventArgs e) {
            HideEditBox();
        }

        /// <summary>
        /// Picking an item during an edit marks the cell dirty and tells the grid editing started,
        /// so Commit gets called.
        /// </summary>
        void _comboBox_SelectionChangeCommitted(object sender, EventArgs e) {
            _lastText = DataGridComboBox.Text;
            if (DataGridComboBox.IsInEditOrNavigateMode) {
                //the data is dirty, tell the DataGrid to put the list back into edit mode.
                _isEditing = true;
                base.ColumnStartedEditing(ComboBox);
            }
        }

        void _comboBox_TextChanged(object sender, EventArgs e) {
            //if no one has fired the earlier SelectionChangeCommited event, store the data
            _lastText = DataGridComboBox.Text;

            //if the form is dirty and the dropdown is showing...
            if (DataGridComboBox.IsInEditOrNavigateMode && DataGridComboBox.DroppedDown) {
                //the data is dirty, tell the DataGrid to put the list back into edit mode.
                _isEditing = true;
                ColumnStartedEditing(ComboBox);
            }
        }
    }

}
