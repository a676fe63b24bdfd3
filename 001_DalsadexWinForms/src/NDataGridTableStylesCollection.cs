/*
 * Designer collection editor for the grid's table styles. Adding creates only NDataGridTableStyle
 * items, whose column list has its own editor.
 */
using System.ComponentModel.Design;
using System;

namespace Dalsadex.WinForms
{
	/// <summary>
	/// Summary description for NDataGridTableStylesCollection.
	/// </summary>
	public class NDataGridTableStylesCollection : CollectionEditor
	{
		public NDataGridTableStylesCollection(System.Type type)
			:base(type)
		{
		}

		protected override Type[] CreateNewItemTypes()
		{
			return new Type[] { typeof(NDataGridTableStyle) };
		}
	}
}
