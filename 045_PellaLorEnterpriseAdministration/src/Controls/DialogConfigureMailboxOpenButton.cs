/*
 * Renders a clickable user-info icon that opens the mailbox configuration dialog for one user. At
 * pre-render it finds the DialogConfigureMailbox whose ID is in DialogToOpen and hands it UserID.
 * It then puts the returned open script in the link's onclick, ahead of return false, which stops
 * the browser from following the # href.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PellaLor.Enterprise.Web;
using PellaLor.Enterprise.Web.Text;
using PellaLor.Enterprise.Web.Controls;

namespace PellaLor.Enterprise.Administration.Controls
{
	public class DialogConfigureMailboxOpenButton : LiteralControl
	{
		private string _userID	    = "";
		private string _alt			= "";
		public string UserID
		{
			get
			{
				return _userID;
			}
			set
			{
				_userID = value;
			}
		}

		public string Alt
		{
			get
			{
				return _alt;
			}
			set
			{
				_alt = value;
			}
		}

		public virtual string DialogToOpen
		{
			get
			{
				object obj = ViewState["DialogToOpen"];
				if(obj != null)
					return (string) obj;

				return ""; 	
			}
			set
			{
				ViewState["DialogToOpen"] = value; 
			}	
		}

		/// <summary>
		/// Without an HTTP context, a page or a DialogToOpen value, the link only cancels the
		/// click. A named dialog that cannot be found throws InvalidOperationException. The alt
		/// attribute is HTML-attribute-encoded and left out when empty.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			// Render off the dialog preemptively using the custom dialog manager.
			string fTL = " return false; ";
				if(HttpContext.Current != null)
				{
					if(Page != null)
					{
						if(DialogToOpen != null && DialogToOpen.Length > 0)
						{
							DialogConfigureMailbox dwb = FindDialog(Page);
							if(dwb == null)
							{
								throw new InvalidOperationException(@"Cannot find a DialogWindow with the name '" + DialogToOpen + "'");
							}
							dwb.UserID = _userID;
							// Build the JavaScript squirt
							fTL = dwb.GetDialogOpenScript() + ";" + fTL;
						}
					}
				}
			// Now tag on the <IMG> and <A> tags.
			Text = String.Format(@"<a href=""#"" onclick=""javascript:{0};""><img src=""images/userinfo.gif"" border=""0""{1}/></a>", fTL, (_alt!="")?" alt=\""+HttpUtility.HtmlAttributeEncode(_alt)+"\"":"");
			base.OnPreRender (e);
		}

		/// <summary>
		/// Tries FindControl from the given control, then searches its children depth-first and
		/// returns the first match. It returns null when the whole subtree has none.
		/// </summary>
		private DialogConfigureMailbox FindDialog(Control ctrlParent)
		{
			DialogConfigureMailbox dwb = ctrlParent.FindControl(DialogToOpen) as DialogConfigureMailbox;
			if(dwb == null)
			{
				foreach(Control ctrl in ctrlParent.Controls)
				{
					if((dwb = FindDialog(ctrl)) != null)
						break;
				}
			}
			return dwb;
		}
	}
}
