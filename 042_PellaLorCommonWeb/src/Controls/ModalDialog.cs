/*
 * Base for server-side modal windows, rendered as a background div plus a window div holding a
 * table. CreateChildControls lays out fixed literals around a header close button, the derived
 * class's BuildPage content and two optional bottom button cells, then calls PostBuildPage.
 * OnPreRender later fills those literals with HTML and registers a script that either opens the
 * window on page load or opens and then closes it. Closing, from the header button or from code,
 * hides the control, raises OnModalDialogClose with a result string and, unless that option is
 * off, clears view state and children.
 */
namespace PellaLor.Common.Web.Controls
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Globalization;
    using System.Drawing;
    using D = PellaLor.Common.Drawing;

    public abstract class ModalDialog : BaseControl, IGuideProvider
    {

        #region Private Members

        /// <summary>
        /// Default of 300 by 300 pixels, used when Width or Height has no view-state entry.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS = 300;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 300;
        private const bool DEFAULT_POSTBACK_ON_CLOSE = true;
        private const bool DEFAULT_CLEAR_CONTROL_ON_CLOSE = true;
        /// <summary>
        /// A plain field, not kept in view state, so it must be set again on each request for
        /// OnInitializeDialog to run.
        /// </summary>
        private bool _initializeDialog;


        /// <summary>
        /// Literal slots whose HTML is filled in OnPreRender; their position in Controls, fixed in
        /// CreateChildControls, decides where that HTML lands around the child content.
        /// </summary>
        private LiteralControl _litDivBegin_1;
        private LiteralControl _litDivBegin_2;
        private LiteralControl _litDivEnd_1;
        private LiteralControl _litDivEnd_2;
        private LiteralControl _litDivEnd_3;
        private ImageButton _btnImgClose;
        private Control _ctrlLeftBottomCell;
        private Control _ctrlRightBottomCell;
        /// <summary>
        /// Header colours are read from the white-label hex settings for each new instance and are
        /// kept only in fields, not in view state.
        /// </summary>
        private Color _headerBkgColor = D.ColorHelper.FromHex(WhitelabelConfiguration.ModalDialogBackgroundColor);
        private Color _headerForegroundColor = D.ColorHelper.FromHex(WhitelabelConfiguration.ModalDialogForegroundColor);

        #endregion

        
        #region Public Event

        /// <summary>
        /// Occurs after the modal window is closed.
        /// </summary>
        public event ModalDialogResultEventHandler OnModalDialogClose;

        #endregion

        #region Constructor
        protected ModalDialog()
        {
        }

        /// <summary>
        /// The int arguments convert to pixel Units, and both go to view state through the
        /// properties.
        /// </summary>
        protected ModalDialog(int widthInPixels,int heightInPixels)
        {
            this.Width = widthInPixels;
            this.Height = heightInPixels;
        }

        #endregion

        #region Properties

        public Color HeaderBackgroundColor
        {
            set { this._headerBkgColor = value; }
            get { return this._headerBkgColor; }
        }

        public Color HeaderForegroundColor
        {
            set { this._headerForegroundColor = value; }
            get { return this._headerForegroundColor; }
        }

        /// <summary>
        /// Gets or sets whether to clear to ViewState and child controls after modal window is close.
        /// Set to true to clear
        /// </summary>
        public bool ClearControlOnClose
        {
            get
            {
                return GetBooleanViewState("ClearControlOnClose", DEFAULT_CLEAR_CONTROL_ON_CLOSE);
            }
            set
            {
                SetBooleanViewState("ClearControlOnClose", value);
            }
        }

        public string Title
        {
            get
            {
                // Null when unset; OnPreRender then renders a non-breaking space in the header
                // cell instead.
                return GetStringViewState("Title", null);
            }
            set
            {
                SetStringViewState("Title", value);
            }
        }

        /// <summary>
        /// Gets or sets whether to post back on close.
        /// Set to true to post back
        /// </summary>
        public bool DoPostBackOnClose
        {
            get
            {
                return GetBooleanViewState("DoPostBackOnClose", DEFAULT_POSTBACK_ON_CLOSE);
            }
            set
            {
                SetBooleanViewState("DoPostBackOnClose", value);
            }
        }

        /// <summary>
        /// Gets or sets the control dynamic show type.
        /// </summary>
        /// <value>Enabled
        /// <c>DynamicShowTypeEnum.NormalShow</c>,
        /// <c>DynamicShowTypeEnum.ShowAsDefault</c>, or
        /// <c>DynamicShowTypeEnum.HideAsDefault</c></value>
        public DynamicShowTypeEnum DynamicShow
        {
            get
            {
                // Stored as a byte; the default, NormalShow, opens the dialog on page load.
                return (DynamicShowTypeEnum)GetByteViewState("DynamicShow", (byte)DynamicShowTypeEnum.NormalShow);
            }
            set
            {
                SetByteViewState("DynamicShow", (byte)value);
            }
        }

        public bool InitializeDialog
        {
            get
            {
                return this._initializeDialog;
            }
            set
            {
                this._initializeDialog = value;
            }
        }

        /// <summary>
        /// Gets or sets the current width of the modal window.
        /// </summary>
        /// <value>The <see cref="T:System.Web.UI.WebControls.Unit" /> that represents the width of the modal window. The default is 300 pixels.</value>
        public Unit Width
        {
            get
            {
                return GetUnitViewState("Width",new Unit(DEFAULT_WIDTH_IN_PIXELS));
            }
            set
            {
                SetUnitViewState("Width", value);
            }
        }

        /// <summary>
        /// Gets or sets the current height of the modal window.
        /// </summary>
        /// <value>The <see cref="T:System.Web.UI.WebControls.Unit" /> that represents the height of the modal window. The default is 300 pixels.</value>
        public Unit Height
        {
            get
            {
                return GetUnitViewState("Height",new Unit(DEFAULT_HEIGHT_IN_PIXELS));
            }
            set
            {
                SetUnitViewState("Height", value);
            }
        }

        /// <summary>
        /// Gets the left bottom button cell control.
        /// </summary>
        /// <value>The left bottom button cell control.</value>
        public Control LeftBottomCell
        {
            get
            {
                // force initialization so the tree is setup
                this.EnsureChildControls();
                return this._ctrlLeftBottomCell;
            }
        }

        /// <summary>
        /// Gets the right bottom button cell control.
        /// </summary>
        /// <value>The right bottom button cell control.</value>
        public Control RightBottomCell
        {
            get
            {
                // force initialization so the tree is setup
                this.EnsureChildControls();
                return this._ctrlRightBottomCell;
            }
        }

        /// <summary>
        /// NormalShow and ShowAsDefault both open the window on page load; HideAsDefault registers
        /// an open followed by a close on document ready.
        /// </summary>
        public enum DynamicShowTypeEnum : byte
        {
            NormalShow = 0,
            ShowAsDefault = 1,
            HideAsDefault = 2,

            /// <summary>
            /// The names the plug-ins' administration controls give <see cref="HideAsDefault"/>: a message box
            /// that stands ready, hidden, for the page's script to open
            /// </summary>
            ShowOnLoad = HideAsDefault,
            /// <summary>
            /// Has the same value as HideAsDefault, so it takes the HideAsDefault branch in
            /// OnPreRender.
            /// </summary>
            OpenAndClose = HideAsDefault,
        }


        #endregion

        #region Private/Protected Methods

        /// <summary>
        /// Derived classes can call this to raise OnModalDialogClose with their own arguments;
        /// Close(string) raises the event directly, so overriding this method does not change what
        /// Close sends.
        /// </summary>
        protected virtual void OnDialogClosed(ModalDialogResultEventArgs e) 
        {
            if (this.OnModalDialogClose != null)
            {
                this.OnModalDialogClose(this, e);
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            this._litDivBegin_1 = new LiteralControl();
            this._litDivBegin_2 = new LiteralControl();
            this._litDivEnd_1 = new LiteralControl();
            this._litDivEnd_2 = new LiteralControl();
            this._litDivEnd_3 = new LiteralControl();
            this._ctrlLeftBottomCell = new Control();
            this._ctrlLeftBottomCell.ID = "_ctrlLeftBottomCell";
            this._ctrlRightBottomCell = new Control();
            this._ctrlRightBottomCell.ID = "_ctrlRightBottomCell";

            // The header close button takes its text from the shared phrases for the current
            // language and its image from the solution's web images, and its server Click calls
            // Close().
            this._btnImgClose = new ImageButton();
            this._btnImgClose.ID = "_btnImgClose";
            this._btnImgClose.AlternateText = Common.Resources.Text.CommonPhrases.GetText(LanguageID, Common.Resources.Text.CommonPhrases.ID.Close);
            this._btnImgClose.ImageUrl = ASPNetHelper.GetSolutionWebImage("modalclose.gif");       
            this._btnImgClose.Click += new ImageClickEventHandler(this._btnImgClose_Click);

            // The order of adding is the render order: opening literals, close button, body
            // opener, BuildPage's content, then the bottom-table pieces around the two button
            // cells. Reordering these breaks the HTML nesting.
            this.Controls.Add(this._litDivBegin_1);
            this.Controls.Add(this._btnImgClose);
            this.Controls.Add(this._litDivBegin_2);
            // Creates derivatives controls
            BuildPage();
   
            this.Controls.Add(this._litDivEnd_1);
            this.Controls.Add(this._ctrlLeftBottomCell);
            this.Controls.Add(this._litDivEnd_2);
            this.Controls.Add(this._ctrlRightBottomCell);
            this.Controls.Add(this._litDivEnd_3);

            // PostBuildPage runs after the full tree exists, so derived classes can reach both the
            // BuildPage content and the bottom cells.
            this.PostBuildPage();

            // Marks the tree as built, so later EnsureChildControls calls, such as the one from
            // LeftBottomCell, do not rebuild it.
            ChildControlsCreated = true;

        }

        private void _btnImgClose_Click(object sender, ImageClickEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Initializes the modal dialong with the supplied parameters.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Opens the background div, the window div with id ClientID and the main table. In the
            // header row, the first cell holds the bold title and the second holds the close
            // button, and both use the header background colour.
            this._litDivBegin_1.Text = string.Format("<div id=\"{0}Bkg\" class=\"modalBackground\" style=\"width:100%;height:100%;\"></div><div id=\"{0}\" class=\"modalWindow\" style=\"text-align:left;\"><table id=\"{0}MainTbl\" cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;\"><tr><td style=\"background-color:#{4};color:#{5};padding:0px 4px;\"><b>{3}</b></td><td style=\"background-color:#{4};color:#ffffff;\" align=\"right\" valign=\"top\">", this.ClientID, this.Width.ToString(), this.Height.ToString(), Title ?? "&nbsp;",
                D.ColorHelper.ToHex(HeaderBackgroundColor),D.ColorHelper.ToHex(HeaderForegroundColor));
            // Closes the header row and opens the two-column body cell that holds BuildPage's
            // content.
            this._litDivBegin_2.Text = "</td></tr><tr><td colspan=\"2\">";

            this._litDivEnd_1.Text = string.Format("</td></tr></table><table id=\"{0}BtmTbl\" cellpadding=\"0\" cellspacing=\"0\" style=\"position:absolute;bottom:0px;border-width:0px;\"><tr><td height=\"9\" style=\"background-image:url('/img/hdot.gif');\" colspan=\"2\"><img height=\"9\" src=\"/img/tdot.gif\" style=\"border-width:0px;\"/></td></tr><tr>", this.ClientID);

            // A bottom cell gets its own td only when it has child controls. The opening and
            // closing td tags are split across neighbouring literals because the cell control sits
            // between them. With only the right cell filled, _litDivEnd_2 carries just that cell's
            // opening td and _litDivEnd_3 begins with its closing td.
            if(this._ctrlLeftBottomCell.Controls.Count > 0)
            {
                this._litDivEnd_1.Text += "<td><br/>";
                this._litDivEnd_2.Text += "</td>";
            }
            if(this._ctrlRightBottomCell.Controls.Count > 0)
            {
                this._litDivEnd_2.Text += "<td style=\"text-align:right;\"><br/>";
                this._litDivEnd_3.Text += "</td>";
            }

            // Closes the bottom row, the bottom table and the window div opened in _litDivBegin_1.
            this._litDivEnd_3.Text += "</tr></table></div>";
            
            // Only a visible dialog registers its document-ready script, keyed by
            // "ModalDialogOpen" plus ID.
            if(this.Visible)
            {
                // Auto open after page load
                if(this.DynamicShow == DynamicShowTypeEnum.NormalShow || this.DynamicShow == DynamicShowTypeEnum.ShowAsDefault)
                {
                    ASPNetHelper.RegisterClientScriptBlock(this.Page, "ModalDialogOpen" + this.ID, "<script type=\"text/javascript\">\n<!--\njQuery(document).ready(function(){" + this.GetModalDialogOpenScript() + "});\n// -->\n</script>");
                }
                else if(this.DynamicShow == DynamicShowTypeEnum.HideAsDefault)
                {
                    ASPNetHelper.RegisterClientScriptBlock(this.Page, "ModalDialogOpen" + this.ID, "<script type=\"text/javascript\">\n<!--\njQuery(document).ready(function(){" + this.GetModalDialogOpenScript() + "});jQuery(document).ready(function(){" + this.GetModalDialogCloseScript() + "});\n// -->\n</script>");
                }
            }
            this._btnImgClose.Attributes.Add("onclick", "SfCJS.OnButtonClickWaitDialog('" + _btnImgClose.ClientID + "')");
            // The derived class's initialization hook runs last, after all literals and scripts
            // are set.
            if (InitializeDialog)
                this.OnInitializeDialog();
        }

        protected virtual void PostBuildPage()
        {
        }

        public string GetModalDialogOpenScript()
        {
            // Width and Height are passed as whole numbers: Convert.ToInt32 rounds Unit.Value and
            // the unit type is dropped, so 300px gives 300 and a 50 percent Unit would give 50.
            return "PellaLor.Common.JavaScript.UI.ModalDialog.Open('" +
                   this.ClientID + "'," +
                   Convert.ToInt32(this.Width.Value).ToString(CultureInfo.InvariantCulture) + "," +
                   Convert.ToInt32(this.Height.Value).ToString(CultureInfo.InvariantCulture) + ");";
        }

        /// <summary>
        /// Uses the same ClientID as the open call, which is the id of the window div.
        /// </summary>
        public string GetModalDialogCloseScript()
        {
            return "PellaLor.Common.JavaScript.UI.ModalDialog.Close('" + this.ClientID + "');";
        }

        public virtual void Close()
        {
            Close(null);
        }

        protected virtual void OnInitializeDialog()
        {
        }

        public virtual void Close(string result)
        {
            // Hides the dialog first, then raises OnModalDialogClose with the result, then clears.
            // Handlers therefore still see child controls and view-state values, but the dialog
            // already reports Visible as false.
            Visible = false;

            if (this.OnModalDialogClose != null)
            {
                this.OnModalDialogClose(this, new ModalDialogResultEventArgs(result));
            }
            if (ClearControlOnClose)
            {
                // Clearing view state makes Title, size and show mode fall back to their defaults
                // for the rest of the request.
                ViewState.Clear();
                Controls.Clear();
            }
        }

        protected virtual void CleanUp()
        {
        }

        public virtual void EmitGuideCommands(IGuideManager guideManager)
        {
        }

        public void EmitGuideCommands(IGuideManager guideManager, Guid guideGuid)
        {
            // Builds the child tree with Visible forced to true and then restores the earlier
            // value, so callers see no change in visibility.
            bool isVisible = this.Visible;
            this.Visible = true;

            this.EnsureChildControls();

            this.Visible = isVisible;
        }

        public Datatypes.Triplet<Guid, string, string>[] GuideList
        {
            get
            {
                // Always null, so no guide entries are provided here.
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Each derived dialog adds its body controls here; it is called in the middle of
        /// CreateChildControls, between the header literals and the bottom-table literals.
        /// </summary>
        protected abstract void BuildPage();
    }
}
