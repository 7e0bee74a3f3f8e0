/*
 * Renders a modal dialog for creating, editing or deleting a mail domain. The dialog covers the
 * domain's name, how mail to unknown recipients is handled (auto-detect mailboxes, a catch-all
 * mailbox, reject, or pass-through) and, for auto-detect, an expiration date. CreateChildControls
 * sets the title, either for a new domain or from the loaded domain, and BuildPage lays the form
 * out as literal HTML around the controls. OnPreRender fills the controls from the domain when a
 * bind was requested, then emits script that shows or hides the catch-all and auto-detect rows.
 * The create flag, domain ID and picked catch-all mailbox are kept in ViewState across postbacks,
 * while the loaded domain is cached in a field for one request only. Save and delete clear the
 * cached domain list and close the dialog with a command string, and cancel closes it without one.
 */
namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using PellaLor.Common;
    using PellaLor.Common.Resources.Text;
    using PellaLor.Common.Web.Controls;
    using PellaLor.SMTP.Administration.Resources.Text;
    using PellaLor.SMTP.Data.Schemas;
    using PellaLor.SMTP.UserDirectory;

    public sealed partial class ModalDialogConfigureDomain : SecureModalDialog
    {
        #region Constants
        /// <summary>
        /// Pixel size applied to the dialog in the constructor.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS = 600;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 350;

        /// <summary>
        /// One shared GroupName makes the four domain-type radio buttons mutually exclusive in the
        /// browser.
        /// </summary>
        private const string RADIOBUTTON_DOMAINTYPE_GROUPNAME = "GROUPDOMAINTYPE";

        /// <summary>
        /// Days added to today for the default auto-detect expiration when a new domain is created
        /// on an ADAM user directory, e.g. today plus 21 days.
        /// </summary>
        private const int DEFAULT_AUTODETECT_MAILBOXES_EXPIRATION_DAYS = 21;

        /// <summary>
        /// Command strings handed to Close so the caller can tell the outcome: save passes
        /// CMD_UPDATE whether the domain was created or edited, and delete passes CMD_DELETE.
        /// </summary>
        public const string CMD_DELETE = "DELETE";
        public const string CMD_CREATE = "CREATE";
        public const string CMD_UPDATE = "UPDATE";
        #endregion

        #region Controls
        /// <summary>
        /// Sits between table tags in the inner table, so any text written into it must be a
        /// complete table row.
        /// </summary>
        private LiteralControl _errorMessage = null;

        private ExImageButton _btnChooseCatchAllMailbox = null;

        private ExImageButton _btnSaveChanges = null;
        private ExImageButton _btnCancelChanges = null;
        private ExImageButton _btnDeleteDomain = null;

        private ExTextBox _txtDomain = null;
        private ExTextBox _txtCatchAllMailbox = null;

        /// <summary>
        /// Nested mailbox picker, hidden until the choose button is clicked; its close event
        /// delivers the chosen mailbox ID as a byte array.
        /// </summary>
        private ModalDialogChooseMailbox _dlgChooseMailbox = null;

        private RadioButton _rdbPassThrough = null;
        private RadioButton _rdbUseCatchAll = null;
        private RadioButton _rdbRejectAllUnknown = null;
        private RadioButton _rdbAutoDetectMailboxes = null;

        private Control _pnlCatchAll = null;

        /// <summary>
        /// The clear button empties this by setting DateTime.MinValue, the same value save stores
        /// for domains that are not auto-detect.
        /// </summary>
        private DatePicker _dateAutoDetectMailboxesExpirationDate = null;

        private ExImageButton _btnClearAutoDetectMailboxesExpirationDate;
        #endregion

        #region Fields
        /// <summary>
        /// Cached for the current request only and not kept in ViewState, so each postback reloads
        /// it through the Domain property.
        /// </summary>
        private IDomain _domain;
        /// <summary>
        /// Not stored in ViewState, so it starts false on every request; only OnInitializeDialog
        /// sets it, which makes OnPreRender fill the controls from the domain once, while other
        /// postbacks keep the posted values.
        /// </summary>
        private bool _doDataBind;
        #endregion

        #region Constructor
        public ModalDialogConfigureDomain()
        {
            base.Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            base.Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }
        #endregion

        #region Private Properties

        private bool DoDataBind
        {
            set
            {
                this._doDataBind = value;
            }
            get
            {
                return this._doDataBind;
            }
        }
        #endregion

        #region Public properties
        /// <summary>
        /// ViewState is read first. If it has no value, the flag is taken from the secure query
        /// string and copied into ViewState, so later postbacks keep it even without the query
        /// string. A value missing from both places means edit mode (false). Convert.ToBoolean
        /// accepts "true" or "false" in any letter case and throws FormatException for other text.
        /// </summary>
        public bool CreateNew
        {
            get
            {
                object obj = this.ViewState["createNew"];
                if (null != obj)
                {
                    return Convert.ToBoolean(obj);
                }
                string strObj = (string)SecureQueryString["createNew"];
                obj = strObj;
                if (null != obj)
                {
                    this.CreateNew = Convert.ToBoolean(obj);
                    return Convert.ToBoolean(obj);
                }
                return false;
            }
            set
            {
                this.ViewState["createNew"] = value;
            }
        }

        /// <summary>
        /// Stored in ViewState as the Guid's 16-byte array. When nothing is stored the result is
        /// Guid.Empty, which the Domain property treats as no domain.
        /// </summary>
        public Guid UniqueDomainID
        {
            get
            {
                Byte[] uniqueDomainIDByteArray = this.ViewState["uniqueDomainID"] as Byte[];
                if (null == uniqueDomainIDByteArray)
                {
                    return Guid.Empty;
                }
                return new Guid(uniqueDomainIDByteArray);
            }
            set
            {
                this.ViewState["uniqueDomainID"] = value.ToByteArray();
            }
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// Loads the domain lazily from the cached domain list, only in edit mode and only with a
        /// non-empty ID; otherwise it stays null. Once found, the domain is kept in _domain for the
        /// rest of the request.
        /// </summary>
        private IDomain Domain
        {
            get
            {
                if (null == this._domain)
                {
                    if (!this.CreateNew)
                    {
                        if (this.UniqueDomainID != Guid.Empty)
                        {
                            this._domain = CacheManager.GetDomainList(true).GetDomain(this.UniqueDomainID);
                        }
                    }
                }
                return this._domain;
            }
        }

        /// <summary>
        /// Resolution order: first a mailbox picked in this dialog (ViewState), then in edit mode
        /// the stored domain's catch-all, else Guid.Empty. Edit mode requires Domain to be found,
        /// since its value is read directly. OnInitializeDialog clears the ViewState entry, so a
        /// reopened dialog falls back to the domain's value.
        /// </summary>
        private Guid CatchAllMailboxID
        {
            get
            {
                Byte[] catchAllMailboxIDByteArray = this.ViewState["CatchAllMailboxID"] as Byte[];
                if (null != catchAllMailboxIDByteArray)
                {
                    return new Guid(catchAllMailboxIDByteArray);
                }
                if (!this.CreateNew)
                {
                    return this.Domain.CatchAllMailboxID;
                }
                return Guid.Empty;
            }
            set
            {
                this.ViewState["CatchAllMailboxID"] = value.ToByteArray();
            }
        }

        /// <summary>
        /// Sets the title before calling the base implementation. A new domain gets the create
        /// text; an edited one gets "configure text :: domain name", e.g. "Configure domain ::
        /// example.com". Edit mode requires the domain to load, because its DomainName is read
        /// here.
        /// </summary>
        protected override void CreateChildControls()
        {
            if (this.CreateNew)
            {
                base.Title = ConfigurationDomainTextResources.GetText(LanguageID, ConfigurationDomainTextResources.TextIDCreateNewDomain);
            }
            else
            {
                this._domain = this.Domain;
                base.Title = string.Format("{0} :: {1}", ConfigurationDomainTextResources.GetText(LanguageID, ConfigurationDomainTextResources.TextIDConfigureDomain), this._domain.DomainName);
            }
            base.CreateChildControls();
            // Marks the child controls as built so they are not created a second time during this
            // request.
            base.ChildControlsCreated = true;
        }
        #endregion

        #region BuildPage
        /// <summary>
        /// Creates every control and lays them out as nested HTML tables built from literal
        /// strings. The outer table holds the title row and a divider; the inner table holds the
        /// error row, domain name, type radios, catch-all row and auto-detect row. Rows that get
        /// toggled carry CSS classes prefixed with ClientID, so the jQuery selectors affect only
        /// this dialog's rows. Controls must be added in this order, because the literals open and
        /// close tags around them.
        /// </summary>
        protected override void BuildPage()
        {
            #region Create controls
            this._errorMessage = new LiteralControl("");

            this._btnSaveChanges = new ExImageButton();
            // Fixed IDs keep each control's name stable across postbacks, so click events and
            // posted values are matched back to the same control.
            this._btnSaveChanges.ID = "_btnSaveChanges";
            this._btnSaveChanges.Text = CommonPhrases.GetText(LanguageID, 0);
            this._btnSaveChanges.Click += new EventHandler(this._btnSaveChanges_Click);

            this._btnCancelChanges = new ExImageButton();
            this._btnCancelChanges.ID = "_btnCancelChanges";
            this._btnCancelChanges.Text = CommonPhrases.GetText(LanguageID, 1);
            this._btnCancelChanges.Click += new EventHandler(this._btnCancelChanges_Click);

            this._btnDeleteDomain = new ExImageButton();
            this._btnDeleteDomain.ID = "_btnDeleteDomain";
            this._btnDeleteDomain.Text = CommonPhrases.GetText(LanguageID, 2);
            this._btnDeleteDomain.Click += new EventHandler(this._btnDeleteDomain_Click);

            this._pnlCatchAll = new Control();
            this._pnlCatchAll.ID = "_pnlCatchAll";

            this._txtDomain = new ExTextBox();
            this._txtDomain.ID = "_txtDomain";
            this._txtDomain.Width = new Unit("100%");
            this._txtDomain.WaterMarkText = ConfigurationDomainTextResources.GetText(LanguageID, ConfigurationDomainTextResources.TextIDEnterDomainName);

            this._btnChooseCatchAllMailbox = new ExImageButton();
            this._btnChooseCatchAllMailbox.ID = "_btnChooseCatchAllMailbox";
            this._btnChooseCatchAllMailbox.Text = ConfigurationDomainTextResources.GetText(LanguageID, ConfigurationDomainTextResources.TextIDChooseCatchAllMailbox);
            this._btnChooseCatchAllMailbox.Click += new EventHandler(this._btnChooseCatchAllMailbox_Click);

            this._txtCatchAllMailbox = new ExTextBox();
            this._txtCatchAllMailbox.ID = "_txtCatchAllMailbox";
            this._txtCatchAllMailbox.Width = new Unit("100%");
            this._txtCatchAllMailbox.WaterMarkText = ConfigurationDomainTextResources.GetText(LanguageID, ConfigurationDomainTextResources.TextIDSelectCatchAllMailbox);
            // The user picks the catch-all mailbox through the picker dialog rather than typing
            // it; OnPreRender makes focusing this box open the picker.
            this._txtCatchAllMailbox.ReadOnly = true;

            this._dlgChooseMailbox = new ModalDialogChooseMailbox();
            this._dlgChooseMailbox.ID = "_dlgChooseMailbox";
            this._dlgChooseMailbox.Visible = false;
            this._dlgChooseMailbox.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgChooseMailbox_OnModalDialogClose);

            this._rdbPassThrough = new RadioButton();
            this._rdbPassThrough.ID = "_rdbPassThrough";
            this._rdbPassThrough.GroupName = RADIOBUTTON_DOMAINTYPE_GROUPNAME;
            this._rdbPassThrough.Text = ConfigurationDomainTextResources.GetText(LanguageID, ConfigurationDomainTextResources.TextIDPassThrough);
            // These handlers work only in the browser and toggle the two option rows without a
            // postback. Pass-through and reject hide both rows, catch-all shows its own row, and
            // auto-detect shows its own row.
            this._rdbPassThrough.Attributes.Add("onclick", 
                "javascript:jQuery('."+this.ClientID + "_catchAllTable').hide();jQuery('."+this.ClientID+"_autoDetectMailboxesTable').hide();");

            this._rdbUseCatchAll = new RadioButton();
            this._rdbUseCatchAll.ID = "_rdbUseCatchAll";
            this._rdbUseCatchAll.GroupName = RADIOBUTTON_DOMAINTYPE_GROUPNAME;
            this._rdbUseCatchAll.Text = ConfigurationDomainTextResources.GetText(LanguageID, ConfigurationDomainTextResources.TextIDUseCatchAllMailbox);
            this._rdbUseCatchAll.Attributes.Add("onclick","javascript:jQuery('."+this.ClientID+"_catchAllTable').show();jQuery('."+this.ClientID+"_autoDetectMailboxesTable').hide();");

            this._rdbRejectAllUnknown = new RadioButton();
            this._rdbRejectAllUnknown.ID = "_rdbRejectAllUnknown";
            this._rdbRejectAllUnknown.GroupName = RADIOBUTTON_DOMAINTYPE_GROUPNAME;
            this._rdbRejectAllUnknown.Text = ConfigurationDomainTextResources.GetText(LanguageID, ConfigurationDomainTextResources.TextIDRejectEmailsSentToUnknownRecipients);
            this._rdbRejectAllUnknown.Attributes.Add("onclick","javascript:jQuery('."+this.ClientID+"_catchAllTable').hide();jQuery('."+this.ClientID+"_autoDetectMailboxesTable').hide();");

            this._rdbAutoDetectMailboxes = new RadioButton();
            this._rdbAutoDetectMailboxes.ID = "_rdbAutoDetectMailboxes";
            this._rdbAutoDetectMailboxes.GroupName = RADIOBUTTON_DOMAINTYPE_GROUPNAME;
            this._rdbAutoDetectMailboxes.Text = ConfigurationDomainTextResources.GetText(LanguageID, ConfigurationDomainTextResources.TextIDAutoDetectMailboxes);
            this._rdbAutoDetectMailboxes.Attributes.Add("onclick", "javascript:jQuery('." + this.ClientID + "_catchAllTable').hide();jQuery('." + this.ClientID + "_autoDetectMailboxesTable').show();");

            this._dateAutoDetectMailboxesExpirationDate = new DatePicker();
            this._dateAutoDetectMailboxesExpirationDate.ID = "_dateAutoDetectMailboxesExpirationDate";

            this._btnClearAutoDetectMailboxesExpirationDate = new ExImageButton();
            this._btnClearAutoDetectMailboxesExpirationDate.ID = "_btnClearAutoDetectMailboxesExpirationDate";
            this._btnClearAutoDetectMailboxesExpirationDate.Text = CommonPhrases.GetText(LanguageID, 167);
            this._btnClearAutoDetectMailboxesExpirationDate.Click += new EventHandler(_btnClearAutoDetectMailboxesExpirationDate_Click);
            this._btnClearAutoDetectMailboxesExpirationDate.ImageAlign = ImageAlign.AbsBottom;
            #endregion

            #region Add controls
            this.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">"));

            // The title is HTML-encoded because in edit mode it contains the domain name.
            this.Controls.Add(new LiteralControl("<tr>" +
                                        "<td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">" + HttpUtility.HtmlEncode(base.Title) + "</td>" +
                                    "</tr>"));

            this.Controls.Add(new LiteralControl("<tr>" +
                                        "<td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td>" +
                                    "</tr>"));

            this.Controls.Add(new LiteralControl("<tr>" +
                                        "<td>"));

            this.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));

            this.Controls.Add(this._errorMessage);

            this.Controls.Add(new LiteralControl("<tr>" +
                                        "<td style=\"white-space:nowrap;width:" + 110 + "px;\">" + ConfigurationDomainTextResources.GetText(LanguageID, ConfigurationDomainTextResources.TextIDDomain) + ": </td>" +
                                        "<td colspan=\"2\">"));
            this.Controls.Add(this._txtDomain);
            
            this.Controls.Add(new LiteralControl("</td></tr>" +
                                    "<tr>" +
                                        "<td style=\"white-space:nowrap;vertical-align:top;width:" + 110 + "px;\">" + ConfigurationDomainTextResources.GetText(LanguageID, ConfigurationDomainTextResources.TextIDDomainType) + ": </td>" +
                                        "<td colspan=\"2\">"));
            this.Controls.Add(this._rdbAutoDetectMailboxes);
            this.Controls.Add(new LiteralControl("<br/>"));
            this.Controls.Add(this._rdbUseCatchAll);
            this.Controls.Add(new LiteralControl("<br/>"));
            this.Controls.Add(this._rdbRejectAllUnknown);
            this.Controls.Add(new LiteralControl("<br/>"));
            this.Controls.Add(this._rdbPassThrough);

            // The class goes on both the tr and its td elements, so one jQuery class selector
            // shows or hides all of them together.
            this.Controls.Add(new LiteralControl("</td></tr>" +
                                    "<tr class=\"" + this.ClientID + "_catchAllTable\">" +
                                        "<td class=\"" + this.ClientID + "_catchAllTable\"" + " style=\"white-space:nowrap;vertical-align:top;width:" + 110 + "px;\">" + ConfigurationDomainTextResources.GetText(LanguageID, ConfigurationDomainTextResources.TextIDCatchAllMailbox) + ": </td>" +
                                        "<td class=\"" + this.ClientID + "_catchAllTable\">"));
            this.Controls.Add(this._txtCatchAllMailbox);

            this.Controls.Add(new LiteralControl("</td>" +
                                        "<td style=\"width:1px;\" class=\"" + this.ClientID+"_catchAllTable\"" + ">"));
            this.Controls.Add(this._btnChooseCatchAllMailbox);

            // The picker is nested inside the choose-button cell and only renders once it is made
            // visible.
            this.Controls.Add(this._dlgChooseMailbox);

            this.Controls.Add(new LiteralControl("</td></tr>" +
                                        "<tr class=\""+this.ClientID+"_autoDetectMailboxesTable\">" +
                                        "<td class=\""+this.ClientID+"_autoDetectMailboxesTable\"" + " style=\"white-space:nowrap;vertical-align:top;width:" + 110 + "px;\">" + ConfigurationDomainTextResources.GetText(LanguageID, ConfigurationDomainTextResources.TextIDAutoDetectionExpiration) + ": </td>" +
                                                "<td colspan=\"2\" class=\""+this.ClientID+"_autoDetectMailboxesTable\""+">"));
            
            this.Controls.Add(this._dateAutoDetectMailboxesExpirationDate);
            this.Controls.Add(new LiteralControl("&nbsp;"));
            this.Controls.Add(this._btnClearAutoDetectMailboxesExpirationDate);

            this.Controls.Add(new LiteralControl("<br/><div style=\"font-size:9px;font-weight:bold;font-style:italic;margin-top:5px;\">" + ConfigurationDomainTextResources.GetText(LanguageID, ConfigurationDomainTextResources.TextIDAutoDectionExpirationWarning) + "</div>"));

            this.Controls.Add(new LiteralControl("</td></tr></table>" +
                                    "</td>" +
                                "</tr>"));
            

            // Delete is offered only when editing an existing domain.
            if (this.CreateNew == false)
            {
                LeftBottomCell.Controls.Add(this._btnDeleteDomain);
            }
            RightBottomCell.Controls.Add(this._btnSaveChanges);
            RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
            RightBottomCell.Controls.Add(this._btnCancelChanges);
            #endregion

            this.Controls.Add(new LiteralControl("</table>"));
        }
        #endregion

        /// <summary>
        /// Turns the editing controls on or off to match the user's administration rights; cancel
        /// is left as it is, so the dialog can still be closed.
        /// </summary>
        protected override void SetPageAdministrationState(bool adminAllowed)
        {
            base.SetPageAdministrationState(adminAllowed);
            
            this._btnDeleteDomain.Enabled = adminAllowed;
            this._txtDomain.Enabled = adminAllowed;
            this._btnChooseCatchAllMailbox.Enabled = adminAllowed;
            this._txtCatchAllMailbox.Enabled = adminAllowed;
            this._btnSaveChanges.Enabled = adminAllowed;
            this._btnClearAutoDetectMailboxesExpirationDate.Enabled = adminAllowed;
        }

        private void _btnClearAutoDetectMailboxesExpirationDate_Click(object sender, EventArgs e)
        {
            // Clears the date only in the control; the domain changes only when Save is clicked.
            this._dateAutoDetectMailboxesExpirationDate.Date = DateTime.MinValue;
        }

        #region OnInitialize()
        /// <summary>
        /// Resets the form text and the picked catch-all mailbox so values from an earlier opening
        /// don't carry over, then sets the flag that makes OnPreRender reload from the domain.
        /// </summary>
        protected override void OnInitializeDialog()
        {
            this._txtDomain.Text = string.Empty;
            this._txtCatchAllMailbox.Text = string.Empty;
            // Removing the picked ID lets CatchAllMailboxID fall back to the domain's stored
            // value.
            this.ViewState["CatchAllMailboxID"] = null;

            DoDataBind = true;
        }
        #endregion

        #region Private methods
        private void SetErrorMessage(Exception ex)
        {
            SetErrorMessage(ex.Message);
        }
        /// <summary>
        /// Wraps the message in a row spanning all three columns of the inner table.
        /// </summary>
        private void SetErrorMessage(string message)
        {
            this._errorMessage.Text = "<tr><td colspan=\"3\"><font color=\"red\">" + message + "</font></td></tr>";
        }
        #endregion

        #region event handler for dialog "select catch all mailbox"
        /// <summary>
        /// Result carries the picked mailbox ID as bytes; a null or empty result means nothing was
        /// picked, and the current choice stays. The ID is stored even if the user isn't found in
        /// the cached user list, in which case the text box keeps its old text.
        /// </summary>
        private void _dlgChooseMailbox_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            if (e.Result != null)
            {
                if (e.Result.Length != 0)
                {
                    this.CatchAllMailboxID = new Guid(e.Result);

                    ISMTPUser user = CacheManager.GetUserList(true).GetUser(this.CatchAllMailboxID) as ISMTPUser;
                    if (null != user)
                    {
                        this._txtCatchAllMailbox.Text = user.Username;
                    }
                }
            }
        }
        #endregion

        #region Buttons Click handler
        /// <summary>
        /// Opens the picker with this dialog's language and user group and flags it for
        /// initialization.
        /// </summary>
        private void _btnChooseCatchAllMailbox_Click(object sender, EventArgs e)
        {
            this._dlgChooseMailbox.LanguageID = base.LanguageID;
            this._dlgChooseMailbox.UsergroupID = base.UsergroupID;
            this._dlgChooseMailbox.Visible = this._dlgChooseMailbox.InitializeDialog = true;
        }

        /// <summary>
        /// If the domain can't be loaded, nothing is deleted, but the dialog still closes with
        /// CMD_DELETE. Clearing the cached domain list makes the next read load the list again.
        /// </summary>
        private void _btnDeleteDomain_Click(object sender, EventArgs e)
        {
            if (null != this.Domain)
            {
                SMTPAdministrationFactory.Current.DeleteDomain(this.Domain);
                CacheManager.ClearDomainList();
            }
            base.Close(CMD_DELETE);
        }

        private void _btnCancelChanges_Click(object sender, EventArgs e)
        {
            base.Close();
        }

        /// <summary>
        /// Proceeds only when ValidateSettings succeeds; otherwise the dialog stays open. A new
        /// domain gets a fresh Guid, the dialog's CatchAllMailboxID and the current user group. An
        /// edit reloads the domain from the cache and overwrites its fields.
        /// </summary>
        private void _btnSaveChanges_Click(object sender, EventArgs e)
        {
            string domainName;
            DomainTypeEnum domainType;
            Guid catchAllMailbox = Guid.Empty;
            DateTime autoDetectMailboxesExpirationDate;

            if (ValidateSettings(out domainName, out domainType, out catchAllMailbox, out autoDetectMailboxesExpirationDate) == true)
            {
                if (this.CreateNew == true)
                {
                    // Create domain
                    IDomain newDomain = new PellaLor.SMTP.UserDirectory.Domain(Guid.NewGuid()
                        , domainName
                        , domainType
                        , this.CatchAllMailboxID
                        , autoDetectMailboxesExpirationDate
                        , UsergroupID);
                    SMTPAdministrationFactory.Current.AddDomain(newDomain);
                }
                else
                {
                    // Modify existing domain
                    IDomain existingDomain = CacheManager.GetDomainList(true).GetDomain(this.UniqueDomainID);
                    if (null != existingDomain)
                    {
                        existingDomain.DomainName = domainName;
                        existingDomain.DomainType = domainType;
                        // The catch-all mailbox is kept only for UseCatchAll; e.g. switching a
                        // catch-all domain to reject stores Guid.Empty.
                        existingDomain.CatchAllMailboxID = (domainType == DomainTypeEnum.UseCatchAll ? this.CatchAllMailboxID : Guid.Empty);
                        // The expiration is taken from the picker only for auto-detect; every
                        // other type stores DateTime.MinValue.
                        existingDomain.AutoDetectMailboxesExpirationDateTime = (domainType == DomainTypeEnum.AutoDetectMailboxes ? this._dateAutoDetectMailboxesExpirationDate.Date : DateTime.MinValue);
                        SMTPAdministrationFactory.Current.UpdateDomain(existingDomain);
                    }
                }

                // Cleared after both the create and the edit path, so the changed domain is read
                // fresh next time.
                CacheManager.ClearDomainList();

                base.Close(CMD_UPDATE);
            }
        }
        #endregion

        #region BindData
        /// <summary>
        /// Fills the controls. A new domain gets a default type that depends on the installation's
        /// user directory type, and an existing domain gets its stored name, date and type. The
        /// catch-all box then shows the username for CatchAllMailboxID, or is emptied when that ID
        /// is Guid.Empty.
        /// </summary>
        private void BindData()
        {
            if (true == this.CreateNew)
            {
                // Check the UserDirectoryType
                UserDirectoryTypeEnum userDirectoryType = (UserDirectoryTypeEnum)CacheManager.GetInstallationDetails(true).Installation.Rows[0]["UserDirectoryType"];
                // UserDirectoryType is read from the first installation row. An ADAM directory
                // defaults to auto-detect with an expiration of today plus 21 days; any other
                // directory defaults to rejecting unknown recipients.
                if (UserDirectoryTypeEnum.ADAM == userDirectoryType)
                {
                    this._rdbAutoDetectMailboxes.Checked = true;
                    this._dateAutoDetectMailboxesExpirationDate.Date = DateTime.Today.AddDays(DEFAULT_AUTODETECT_MAILBOXES_EXPIRATION_DAYS);
                }
                else
                {
                    this._rdbRejectAllUnknown.Checked = true;
                }
            }
            else
            {
                IDomain domain = this.Domain;
                this._txtDomain.Text = domain.DomainName;
                // The date is filled for every type, so switching to auto-detect in the browser
                // shows the stored value.
                this._dateAutoDetectMailboxesExpirationDate.Date = domain.AutoDetectMailboxesExpirationDateTime;
                // One radio is checked for each listed type; a type not listed here leaves all
                // four unchecked.
                switch (domain.DomainType)
                {
                    case DomainTypeEnum.PassThrough:            this._rdbPassThrough.Checked = true; break;
                    case DomainTypeEnum.RejectAllUnknown:       this._rdbRejectAllUnknown.Checked = true; break;
                    case DomainTypeEnum.UseCatchAll:             this._rdbUseCatchAll.Checked = true; break;
                    case DomainTypeEnum.AutoDetectMailboxes:    this._rdbAutoDetectMailboxes.Checked = true; break;
                }
            }

            Guid catchAllMailboxID = this.CatchAllMailboxID;
            if (catchAllMailboxID == Guid.Empty)
            {
                this._txtCatchAllMailbox.Text = string.Empty;
            }
            else
            {
                // If the ID is not found among the cached users, the text box keeps whatever it
                // already held.
                ISMTPUser user = CacheManager.GetUserList(true).GetUser(catchAllMailboxID) as ISMTPUser;
                if (null != user)
                {
                    this._txtCatchAllMailbox.Text = user.Username;
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs after the click handlers of the same request, so BindData sees a flag set by
        /// OnInitializeDialog and the script reflects the final radio choice.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (this.DoDataBind)
            {
                BindData();
            }

            if (this.AdministrationAllowed == true)
            {
                // For users with administration rights, focusing the read-only catch-all box posts
                // back as if the choose button were clicked, which opens the picker; returning
                // false stops the browser's default handling.
                this._txtCatchAllMailbox.Attributes.Add("onfocus", "javascript:SfCJS.OnButtonClickWaitDialog('noop');" + ASPNetHelper.GetPostBackEventReference(this.Page, this._btnChooseCatchAllMailbox) + ";return false;");
            }

            // Sets the initial visibility of the two option rows on page load to match the checked
            // radio, because the radio onclick handlers only run when a radio is clicked.
            ASPNetHelper.RegisterClientScriptBlock(this.Page
                , "DOMAINTYPEJS"
                , ASPNetHelper.BuildJavaScriptTag("jQuery(document).ready(function(){jQuery('." + this.ClientID + "_catchAllTable')." + (this._rdbUseCatchAll.Checked == true ? "show()" : "hide()") + ";jQuery('." + this.ClientID + "_autoDetectMailboxesTable')." + (this._rdbAutoDetectMailboxes.Checked == true ? "show()" : "hide()") + ";});"));
        }
    }
}
