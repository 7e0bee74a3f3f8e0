/*
 * Builds and runs the ASP.NET edit form for one POP3 mailbox entry in the UserList table that
 * Pop3Admin exposes. CreateChildControls lays the inputs and buttons out as an HTML table, and
 * OnInit builds them early so their postback events fire. BindData loads the row whose uniqueID
 * equals UserUniqueID, or resets the form to defaults when no row matches. Save validates the
 * inputs, then updates that row or adds a new one, writes the list back through Pop3Admin.UserList
 * and clears Pop3Admin.DoConfigureMailbox. UserUniqueID and RecipientID are kept in ViewState as
 * Guid byte arrays, so they survive postbacks between the dialog, bind and save steps.
 */
using PellaLor.Common.Web.Controls;
using System;
using System.Linq;
using PellaLor.Common.PluginService.Pop3Connector.Data.Schemas;
using HttpRequest = System.Web.HttpRequest;
using HttpResponse = System.Web.HttpResponse;
using HttpSessionState = System.Web.SessionState.HttpSessionState;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using PellaLor.Common.PluginService.Pop3Connector.Resources.Text;
using PellaLor.Common.PluginService.Pop3Connector.Web.Controls.ModalDialog;
using PellaLor.Common.PluginService.Pop3Connector.Web.Controls;
using PellaLor.Common.Web;
using PellaLor.Common.PluginService.Pop3Connector;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.PluginService.Pop3Connector.Web.Controls.Administration
{
    /// <summary>
    /// Represents the main place holder that can be used to administrate pop3 connector mailboxes.
    /// </summary>
    internal sealed class ConfigureMailboxPlaceHolder : Pop3ConnectorPlaceHolder
    {
        #region Private constants
        /// <summary>
        /// Pixel width written into the label column's td width attribute; the recipient row's
        /// middle cell uses SECOND_COLUMN_WIDTH so the select button fits in the third column.
        /// </summary>
        private const int FIRST_COLUMN_WIDTH = 150;
        private const int SECOND_COLUMN_WIDTH = 250;
        #endregion Private constants

        #region Private variables
        private ExTextBox _txtConfigureMailboxServer;
        private ExTextBox _txtConfigureMailboxServerPort;
		
        private ExTextBox _txtConfigureMailboxUsername;
        private ExSecureTextBox _txtConfigureMailboxPassword;

        private CheckBox _chkConfigureMailboxEnabled;

        private CheckBox _chkConfigureMailboxDeleteMessagesEnabled;
        private ExTextBox _txtConfigureMailboxDeleteMessagesDays;

        private ExTextBox _txtConfigureMailboxRecipientUsername;

        private ExImageButton _btnConfigureMailboxSelectRecipient;
        private ExImageButton _btnConfigureMailboxSaveChanges;
        private ExImageButton _btnConfigureMailboxDeleteMailbox;
        private ExImageButton _btnConfigureMailboxCancelChanges;
        private DropDownList _ddlRetentionDays;
        private CheckBox _chkConfigureMailboxUseTLS;
        #endregion Private variables        
        
        #region Modal dialog
        /// <summary>
        /// Recipient picker, added to the recipient row but hidden until the select button is
        /// clicked; its close event stores the chosen Guid in RecipientID.
        /// </summary>
        private ModalDialogChooseRecipient _dlgChooseRecipient;
        #endregion Modal dialog

        #region Private classes
        /// <summary>
        /// Cache for UserUniqueID; Guid.Empty here means "not read yet", so the getter falls back
        /// to ViewState.
        /// </summary>
        private Guid _userUniqueID = Guid.Empty;
        #endregion Private classes

        public ConfigureMailboxPlaceHolder()
        {

        }

        #region Properties/Methods

        /// <summary>
        /// Gets or sets the recipient that is selected from the recipient selection dialog
        /// </summary>
        private Guid RecipientID
        {
            get
            {
                // The Guid is stored as its 16-byte array; when no value has been saved yet, the
                // cast yields null and the property returns Guid.Empty.
                byte[] bRecipientID = ViewState["RecipientID"] as byte[];

                if (bRecipientID != null)
                    return new Guid(bRecipientID);
                else
                    return Guid.Empty;
            }
            set
            {
                ViewState["RecipientID"] = value.ToByteArray();
            }
        }

        /// <summary>
        /// Gets or sets the unique ID of the user that needs to be configured
        /// </summary>
        internal Guid UserUniqueID
        {
            get 
            {
                // Only an empty cache triggers a ViewState read, so on a new request the first get
                // restores the ID that an earlier request saved, and later gets reuse the field.
                if (_userUniqueID == Guid.Empty)
                {
                    byte[] tmpbuser = ViewState["UserUniqueID"] as byte[];

                    if (tmpbuser != null)
                        _userUniqueID = new Guid(tmpbuser);
                }
                return _userUniqueID;
            }
            set
            {
                // Both the field and ViewState are written, so the value holds for this request
                // and comes back on the next postback; setting Guid.Empty stores the empty Guid's
                // bytes, which read back as Guid.Empty.
                _userUniqueID = value;
                ViewState["UserUniqueID"] = value.ToByteArray();
            }
        }
        #endregion Properties

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Building the child controls during Init gives them their fixed IDs before postback
            // data and events are processed, so the click and CheckedChanged handlers wired in
            // CreateChildControls run on postback.
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            _txtConfigureMailboxServer = new ExTextBox();
            _txtConfigureMailboxServer.ID = "_txtConfigureMailboxServer";
            _txtConfigureMailboxServer.WaterMarkText = Pop3TextResource.GetText(Pop3Admin.LanguageID, 8);
            _txtConfigureMailboxServer.Width = new Unit("100%");

            _txtConfigureMailboxServerPort = new ExTextBox();
            _txtConfigureMailboxServerPort.ID = "_txtConfigureMailboxServerPort";
            _txtConfigureMailboxServerPort.WaterMarkText = Pop3TextResource.GetText(Pop3Admin.LanguageID, 9);            
            // 110 is the standard plain POP3 port and is the default until a bound row or the TLS
            // checkbox changes it.
            _txtConfigureMailboxServerPort.Text = "110";                     

            _txtConfigureMailboxUsername = new ExTextBox();
            _txtConfigureMailboxUsername.ID = "_txtConfigureMailboxUsername";
            _txtConfigureMailboxUsername.WaterMarkText = Pop3TextResource.GetText(Pop3Admin.LanguageID, 10);            
            _txtConfigureMailboxUsername.Width = new Unit("100%");			

            _txtConfigureMailboxPassword = new ExSecureTextBox();
            _txtConfigureMailboxPassword.ID = "_txtConfigureMailboxPassword";
            _txtConfigureMailboxPassword.Width = new Unit("100%");
            _txtConfigureMailboxPassword.TextMode = ExSecureTextBox.TextModeEnum.Password;         
            
            _chkConfigureMailboxEnabled = new CheckBox();
            _chkConfigureMailboxEnabled.ID = "_chkConfigureMailboxEnabled";
            
            _chkConfigureMailboxDeleteMessagesEnabled = new CheckBox();
            _chkConfigureMailboxDeleteMessagesEnabled.ID = "_chkConfigureMailboxDeleteMessagesEnabled";
            _chkConfigureMailboxDeleteMessagesEnabled.Text = Pop3TextResource.GetText(Pop3Admin.LanguageID, 13);            

            _txtConfigureMailboxDeleteMessagesDays = new ExTextBox();
            _txtConfigureMailboxDeleteMessagesDays.ID = "_txtConfigureMailboxDeleteMessageDays";
            _txtConfigureMailboxDeleteMessagesDays.WaterMarkText = Pop3TextResource.GetText(Pop3Admin.LanguageID, 14);            
            _txtConfigureMailboxDeleteMessagesDays.Width = new Unit("100%");          

            _txtConfigureMailboxRecipientUsername = new ExTextBox();
            _txtConfigureMailboxRecipientUsername.ID = "_txtConfigureMailboxRecipientUsername";
            _txtConfigureMailboxRecipientUsername.WaterMarkText = Pop3TextResource.GetText(Pop3Admin.LanguageID, 15);            
            _txtConfigureMailboxRecipientUsername.Width = new Unit("100%");           

            _chkConfigureMailboxUseTLS = new CheckBox();
            _chkConfigureMailboxUseTLS.ID = "_chkConfigureMailboxUseTLS";
            // AutoPostBack posts the page as soon as the box is toggled, so the port field is
            // rewritten on the server right away.
            _chkConfigureMailboxUseTLS.AutoPostBack = true;
            _chkConfigureMailboxUseTLS.CheckedChanged += new EventHandler(_chkConfigureMailboxUseTLS_CheckedChanged);

            _btnConfigureMailboxSelectRecipient = new ExImageButton();
            _btnConfigureMailboxSelectRecipient.ID = "_btnConfigureMailboxSelectRecipient";
            _btnConfigureMailboxSelectRecipient.Text = Pop3TextResource.GetText(Pop3Admin.LanguageID, 16);            
            _btnConfigureMailboxSelectRecipient.Click += new EventHandler(btnConfigureMailboxSelectRecipient_Click);

            _btnConfigureMailboxSaveChanges = new ExImageButton();
            _btnConfigureMailboxSaveChanges.ID = "_btnConfigureMailboxSaveChanges";
            _btnConfigureMailboxSaveChanges.Text = Pop3TextResource.GetText(Pop3Admin.LanguageID, 24);            
            _btnConfigureMailboxSaveChanges.Click += new EventHandler(btnConfigureMailboxSaveChanges_Click);

            _btnConfigureMailboxDeleteMailbox = new ExImageButton();
            _btnConfigureMailboxDeleteMailbox.ID = "_btnConfigureMailboxDeleteMailbox";
            _btnConfigureMailboxDeleteMailbox.Text = Pop3TextResource.GetText(Pop3Admin.LanguageID, 25);            
            _btnConfigureMailboxDeleteMailbox.Click += new EventHandler(btnConfigureMailboxDeleteMailbox_Click);

            _btnConfigureMailboxCancelChanges = new ExImageButton();
            _btnConfigureMailboxCancelChanges.ID = "_btnConfigureMailboxCancelChanges";
            _btnConfigureMailboxCancelChanges.Text = Pop3TextResource.GetText(Pop3Admin.LanguageID, 26);            
            _btnConfigureMailboxCancelChanges.Click += new EventHandler(btnConfigureMailboxCancelChanges_Click);

            // The dialog receives Pop3Admin and the current language so its text matches the rest
            // of the form.
            _dlgChooseRecipient = new ModalDialogChooseRecipient(Pop3Admin);
            _dlgChooseRecipient.ID = "_dlgChooseRecipient";
            _dlgChooseRecipient.Visible = false;
            _dlgChooseRecipient.LanguageID = Pop3Admin.LanguageID;
            _dlgChooseRecipient.OnModalDialogClose += new ModalDialogResultEventHandler(dlgChooseRecipient_OnDialogClose);

            _ddlRetentionDays = new DropDownList();
            _ddlRetentionDays.ID = "_ddlRetentionDays";
            // Values are paired by position with the comma-separated titles from resource text 44,
            // so that text must yield no more than eight entries; -1 is the value that Save treats
            // as "do not delete messages", and the others are stored as the day count.
            int[] retentionInterval = new int[8] { -1, 0, 1, 2, 5, 7, 14, 30 };
            string[] retentionTitles = Functions.Split(Pop3TextResource.GetText(Pop3Admin.LanguageID, 44), ",");

            for (int i = 0, cnt = retentionTitles.Length; i < cnt; i++)
            {
                // Each item shows the trimmed title and posts the matching interval as text, so
                // the first title maps to "-1", the second to "0", and so on.
                _ddlRetentionDays.Items.Add(new ListItem(retentionTitles[i].Trim(), Convert.ToString(retentionInterval[i])));
            }

            // Index 0 is the "-1" entry, so a new form starts with message deletion off.
            _ddlRetentionDays.SelectedIndex = 0;
            
            // The layout is a three-column table: a label column, then the value spanning two
            // columns, except the recipient row, which splits the value into a text box and a
            // button cell.
            Controls.Add(new LiteralControl(
                "<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));

            Controls.Add(new LiteralControl(
                "<tr><td width=\"" + FIRST_COLUMN_WIDTH.ToString() + "\">"));
            Controls.Add(new LiteralControl(Pop3TextResource.GetText(Pop3Admin.LanguageID, 17) + ":"));
            Controls.Add(new LiteralControl("</td><td colspan=\"2\">"));            
            Controls.Add(_txtConfigureMailboxServer);
            Controls.Add(new LiteralControl("</td></tr><tr><td>"));

            Controls.Add(new LiteralControl(Pop3TextResource.GetText(Pop3Admin.LanguageID, 18) + ":"));
            Controls.Add(new LiteralControl("</td><td colspan=\"2\">"));            
            Controls.Add(_txtConfigureMailboxServerPort);
            Controls.Add(new LiteralControl("</td></tr><tr><td>"));

            Controls.Add(new LiteralControl(Pop3TextResource.GetText(Pop3Admin.LanguageID, 47) + ":"));
            Controls.Add(new LiteralControl("</td><td colspan=\"2\">"));
            Controls.Add(_chkConfigureMailboxUseTLS);
            Controls.Add(new LiteralControl("</td></tr><tr><td>"));

            Controls.Add(new LiteralControl(Pop3TextResource.GetText(Pop3Admin.LanguageID, 19) + ":"));
            Controls.Add(new LiteralControl("</td><td colspan=\"2\">"));
            Controls.Add(_txtConfigureMailboxUsername);
            Controls.Add(new LiteralControl("</td></tr><tr><td>"));

            Controls.Add(new LiteralControl(Pop3TextResource.GetText(Pop3Admin.LanguageID, 20) + ":"));
            Controls.Add(new LiteralControl("</td><td colspan=\"2\">"));            
            Controls.Add(_txtConfigureMailboxPassword);
            Controls.Add(new LiteralControl("</td></tr><tr><td>"));

            Controls.Add(new LiteralControl(CommonPhrases.GetText(Pop3Admin.LanguageID, 25) + ":"));
            Controls.Add(new LiteralControl("</td><td colspan=\"2\">"));            
            Controls.Add(_chkConfigureMailboxEnabled);
            Controls.Add(new LiteralControl("</td></tr><tr><td>"));

            Controls.Add(new LiteralControl(Pop3TextResource.GetText(Pop3Admin.LanguageID, 21) + ":"));
            Controls.Add(new LiteralControl("</td><td colspan=\"2\">"));
            Controls.Add(_ddlRetentionDays);
            Controls.Add(new LiteralControl("</td></tr><tr><td>"));

            Controls.Add(new LiteralControl(Pop3TextResource.GetText(Pop3Admin.LanguageID, 23) + ":"));
            Controls.Add(new LiteralControl("</td><td width=\"" + SECOND_COLUMN_WIDTH.ToString() + "\">"));
            Controls.Add(_txtConfigureMailboxRecipientUsername);
            Controls.Add(new LiteralControl("</td><td align=\"right\">"));
            Controls.Add(_btnConfigureMailboxSelectRecipient);
            // The hidden dialog sits in the same cell as the select button, so showing it does not
            // shift the table layout.
            Controls.Add(_dlgChooseRecipient);
            Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"3\">"));

            // The last row spans all three columns and holds Save, Cancel and Delete, separated by
            // non-breaking spaces.
            Controls.Add(_btnConfigureMailboxSaveChanges);
            Controls.Add(new LiteralControl("&nbsp;"));
            Controls.Add(_btnConfigureMailboxCancelChanges);
            Controls.Add(new LiteralControl("&nbsp;"));
            Controls.Add(_btnConfigureMailboxDeleteMailbox);
            Controls.Add(new LiteralControl("</td></tr></table>"));

            // Marking the children as created stops later EnsureChildControls calls, from BindData
            // or SetControlAdministrationStatus, from building a second set.
            ChildControlsCreated = true;
        }

        /// <summary>
        /// Switching TLS replaces whatever port was typed: checked gives 995, the standard
        /// POP3-over-TLS port, and unchecked gives 110.
        /// </summary>
        void _chkConfigureMailboxUseTLS_CheckedChanged(object sender, EventArgs e)
        {
            if (_chkConfigureMailboxUseTLS.Checked)
            {
                _txtConfigureMailboxServerPort.Text = Conversion.ToStringLookup(995);
            }
            else
            {
                _txtConfigureMailboxServerPort.Text = Conversion.ToStringLookup(110);
            }
        }

        #region Event handlers
        /// <summary>
        /// e.Result carries the chosen user's Guid as text; a malformed value makes the Guid
        /// constructor throw, and the message goes to Pop3Admin.SetErrorMessage instead of ending
        /// the request.
        /// </summary>
        private void dlgChooseRecipient_OnDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            // Only act when the dialog returned a result
            if (e != null && string.IsNullOrEmpty(e.Result) == false)
            {
                try
                {
                    // RecipientID is set before the name lookup, so if GetUserName throws, the new
                    // ID is already stored while the text box keeps its old name.
                    RecipientID = new Guid(e.Result);

                    _txtConfigureMailboxRecipientUsername.Text = Pop3Admin.GetUserName(new Guid(e.Result));
                }
                catch (Exception ex)
                {
                    Pop3Admin.SetErrorMessage(ex);
                }
            }
        }

        private void btnConfigureMailboxSelectRecipient_Click(object sender, EventArgs e)
        {
            // InitializeDialog is set together with Visible so the dialog is prepared when it is
            // shown on this request.
            _dlgChooseRecipient.Visible = true;
            _dlgChooseRecipient.InitializeDialog = true;
        }

        private void btnConfigureMailboxCancelChanges_Click(object sender, EventArgs e)
        {
            // Only the flag is cleared; nothing in the form is written back to the list.
            Pop3Admin.DoConfigureMailbox = false;
        }

        private void btnConfigureMailboxDeleteMailbox_Click(object sender, EventArgs e)
        {
            // The row to remove is found by matching its uniqueID to the text form of this Guid.
            Guid currentUser = this.UserUniqueID;

            UserList list = Pop3Admin.UserList;
            // Select returns every row that matches; only the first is deleted, and none is
            // deleted when the filter finds nothing.
            DataRow[] rows = list.User.Select("uniqueID='" + currentUser + "'");

            if (rows.Length > 0)
            {
                list.User.BeginInit();
                rows[0].Delete();
                list.User.EndInit();
                // AcceptChanges commits the deletion, so the row leaves the table instead of
                // staying in the Deleted state.
                list.User.AcceptChanges();

                // The changed list is assigned back to Pop3Admin.UserList, which is the only step
                // that hands the change to Pop3Admin.
                Pop3Admin.UserList = list;                
            }           

            // The flag is cleared whether or not a row was found.
            Pop3Admin.DoConfigureMailbox = false;
        }
        #endregion Event handlers

        #region Configure mailbox
        /// <summary>
        /// Validates the settings and returns if the settings are valid
        /// </summary>
        /// <param name="username">The username of the mailbox</param>
        /// <param name="password">The password of the mailbox</param>
        /// <param name="server">The server of the mailbox</param>
        /// <param name="port">The port of the mailbox</param>
        /// <param name="recipient">The recipient of the mailbox</param>
        /// <returns>True if the settings are valid, otherwise false</returns>
        private bool ValidateSettings(out string username, out string password, out string server, out ushort port, out Guid recipient)
        {
            // Checks run in a fixed order (username, password, server, recipient, port), and each
            // later check runs only while result is true, so at most one error message is set: the
            // one for the first failing field.
            bool result = true;
            username = _txtConfigureMailboxUsername.Text.Trim();
            password = _txtConfigureMailboxPassword.Text.Trim();
            server = _txtConfigureMailboxServer.Text.Trim();
            recipient = this.RecipientID;
            // port must be assigned before the method returns; it stays 0 unless TryParse succeeds
            // further down.
            port = 0;

            // Check username
            result = username.Length > 0 && username != _txtConfigureMailboxUsername.WaterMarkText;
            if (result == false)
                Pop3Admin.SetErrorMessage(Pop3TextResource.GetText(Pop3Admin.LanguageID, 27) + ": " + _txtConfigureMailboxUsername.WaterMarkText);

            // Check password
            if (result)
            {
                result = password.Length > 0 && password != _txtConfigureMailboxPassword.WaterMarkText;
                if (result == false)
                    Pop3Admin.SetErrorMessage(Pop3TextResource.GetText(Pop3Admin.LanguageID, 27) + ": " + _txtConfigureMailboxPassword.WaterMarkText);
            }

            // Check server
            if (result)
            {
                result = server.Length > 0 && server != _txtConfigureMailboxServer.WaterMarkText;
                if (result == false)
                    Pop3Admin.SetErrorMessage(Pop3TextResource.GetText(Pop3Admin.LanguageID, 27) + ": " + _txtConfigureMailboxServer.WaterMarkText);
            }

            // Recipient is optional
            if (result)
            {
                result = true;
                if (result == false)
                    Pop3Admin.SetErrorMessage(Pop3TextResource.GetText(Pop3Admin.LanguageID, 27) + ": " + Pop3TextResource.GetText(Pop3Admin.LanguageID, 31));
            }

            // Check port
            if (result)
            {                
                // The port must parse as an unsigned 16-bit number: "995" gives 995, while "-1",
                // "65536" or "abc" fail, and the watermark of the port field goes into the error
                // text.
                result = ushort.TryParse(_txtConfigureMailboxServerPort.Text, out port);
                if (result == false)
                    Pop3Admin.SetErrorMessage(Pop3TextResource.GetText(Pop3Admin.LanguageID, 27) + ": " + _txtConfigureMailboxServerPort.WaterMarkText);
            }

            return result;
        }

        /// <summary>
        /// recipient comes from RecipientID; Guid.Empty is passed through unchanged, since no
        /// recipient is required.
        /// </summary>
        private void btnConfigureMailboxSaveChanges_Click(object sender, EventArgs e)
        {
            string username;
            string password;
            string server;
            ushort port;
            Guid recipient = Guid.Empty;

            if (ValidateSettings(out username, out password, out server, out port, out recipient))
            {
                // Guid.Empty here means the form was reset for a new mailbox in
                // DataBindConfigureMailbox.
                Guid currentUser = this.UserUniqueID;                
                UserList list = Pop3Admin.UserList;

                // The filter converts the uniqueID column to a string and compares it with the
                // Guid's default hyphenated text form.
                UserList.UserRow[] collection = list.User.Select("Convert(uniqueID,'System.String')='" + currentUser.ToString() + "'") as UserList.UserRow[];

                // A new row is added both when no ID is set and when the ID no longer matches any
                // row; in both cases a fresh Guid becomes the new row's key.
                if (currentUser == Guid.Empty || collection.Length == 0)
                {                    
                    currentUser = Guid.NewGuid();

                    // The new row gets interval 10, the current time as lastRetrieval and
                    // Pop3Admin.UsergroupID; with "7" selected in the retention list, deletion is
                    // enabled with 7 days, and with "-1" it is disabled and -1 is stored.
                    list.User.AddUserRow(
                        currentUser,
                        server,
                        port,
                        username,
                        password,
                        _chkConfigureMailboxUseTLS.Checked,
                        _chkConfigureMailboxEnabled.Checked,
                        10,
                        DateTime.Now,                        
                        _ddlRetentionDays.SelectedValue != "-1",
                        Convert.ToSByte(_ddlRetentionDays.SelectedValue),
                        recipient,
                        Pop3Admin.UsergroupID);
                }
                else
                {
                    // When several rows match, only the first is edited.
                    UserList.UserRow row = collection[0];
                    row.BeginEdit();

                    row.server = server;
                    row.port = port;
                    row.username = username;
                    row.password = password;
                    row.enabled = _chkConfigureMailboxEnabled.Checked;
                    row.deleteMessagesEnabled = _ddlRetentionDays.SelectedValue != "-1";
                    row.deleteMessagesDays = Convert.ToSByte(_ddlRetentionDays.SelectedValue);
                    row.recipientID = recipient;
                    // Saving an existing mailbox also resets lastRetrieval to now and interval to
                    // 10, the same values a new row gets.
                    row.lastRetrieval = DateTime.Now;
                    row.interval = 10;
                    row.usergroupID = row.usergroupID;                    
                    row.useTLS = _chkConfigureMailboxUseTLS.Checked;

                    row.EndEdit();
                    // BeginEdit/EndEdit groups the field changes, and AcceptChanges commits them
                    // on the row before the list is written back.
                    row.AcceptChanges();
                }

                Pop3Admin.UserList = list;
                // The list is handed back and the flag is cleared only after validation passed; on
                // failure the form stays open with the error set by ValidateSettings.
                Pop3Admin.DoConfigureMailbox = false;
            }
        }

        /// <summary>
        /// mailboxchecked stays true unless a row is found, and the block at the end then resets
        /// every field for a new entry.
        /// </summary>
        private void DataBindConfigureMailbox()
        {
            bool mailboxchecked = true;
            Guid uniqueID = this.UserUniqueID;

            // Looks up the mailbox by the Guid's text form; for a new entry UserUniqueID is
            // Guid.Empty, so usually no row matches.
            DataRow[] search = Pop3Admin.UserList.User.Select("uniqueID='" + uniqueID + "'");

            if (search.Length > 0)
            {
                mailboxchecked = false;

                UserList.UserRow row = search[0] as UserList.UserRow;

                _txtConfigureMailboxServer.Text = row.server;
                _txtConfigureMailboxServerPort.Text = Convert.ToString(row.port);
                _txtConfigureMailboxUsername.Text = row.username;
                _txtConfigureMailboxPassword.Text = row.password;
                // The stored day count selects the list item with the same value text, so -1
                // selects the first entry.
                _ddlRetentionDays.SelectedValue = Convert.ToString(row.deleteMessagesDays);
                _chkConfigureMailboxEnabled.Checked = row.enabled;
                _chkConfigureMailboxUseTLS.Checked = row.useTLS;

                // A failed recipient name lookup is reported and leaves the name box empty, but
                // RecipientID keeps the row's Guid, so Save writes the same recipient back.
                try
                {
                    this.RecipientID = row.recipientID;
                    _txtConfigureMailboxRecipientUsername.Text = Pop3Admin.GetUserName(row.recipientID);
                }
                catch (Exception ex)
                {
                    Pop3Admin.SetErrorMessage(ex);
                    _txtConfigureMailboxRecipientUsername.Text = string.Empty;
                }

                // For an existing mailbox, Save and Delete are enabled only when
                // Pop3Admin.AdministrationAllowed is true.
                _btnConfigureMailboxDeleteMailbox.Enabled = _btnConfigureMailboxSaveChanges.Enabled = Pop3Admin.AdministrationAllowed;
                _btnConfigureMailboxDeleteMailbox.Visible = true;
            }
            else
            {
                this.RecipientID = Guid.Empty;
                // When no row is found, this disables both buttons, but the reset block below then
                // sets Save from AdministrationAllowed and hides Delete.
                _btnConfigureMailboxDeleteMailbox.Enabled = _btnConfigureMailboxSaveChanges.Enabled = false;
                _btnConfigureMailboxDeleteMailbox.Visible = true;
            }

            if (mailboxchecked)
            {
                // Clearing UserUniqueID here makes Save treat the next submission as a new mailbox
                // and add a row with a fresh Guid.
                this.RecipientID = Guid.Empty;
                this.UserUniqueID = Guid.Empty;

                _txtConfigureMailboxServer.Text = string.Empty;
                _txtConfigureMailboxServerPort.Text = "110";
                _txtConfigureMailboxUsername.Text = string.Empty;
                _txtConfigureMailboxPassword.Text = string.Empty;
                _txtConfigureMailboxDeleteMessagesDays.Text = string.Empty;
                _txtConfigureMailboxRecipientUsername.Text = string.Empty;
                _chkConfigureMailboxEnabled.Checked = true;
                _chkConfigureMailboxDeleteMessagesEnabled.Checked = false;
                // The defaults match those from CreateChildControls: port 110, enabled on, no TLS,
                // and the first retention entry ("-1", no deletion).
                _ddlRetentionDays.SelectedIndex = 0;
                _chkConfigureMailboxUseTLS.Checked = false;

                _btnConfigureMailboxSaveChanges.Enabled = Pop3Admin.AdministrationAllowed;
                _btnConfigureMailboxDeleteMailbox.Visible = false;
            }
        }

        /// <summary>
        /// Binds the data of the mailbox to the controls
        /// </summary>
        internal void BindData()
        {
            // Child controls must exist before their values are set, as this can be called before
            // Init has built them.
            this.EnsureChildControls();

            DataBindConfigureMailbox();
        }
        #endregion Configure mailbox

        /// <summary>
        /// Sets the control administration status in the control
        /// </summary>
        /// <param name="adminAllowed">True if administration is allowed</param>
        override internal void SetControlAdministrationStatus(bool adminAllowed)
        {
            // Building the children first keeps the button fields from being null when this runs
            // before Init.
            this.EnsureChildControls();

            _btnConfigureMailboxSaveChanges.Enabled = adminAllowed;
            _btnConfigureMailboxDeleteMailbox.Enabled = adminAllowed;
            _btnConfigureMailboxSelectRecipient.Enabled = adminAllowed;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // The script is set at PreRender, after the click handlers have run, so the Cancel
            // button's client-side click script is the one built by the password box for this
            // request.
            _btnConfigureMailboxCancelChanges.OnClickScript = _txtConfigureMailboxPassword.GetOnCancelScript(_btnConfigureMailboxCancelChanges);
        }
    }
}
