/*
 * Renders a link that opens an email-viewing dialog on the client. Href and UniqueUserID are kept
 * in ViewState and, at render time, are copied onto the DialogViewEmail named by DialogToOpen.
 * That dialog's open script becomes the link's javascript href. The dialog is searched for in the
 * naming container, then the page, then a fixed chain of nested controls.
 */
namespace PellaLor.Enterprise.Administration.Controls
{
	using System;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.ComponentModel.Design;
    using PellaLor.Enterprise.Web.Controls;

	public class DialogOpenEmailLink : DialogOpenLink
	{
		public virtual string Href 
		{
			get 
			{
				object value = this.ViewState["href"];
				if (value != null)
					return (string)value;
				return "";
			}
			set { this.ViewState["href"] = value; }
		}

		public virtual string UniqueUserID 
		{
			get 
			{
				object value = this.ViewState["uniqueID"];
				if (value != null)
					return (string)value;
				return "";
			}
			set { this.ViewState["uniqueID"] = value; }
		}
		
		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
            // Outside a request, without a page, when disabled or with no DialogToOpen, the link
            // renders an inert '#' href instead.
            if (System.Web.HttpContext.Current != null && this.Page != null && this.Enabled && DialogToOpen.Length > 0)
			{
				// Get the dialog object
				DialogViewEmail dialog = this.NamingContainer.FindControl(DialogToOpen) as DialogViewEmail;
				if (dialog == null)
					dialog = this.Page.FindControl(DialogToOpen) as DialogViewEmail;
				if (dialog == null)
				{
					// As a last resort, this walks a fixed path of control IDs, taking the first
					// child at two levels.
					Control mastercontrol = this.Page.FindControl("SFContainer");
                    if (mastercontrol != null)
					{
						mastercontrol = mastercontrol.Controls[0];
						if (mastercontrol != null)
						{
							mastercontrol = mastercontrol.FindControl("Nobugform1");
							if (mastercontrol != null)
							{
								mastercontrol = mastercontrol.FindControl("MasterContent");
								if (mastercontrol != null)
								{
									dialog = mastercontrol.Controls[0].FindControl(DialogToOpen) as DialogViewEmail;
								}
							}
						}
					}
				}
				
				if (dialog == null)
					throw new InvalidOperationException("Cannot find a DialogWindow with the name '" + DialogToOpen + "'");
				// These are set before the script is built because the dialog puts both values
				// into the open URL's query string.
				dialog.Href = Href;
				dialog.UniqueUserID = UniqueUserID;
				string script = dialog.GetDialogOpenScript();

				writer.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:void(" + script + ");");
			}
			else
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
			}
			AddAttributesToRenderBase(writer);
		}
	}
}
