/*
 * Shows a blocked email as four tabbed views: HTML reduced by regex stripping, encoded plain text,
 * header fields starting with x-sem-, and the encoded top header block. On the first request the
 * header, text and HTML parts are fetched once by href from the admin interface and stored in view
 * state. Every request then reformats them from there. Load builds the unblock button, the tab
 * control and four hidden placeholders, and pre-render shows the one matching the selected tab.
 * The unblock button sends an unblock client message for the href and registers a script that
 * closes the dialog after a delay.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Runtime.Remoting;
using System.ServiceProcess;
using PellaLor.Enterprise.Web.Controls;
using PellaLor.Enterprise.Web.Text;
using PellaLor.Enterprise.Tools;

namespace PellaLor.Enterprise.Administration.Controls
{
	public class DialogViewEmailPage : DialogSecurePage
	{
		#region Constants
		/// <summary>
		/// Section name under which this page's texts are looked up; each lookup passes an index
		/// together with the same index in TEXT as its fallback.
		/// </summary>
		private const string	TEXT_SECTION				= "DialogViewEmailPage";

		private const string	JS_UnblockMessageName = "JSUnblockMessage";
		/// <summary>
		/// Startup script template. The doubled braces survive string.Format, and {0} sits inside a
		/// double-quoted setTimeout string, so the inserted close script must not contain double
		/// quotes. 250 ms after load it shows the wait indicator, then runs the close script 10 s
		/// later.
		/// </summary>
		private const string	JS_UnblockMessage = @"<script language=""javascript"">function UnblockMessage(){{toggleWait(true, 'Processing message');setTimeout(""{0}"", 10000);}}
setTimeout('UnblockMessage()',250);</script>";
		#endregion

		#region Protected Properties
		/// <summary>
		/// Raw plain-text part as fetched, kept in view state so postbacks reuse it without
		/// fetching again; a stored value that is not a string reads back as null.
		/// </summary>
		protected string TextBody
		{
			get 
			{
				Object obj = ViewState["TextBody"];
				return ( ( obj == null ) ? null : (obj as string));
			}
			set 
			{
				ViewState["TextBody"] = value;
			}
		}
		/// <summary>
		/// Raw HTML part, unformatted; FormatHtmlBody is applied again on every request.
		/// </summary>
		protected string HtmlBody
		{
			get 
			{
				Object obj = ViewState["HtmlBody"];
				return ( ( obj == null ) ? null : (obj as string));
			}
			set 
			{
				ViewState["HtmlBody"] = value;
			}
		}

		/// <summary>
		/// Raw header block, stored under its own view state key.
		/// </summary>
		protected string HeaderInfo
		{
			get 
			{
				Object obj = ViewState["EmailHeaderInfo"];
				return ( ( obj == null ) ? null : (obj as string));
			}
			set 
			{
				ViewState["EmailHeaderInfo"] = value;
			}
		}
		#endregion		

		#region Control Texts
		/// <summary>
		/// Gets the text of the labels and hints
		/// </summary>
		protected override void GetLanguageText()
		{
			base.GetLanguageText(TEXT, TEXT_SECTION);
		}
		#endregion

		protected override void SetPageAdministrationState(bool adminAllowed)
		{
			// handle exceptional case of the button not being visible as message
			//  was already unblocked first..that is irrelevant for
			//  effective rights for said admin, but will be handled 
			//  in the message state part
			if ((null != _btnUnblock) && _btnUnblock.Enabled)
			{
				// This only ever lowers the state: a button that is already disabled stays
				// disabled even when admin rights are granted.
				_btnUnblock.Enabled = adminAllowed;
			}
		}

		/// <summary>
		/// Encodes the header as for the text body and returns only the part before the first blank
		/// line. Example: "A: 1\r\nB: 2\r\n\r\nbody" becomes "A: 1&lt;br/&gt;B:
		/// 2&lt;br/&gt;&lt;br/&gt;body", so the result is "A: 1&lt;br/&gt;B: 2".
		/// </summary>
		protected string FormatHeader(string contents) 
		{
			contents = FormatTextBody(contents);

			int separation = contents.IndexOf( "<br/><br/>");

			if ( separation != -1 )
				return contents.Substring(0, separation);

			return contents;
		}

		protected string FormatTextBody(string contents) 
		{
			// Encoding first means markup in the message shows as text, and the <br/> tags added
			// below are the only markup in the result.
			contents = HttpUtility.HtmlEncode(contents);

			// Turns every line ending into single \r markers: \r\n becomes \r\r and is collapsed,
			// so "a\r\nb" ends as "a<br/>b", while a blank line keeps two breaks.
			contents = contents.Replace("\n", "\r");
			contents = contents.Replace("\r\r", "\r");
			return contents.Replace("\r", "<br/>");
		}

		/// <summary>
		/// Reduces an HTML part to visible markup through a fixed sequence of regex removals. Each
		/// step works on the output of the one before, so order matters: tags are normalized before
		/// the lazy block removals that look for the normalized form. If any step throws, the
		/// original contents are shown as encoded plain text instead.
		/// </summary>
		protected string FormatHtmlBody(string contents) 
		{
			try 
			{			
				string body = contents;

				// Removing line breaks lets the later .*? patterns span whole blocks, since
				// without Singleline the dot does not match a newline.
				body = body.Replace("\r", string.Empty );
				body = body.Replace("\n", string.Empty );
				body = body.Replace("\t", string.Empty );

				// Runs of spaces shrink to one, so the ( )* parts of the tag patterns see at most
				// one space.
				body = Regex.Replace( body, "( )+", " " );

				body = Regex.Replace( body, "<!( )*DOCTYPE([^>])*>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Compiled );

				// Head tags are rewritten to a bare form first, so the following removal can drop
				// the head together with its contents.
				body = Regex.Replace( body, "<( )*head([^>])*>", "<head>", RegexOptions.IgnoreCase | RegexOptions.Compiled );
				body = Regex.Replace( body, "(<( )*(/)( )*head( )*>)", "</head>", RegexOptions.IgnoreCase | RegexOptions.Compiled );
				body = Regex.Replace( body, "<head>.*?</head>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Compiled );

				// Body and html tags are dropped but their contents kept.
				body = Regex.Replace( body, "<( )*body([^>])*>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Compiled );
				body = Regex.Replace( body, "(<( )*(/)( )*body( )*>)", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Compiled );

				body = Regex.Replace( body, "<( )*html([^>])*>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Compiled );
				body = Regex.Replace( body, "(<( )*(/)( )*html( )*>)", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Compiled );


				// Script tags are normalized the same way as head, then removed with everything
				// between them.
				body = Regex.Replace( body, "<( )*script([^>])*>", "<script>", RegexOptions.IgnoreCase | RegexOptions.Compiled );
				body = Regex.Replace( body, "(<( )*(/)( )*script( )*>)", "</script>", RegexOptions.IgnoreCase | RegexOptions.Compiled );

				body = Regex.Replace( body, "(<script>).*?(</script>)", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Compiled );

				body = Regex.Replace( body, "<!--.*?-->", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Compiled );

				// Opening anchors that carry an href are removed along with closing anchors, so
				// link text stays as plain text.
				body = Regex.Replace( body, @"<( )*a( )*.*?href( )*=([\""]?)([^\"">])*([\""]?)([^>])*>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Compiled );
				body = Regex.Replace( body, "(<( )*(/)( )*a( )*>)", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Compiled );

				// Object blocks are handled like script blocks: normalized, then removed with
				// their contents.
				body = Regex.Replace( body, "<( )*object([^>])*>", "<object>", RegexOptions.IgnoreCase | RegexOptions.Compiled );
				body = Regex.Replace( body, "(<( )*(/)( )*object( )*>)", "</object>", RegexOptions.IgnoreCase | RegexOptions.Compiled );

				body = Regex.Replace( body, "(<object>).*?(</object>)", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Compiled );

				// Style blocks are removed together with their contents.
				body = Regex.Replace( body, @"<\s*style[^>]*>.*?<\s*/\s*style\s*>", string.Empty, RegexOptions.IgnoreCase );
				string previous;
				// Repeats until a pass changes nothing, because removing one tag can join its
				// neighbours into a new one: "<scr<script>ipt>" leaves "<script>", which the next
				// pass removes. Only the tags go here; text between them remains.
				do
				{
					previous = body;
					body = Regex.Replace( body, @"<\s*/?\s*(script|iframe|frame|frameset|object|embed|applet|form|meta|base|link|style|svg|math|area|map)\b[^>]*>", string.Empty, RegexOptions.IgnoreCase );
				}
				while ( body != previous );

				// Event attributes are renamed rather than removed, so " onclick=" becomes "
				// data-onclick=". The lookbehind only matches a name preceded by whitespace, a
				// slash or a quote, so text such as "bonus=" is untouched.
				body = Regex.Replace( body, @"(?<=[\s/""'])on\w+\s*=", "data-$0", RegexOptions.IgnoreCase );
				// javascript: and vbscript: become javascript- and vbscript-, keeping the scheme
				// name.
				body = Regex.Replace( body, @"(java|vb)script\s*:", "${1}script-", RegexOptions.IgnoreCase );

																
				// Every img src value is swapped for a local placeholder image. The match loop
				// walks the string the regex was run on, so rewriting body inside the loop does
				// not disturb it. Each Replace changes every occurrence of that src text anywhere
				// in body.
				Regex r = new Regex("<img[^>]*src=['\"](?<Src>[^'\"]*)['\"]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				Match m;

				for ( m = r.Match(body); m.Success; m = m.NextMatch())
				{
					Group g = m.Groups["Src"];

					// An empty src is skipped, since string.Replace rejects an empty search
					// string.
					if ( g.Value.Length > 0 )
						body = body.Replace( g.Value, "images/SecurityInformation.gif" );
				}

				return body;
			} 
			catch 
			{
				// Fallback for any failure: the unprocessed HTML is encoded and shown as plain
				// text.
				return FormatTextBody(contents);
			}
		}

		#region Web Form Designer generated code
		/// <summary>
		/// <see cref="System.Web.UI.Control.OnInit"/>
		/// </summary>
		/// <param name="e"><see cref="System.EventArgs"/></param>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		/// <summary>
		/// The title comes from text index 8 and is set before the base initialization runs.
		/// </summary>
		protected override void InitializeComponent()
		{
			ShouldPostback	= false;
			Title = TextResourceBase.GetText(
				LanguageID,
				TEXT_SECTION,
				8,
				TEXT[8]);
			base.InitializeComponent();
		}
		#endregion

		#region Events handlers
		/// <summary>
		/// Rebuilds the whole control tree on every request, postbacks included. The button and tab
		/// control are created here so their click events, raised after load, find them.
		/// </summary>
		protected override void SFPage_Load(object sender, EventArgs e)
		{
			// Unblock button
			//
			_btnUnblock = new ExImageButton();
			_btnUnblock.ID = "_btnUnblock";
			string textButton = TextResourceBase.GetText(LanguageID, TEXT_SECTION,
				3, TEXT[3]);
			_btnUnblock.Text = textButton;
			_btnUnblock.Click += new EventHandler(_btnUnblock_Click);

			// Without an href nothing is fetched, and every tab shows the "No contents" text.
			string href = (string) SecureQueryString["href"];
			string htmlBody = null;
			string textBody = null;
			string headerInfo = null;
			if (null != href  && href.Length > 0)
			{
				if (!Page.IsPostBack)
				{
					// Index 0 is the header, 1 the plain text and 2 the HTML part; a null result
					// clears all three.
					string[] bodyContentsArray = AdminInterfaceFactory.Current.GetEmailContents(href);
					if (null != bodyContentsArray)
					{
						HeaderInfo = bodyContentsArray[0];
						TextBody = bodyContentsArray[1];
						HtmlBody = bodyContentsArray[2];
					}
					else
						HeaderInfo = TextBody = HtmlBody = null;
				}

				// Formatting is applied to local copies each time, so only the raw parts are ever
				// stored.
				headerInfo = HeaderInfo;
				textBody = TextBody;
				htmlBody = HtmlBody;

				if (null != htmlBody)
					htmlBody = FormatHtmlBody(htmlBody);

				if (null != textBody)
					textBody = FormatTextBody(textBody);

				if (null != headerInfo)
					headerInfo = FormatHeader(headerInfo);
			}
			
			//
			// Build service list tab only
			//
			_tabCtrl = new TabCtrl();
			_tabCtrl.ID = "_tabCtrl";
			_tabCtrl.Click += new EventHandler(this._tabCtrl_Click);

			// Tabs are added only on the first request; their order 0 to 3 matches the placeholder
			// indexes.
			if (!Page.IsPostBack)
			{			
				_tabCtrl.AddTab( TextResourceBase.GetText(LanguageID, TEXT_SECTION,
					4, TEXT[ 4 ]) );
				_tabCtrl.AddTab( TextResourceBase.GetText(LanguageID, TEXT_SECTION,
					5, TEXT[ 5 ]	) );
				_tabCtrl.AddTab( TextResourceBase.GetText(LanguageID, TEXT_SECTION,
					6, TEXT[ 6 ]	) );
				_tabCtrl.AddTab( TextResourceBase.GetText(LanguageID, TEXT_SECTION,
					7, TEXT[ 7 ]	)	);
			}

			// Outer layout: a notice row in red from text 1, a row with the tabs and the unblock
			// button, then a divider row.
			_theForm.Controls.Add(new LiteralControl("<TABLE cellSpacing=\"2\" cellPadding=\"0\" width=\"100%\" border=\"0\">"));			
			_theForm.Controls.Add(new LiteralControl("<tr><td><b><font color=\"red\">" + 
				TextResourceBase.GetText(LanguageID, TEXT_SECTION,
				1, TEXT[ 1 ]	)	
				+ "</font></b><br><br></td></tr>"));

			_theForm.Controls.Add(new LiteralControl("<tr><td><TABLE cellSpacing=\"2\" cellPadding=\"0\" border=\"0\"><tr><td>"));
			_theForm.Controls.Add(_tabCtrl);
			_theForm.Controls.Add(new LiteralControl("</td><td><td><img src=\"images/tdot.gif\" width=\"10\" border=\"0\"></td><td>"));
			_theForm.Controls.Add(_btnUnblock);
			_theForm.Controls.Add(new LiteralControl("</td></tr></table></td></tr>"));


			_theForm.Controls.Add(new LiteralControl("<TR><TD background=\"images/hdot.gif\"><IMG height=\"9\" src=\"images/tdot.gif\" border=\"0\"></TD></TR>"));



			// create place holders
			_plcHolder = new PlaceHolder[4];
			// All four placeholders start hidden on every load; pre-render shows the selected one.
			for (int idx = 0; idx < _plcHolder.Length; ++idx)
			{
				_plcHolder[idx] = new PlaceHolder();
				_plcHolder[idx].ID = "_plcHolder" + idx.ToString();
				_plcHolder[idx].Visible = false;
				_theForm.Controls.Add(_plcHolder[idx]);
			}
			// fill placeholders
			
			if (null != htmlBody && htmlBody.Trim().Length > 0)
				_plcHolder[0].Controls.Add(new LiteralControl( "<tr><td>" + htmlBody + "</td></tr>"));
			else
				_plcHolder[0].Controls.Add(new LiteralControl( "<tr><td>" + 
					TextResourceBase.GetText(LanguageID, TEXT_SECTION,
					0, TEXT[ 0 ]) + "</td></tr>"));

			// Each tab falls back to the "No contents" text (index 0) when its part is missing or
			// only whitespace.
			if (null != textBody && textBody.Trim().Length > 0)
				_plcHolder[1].Controls.Add(new LiteralControl( "<tr><td>" + textBody + "</td></tr>"));
			else
				_plcHolder[1].Controls.Add(new LiteralControl("<tr><td>" + 
					TextResourceBase.GetText(LanguageID, TEXT_SECTION,
					0, TEXT[ 0 ]) + "</td></tr>"));

			if (null != headerInfo && headerInfo.Trim().Length > 0)
			{
				// One row per header line whose name starts with x-sem-, split at the first colon.
				// The appended "<br/>" lets the last line match. Example: "X-Sem-A: 1<br/>Subject:
				// b" gives one row, "X-Sem-A :  1".
				Regex r = new Regex("(x-sem-.*?):(.*?)<br/>", RegexOptions.IgnoreCase | RegexOptions.Compiled );
				Match m;
				for ( m = r.Match(headerInfo + "<br/>"); m.Success; m = m.NextMatch())
				{
					GroupCollection gc = m.Groups;
					_plcHolder[2].Controls.Add(new LiteralControl("<tr><td>" + gc[1].Value + " : " + gc[2].Value + "</td></tr>"));
				}
			}
			else
				_plcHolder[2].Controls.Add(new LiteralControl("<tr><td>" + 
					TextResourceBase.GetText(LanguageID, TEXT_SECTION, 0, TEXT[ 0 ]) + "</td></tr>"));

			// The full header tab shows the formatted header block, cut at its first blank line.
			if (null != headerInfo && headerInfo.Trim().Length > 0)
				_plcHolder[3].Controls.Add(new LiteralControl( "<tr><td>" + headerInfo + "</td></tr>"));
			else
				_plcHolder[3].Controls.Add(new LiteralControl( "<tr><td>" + 
					TextResourceBase.GetText(LanguageID, TEXT_SECTION, 0, TEXT[ 0 ]) + "</td></tr>"));


			// Adding the placeholders again moves them after this opening cell, since a control
			// added to a new collection leaves its previous one.
			_theForm.Controls.Add(new LiteralControl("<tr><td>"));
			_theForm.Controls.Add(_plcHolder[0]);
			_theForm.Controls.Add(_plcHolder[1]);
			_theForm.Controls.Add(_plcHolder[2]);
			_theForm.Controls.Add(_plcHolder[3]);
			_theForm.Controls.Add(new LiteralControl("</td></tr></table>"));

			SetPageAdministrationState();
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);
			// Runs on every request, including the first, when no click handler has run. Because
			// placeholders start hidden on each load, only the selected one shows.
			_plcHolder[_tabCtrl.SelectedIndex].Visible = true;
		}

		/// <summary>
		/// Does nothing unless both href and uniqueID are present in the secure query string.
		/// </summary>
		private void _btnUnblock_Click(object sender, EventArgs e)
		{
			string href = (string) SecureQueryString["href"];
			string uniqueID = (string) SecureQueryString["uniqueID"];
			if (null != href  && href.Length > 0 && null != uniqueID && uniqueID.Length > 0)
			{
				StringBuilder sbMessage = new StringBuilder(256);
				// The message is a fixed marker line followed by the href, each ended by CRLF.
				sbMessage.Append("4E3E5411-9A5D-4280-84DA-4A6A0CD3BA92::UNBLOCK");
				sbMessage.Append("\r\n");
				sbMessage.Append(href);
				sbMessage.Append("\r\n");

				// The button is disabled before the send and stays disabled if the send fails,
				// since any exception from the call is discarded.
				_btnUnblock.Enabled = false;
				try 
				{
					AdminInterfaceFactory.Current.CreateClientMessage(sbMessage.ToString(), uniqueID);
				}
				catch(Exception)
				{
				}
				// The dialog is then closed with a refresh request for this href, after the delays
				// set in JS_UnblockMessage.
				ShouldPostback = true;
				GetDialogCloseScript("Refresh@" + href);
				ASPNetHelper.RegisterStartupScript(this.Page, JS_UnblockMessageName, string.Format(DialogViewEmailPage.JS_UnblockMessage, GetDialogCloseScript("Refresh@" + href)));
			}
		}

		private void _tabCtrl_Click(object sender, EventArgs e)
		{
			// Hides every view before showing the one for the newly selected tab.
			for (int idx = 0; idx < _plcHolder.Length; ++idx)
			{
				_plcHolder[idx].Visible = false;
			}
			_plcHolder[_tabCtrl.SelectedIndex].Visible = true;
		}
		#endregion

		protected ExImageButton _btnUnblock = null;
		protected TabCtrl _tabCtrl = null;
		/// <summary>
		/// Default texts; index i is the fallback passed with resource index i.
		/// </summary>
		private static readonly string[] TEXT =
			{
				/*  0 */ "No contents",
				/*  1 */ "Note: This is not the actual email received, but a stripped view for maximum security. Attachments, images, scripts, styles etc. has been removed to eliminate any possible exploits.",
				/*  2 */ "PellaLor Exchange Module header information",
				/*  3 */ "Unblock",
				/*  4 */ "View as html",
				/*  5 */ "View as plain text",
				/*  6 */ "Block information",
				/*  7 */ "Full header",
				/*  8 */ "View email"
			};

		/// <summary>
		/// One placeholder per tab, created during load; indexes follow the tab order.
		/// </summary>
		private PlaceHolder[] _plcHolder = null;
	}
}
