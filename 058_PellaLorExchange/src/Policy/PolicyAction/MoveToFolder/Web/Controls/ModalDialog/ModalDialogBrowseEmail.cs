/*
 * Shows one stored mail message in a modal dialog with three tabbed views: a cleaned HTML body, an
 * HTML-encoded plain-text body and the header block. The dialog closes with an unlock or delete
 * result string, or with no result on cancel. Callers set HtmlBody, PlainBody and Header. Each
 * setter formats its value once and keeps the result in view state, so it persists across
 * postbacks. BuildPage wraps each stored string in a fixed-size scrolling div, SetSelectedTabIndex
 * shows only the div for the chosen tab, and OnPreRender adds a jQuery script that widens the
 * visible body div to fit its table.
 */
using System;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using System.Text.RegularExpressions;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Datatypes;

namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Web.Controls.ModalDialog
{
	/// <summary>
	/// The base ModalDialog supplies LanguageID, Title, RightBottomCell and the Close overloads
	/// used below.
	/// </summary>
	sealed class ModalDialogBrowseEmail : global::PellaLor.Common.Web.Controls.ModalDialog
	{
		internal ModalDialogBrowseEmail()
		{
			// The outer dialog is 600 by 450 pixels, and the content divs built later are 570 by
			// 320, which is 30 and 130 pixels smaller.
			this.Width = global::System.Web.UI.WebControls.Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
			this.Height = global::System.Web.UI.WebControls.Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
		}

		#region Properties
		/// <summary>
		/// When no HTML has been stored, the getter returns PlainBody, so the HTML tab still shows
		/// the plain text. The setter stores the output of FormatHtmlBody, not the raw value.
		/// </summary>
		internal string HtmlBody
		{
			get
			{
				object viewState = this.ViewState[VIEWSTATE_KEY_HTMLBODY];				
				return viewState == null ? this.PlainBody : System.Convert.ToString(viewState);
			}
			set
			{ this.ViewState[VIEWSTATE_KEY_HTMLBODY] = this.FormatHtmlBody(value); }
		}

		/// <summary>
		/// Stores the encoded output of FormatPlainBody and reads as null if it was never set.
		/// </summary>
		internal string PlainBody
		{
			get
			{
				object viewState = this.ViewState[VIEWSTATE_KEY_PLAINBODY];
				return viewState == null ? null : System.Convert.ToString(viewState);
			}
			set
			{ this.ViewState[VIEWSTATE_KEY_PLAINBODY] = this.FormatPlainBody(value); }
		}

		/// <summary>
		/// Stores only the part of the value that FormatHeader keeps, which is the text before the
		/// first blank line.
		/// </summary>
		internal string Header
		{
			get
			{
				object viewState = this.ViewState[VIEWSTATE_KEY_HEADER];
				return viewState == null ? null : System.Convert.ToString(viewState);
			}
			set
			{ this.ViewState[VIEWSTATE_KEY_HEADER] = this.FormatHeader(value); }
		}

		/// <summary>
		/// Stored unformatted; the "as string" cast yields null when nothing was set.
		/// </summary>
		internal String UniqueMailIdentifier
		{
			get { return this.ViewState[VIEWSTATE_JEY_UNIQUEMAILID] as string; }
			set { this.ViewState[VIEWSTATE_JEY_UNIQUEMAILID] = value; }
		}
		#endregion

		#region Protected methods
		protected override void CreateChildControls()
		{
			// Title is set before the base call because BuildPage writes this.Title into the
			// header row.
			this.Title = MoveToFolderPolicyActionTextResource.GetText(base.LanguageID, ResourceID.Common.PolicyActionName) + " :: " + MoveToFolderPolicyActionTextResource.GetText(base.LanguageID, ResourceID.Common.MsgBrowseEmail);
			base.CreateChildControls();
		}

		/// <summary>
		/// HtmlBody, PlainBody and Header are copied into literal controls at this point, so they
		/// must be set before the child controls are built. A value changed afterwards does not
		/// appear in the markup already built.
		/// </summary>
		protected override void BuildPage()
		{
			#region Create Controls
			this._tabCtrl = new TabCtrl();
			this._tabCtrl.ID = "_tabCtrl";
			this._tabCtrl.AddTab(MoveToFolderPolicyActionTextResource.GetText(base.LanguageID, ResourceID.Common.LblViewAsHTML));
			this._tabCtrl.AddTab(MoveToFolderPolicyActionTextResource.GetText(base.LanguageID, ResourceID.Common.LblViewAsPlainText));
			this._tabCtrl.AddTab(MoveToFolderPolicyActionTextResource.GetText(base.LanguageID, ResourceID.Common.LblFullHeader));
			// The tabs are added in the same order as the tab id constants 0, 1 and 2, which
			// SetSelectedTabIndex compares against.
			this._tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(this._tabCtrl_Click);

			this._btnUnlockMail = new ExImageButton();
			this._btnUnlockMail.ID = "_btnUnlockMail";
			this._btnUnlockMail.Text = MoveToFolderPolicyActionTextResource.GetText(base.LanguageID, ResourceID.Common.BtnUnlockMail);
			this._btnUnlockMail.Click += new global::System.EventHandler(this._btnUnlockMail_Click);

			this._btnDeleteMail = new ExImageButton();
			this._btnDeleteMail.ID = "_btnDeleteMail";
			this._btnDeleteMail.Text = MoveToFolderPolicyActionTextResource.GetText(base.LanguageID, ResourceID.Common.BtnDeleteMail);
			this._btnDeleteMail.Click += new global::System.EventHandler(this._btnDeleteMail_Click);

			this._btnCancel = new ExImageButton();
			this._btnCancel.ID = "_btnCancel";
			this._btnCancel.Text = CommonPhrases.GetText(base.LanguageID, ResourceID.Common.Cancel);
			this._btnCancel.Click += new global::System.EventHandler(this._btnCancel_Click);

			this._plcHtmlView = new System.Web.UI.Control();
			this._plcHtmlView.ID = "_plcHtmlView";
			// The HTML body goes into the literal unencoded, as FormatHtmlBody produced it.
			// OnPreRender resizes this div through its id divMoveToFolderEmailInfoHtml.
			this._plcHtmlView.Controls.Add(new global::System.Web.UI.LiteralControl(string.Concat("<div style=\"overflow:auto;height:", CONTENT_HEIGHT_IN_PIXELS, "px;width:", CONTENT_WIDTH_IN_PIXELS, "px;\" id=\"divMoveToFolderEmailInfoHtml\">", this.HtmlBody, "</div>")));

			this._plcPlainView = new System.Web.UI.Control();
			this._plcPlainView.ID = "_plcPlainView";
			// PlainBody is already HTML-encoded with <br/> line breaks, so it is concatenated as
			// is.
			this._plcPlainView.Controls.Add(new global::System.Web.UI.LiteralControl(string.Concat("<div style=\"width:", CONTENT_WIDTH_IN_PIXELS, "px;height:", CONTENT_HEIGHT_IN_PIXELS, "px;overflow:auto;\" id=\"divMoveToFolderEmailInfoPlain\">", this.PlainBody, "</div>")));

			this._plcFullHeader = new System.Web.UI.Control();
			this._plcFullHeader.ID = "_plcFullHeader";
			// The header div has no id, so the resize script never targets it.
			this._plcFullHeader.Controls.Add(new global::System.Web.UI.LiteralControl(string.Concat("<div style=\"width:", CONTENT_WIDTH_IN_PIXELS, "px;height:", CONTENT_HEIGHT_IN_PIXELS, "px;overflow:auto;\">", this.Header, "</div>")));
			#endregion

			#region Add Controls in base control
			// This outer table holds the title, tab strip, separator and message rows, and the
			// last literal added in this method closes it.
			this.Controls.Add(new global::System.Web.UI.LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"width:100%;border-width:0px;padding:0px 4px;\">"));
			
			//Title
			this.Controls.Add(new global::System.Web.UI.LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding-bottom:4px;\">" + this.Title + "</td></tr><tr><td>"));
			
			//Tab
			this.Controls.Add(this._tabCtrl);
			this.Controls.Add(new global::System.Web.UI.LiteralControl("</td></tr><tr><td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));
			
			//Mail details
			this.Controls.Add(new global::System.Web.UI.LiteralControl("<tr><td>"));
			// The client script reads the width of this table through its id
			// tblQuarantinedEmailInfo.
			this.Controls.Add(new global::System.Web.UI.LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\" id=\"tblQuarantinedEmailInfo\" ><tr><td>"));
			// All three panels are always added, and their Visible flags from SetSelectedTabIndex
			// decide which one renders.
			this.Controls.Add(this._plcHtmlView);
			this.Controls.Add(this._plcPlainView);
			this.Controls.Add(this._plcFullHeader);
			this.Controls.Add(new global::System.Web.UI.LiteralControl("</td></tr></table>"));
			this.Controls.Add(new global::System.Web.UI.LiteralControl("</td></tr>"));

			//Buttons
			this.RightBottomCell.Controls.Add(this._btnUnlockMail);
			// Non-breaking spaces separate the three buttons in the bottom cell.
			this.RightBottomCell.Controls.Add(new global::System.Web.UI.LiteralControl("&nbsp;"));
			this.RightBottomCell.Controls.Add(this._btnDeleteMail);
			this.RightBottomCell.Controls.Add(new global::System.Web.UI.LiteralControl("&nbsp;"));
			this.RightBottomCell.Controls.Add(this._btnCancel);
			
			this.Controls.Add(new global::System.Web.UI.LiteralControl("</table>"));
			#endregion
		}
		protected override void OnPreRender(System.EventArgs e)
		{
			base.OnPreRender (e);

			// A script is registered only for the two body tabs, and both use the key
			// "MoveToFolderEmailInfo". The script sets the div width to the table width minus 18,
			// so a 580-pixel table gives a 562-pixel div. The header tab gets no script.
			switch (_tabCtrl.SelectedIndex)
			{
				case TabIDViewAsHtml:
					ASPNetHelper.RegisterClientScriptBlock(this.Page, "MoveToFolderEmailInfo", "<script type=\"text/javascript\">\n<!--\njQuery(document).ready(function(){jQuery('#divMoveToFolderEmailInfoHtml').width(jQuery('#tblQuarantinedEmailInfo').width()-18);});\n// -->\n</script>", ASPNetHelper.RegisterClientScriptHint.JQuery);
					break;
				case TabIDViewAsPlainText:
					ASPNetHelper.RegisterClientScriptBlock(this.Page, "MoveToFolderEmailInfo", "<script type=\"text/javascript\">\n<!--\njQuery(document).ready(function(){jQuery('#divMoveToFolderEmailInfoPlain').width(jQuery('#tblQuarantinedEmailInfo').width()-18);});\n// -->\n</script>", ASPNetHelper.RegisterClientScriptHint.JQuery);
					break;
				default:
					break;
			}
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Convert.ToInt32 throws FormatException if the tab id is not numeric.
		/// </summary>
		private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
		{ this.SetSelectedTabIndex(System.Convert.ToInt32(e.TabID)); }

		/// <summary>
		/// Keeps the tab selection and panel visibility in step. An index outside 0 to 2 hides all
		/// three panels. This method reads fields that BuildPage creates, so it must run after
		/// BuildPage.
		/// </summary>
		private void SetSelectedTabIndex(int index)
		{
			this._tabCtrl.SelectedIndex = index;
			this._plcHtmlView.Visible = (index == TabIDViewAsHtml);
			this._plcPlainView.Visible = (index == TabIDViewAsPlainText);
			this._plcFullHeader.Visible = (index == TabIDFullHeader);
		}

		/// <summary>
		/// Encodes the value through FormatPlainBody, then cuts it at the first
		/// "&lt;br/&gt;&lt;br/&gt;". For example, "To: a\r\n\r\nHello" becomes "To:
		/// a&lt;br/&gt;&lt;br/&gt;Hello" and then "To: a". With no blank line, the whole encoded
		/// text is kept. A null value gives the localized connection error message.
		/// </summary>
		private string FormatHeader(string content)
		{
			if (content != null)
			{
				content = this.FormatPlainBody(content);
				int emailStartIndex = content.IndexOf("<br/><br/>");

				return emailStartIndex == -1 ? content : content.Substring(0, emailStartIndex);
			}
			else
			{ return MoveToFolderPolicyActionTextResource.GetText(base.LanguageID, ResourceID.Common.MsgProxyErrWhenConnectingWithService); }
		}

		/// <summary>
		/// Encoding runs first, so the &lt;br/&gt; tags inserted afterwards are not escaped. Trace
		/// for "a\r\nb": it becomes "a\r\rb", then "a\rb", then "a&lt;br/&gt;b". Tabs become single
		/// spaces.
		/// </summary>
		private string FormatPlainBody(string content)
		{
			if (content != null)
			{
				// 1) Replace \n with \r, then replace \r\r with \r
				// Outlook/OE will send plain text as \r\n or \n\n as newline and onetime -- \n
				// Replace \n with \r so that when other users send mail from another MUA via MAPI, there will be no consecutive newlines.
				// After replacement, 
				// substitute \r\r with \r to eliminate consecutive CR, which can be the format e\r\n produces after previous replacement.
				// 2) Replace \r with <br/>

				// HTML encode needed here for xss issue fixed: KAV-14
				return HttpUtility.HtmlEncode(content).Replace("\n", "\r").Replace("\r\r", "\r").Replace("\r", "<br/>").Replace("\t", " ");
			}
			else
			{ return MoveToFolderPolicyActionTextResource.GetText(base.LanguageID, ResourceID.Common.MsgProxyErrWhenConnectingWithService); }
		}

		/// <summary>
		/// Removes document wrappers and listed active content, renames event attributes, and
		/// points every src and background at an embedded image. Any exception falls back to
		/// plain-text formatting of the original content.
		/// </summary>
		private string FormatHtmlBody(string content)
		{
			if (content != null)
			{
				try
				{
					// The line breaks removed here matter later: without RegexOptions.Singleline,
					// "." does not match \n, so the lazy ".*?" patterns can span the message only
					// once it is on one line.
					string tm = content;
					//Remove \r\n
					tm = Functions.Replace(tm, new PellaLor.Common.Datatypes.IPair<String, String>[] {
						new Pair<String, String>("\r", String.Empty),
						new Pair<String, String>("\n", String.Empty),
						new Pair<String, String>("\t", " ")
					});

					//Clean up multiple spaces
					tm = Regex.Replace(tm, "( )+", " ");
					
					//Remove DOCTYPE
					tm = Regex.Replace(tm, "<!( )*DOCTYPE([^>])*>", String.Empty, RegexOptions.Compiled | RegexOptions.IgnoreCase);

					//Clean up head
					tm = Regex.Replace(tm, "<( )*head([^>])*>", "<head>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
					// Closing tags such as "< / head >" are rewritten to the single spelling
					// "</head>" so that the removal pattern on the next line matches them.
					tm = Regex.Replace(tm, "(<( )*(/)( )*head( )*>)", "</head>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
					tm = Regex.Replace(tm, "<head>.*?</head>", String.Empty, RegexOptions.Compiled | RegexOptions.IgnoreCase);

					//Clean up body
					tm = Regex.Replace(tm, "<( )*body([^>])*>", String.Empty, RegexOptions.Compiled | RegexOptions.IgnoreCase);
					tm = Regex.Replace(tm, "(<( )*(/)( )*body( )*>)", String.Empty, RegexOptions.Compiled | RegexOptions.IgnoreCase);

					//Clean up html
					tm = Regex.Replace(tm, "<( )*html([^>])*>", String.Empty, RegexOptions.Compiled | RegexOptions.IgnoreCase);
					tm = Regex.Replace(tm, "(<( )*(/)( )*html( )*>)", String.Empty, RegexOptions.Compiled | RegexOptions.IgnoreCase);

					//Remove Script
					tm = Regex.Replace(tm, "<( )*script([^>])*>", "<script>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
					tm = Regex.Replace(tm, "(<( )*(/)( )*script( )*>)", "</script>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
					// Opening tags were first reduced to a bare "<script>", so the lazy match
					// removes each block up to its nearest closing tag.
					tm = Regex.Replace(tm, "(<script>).*?(</script>)", String.Empty, RegexOptions.Compiled | RegexOptions.IgnoreCase);

					//Remove comments
					tm = Regex.Replace(tm, "<!--.*?-->", String.Empty, RegexOptions.Compiled | RegexOptions.IgnoreCase);

					//Remove anchors
					tm = Regex.Replace(tm, "(<( )*a.*?>)", String.Empty, RegexOptions.Compiled | RegexOptions.IgnoreCase);
					// Only the anchor tags are removed; the text between them stays.
					tm = Regex.Replace(tm, "(<( )*(/)( )*a( )*>)", String.Empty, RegexOptions.Compiled | RegexOptions.IgnoreCase);

					//Remove objects
					tm = Regex.Replace(tm, "<( )*object([^>])*>", "<object>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
					tm = Regex.Replace(tm, "(<( )*(/)( )*object( )*>)", "</object>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
					// Object blocks follow the same normalize-then-remove steps used for scripts.
					tm = Regex.Replace(tm, "(<object>).*?(</object>)", String.Empty, RegexOptions.Compiled | RegexOptions.IgnoreCase);

					//Remove style blocks and remaining active tags
					tm = Regex.Replace(tm, @"<\s*style[^>]*>.*?<\s*/\s*style\s*>", String.Empty, RegexOptions.IgnoreCase);
					// The loop repeats until a pass changes nothing. For example,
					// "<scr<script>ipt>" becomes "<script>" after one pass and is removed on the
					// next.
					string previous;
					do
					{
						previous = tm;
						tm = Regex.Replace(tm, @"<\s*/?\s*(script|iframe|frame|frameset|object|embed|applet|form|meta|base|link|style|svg|math|area|map)\b[^>]*>", String.Empty, RegexOptions.IgnoreCase);
					}
					while (tm != previous);

					//Disable event handler attributes and script urls
					tm = Regex.Replace(tm, @"(?<=[\s/""'])on\w+\s*=", "data-$0", RegexOptions.IgnoreCase);
					// For example, "javascript :" becomes "javascript-" and "vbscript:" becomes
					// "vbscript-".
					tm = Regex.Replace(tm, @"(java|vb)script\s*:", "${1}script-", RegexOptions.IgnoreCase);

					// All image references are redirected to this URL of an embedded GIF served
					// through the resource handler.
					string url = ResourceExtractionHttpHandler.BuildResourceUrl(this, "PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Resources.Images.Web.SecurityInformation.gif", "image/gif");

					// Matches are taken from the string as it was before the loop. string.Replace
					// then replaces every occurrence of each quoted value, including the same text
					// elsewhere in the message.
					Regex renderHidden = new Regex("<[^>]*src=['\"](?<Src>[^'\"]*)['\"]", RegexOptions.Compiled | RegexOptions.IgnoreCase);
					foreach (Match match in renderHidden.Matches(tm))
					{
						if (match.Groups["Src"].Value.Length > 0)
						{ tm = tm.Replace(match.Groups["Src"].Value, url); }
					}

					// Runs after the src pass, so background values already equal to the URL are
					// simply replaced with themselves.
					renderHidden = new Regex("<[^>]*background=['\"](?<Src>[^'\"]*)['\"]", RegexOptions.Compiled | RegexOptions.IgnoreCase);
					foreach (Match match in renderHidden.Matches(tm))
					{
						if (match.Groups["Src"].Value.Length > 0)
						{ tm = tm.Replace(match.Groups["Src"].Value, url); }
					}

					return tm;
				}
				catch
				{ return this.FormatPlainBody(content); }
			}
			else
			{ return MoveToFolderPolicyActionTextResource.GetText(base.LanguageID, ResourceID.Common.MsgProxyErrWhenConnectingWithService); }
		}

		#endregion

		#region Event handling
		/// <summary>
		/// Cancel closes the dialog with no result string, unlike the two buttons below.
		/// </summary>
		private void _btnCancel_Click(object sender, global::System.EventArgs e)
		{
			base.Close();
		}

		private void _btnDeleteMail_Click(object sender, global::System.EventArgs e)
		{
			// Callers can compare the result with RESULT_DELETEMAIL or RESULT_UNLOCKMAIL.
			base.Close(RESULT_DELETEMAIL);
		}

		private void _btnUnlockMail_Click(object sender, global::System.EventArgs e)
		{
			base.Close(RESULT_UNLOCKMAIL);
		}

		/// <summary>
		/// During the window initialization, set the default view.
		/// </summary>
		protected override void OnInitializeDialog()
		{ this.SetSelectedTabIndex(TabIDViewAsHtml); }

		#endregion

		#region Private members
		/// <summary>
		/// The dialog size constants are used in the constructor, and the content size constants
		/// are used in each div's inline style.
		/// </summary>
		private const int DEFAULT_WIDTH_IN_PIXELS = 600;
		private const int DEFAULT_HEIGHT_IN_PIXELS = 450;
		private const int CONTENT_WIDTH_IN_PIXELS = 570;
		private const int CONTENT_HEIGHT_IN_PIXELS = 320;

		internal const string RESULT_DELETEMAIL = "DELETE";
		internal const string RESULT_UNLOCKMAIL = "UNLOCK";
		/// <summary>
		/// The tab id constants must follow the order in which BuildPage adds the tabs.
		/// </summary>
		private const int TabIDViewAsHtml = 0;
		private const int TabIDViewAsPlainText = 1;
		private const int TabIDFullHeader = 2;

		/// <summary>
		/// These keys must stay distinct within this control's view state, or one property would
		/// overwrite another.
		/// </summary>
		private const string VIEWSTATE_KEY_HTMLBODY = "H";
		private const string VIEWSTATE_KEY_PLAINBODY = "P";
		private const string VIEWSTATE_KEY_HEADER = "HE";
		private const string VIEWSTATE_JEY_UNIQUEMAILID = "UM";

		/// <summary>
		/// These fields are created in BuildPage and are dereferenced by SetSelectedTabIndex and
		/// OnPreRender without null checks.
		/// </summary>
		private ExImageButton _btnUnlockMail;
		private ExImageButton _btnDeleteMail;
		private ExImageButton _btnCancel;
		private TabCtrl _tabCtrl;
		private global::System.Web.UI.Control _plcHtmlView;
		private global::System.Web.UI.Control _plcPlainView;
		private global::System.Web.UI.Control _plcFullHeader;
		#endregion
	}
}
