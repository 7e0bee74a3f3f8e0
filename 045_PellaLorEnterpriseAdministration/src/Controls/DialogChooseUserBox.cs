/*
 * Holds the dialog's settings in view state, each with a fallback default, and turns them into the
 * script that opens the user chooser. GetDialogOpenScript builds a handler URL carrying the title,
 * scanned-only flag, button texts, user group and user ID as query values. It then opens the
 * window with a fixed size.
 */
namespace PellaLor.Enterprise.Administration.Controls
{
	using System;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Text;

	using PellaLor.Enterprise.Web.Controls;

	public  class DialogChooseUserBox : DialogWindowBase
	{
		/// <summary>
		/// The value -1 means no group filter. View state takes precedence once the setter has run.
		/// </summary>
		int _userGroupID = -1;

		public int UserGroupID
		{
			get
			{
				if (ViewState["UserGroupID"] != null)
				{
					return Convert.ToInt32( ViewState["UserGroupID"]);
				}
				return _userGroupID;
			}

			set
			{
				_userGroupID = value;

				ViewState["UserGroupID"] = _userGroupID;
			}
		}

		[
			Bindable( true ),
			DefaultValue( typeof(Unit), "" ),
			Category("Dialog"),
			Description("Gets or sets the height of the dialog window.")
		]
		public virtual Unit WindowHeight
		{
			get
			{
				object o = ViewState["WindowHeight"];

				if( null != o )
					return (Unit)o;

				return Unit.Empty;
			}

			set
			{
				ViewState["WindowHeight"] = value;
			}
		}

		[
			Description("Gets or sets the width of the dialog window."),
			Bindable( true ),
			DefaultValue( typeof(Unit), "" ),
			Category("Dialog")
		]
		public virtual Unit WindowWidth
		{

			get
			{
				object o = ViewState["WindowWidth"];

				if( null != o )
					return (Unit)o;

				return Unit.Empty;
			}
			set
			{
				ViewState["WindowWidth"] = value;
			}
		}

		public virtual string UserID
		{
			get
			{
				object s = ViewState["UserID"];

				if( null != s )
					return Convert.ToString(s);

				return "";
			}

			set
			{
				ViewState["UserID"] = value;
			}
		}

		public virtual string ChooseButtonText
		{
			get
			{
				object s = ViewState["ChooseButtonText"];

				if( null != s )
					return Convert.ToString(s);

				// When no text has been set, the localized text at index 5 of the
				// "DialogWindowBase" section is used, in the current LanguageID.
				return PellaLor.Enterprise.Web.Text.TextResourceBase.GetText( LanguageID, "DialogWindowBase", 5, DialogWindowBase.TEXT[5] );
			}

			set
			{
				ViewState["ChooseButtonText"] = value;
			}
		}

		public virtual string CancelButtonText
		{
			get
			{
				object s = ViewState["CancelButtonText"];

				if( null != s )
					return Convert.ToString(s);

				// Falls back to index 1 of the same resource section.
				return PellaLor.Enterprise.Web.Text.TextResourceBase.GetText( LanguageID, "DialogWindowBase", 1, DialogWindowBase.TEXT[1] );
			}

			set
			{
				ViewState["CancelButtonText"] = value;
			}
		}

		public override int LanguageID
		{
			get
			{
				object s = ViewState["LanguageID"];

				if( null != s )
					return Convert.ToInt32(s);

				// Uses the default language when no LanguageID has been set.
				return PellaLor.Enterprise.Web.Text.TextResourceBase.DEFAULT_LANGUAGE;
			}
			set
			{
				ViewState["LanguageID"] = value;
			}
		}

		public virtual string Title
		{
			get
			{
				object s = ViewState["Title"];
				if( s != null )
					return (string) s;
				return "";
			}

			set
			{
				ViewState["Title"] = value;
			}
		}

		public virtual bool OnlyShowScannedEmails
		{
			get
			{
				object s = ViewState["OnlyScanned"];
				if( s != null )
					return Convert.ToBoolean(s);
				return false;
			}
			set
			{
				ViewState["OnlyScanned"] = value;
			}
		}

		/// <summary>
		/// Builds a URL such as
		/// "~/&lt;handler&gt;?&lt;key&gt;=&lt;value&gt;&amp;title=A+B&amp;OnlyScanned=0&amp;btnchoosetxt=...&amp;btncanceltxt=...&amp;usergroupID=-1&amp;userid="
		/// and resolves it against the application root. Free-text values are URL-encoded, so
		/// spaces become '+'. The title parameter is left out when the title is empty.
		/// </summary>
		public override string GetDialogOpenScript()
		{
			DialogHandlerFactory.EnsureHandlerFactory();

			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			sb.Append( "~/" );
			sb.Append( DialogHandlerFactory.HandlerName );
			sb.Append( "?" );
			sb.Append( DialogHandlerFactory.HandlerNameKey );
			sb.Append( "=" );
			sb.Append( HandlerNameValue );

			if( Title != null && Title.Length > 0 )
			{
				sb.Append( "&title=" );
				sb.Append( HttpUtility.UrlEncode( Title ) );
			}

			sb.Append( "&OnlyScanned=" );
			sb.Append( OnlyShowScannedEmails?"1":"0" );
			sb.Append("&btnchoosetxt=");
			sb.Append( HttpUtility.UrlEncode( ChooseButtonText ) );
			sb.Append("&btncanceltxt=");
			sb.Append( HttpUtility.UrlEncode( CancelButtonText ) );

			sb.Append("&usergroupID=");
			sb.Append( UserGroupID );

			sb.Append("&userid=");
			sb.Append( HttpUtility.UrlEncode( UserID ));


			string url = ResolveUrl( sb.ToString() );

			NameValueCollection features = GetStandardFeatures();
			
			// The window size is fixed at 400 by 600 here; WindowHeight and WindowWidth are not
			// read.
			features["height"] = (400).ToString();
			features["innerHeight"] = (400).ToString();

			features["width"] = (600).ToString();
			features["innerWidth"] = (600).ToString();

			return GetDialogOpenScript( url, features );
		}
	}
}
