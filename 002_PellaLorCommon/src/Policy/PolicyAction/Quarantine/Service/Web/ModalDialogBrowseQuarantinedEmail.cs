/*
 * Shows one quarantined email in a modal dialog with three tabs (rendered HTML, plain text and
 * full header) and reports whether the user chose to unlock it, delete it or cancel. The caller
 * fills HtmlBody, PlainBody, Header and UniqueMailID. Each setter formats its input once and keeps
 * the result in ViewState, so the values survive postbacks. BuildPage copies the formatted strings
 * into fixed-size scrolling divs when it builds them, so the properties must be set before the
 * child controls are built. Tab clicks change which of the three panels is visible, and
 * OnPreRender adds a small jQuery script that widens the visible body div to match the surrounding
 * table.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;

using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;

using System.Text.RegularExpressions;

namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Service.Web
{
    namespace Controls.ModalDialog
    {
        internal sealed class ModalDialogBrowseQuarantinedEmail
            : PellaLor.Common.Web.Controls.ModalDialog
        {
            #region Consts
            /// <summary>
            /// The content area is the dialog size minus fixed margins: 600 - 30 = 570 px wide and
            /// 450 - 130 = 320 px high. All three scrolling panels use this size.
            /// </summary>
            private const int
                DEFAULT_WIDTH_IN_PIXELS = 600,
                DEFAULT_HEIGHT_IN_PIXELS = 450,
                CONTENT_WIDTH_IN_PIXELS = (DEFAULT_WIDTH_IN_PIXELS - 30),
                CONTENT_HEIGHT_IN_PIXELS = (DEFAULT_HEIGHT_IN_PIXELS - 130);

            /// <summary>
            /// The unlock and delete buttons pass these to Close, so the caller can tell which
            /// action was chosen; Cancel closes without either value.
            /// </summary>
            internal const string
                RESULT_DELETEMAIL = "DELETE",
                RESULT_UNLOCKMAIL = "UNLOCK";

            /// <summary>
            /// The values 0, 1 and 2 follow the order of the AddTab calls in BuildPage. They are
            /// compared with the tab control's SelectedIndex and with the clicked tab's ID.
            /// </summary>
            private const int
                TabIDViewAsHtml = 0,
                TabIDViewAsPlainText = 1,
                TabIDFullHeader = 2;

            /// <summary>
            /// Short ViewState keys for the already formatted mail parts and the mail ID. They must
            /// stay distinct because all four share this control's ViewState.
            /// </summary>
            private const string
                VIEWSTATE_KEY_HTMLBODY = "H",
                VIEWSTATE_KEY_PLAINBODY = "P",
                VIEWSTATE_KEY_HEADER = "HE",
                VIEWSTATE_JEY_UNIQUEMAILID = "UM";
            #endregion

            #region Private Member Vars
            private ExImageButton
                _btnUnlockMail = null,
                _btnDeleteMail = null,
                _btnCancel = null;

            private TabCtrl _tabCtrl = null;

            /// <summary>
            /// Plain containers, one per tab; SetSelectedTabIndex decides which of them is visible.
            /// </summary>
            private Control
                _plcHtmlView = null,
                _plcPlainView = null,
                _plcFullHeader = null;
            #endregion

            #region Internal Constructors
            /// <summary>
            /// Only the outer size is set here; the tab control, panels and buttons are created
            /// later in BuildPage.
            /// </summary>
            internal ModalDialogBrowseQuarantinedEmail()
                : base()
            {
                this.Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
                this.Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
            }
            #endregion

            #region Internal Properties
            /// <summary>
            /// Returns the sanitized HTML stored by the setter. When no HTML was ever set, it falls
            /// back to PlainBody, so a mail with only a text part still fills the HTML tab.
            /// </summary>
            internal string HtmlBody
            {
                get
                {
                    object value = this.ViewState[VIEWSTATE_KEY_HTMLBODY];

                    if (value == null)
                    {
                        return this.PlainBody;
                    }

                    return Convert.ToString(value);
                }
                set
                {
                    // Formatting happens on write, so reads return the stored markup without
                    // running the regex pipeline again. Setting null still stores a value, because
                    // FormatHtmlBody then returns resource text 43.
                    this.ViewState[VIEWSTATE_KEY_HTMLBODY] = this.FormatHtmlBody(value);
                }
            }
            /// <summary>
            /// Holds HTML-encoded text with line breaks turned into &lt;br/&gt;. The getter returns
            /// null only if the setter never ran, since a null value is stored as resource text 43.
            /// </summary>
            internal string PlainBody
            {
                get
                {
                    object value = this.ViewState[VIEWSTATE_KEY_PLAINBODY];

                    if (value == null)
                    {
                        return null;
                    }

                    return Convert.ToString(value);
                }
                set
                {
                    this.ViewState[VIEWSTATE_KEY_PLAINBODY] = this.FormatPlainBody(value);
                }
            }
            /// <summary>
            /// Works like PlainBody, but FormatHeader keeps only the part before the first blank
            /// line.
            /// </summary>
            internal string Header
            {
                get
                {
                    object value = this.ViewState[VIEWSTATE_KEY_HEADER];

                    if (value == null)
                    {
                        return null;
                    }

                    return Convert.ToString(value);
                }
                set
                {
                    this.ViewState[VIEWSTATE_KEY_HEADER] = this.FormatHeader(value);
                }
            }
            internal Guid UniqueMailID
            {
                get
                {
                    // Stored as the 16-byte array from Guid.ToByteArray. A missing entry yields
                    // Guid.Empty, so an unset ID looks the same as an explicit Guid.Empty.
                    byte[] value = this.ViewState[VIEWSTATE_JEY_UNIQUEMAILID] as byte[];

                    if (value == null)
                    {
                        return Guid.Empty;
                    }

                    return new Guid(value);
                }
                set
                {
                    this.ViewState[VIEWSTATE_JEY_UNIQUEMAILID] = value.ToByteArray();
                }
            }
            #endregion

            #region Overridden Methods & Properties
            /// <summary>
            /// Title is assigned before base.CreateChildControls. BuildPage copies this.Title into
            /// a literal for the header row, so the title has to be in place before the children
            /// are built.
            /// </summary>
            protected override void CreateChildControls()
            {
                //
                // Set title
                //
                this.Title = QuarantinePolicyActionTextResource.GetText(this.LanguageID, 39) + " :: " + QuarantinePolicyActionTextResource.GetText(this.LanguageID, 35);

                //
                // Create child controls
                //
                base.CreateChildControls();
            }

            /// <summary>
            /// Builds one outer table: a title row, the tab strip, a separator row, then a nested
            /// table holding the three content panels. The action buttons go into the base dialog's
            /// RightBottomCell rather than into this table.
            /// </summary>
            protected override void BuildPage()
            {
                //
                // Create dialog controls
                //
                _tabCtrl = new TabCtrl();
                _tabCtrl.ID = "_tabCtrl";
                // This order of tabs must match TabIDViewAsHtml, TabIDViewAsPlainText and
                // TabIDFullHeader.
                _tabCtrl.AddTab(QuarantinePolicyActionTextResource.GetText(this.LanguageID, 40));
                _tabCtrl.AddTab(QuarantinePolicyActionTextResource.GetText(this.LanguageID, 41));
                _tabCtrl.AddTab(QuarantinePolicyActionTextResource.GetText(this.LanguageID, 42));
                _tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(this._tabCtrl_Click);

                _btnUnlockMail = new ExImageButton();
                _btnUnlockMail.ID = "_btnUnlockMail";
                _btnUnlockMail.Text = QuarantinePolicyActionTextResource.GetText(this.LanguageID, 33);
                _btnUnlockMail.Click += new EventHandler(this._btnUnlockMail_Click);

                _btnDeleteMail = new ExImageButton();
                _btnDeleteMail.ID = "_btnDeleteMail";
                _btnDeleteMail.Text = QuarantinePolicyActionTextResource.GetText(this.LanguageID, 34);
                _btnDeleteMail.Click += new EventHandler(this._btnDeleteMail_Click);

                _btnCancel = new ExImageButton();
                _btnCancel.ID = "_btnCancel";
                _btnCancel.Text = CommonPhrases.GetText(this.LanguageID, 1);
                _btnCancel.Click += new EventHandler(this._btnCancel_Click);

                _plcHtmlView = new Control();
                _plcHtmlView.ID = "_plcHtmlView";
                // HtmlBody is inserted without encoding because FormatHtmlBody has already
                // stripped and rewritten the markup. The string is read now, so later changes to
                // the property do not reach this literal. OnPreRender's script looks up this div
                // by its id.
                _plcHtmlView.Controls.Add(new LiteralControl("<div style=\"overflow:auto;height:" + CONTENT_HEIGHT_IN_PIXELS + "px;width:" + CONTENT_WIDTH_IN_PIXELS + "px;\" id=\"divQuarantinedEmailInfoHtml\">" + this.HtmlBody + "</div>"));

                _plcPlainView = new Control();
                _plcPlainView.ID = "_plcPlainView";
                // PlainBody was already HTML-encoded by its setter, so it is inserted as it is.
                // Its id is the one the plain-text resize script targets.
                _plcPlainView.Controls.Add(new LiteralControl("<div style=\"width:" + CONTENT_WIDTH_IN_PIXELS + "px;height:" + CONTENT_HEIGHT_IN_PIXELS + "px;overflow:auto;\" id=\"divQuarantinedEmailInfoPlain\">" + this.PlainBody + "</div>"));

                _plcFullHeader = new Control();
                _plcFullHeader.ID = "_plcFullHeader";
                // This div has no id, and OnPreRender registers no resize script for the header
                // tab.
                _plcFullHeader.Controls.Add(new LiteralControl("<div style=\"width:" + CONTENT_WIDTH_IN_PIXELS + "px;height:" + CONTENT_HEIGHT_IN_PIXELS + "px;overflow:auto;\">" + this.Header + "</div>"));
                //
                // Add controls
                //
                this.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"width:100%;border-width:0px;padding:0px 4px;\">"));

                this.Controls.Add(new LiteralControl(
                    "<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding-bottom:4px;\">" + this.Title + "</td></tr>"
                    + "<tr><td>"));

                this.Controls.Add(_tabCtrl);

                this.Controls.Add(new LiteralControl("</td></tr>"
                    + "<tr><td height=\"9\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/img/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));

                this.Controls.Add(new LiteralControl("<tr><td>"));
                // The id tblQuarantinedEmailInfo is the width reference for the resize script
                // registered in OnPreRender.
                this.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\" id=\"tblQuarantinedEmailInfo\" >" + "<tr><td>"));
                // All three panels are always added; the Visible flags set by SetSelectedTabIndex
                // decide which one renders.
                this.Controls.Add(_plcHtmlView);
                this.Controls.Add(_plcPlainView);
                this.Controls.Add(_plcFullHeader);
                this.Controls.Add(new LiteralControl("</td></tr></table>"));

                this.Controls.Add(new LiteralControl("</td></tr>"));

                // Add the buttons to the bottom-right cell
                this.RightBottomCell.Controls.Add(_btnUnlockMail);
                this.RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
                this.RightBottomCell.Controls.Add(_btnDeleteMail);
                this.RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
                this.RightBottomCell.Controls.Add(_btnCancel);

                // Closes the outer table that was opened before the title row.
                this.Controls.Add(new LiteralControl("</table>"));
            }

            protected override void OnPreRender(EventArgs e)
            {
                base.OnPreRender(e);

                // Any tab click handled during this request has already updated SelectedIndex by
                // this point, so the script matches the panel that will render.
                int iTabIndex = _tabCtrl.SelectedIndex;
                if (iTabIndex == TabIDViewAsHtml)
                {
                    // Both branches register under the same key "QuarantinedEmailInfo", so at most
                    // one resize script is added. Once the document is ready, it sets the visible
                    // div's width to the table's width minus 18 px.
                    PellaLor.Common.Web.Controls.ASPNetHelper.RegisterClientScriptBlock(this.Page, "QuarantinedEmailInfo", "<script type=\"text/javascript\">\n<!--\njQuery(document).ready(function(){jQuery('#divQuarantinedEmailInfoHtml').width(jQuery('#tblQuarantinedEmailInfo').width()-18);});\n// -->\n</script>", int.MaxValue - 10);
                }
                else if (iTabIndex == TabIDViewAsPlainText)
                {
                    PellaLor.Common.Web.Controls.ASPNetHelper.RegisterClientScriptBlock(this.Page, "QuarantinedEmailInfo", "<script type=\"text/javascript\">\n<!--\njQuery(document).ready(function(){jQuery('#divQuarantinedEmailInfoPlain').width(jQuery('#tblQuarantinedEmailInfo').width()-18);});\n// -->\n</script>", int.MaxValue - 10);
                }
            }
            #endregion

            #region Private Event Handlers
            private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
            {
                // Converts the clicked tab's ID to an int and passes it to SetSelectedTabIndex, so
                // the tab strip and the panel visibility change together.
                SetSelectedTabIndex(Convert.ToInt32(e.TabID));
            }

            /// <summary>
            /// Keeps the tab strip and the panels in step. For 0, 1 or 2 exactly one panel is
            /// visible; any other index hides all three.
            /// </summary>
            private void SetSelectedTabIndex(int index)
            {
                _tabCtrl.SelectedIndex = index;

                _plcHtmlView.Visible = (index == TabIDViewAsHtml);
                _plcPlainView.Visible = (index == TabIDViewAsPlainText);
                _plcFullHeader.Visible = (index == TabIDFullHeader);
            }

            private void _btnCancel_Click(object sender, EventArgs e)
            {
                // Closes without a result value, unlike the unlock and delete buttons.
                this.Close();
            }

            private void _btnDeleteMail_Click(object sender, EventArgs e)
            {
                this.Close(RESULT_DELETEMAIL);
            }

            private void _btnUnlockMail_Click(object sender, EventArgs e)
            {
                this.Close(RESULT_UNLOCKMAIL);
            }

            protected override void OnInitializeDialog()
            {
                // Each initialization of the dialog starts on the HTML tab, whatever tab was shown
                // before.
                this.SetSelectedTabIndex(TabIDViewAsHtml);
            }
            #endregion

            #region Private Methods
            private string FormatHeader(string content)
            {
                if (content != null)
                {
                    string body = this.FormatPlainBody(content);

                    // The header is assumed to end at the first blank line. For example, "From:
                    // a\r\nTo: b\r\n\r\nHello" is formatted to "From: a<br/>To: b<br/><br/>Hello"
                    // and cut to "From: a<br/>To: b". Without a double break, the whole formatted
                    // text is kept.
                    int iIndex = body.IndexOf("<br/><br/>", StringComparison.InvariantCulture);

                    if (iIndex == -1)
                    {
                        return body;
                    }
                    else
                    {
                        return body.Substring(0, iIndex);
                    }
                }

                // A null header yields resource text 43 instead of an empty panel.
                return QuarantinePolicyActionTextResource.GetText(this.LanguageID, 43);
            }

            private string FormatPlainBody(string content)
            {
                if (content != null)
                {
                    // Encoding comes first, so characters such as < and & show as text. Then line
                    // ends are normalized: every \n becomes \r, each non-overlapping \r\r pair
                    // collapses to \r, and each remaining \r becomes <br/>. For example, "a\r\nb"
                    // becomes "a\r\rb", then "a\rb", then "a<br/>b". Tabs become single spaces.
                    return System.Web.HttpUtility.HtmlEncode(content).Replace("\n", "\r").Replace("\r\r", "\r").Replace("\r", "<br/>").Replace("\t", " ");
                }

                return QuarantinePolicyActionTextResource.GetText(this.LanguageID, 43);
            }

            /// <summary>
            /// Turns mail HTML into a fragment that can sit inside a div. It drops the document
            /// wrapper (the doctype, the html and body tags, and the head with its content),
            /// removes listed tags and blocks, renames event attributes and script URLs, and points
            /// every src and background value at one embedded image. Any exception makes it return
            /// FormatPlainBody(content) instead.
            /// </summary>
            private string FormatHtmlBody(string content)
            {
                if (content != null)
                {
                    try
                    {
                        string formattedcontent;

                        formattedcontent = content;

                        // Line breaks are removed before any pattern runs. The .*? patterns below
                        // run without Singleline, so they would otherwise stop at a line break.
                        formattedcontent =
                            Functions.Replace(
                                formattedcontent,
                                new Pair<string, string>("\r", string.Empty),
                                new Pair<string, string>("\n", string.Empty),
                                new Pair<string, string>("\t", " "));
                        // Collapses runs of spaces to one, so the ( )* parts of the tag patterns
                        // below never meet more than one space.
                        formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, "( )+", " ");

                        // remove doc type information
                        formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, "<!( )*DOCTYPE([^>])*>", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

                        // format head tag
                        formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, "<( )*head([^>])*>", "<head>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
                        // Opening and closing head tags are first rewritten to a bare <head> and
                        // </head>. That lets the next pattern remove the whole head block,
                        // including a head tag that had attributes.
                        formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, @"(<( )*(/)( )*head( )*>)", "</head>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
                        formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, "<head>.*?</head>", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

                        // format body tag
                        formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, "<( )*body([^>])*>", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
                        formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, @"(<( )*(/)( )*body( )*>)", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

                        // format html tag
                        formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, "<( )*html([^>])*>", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
                        formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, @"(<( )*(/)( )*html( )*>)", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

                        // format script tag
                        formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, "<( )*script([^>])*>", "<script>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
                        formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, @"(<( )*(/)( )*script( )*>)", "</script>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
                        // Script elements get the same normalize-then-remove treatment as head:
                        // the tag and everything up to the next </script> are dropped.
                        formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, "(<script>).*?(</script>)", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

                        // remove comment tag
                        formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, "<!--.*?-->", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

                        // remove a tag
                        formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, @"(<( )*a.*?>)", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
                        // Anchor tags are removed, but the link text between them stays in the
                        // output.
                        formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, @"(<( )*(/)( )*a( )*>)", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

                        // format object tag
                        formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, "<( )*object([^>])*>", "<object>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
                        formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, @"(<( )*(/)( )*object( )*>)", "</object>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
                        // Object elements get the same normalize-then-remove treatment as script.
                        formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, "(<object>).*?(</object>)", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

                        // remove style blocks and remaining active tags
                        formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, @"<\s*style[^>]*>.*?<\s*/\s*style\s*>", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        // The loop repeats the removal until a pass changes nothing, so a tag that
                        // only forms once an inner tag is cut out is removed on a later pass. It
                        // always ends, because every pass that changes the string makes it
                        // shorter.
                        string previouscontent;
                        do
                        {
                            previouscontent = formattedcontent;
                            formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, @"<\s*/?\s*(script|iframe|frame|frameset|object|embed|applet|form|meta|base|link|style|svg|math|area|map)\b[^>]*>", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        }
                        while (formattedcontent != previouscontent);

                        // disable event handler attributes and script urls
                        formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, @"(?<=[\s/""'])on\w+\s*=", "data-$0", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        // The previous pattern renames only attributes preceded by whitespace, /
                        // or a quote; for example, " onclick=" becomes " data-onclick=". This line
                        // turns "javascript:" into "javascript-" and "vbscript:" into "vbscript-",
                        // keeping the original case of the prefix.
                        formattedcontent = System.Text.RegularExpressions.Regex.Replace(formattedcontent, @"(java|vb)script\s*:", "${1}script-", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                        // replace 'src' image link
                        string strImageLink = ResourceExtractionHttpHandler.BuildResourceUrl(
                            this,
                            "PellaLor.Common.Policy.PolicyAction.Quarantine.Resources.Images.Web.SecurityInformation.gif",
                            "image/gif"
                            );

                        // Groups[1] is the named group Src, because the pattern has no unnamed
                        // groups and named groups are numbered after them.
                        Regex cssRegEx = new Regex("<[^>]*src=['\"](?<Src>[^'\"]*)['\"]", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

                        // The matches come from the string as it was before this loop; the
                        // replacements change formattedcontent but not the set of matches. Each
                        // value is replaced with String.Replace across the whole string, so the
                        // same text anywhere else is replaced too. Empty values are skipped
                        // because String.Replace throws on an empty search string.
                        foreach (Match match in cssRegEx.Matches(formattedcontent))
                        {
                            if (match.Groups[1].Value.Length > 0)
                            {
                                formattedcontent = formattedcontent.Replace(match.Groups[1].Value, strImageLink);
                            }
                        }

                        // Does the same rewriting for background attributes. It runs after the src
                        // pass, so strImageLink values from that pass may match again and are
                        // replaced with the same link.
                        cssRegEx = new Regex("<[^>]*background=['\"](?<Src>[^'\"]*)['\"]", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

                        foreach (Match match in cssRegEx.Matches(formattedcontent))
                        {
                            if (match.Groups[1].Value.Length > 0)
                            {
                                formattedcontent = formattedcontent.Replace(match.Groups[1].Value, strImageLink);
                            }
                        }

                        return formattedcontent;
                    }
                    catch
                    {
                        // Any exception in the steps above, whether from a regex or from
                        // BuildResourceUrl, falls back to encoded plain text of the original
                        // content rather than partly processed HTML.
                        return this.FormatPlainBody(content);
                    }
                }

                // A null body yields resource text 43, the same fallback that FormatPlainBody and
                // FormatHeader use.
                return QuarantinePolicyActionTextResource.GetText(this.LanguageID, 43);
            }
            #endregion
        }
    }
}
