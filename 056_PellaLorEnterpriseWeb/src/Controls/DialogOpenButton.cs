#region Using Directives
using System;
#endregion

namespace PellaLor.Enterprise.Web.Controls
{
	/// <summary>
	/// Image button that opens the dialog window named by DialogToOpen when it is clicked.
	/// </summary>
	public class DialogOpenButton : PellaLor.Common.Web.Controls.ExImageButton
	{
		/// <summary>
		/// ID of the DialogWindowBase to open, in the button's naming container or the page.
		/// </summary>
		public virtual string DialogToOpen
		{
			get
			{
				object temp = ViewState["DialogToOpen"];
				return (temp == null) ? "" : ((string)temp);
			}
			set
			{
				ViewState["DialogToOpen"] = value;
			}
		}

		/// <summary>
		/// The button's onclick script: opens the dialog and cancels the link. A name found nowhere
		/// throws.
		/// </summary>
		protected virtual string GetOnClickJSScript()
		{
			DialogWindowBase dialog = NamingContainer.FindControl(DialogToOpen) as DialogWindowBase;
			if (dialog == null)
				dialog = Page.FindControl(DialogToOpen) as DialogWindowBase;

			if (dialog == null)
				throw new InvalidOperationException("Cannot find a DialogWindow with the name '" + DialogToOpen + "'");

			return dialog.GetDialogOpenScript() + ";return false;";
		}

		protected override void OnPreRender(EventArgs e)
		{
			if (Page != null && DialogToOpen.Length != 0)
				OnClick = GetOnClickJSScript();

			base.OnPreRender(e);
		}
	}
}
