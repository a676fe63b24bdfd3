/*
 * Designer collection editor for a table style's column list. Its Add menu offers only the
 * extended text box, check box and combo box column types.
 */
using System.ComponentModel.Design;
using System;

namespace Dalsadex.WinForms
{
	/// <summary>
	/// Summary description for NDataGridColumnStylesCollection.
	/// </summary>
	public class NDataGridColumnStylesCollection : CollectionEditor
	{
		public NDataGridColumnStylesCollection(System.Type type)
			:base(type)
		{
		}

		protected override Type[] CreateNewItemTypes()
		{
			return new Type[] { typeof(DataGridTextBoxColumnEx), typeof(DataGridCheckBoxColumn), typeof(DataGridComboBoxColumn) };
		}
	}
}
