using System;
using System.Reflection;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using PellaLor.Enterprise.Web.Text;



namespace PellaLor.Enterprise.Web.Controls
{
	/// <summary>
	/// Base page for dialog type form pages. Use this to automatically create
	/// the html and body tags with the correct styling to open within a dialog
	/// window. Also acts as an interface to the dialog window that called it
	/// with GetDialogResults.
	/// </summary>
	public class DialogPage : SecurePage
	{
		protected const string scriptKey="PellaLor.Enterprise.Web.Controls.DialogPage";

		/// <summary>
		/// If the dialog that is open is to be returned to then it may want to cause
		/// a postback to refresh its data. Setting ShouldPostback to false will
		/// cause the return value to false, which indicates to the dialog called
		/// that a datarefresh is not required
		/// </summary>
		public virtual bool ShouldPostback
		{
			set
			{
				this.ViewState["ShouldPostback"]=value;
			}
			get
			{
				object o=this.ViewState["ShouldPostback"];

				// Unset means the opener is refreshed.
				if ( o==null )
					return true;
				else
					return (bool)o;
			}
		}


		protected NameValueCollection SecureQueryString
		{
			get
			{

				// Decrypted once per page instance, then cached.
				if (_secureQueryString==null) 
				{
					// decrypts the query string
					_secureQueryString=PellaLor.Common.Security.Cryptography.DecryptUrl(
						System.Web.HttpContext.Current.Request.QueryString);
				}
				return _secureQueryString;
			}
		}


		/// <summary>
		/// The language to use when GetText is called. This can be set in the
		/// QueryString with &langid=x. if it not available in the query string then
		/// a cookie called SFLanguageID is looked for and if present this is used
		/// otherwise DEFAULT_LANGUAGE is used
		/// </summary>
		public virtual int LanguageID
		{
			set
			{
				this.ViewState["LanguageID"]=value;
			}
			get
			{
				object o=this.ViewState["LanguageID"];

				// Lookup order is ViewState, then the decrypted "langid" query value, then the
				// SFLanguageID cookie, then DEFAULT_LANGUAGE. A found value is saved to ViewState
				// so postbacks keep it without the query string or cookie.
				if ( o==null ) {
					// try the query string. Note that this is encrypted. This used to be unencrypted
					// so LanguageID will not be in a query string it will be in a secure query string
					// which is stored in the SecureQueryString property
					o=SecureQueryString["langid"];
				
					if ( o!=null ) {
						// If it has been found then the value is used until one of the set properties
						// above are called
						LanguageID=Convert.ToInt32(o);
						return Convert.ToInt32(o);
					}

					// there is a cookie called SFLanguageID
					System.Web.HttpCookie cookie=System.Web.HttpContext.Current.Request.Cookies["SFLanguageID"];
					o=cookie!=null ? cookie.Value : null;

					if ( o!=null ) {
						LanguageID=Convert.ToInt32(o);
						return Convert.ToInt32(o);
					}
				}
				else {
					return Convert.ToInt32(o);
				}

				// it has not been set so use the default
				return TextResourceBase.DEFAULT_LANGUAGE;
			}
		}

		/// <summary>
		/// Title of the dialog page. This should be set at the beginning of each page.
		/// Otherwise it can be set the in query string with &title=x. It will only be looked 
		/// for if this has not been set.
		/// </summary>
		public string Title
		{
			set
			{
				this.ViewState["Title"]=value;
			}
			get
			{
				object o=this.ViewState["Title"];

				if ( o==null ) {
					// try the query string also
					o=SecureQueryString["title"];

					if ( o!=null ) {
						Title=Convert.ToString(o);
						return Convert.ToString(o);
					}
				}
				else {
					return Convert.ToString(o);
				}

				// Nothing found returns an empty string, not null, and is not saved, so the query
				// string is read again on the next call.
				return "";
			}
		}

		/// <summary>
		/// Heading of the page. If this is not set then this will return Title which
		/// will either be the set value of Title or the Title query string variable value.
		/// Otherwise if set in the query string then that value is returned and the value
		/// set as a parameter for future calls just as in Title. Otherwise the Title value 
		/// is returned :-)
		/// </summary>
		public string Header
		{
			set
			{
				this.ViewState["Header"]=value;
			}
			get
			{
				object o=this.ViewState["Header"];

				// The fallback to Title is not saved as Header, so a later Title change also
				// changes Header.
				if ( o==null ) {
					// try the query string also
					o=SecureQueryString["header"];

					if ( o!=null ) {
						Header=Convert.ToString(o);
						return Convert.ToString(o);
					}
					else
						// try the page Title itself
						return Title;
				}
				else {
					return Convert.ToString(o);
				}
			}
		}

		protected System.Web.UI.HtmlControls.HtmlForm _theForm=null;

		protected NameValueCollection _secureQueryString=null;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// The app setting only needs to exist, since its value is not read. Text is loaded on
			// the first request only.
			if (!Page.IsPostBack && System.Configuration.ConfigurationSettings.AppSettings["GetLanguageText"]!=null) 
			{
				GetLanguageText();
			}

			// Derived pages put their load logic in SFPage_Load.
			SFPage_Load(sender,e);
		}

		protected virtual void SFPage_Load(object sender, System.EventArgs e)
		{
		}


		/// <summary>
		/// A derived class overrides this to add the necessary txtXXX = GetText(... calls
		/// </summary>
		protected virtual void GetLanguageText()
		{
		}

		protected void GetLanguageText(string[] TEXT, string TEXT_SECTION)
		{
			int textCount=TEXT.Length;
			for (int i=0;i<textCount;i++) {
				// The array index is the text number within the section, and null entries are
				// skipped.
				if ( TEXT[i]!=null ) TextResourceBase.GetText(LanguageID,TEXT_SECTION,i,TEXT[i]);
			}
		}

        protected virtual void InitializeComponent()
        {
		    Controls.Add(new LiteralControl("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01//EN\" \"http://www.w3.org/TR/html4/strict.dtd\">\n"));
		    Controls.Add(new LiteralControl("<html><head>"));

		    /*
		    * title is a string with the friendly name of the page
		    */
		    string title=Title;
		    if (title!=null && title.Length!=0) {
			    LiteralControl titleCtrl=new LiteralControl("<title>"+HttpUtility.HtmlEncode(title)+"</title>");
			    Controls.Add(titleCtrl);
		    }

		    /*
		     * header is a string with the heading of the page
		    */
		    string header=Header;
            string version = "ver=" + Assembly.GetExecutingAssembly().GetName().Version.ToString(4).Replace(".", "");
            Controls.Add(new LiteralControl("<link rel=\"stylesheet\" type=\"text/css\" href=\"CSS/XPClassic.css?" + version + "\"></link>"));
		    Controls.Add(new LiteralControl("<link rel=\"SHORTCUT ICON\" href=\"favicon.ico\"></link>"));
            Controls.Add(new LiteralControl("<script language=\"javascript\" type=\"text/javascript\" src=\"JS/sem.js?" + version + "\"></script>"));
		    Controls.Add(new LiteralControl("</head>"));
		    Controls.Add(new LiteralControl("<body topmargin=\"4\" bottommargin=\"4\" marginheight=\"4\" leftmargin=\"4\" rightmargin=\"4\" marginwidth=\"4\" bgcolor=\"#ffffff\" background=\"images/bodybackground.jpg\">"));
	
            if ( SecurePage.IsFormsLogin && Page.Request.IsAuthenticated ) {
			    Controls.Add(new LiteralControl("<script language=\"javascript\">setTimeout('window.close();',"+SecurePage.LOGINTIMEOUT_MILLISECONDS+");</script>"));
		    }

		    Controls.Add(new LiteralControl("<TABLE cellSpacing=\"0\" cellPadding=\"0\" width=\"95%\" border=\"0\" align=\"center\"><TR><TD vAlign=\"top\" bgColor=\"#ffffff\"><IMG src=\"images/workspacelefttopcorner.gif\" align=\"right\" border=\"0\"></TD><TD vAlign=\"top\" align=\"left\" width=\"100%\" bgColor=\"#ffffff\">"));
		    _theForm=new System.Web.UI.HtmlControls.HtmlForm();
		    _theForm.ID="_theForm";
		    Controls.Add(_theForm);

		    if (header!=null && header.Length!=0) {
			    _theForm.Controls.Add(new LiteralControl("<span class=\"WorkSpaceHeaderTxt\">"+HttpUtility.HtmlEncode(header)+"</span><br><br>"));
		    }

		    Controls.Add(new LiteralControl("</TD><TD vAlign=\"top\" bgColor=\"#ffffff\"><IMG src=\"images/workspacerighttopcorner.gif\" align=\"left\" border=\"0\"></TD></TR><TR><TD vAlign=\"top\" bgColor=\"#ffffff\"><IMG src=\"images/workspaceleftbottomcorner.gif\" align=\"right\" border=\"0\"></TD><TD vAlign=\"top\" bgColor=\"#ffffff\"><IMG src=\"images/tdot.gif\" align=\"right\" border=\"0\"></TD><TD vAlign=\"top\" bgColor=\"#ffffff\"><IMG src=\"images/workspacerightbottomcorner.gif\" align=\"right\" border=\"0\"></TD></TR></table>"));
		    Controls.Add(new LiteralControl("</body></html>"));

        }
		

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			// Runs after the base pre-render so ShouldPostback changes made in event handlers
			// reach the script.
			RegisterScript();
		}

		protected virtual void RegisterScript()
		{
			// works with pre Html 4.0 browsers
			Page.RegisterClientScriptBlock(scriptKey,
				"<script language='javascript' type='text/javascript' >\r\n"+
				"<!--\r\n"+
				"function PellaLor_DialogWindow_Close(results) {\r\n" +
				"\tif( PellaLor_DialogWindow_DoPostBack() )\r\n" +
				"\t{\r\n" +
				"\t\tif ( window.opener != null && typeof( window.opener.PellaLor_DialogWindow_DoDialogPostBack) != 'undefined' ) {\r\n" +
				"\t\t\twindow.opener.PellaLor_DialogWindow_DoDialogPostBack(results);\r\n" +
				"\t\t} else {\r\n" +
				"\t\t\twindow.alert('The page that this dialog belonged to is no longer available. The results may not be what was expected');\r\n" +
				"\t\t}\r\n" +
				"\t}\r\n" +
				"\twindow.close();\r\n" +
				"}\r\n\r\n" +
				"var PellaLor_DialogWindow_DoPostBack_State = "+
				(ShouldPostback?"true;":"false;")+
				";\r\n" +
				"function PellaLor_DialogWindow_DoPostBack() {\r\n" +
				"\treturn PellaLor_DialogWindow_DoPostBack_State;\r\n"+
				"}\r\n\r\n" +
				"function PellaLor_DialogWindow_SetDoPostBack_State(newState)\r\n" +
				"{\r\n" +
				"\tPellaLor_DialogWindow_DoPostBack_State=newState;\r\n" +
				"\tif ( window.opener != null && typeof( window.opener.PellaLor_DialogWindow_DoDialogPostBack) != 'undefined' ) {\r\n" +
				"\t\twindow.opener.PellaLor_DialogWindow_SetDoPostBack_State(newState);\r\n" +
				"\t}\r\n" +
				"}\r\n" +
				"PellaLor_DialogWindow_SetDoPostBack_State("+(ShouldPostback?"true":"false")+");\r\n"+
				"// -->\r\n"+
				"</script>"
				);
		}

		public virtual string GetDialogCloseScript(string results)
		{
			// JavaScriptStringEncode escapes quotes and line breaks so the results fit the
			// single-quoted literal. A null results arrives as an empty string, unlike the
			// parameterless overload which passes null.
			return "PellaLor_DialogWindow_Close('"+HttpUtility.JavaScriptStringEncode(results)+"');";
		}
		public virtual string GetDialogCloseScript()
		{
			return "PellaLor_DialogWindow_Close(null);";
		}

		/// <summary>
		/// Closes the dialog window and passes the results back to the calling window. The calling
		/// window must support a PellaLor_DialogWindow_DoDialogPostBack(results) function that
		/// takes a string of results.
		/// </summary>
		/// <param name="results"></param>
		public void Close(string results)
		{
			string script=GetDialogCloseScript(results);

			// Every Close overload registers under the same key, and ASP.NET keeps only the first
			// startup script per key, so only the first Close call in a request takes effect.
			Page.RegisterStartupScript( scriptKey,
				"<script language='javascript' type='text/javascript' >\r\n"+
				"<!--\r\n"+
				script+"\r\n"+
				"// -->\r\n"+
				"</script>");

		}

		/// <summary>
		/// Closes the current dialog window.
		/// </summary>
		public void Close()
		{
			Page.RegisterStartupScript( scriptKey,
				"<script language='javascript' type='text/javascript' >\r\n"+
				"<!--\r\n"+
				GetDialogCloseScript()+"\r\n"+
				"// -->\r\n"+
				"</script>");
		}

		/// <summary>
		/// Closes the current dialog window but also overrides the ShouldPostback state. If
		/// doPostBack is true then the dialog will cause a postback of the calling page.
		/// </summary>
		/// <param name="doPostBack"></param>
		public void Close(bool doPostBack) {
			// Sets the state before closing so both this window and the opener use doPostBack
			// instead of ShouldPostback.
			Page.RegisterStartupScript( scriptKey,
				"<script language='javascript' type='text/javascript' >\r\n"+
				"<!--\r\n"+
				"PellaLor_DialogWindow_SetDoPostBack_State("+(doPostBack?"true":"false")+");"+
				GetDialogCloseScript()+"\r\n"+
				"// -->\r\n"+
				"</script>");
		}
	}
}
