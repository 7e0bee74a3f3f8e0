/*
 * Drives a client-side guided tour of a page. Text commands such as moving an arrow, showing
 * messages, waiting or activating controls are queued and emitted to script in one batch. The
 * guide runs only when the request has a non-empty guideguid query value and the page implements
 * IGuideProvider. In OnPreRender the value is parsed as a Guid and the page fills the queue
 * through the public methods. If anything was queued, the arrow, help text and dialog markup is
 * written and a script passes the escaped command array and two hidden-field ids to sfCJSUiGuide.
 * The hidden fields carry start and end command numbers through postbacks.
 */
namespace PellaLor.Common.Web.Controls
{
    using System;
    using System.Globalization;
    using System.Security.Cryptography;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Collections.Generic;
    using PellaLor.Common.Resources;
    using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;


    public sealed class GuideManager : Control, IGuideManager
    {
        #region enums

        public enum WaitTime
        {
            VeryShort = 1000,
            Short = 5000,
            Long = 10000,
        }

        #endregion

        #region const

        /// <summary>
        /// Each queued command is one of these verbs followed by space-separated arguments; the
        /// strings reach the script unchanged apart from JavaScript string escaping.
        /// </summary>
        private const String MOVE_CMD = "MOVETO";
        private const String WAIT_CMD = "WAIT";
        private const String HIDE = "HIDE";
        private const String SHOW_MSG = "SHOWMESSAGE";
        private const String SHOW = "SHOW";
        private const String SET_ABS_POS_CMD = "SETABS";
        private const String MOVE_TO_ABS_POS = "MOVEABS";
        private const String ACTIVATE_CMD = "ACTIVATE";
        private const String ACTIVATE_BTN = "BTNACTIVATE";
        private const string REDIRECT = "REDIRECT";
        private const string CHANGE_SELECT_INDEX = "CHANGESELIDX";
        private const string EXECUTE_JAVASCRIPT = "RUNJS";
	    private const string SHOW_MESSAGE_WITH_CLICK = "SHOWMESSAGEWITHCLICK";
        private const string SHOW_MODAL_DIALOG = "SHOWMODALDLG";

        /// <summary>
        /// The first three equal the div ids written into _arrow in OnPreRender, and the last two
        /// equal ids passed literally to sfCJSUiGuide.Initialize; changing one means changing that
        /// markup too.
        /// </summary>
        private const String ARROW_ID = "arrow";
        private const String HELP_TEXT_ID = "helpText";
        private const string MODAL_DIALOG_ID = "modalguidedlg";
        private const string BACKGROUND_ID = "divGuideManagerBkg";

        #endregion

        #region public methods

        /// <summary>
        /// Queues SHOW for the dialog element, the dialog command with the message, then HIDE for
        /// the same element.
        /// </summary>
        public void ShowModalDialog(string message)
        {
            SetVisible(MODAL_DIALOG_ID);
            _commands.Add(string.Format("{0} {1}", SHOW_MODAL_DIALOG, message));
            SetInvisible(MODAL_DIALOG_ID);
        }
        public void ExecuteJavaScript(string js)
        {
            _commands.Add(EXECUTE_JAVASCRIPT + " " + js);
        }
        
        public void Move(Control what, Control where)
        {
            // Uses each control's ClientID, the id it has in the rendered HTML, with no offset.
            Move(what.ClientID, where.ClientID, 0, 0);
        }
        public void Move(String whatID, String whereID)
        {
            Move(whatID, whereID, 0, 0);
        }
        public void Move(String whatID, String whereID, int xShift, int yShift)
        {
            // Example: Move("a", "b", 10, -5) queues "MOVETO a b 10 -5".
            _commands.Add(string.Format("{0} {1} {2} {3} {4}", MOVE_CMD, whatID, whereID, xShift, yShift));
        }
        public void ShowMessage(Control where, string message, int interval)
        {
            ShowMessage(where.ClientID, message, interval);
		}
        /// <summary>
        /// Queues the message, then a WAIT, and hides the target only for a non-zero interval:
        /// ("x", "Hi", 5000) gives "SHOWMESSAGE x Hi", "WAIT 5000", "HIDE x", while interval 0 ends
        /// with "WAIT 0" and leaves the message showing.
        /// </summary>
        public void ShowMessage(string where, string message, int interval)
        {
            _commands.Add(string.Format("{0} {1} {2}", SHOW_MSG, where, message));
            _commands.Add(string.Format("{0} {1}", WAIT_CMD,
                                        interval.ToString(CultureInfo.InvariantCulture)));
            // hide it
        	if (interval != 0)
            {
            	SetInvisible(where);
            }
        }

        public void ShowMessage(string where, string message)
        {
        	ShowMessage(where, message, 0);
        }

        public void ShowMessageWithClick(Control where, string message)
        {
            ShowMessageWithClick(where.ClientID, message);
        }

        public void ShowMessageWithClick(string where, string message)
        {
            // A HIDE for the same target is always queued right after the message.
            _commands.Add(string.Format("{0} {1} {2}", SHOW_MESSAGE_WITH_CLICK, where, message));
            SetInvisible(where);
        }


        public void SetAbsPosition(String what, int top, int left)
        {
            // Top comes before left, both formatted with the invariant culture so the script
            // receives plain digits.
            _commands.Add(string.Format("{0} {1} {2} {3}", SET_ABS_POS_CMD, what,
                                        top.ToString(CultureInfo.InvariantCulture),
                                        left.ToString(CultureInfo.InvariantCulture)));
        }
        public void MoveToAbsPosition(String what, int top, int left)
        {
            _commands.Add(string.Format("{0} {1} {2} {3}", MOVE_TO_ABS_POS, what,
                                        top.ToString(CultureInfo.InvariantCulture),
                                        left.ToString(CultureInfo.InvariantCulture)));
        }

        public void SetVisible(String what)
        {
            _commands.Add(string.Format("{0} {1}", SHOW, what));
        }
        public void SetInvisible(String what)
        {
            _commands.Add(string.Format("{0} {1}", HIDE, what));
        }
        public void Wait(int interval)
        {
            _commands.Add(string.Format("{0} {1}", WAIT_CMD,
                                        interval.ToString(CultureInfo.InvariantCulture)));
        }
        public void Activate(Control ctrl, String parameter)
        {
            // ExImageButton controls are sent by ClientID under BTNACTIVATE; every other control
            // is sent by UniqueID under ACTIVATE.
            if (ctrl is ExImageButton)
            {
                _commands.Add(string.Format("{0} {1} {2}", ACTIVATE_BTN, ctrl.ClientID, parameter));
            }
            else
            {
                _commands.Add(string.Format("{0} {1} {2}", ACTIVATE_CMD, ctrl.UniqueID, parameter));
            }
        }

        public void Redirect(string url)
        {
            _commands.Add(string.Format("{0} {1}", REDIRECT, url));
		}

        /// <summary>
        /// Changing the select index of a DropDownList control on client side
		/// </summary>
        /// <param name="controlClientId">the DropDownList control</param>
        /// <param name="index">the new selected index</param>
        public void ChangeSelectIndex(string controlClientId, int index)
        {
            _commands.Add(string.Format("{0} {1} {2}", CHANGE_SELECT_INDEX, controlClientId, index.ToString(CultureInfo.InvariantCulture)));
        }

	    #endregion

        #region markup

        public bool ShowGuide
        {
            get
            {
                // the guide is on as long as
                // the page does provide interface IGuideProvider and
                // the page is accessed with a query string "guideguid"
                return
                    Page.Request.QueryString["guideguid"] != null &&
                    Page.Request.QueryString["guideguid"].Length > 0 &&
                    Page is IGuideProvider;
            }
        }

        public string ArrowID
        {
            get { return ARROW_ID; }
        }

        public string HelpTextID
        {
            get { return HELP_TEXT_ID; }
        }

        /// <summary>
        /// Number of commands queued so far; OnPreRender emits indices 0 to this count minus 1.
        /// </summary>
        public int CurrentCommandNumber
        {
            get { return _commands.Count; }
        }

        /// <summary>
        /// Kept in the _guideno hidden field so it travels with a postback. An empty field is first
        /// set to "0", and a non-numeric posted value makes Convert.ToInt32 throw FormatException.
        /// The field exists only after OnInit.
        /// </summary>
        public int StartCommandNumber
        {
            get
            {
                if (string.IsNullOrEmpty(_hiddenGuideNo.Value))
                {
                    _hiddenGuideNo.Value = "0";
                }
                return Convert.ToInt32(_hiddenGuideNo.Value);
            }

            set { _hiddenGuideNo.Value = value.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Same scheme as StartCommandNumber, except an empty field defaults to int.MaxValue.
        /// </summary>
        public int EndCommandNumber
        {
            get
            {
                if (string.IsNullOrEmpty(_hiddenEndCommandNumber.Value))
                {
                    _hiddenEndCommandNumber.Value =
                        int.MaxValue.ToString(CultureInfo.InvariantCulture);
                }
                return Convert.ToInt32(_hiddenEndCommandNumber.Value);
            }

            set { _hiddenEndCommandNumber.Value = value.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Creating the hidden fields during Init puts them in the control tree in time for posted
        /// values to be loaded on a postback.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            
            Controls.Add(new LiteralControl(@"<div>"));

            _hiddenGuideNo = new ExInputHidden();
            _hiddenGuideNo.ID = "_guideno";
            
            Controls.Add(_hiddenGuideNo);

            _hiddenEndCommandNumber = new ExInputHidden();
            _hiddenEndCommandNumber.ID = "_hiddenEndCommandNumber";
   
            Controls.Add(_hiddenEndCommandNumber);

            Controls.Add(new LiteralControl(@"</div>"));
        }

        protected override void OnPreRender(EventArgs e)
        {
         
            if (ShowGuide)
            {
                // get the guide GUID, verify the request and launch the right event and
                // stuff

                Guid guid;

                // new Guid throws FormatException if the trimmed query value is not a GUID.
                guid =
                    new Guid(Page.Request.QueryString["guideguid"].Trim()
                             );


                // emit the guide comamnds
                // the reason we don't render it directly is
                // that we asked the page to emit guide commands
                // not the manager to do it. The page need to
                // verify the GUIDE guid and then launch
                // the corresponding event. The manager cannot
                // do this since Page either not set properly
                // or this place is too early
                ((IGuideProvider) Page).EmitGuideCommands(
                    this, guid);

                // Nothing is rendered or registered when no commands were queued; this also keeps
                // the loop below from leaving the array unclosed.
                if (_commands.Count != 0)

                {
                    _hiddenEndCommandNumber.Visible = true;
                    _hiddenGuideNo.Visible = true;

                    Controls.Add(
                        new LiteralControl(
                            @"<div id=""divGuideManagerBkg"" class=""modalGuide"" style=""width:100%;height:100%;""></div>"
                            ));

                    _arrow.ID = ARROW_ID;

                    _arrow.Text =
                        @"<div id=""arrow"" class=""modalGuideItems""><img " +
                        @" src=""img/Template/GuideArrowTopLeft_32x32.png""/></div>";

                    _arrow.Text +=
                        @"<div id=""helpText"" class=""modalGuideItems""></div>";

                    _arrow.Text +=
                        @"<div id=""modalguidedlg"" class=""modalGuideModalDialog""></div>";

                    Controls.Add(_arrow);

                    // Reading the properties applies their defaults, "0" and int.MaxValue, to
                    // empty fields before the values are written back.
                    _hiddenGuideNo.Value = StartCommandNumber.ToString(CultureInfo.InvariantCulture);
                    _hiddenEndCommandNumber.Value =
                        EndCommandNumber.ToString(CultureInfo.InvariantCulture);

                    _arrow.Visible = ShowGuide;

                    ASPNetHelper.AddJavaScriptSource(
                        Page,
                        "PellaLor.Common.Resources.Web.Scripts.JavaScript.jquery.scrollTo-1.4.0-min.js",
                        ResourceExtractionHttpHandler.BuildResourceUrl(
                            "PellaLor.Common.Resources.Web.Scripts.JavaScript.jquery.scrollTo-1.4.0-min.js",
                            "text/javascript",
                            ResourceInfo.ResourceAssembly));

                    // build the string array of commands
                    String commands = @"[";
                    Int32 i;
                    // Builds a JavaScript array literal from the escaped, quoted commands, with
                    // commas between them and a closing bracket after the last; commands A and B
                    // give ["A","B"].
                    for (i = 0; i != CurrentCommandNumber; ++i)
                    {
                        commands += "\"" + EscapeJsString(_commands[i]);
                        if (i != CurrentCommandNumber - 1)
                        {
                            commands += "\",";
                        }
                        else
                        {
                            commands += "\"]";
                        }
                    }

                    // On document ready the script starts the guide with the commands, the
                    // ClientIDs of the two hidden fields and the fixed dialog and background ids,
                    // then calls MessageLoop.
                    String guideCmp = @"<script type=""text/javascript"">
<!--
jQuery(document).ready(function(){sfCJSUiGuide.Initialize(" +
commands + ",'" + _hiddenGuideNo.ClientID + "','" +
_hiddenEndCommandNumber.ClientID +
@"','modalguidedlg', 'divGuideManagerBkg');sfCJSUiGuide.MessageLoop();});
// -->
</script>";

                    ASPNetHelper.RegisterClientScriptBlock(
                        Page, "JAVASCRIPT_GUIDE_KEY", guideCmp);
                }
                // Whenever the guide is shown, the queue length, zero included, is stored in the
                // end-number field rendered with the page.
                EndCommandNumber = CurrentCommandNumber;
            }
            else
            {
                // Outside the guide both hidden fields are still made visible, so their values
                // render either way.
                _hiddenEndCommandNumber.Visible = true;
                _hiddenGuideNo.Visible = true;
            }

            base.OnPreRender(e);
        }

	    #endregion

        /// <summary>
        /// Backslashes are escaped first so those added by later replacements are not doubled;
        /// quotes, CR, LF and U+2028/U+2029 follow, since older JavaScript does not accept them raw
        /// inside a string literal.
        /// </summary>
        private static string EscapeJsString(string value)
        {
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r")
                        .Replace("\n", "\\n").Replace("\u2028", "\\u2028").Replace("\u2029", "\\u2029");
        }

        #region member variables
        private ExInputHidden _hiddenGuideNo;
        private ExInputHidden _hiddenEndCommandNumber;

        /// <summary>
        /// Holds the arrow, help text and dialog markup; it is added to Controls only when there
        /// are commands.
        /// </summary>
        private readonly LiteralControl _arrow = new LiteralControl();
        
        /// <summary>
        /// Commands queued before the array is built in OnPreRender are emitted; later ones are
        /// not.
        /// </summary>
        private readonly List<String> _commands = new List<String>();
        #endregion
    }
}
