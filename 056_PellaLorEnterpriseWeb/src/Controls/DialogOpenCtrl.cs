#region Using Directives
using System;
using System.Web;
using System.Security.Cryptography;

using System.Windows.Forms;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

#endregion

namespace PellaLor.Enterprise.Web.Controls
{
	/// <summary> 
	///	DialogOpenCtrl basically provides a basic mechanism
	///	of serialization of DialogWindow name associated with
	///	such a control. 
	/// </summary>
	public class DialogOpenCtrl : System.Web.UI.WebControls.WebControl
	{
		public DialogOpenCtrl  ()
		{
		}

		/// <summary>
		/// Name of the DialogWindow instance to open
		/// by the object.
		/// </summary>
		public virtual string DialogToOpen
		{
			get
			{
				object temp = ViewState["DialogToOpen"];
				// Unset gives "", never null.
				return (temp==null) ? "" : ((string)temp);
			}
			set
			{
				ViewState["DialogToOpen"] = value;
			}
		}


		/// <summary>
		/// Gets the javascript to initiate the dialog opening
		/// </summary>
		/// <returns></returns>
		public virtual string GetDialogOpenScript()
		{
			// Returns "" when there is no HttpContext, no page or no dialog name. The dialog is
			// looked up in the naming container first, then in the page. A name found in neither
			// throws instead of returning "".
			string scriptToReturn = "";
			// check if a DialogToOpen is set
			if( HttpContext.Current != null 
				&& Page!=null 
				&& DialogToOpen != null 
				&& DialogToOpen.Length != 0 )
			{
				// first get reference Dialog to open
				DialogWindowBase dialog = NamingContainer.FindControl(DialogToOpen) as DialogWindowBase;
				if(dialog == null)
					dialog = Page.FindControl(DialogToOpen) as DialogWindowBase;

				if(dialog == null)
					throw new InvalidOperationException("Cannot find a DialogWindow with the name '" + DialogToOpen + "'");

				// get js to open the dialog
				scriptToReturn = dialog.GetDialogOpenScript()+"; " + scriptToReturn;
			}
			return scriptToReturn;
		}
	}
}
