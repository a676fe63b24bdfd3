using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;

namespace Dalsadex.WinForms
{
	/// <summary>
	/// Summary description for NDataGridTableStyle.
	/// </summary>
	public class NDataGridTableStyle : DataGridTableStyle
	{
        public NDataGridTableStyle()
			: base()
		{
		}

		/// <summary>
		/// Passes straight to the base; it is an override point only.
		/// </summary>
		protected override DataGridColumnStyle CreateGridColumn(PropertyDescriptor prop, bool isDefault)
		{
			return base.CreateGridColumn (prop, isDefault);
		}

        /// <summary>
        /// Just to create a list of editor entries to be shown in Collection Designer
        /// </summary>
		[Editor(typeof(NDataGridColumnStylesCollection), typeof(System.Drawing.Design.UITypeEditor))]
        public new GridColumnStylesCollection GridColumnStyles
        {
            get {return base.GridColumnStyles;}
        }
    }
}
