/*
 * Opens the mailbox configuration dialog as a popup window whose URL carries the target user ID.
 * The open button sets UserID and then calls GetDialogOpenScript during its own pre-render. UserID
 * lives in a plain field rather than view state, so it has to be set on each request before the
 * script is built. The remaining settings persist in view state.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Web;
using PellaLor.Enterprise.Web.Text;
using PellaLor.Enterprise.Web.Controls;
using System.Collections.Specialized;

namespace PellaLor.Enterprise.Administration.Controls
{
	public class DialogConfigureMailbox : DialogWindowBase
	{
		private string _userID = null;

		public DialogConfigureMailbox()
		{
			Scrollbars = true;
		}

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

		public virtual Unit WindowHeight
		{
			get
			{
				object obj = ViewState["WindowHeight"];
				if(obj != null)
					return (Unit) obj;

				return Unit.Empty;
			}
			set
			{

				ViewState["WindowHeight"] = value;
			}
		}

		public virtual Unit WindowWidth
		{
			get
			{
				object obj = ViewState["WindowWidth"];
				if(obj != null)
					return (Unit) obj;

				return Unit.Empty;
			}
			set
			{
				ViewState["WindowWidth"] = value;
			}
		}

		/// <summary>
		/// Falls back to TextResourceBase.DEFAULT_LANGUAGE when no value has been stored.
		/// </summary>
		public override int LanguageID
		{
			get
			{
				object obj = ViewState["LanguageID"];
				if(obj != null)
					return Convert.ToInt32(obj);

				return TextResourceBase.DEFAULT_LANGUAGE;
			}
			set
			{
				ViewState["LanguageID"] = value;
			}
		}

		/// <summary>
		/// Value written after the handler key in the dialog URL. It defaults to
		/// DialogConfigureMailboxPage.
		/// </summary>
		public override string HandlerNameValue
		{
			get
			{
				object obj = ViewState["HandlerNameValue"];
				if(obj != null)
					return (string) obj; 
				
				return "DialogConfigureMailboxPage";
			}
			set
			{
				ViewState["HandlerNameValue"] = value;
			}
		}

		/// <summary>
		/// Produces a URL of the form
		/// ~/HandlerName?HandlerNameKey=HandlerNameValue&amp;userID=UserID, resolves the leading ~/
		/// against the application root, and passes it with a 600 by 450 window size to the base
		/// script builder. EnsureHandlerFactory is called before HandlerName and HandlerNameKey are
		/// read.
		/// </summary>
		public override string GetDialogOpenScript()
		{
			DialogHandlerFactory.EnsureHandlerFactory();
			
			System.Text.StringBuilder     resultString   = new System.Text.StringBuilder();
			resultString.Append("~/");
			resultString.Append(DialogHandlerFactory.HandlerName);
			resultString.Append("?");
			resultString.Append(DialogHandlerFactory.HandlerNameKey);
			resultString.Append("=");
			resultString.Append(HandlerNameValue);
			resultString.Append("&userID=");
			resultString.Append(_userID);
			String reallyResolvedPath = ResolveUrl(resultString.ToString());
            NameValueCollection ps              = GetStandardFeatures();

			int   ih          = 450;
			ps["height"]      = ih.ToString();
			ps["innerHeight"] = ih.ToString();
			ps["width"]       = "600";
			ps["innerWidth"]  = "600";
			// Now return the generated script!
			return GetDialogOpenScript(reallyResolvedPath, ps);
		}
		protected override void OnPreRender(EventArgs e)
		{
			
			base.OnPreRender(e);
		}
	}
}
