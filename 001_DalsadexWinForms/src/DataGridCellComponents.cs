namespace Dalsadex.WinForms
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using System.ComponentModel;

	#region DataGridComboBox
	/// <summary>
	/// DataGridComboBox is special case of NComboBox derived class. TextChanged wouldn't be 
	/// raised during input even via KeyDown event, and DropDownList style wouldn't be displayed
	/// since they are run through common process - ProcessKeyMessage
	/// </summary>
	[DesignTimeVisible(false), ToolboxItem(false)]
	public class DataGridComboBox : NComboBox
	{
		private const int WM_KEYDOWN = 0x0100;
		private DataGrid _dataGrid;
		private bool _isInEditOrNavigateMode;

		/// <summary>
		/// Shows the drop-down while typing.
		/// </summary>
		public DataGridComboBox()
		{
			// to be NET 2.0 compatible
			this.ShowDropDownDuringInput = true;
			
		}

		public void SetDataGrid(DataGrid parentGrid)
		{
			this._dataGrid = parentGrid;
		}

		public bool IsInEditOrNavigateMode
		{
			get {return _isInEditOrNavigateMode;}
			set {_isInEditOrNavigateMode = value;}
		}

		/// <summary>
		/// Return, Up and Down raise TextChanged straight away so the cell value updates without
		/// opening the list. Returning false for these and for Left and Right skips the base
		/// handling. Tab returns true so the key counts as handled here.
		/// </summary>
		[System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode=true)]
		protected override bool ProcessKeyMessage(ref System.Windows.Forms.Message msg)
		{
			// Only a key press carries a key code; key-up and character messages go to the base.
			switch(msg.Msg == WM_KEYDOWN ? (Keys)msg.WParam : Keys.None)
			{
				case Keys.Return:
				case Keys.Up:
				case Keys.Down:
					this.OnTextChanged(EventArgs.Empty);
					// do not show the dropdown UI, change occur directly into the cell
					return false; 
				case Keys.Right:
				case Keys.Left:
					// do not show the dropdown UI, change selection only
					return false;
				case Keys.Tab:
					return true; // propagate to the textbox edit
			}
			// otherwise do something default - in the base class
			return base.ProcessKeyMessage (ref msg);
		}
	}
	#endregion

	#region DataGridCellPaintEventArgs
	/// <summary>
	/// Summary description for DataGridCellPaintEventArgs.
	/// </summary>
	public class DataGridCellPaintEventArgs : System.EventArgs, IDisposable
	{
		private DataGridCell _cell;
		private object _cellValue;
		private Font _textFont;
		private Brush _backBrush;
		private Brush _foreBrush;
		private bool _disposeByPainter;

		public DataGridCellPaintEventArgs(int row, int col, object cellValue) : this (new DataGridCell(row, col), cellValue)
		{}

		public DataGridCellPaintEventArgs(DataGridCell cell, object cellValue)
		{
			_cell = cell;
			_cellValue = cellValue;
			_textFont = null;
			_backBrush = null;
			_foreBrush = null;
			_disposeByPainter = false;
		}

		public DataGridCell Cell
		{
			get {return _cell;}
			set {_cell = value;}
		}

		public object CellValue
		{
			get {return _cellValue;}
			set {_cellValue = value;}
		}

		public Font TextFont
		{
			get {return _textFont;}
			set {_textFont = value;}
		}

		public Brush ForeBrush
		{
			get {return _foreBrush;}
			set {_foreBrush = value;}
		}

		public Brush BackBrush
		{
			get {return _backBrush;}
			set {_backBrush = value;}
		}

		/// <summary>
		/// The flag is only stored here; Dispose does not read it.
		/// </summary>
		public bool DisposeByPainter
		{
			get {return _disposeByPainter;}
            set { _disposeByPainter = value; }
		}

		/// <summary>
		/// Each resource is freed in its own try so one failing Dispose does not stop the rest. The
		/// fields are set to null, so a second Dispose does nothing.
		/// </summary>
		public void Dispose()
		{
			lock(this)
			{
				try {
					if (_textFont != null)
						_textFont.Dispose();
				} catch {}
				_textFont = null;

				try {
					if (_backBrush != null)
						_backBrush.Dispose();
				} catch {}
				_backBrush = null;

				try {
					if (_foreBrush != null)
						_foreBrush.Dispose();
				} catch {}
				_foreBrush = null;
			}
		}
	}
	#endregion

	#region DataGridCellChangeEventArgs
	/// <summary>
	/// Arguments of the column's editing and commit events: the cell, the value proposed for it and
	/// the value it holds. A handler sets Cancel to stop the edit or the write.
	/// </summary>
	public class DataGridCellChangeEventArgs : System.EventArgs
	{
		private DataGridCell _cell;
		private object _proposedValue;
		private object _currentValue;
		private bool _cancel;

		public DataGridCellChangeEventArgs(int row, int col, object currentValue) : this (row, col, currentValue, currentValue)
		{}

		public DataGridCellChangeEventArgs(int row, int col, object proposedValue, object currentValue)
		{
			_cell = new DataGridCell(row, col);
			_proposedValue = proposedValue;
			_currentValue = currentValue;
			_cancel = false;
		}

		public DataGridCell Cell
		{
			get {return _cell;}
		}

		public object ProposedValue
		{
			get {return _proposedValue;}
			set {_proposedValue = value;}
		}

		public object CurrentValue
		{
			get {return _currentValue;}
			set {_currentValue = value;}
		}

		public bool Cancel
		{
			get {return _cancel;}
			set {_cancel = value;}
		}
	}
	#endregion
}
