/*
 * Hosts an editor for four sender lists in a tab control: whitelisted e-mail addresses,
 * whitelisted domains, blacklisted e-mail addresses and blacklisted domains, plus one checkbox on
 * the whitelist e-mail group. The FilterSettings setter copies a settings object into the list
 * boxes, the user edits them, and the getter writes the box contents back, trimmed and
 * lower-cased. The add, remove, import and export handlers are each shared by four controls and
 * choose their list by comparing the sender reference, so every control must stay wired to the
 * matching handler in InitializeComponent. Each handler sets DataChanged only when a list actually
 * changed, and captions are reapplied from text resources at construction and whenever the
 * language changes.
 */
namespace PellaLor.Common.Policy.Filter.Sender.Toolbar.Outlook {
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using DrawingSizeType = System.Drawing.Size;
    using PellaLor.Common.Windows.Controls;
    using PellaLor.Common.Net.Mail;
    using System.Web;
    using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
    using PellaLor.Common.Resources.Text;
    using System.Text;
    using PellaLor.Common.IO;

    /// <summary>
    /// Administration page for the sender filter; the four list boxes are the only store of the
    /// lists while the page is open, and they are read back only when FilterSettings is read.
    /// </summary>
    public class SenderFilterOutlookAdministration : MailFilterOutlookAdministration {
        /// <summary>
        /// Preferred page width reported through OutlookAdministrationPreferredSize; it matches the
        /// 500 pixel width given to the control and its tab control in InitializeComponent.
        /// </summary>
        private const int DEFAULT_WIDTH_PIXELS = 500;
        /// <summary>
        /// Preferred page height, matching the 460 pixel height set in InitializeComponent.
        /// </summary>
        private const int DEFAULT_HEIGHT_PIXELS = 460;

        /// <summary>
        /// Chains to the settings constructor with a null settings object; the cast only gives the
        /// null literal its parameter type.
        /// </summary>
        public SenderFilterOutlookAdministration()
            : this((SenderFilterUserSettings)null) {
        }

        /// <summary>
        /// InitializeComponent must run before SetTextResources, because the latter assigns Text on
        /// controls that exist only once InitializeComponent has created them; this constructor
        /// itself does not copy any list into the boxes.
        /// </summary>
        public SenderFilterOutlookAdministration(SenderFilterUserSettings settings) : base(settings) {
            this.InitializeComponent();
            this.SetTextResources();
        }

        /// <summary>
        /// Reuses the base settings object when it is a SenderFilterUserSettings, otherwise creates
        /// a new one, then overwrites all four arrays and the checkbox flag from the current
        /// control state, so each read reflects the latest edits.
        /// </summary>
        public override IMailFilterUserSettingsOutlookToolbar FilterSettings {
            get {
                SenderFilterUserSettings settings = base.FilterSettings as SenderFilterUserSettings;

                if (object.ReferenceEquals(settings, null)) {
                    settings = new SenderFilterUserSettings();
                }

                // One buffer serves all four lists; ToArray copies it into a new array before each
                // Clear, so clearing does not empty an array already assigned to the settings.
                List<string> addresses = new List<string>();

                foreach (string address in _lstWhitelistEmails.Items) {
                    addresses.Add(address.Trim().ToLowerInvariant());
                }

                settings.UserWhiteListEmails = addresses.ToArray();

                addresses.Clear();

                foreach (string domain in _lstWhitelistDomains.Items) {
                    addresses.Add(domain.Trim().ToLowerInvariant());
                }

                settings.UserWhiteListDomains = addresses.ToArray();

                addresses.Clear();

                foreach (string address in _lstBlacklistEmails.Items) {
                    addresses.Add(address.Trim().ToLowerInvariant());
                }

                settings.UserBlackListEmails = addresses.ToArray();

                addresses.Clear();

                foreach (string domain in _lstBlacklistDomains.Items) {
                    addresses.Add(domain.Trim().ToLowerInvariant());
                }

                settings.UserBlackListDomains = addresses.ToArray();

                settings.WhitelistEmailAddressOnUnblock = _chkWhitelistEmailAddressOnUnblock.Checked;

                return settings;
            }
            // A value that is null or not a SenderFilterUserSettings is ignored completely,
            // leaving the base settings and the boxes unchanged.
            set {
                SenderFilterUserSettings settings = value as SenderFilterUserSettings;

                if (!object.ReferenceEquals(settings, null)) {
                    base.FilterSettings = settings;

                    // Entries are appended to what the boxes already hold, nothing is cleared
                    // first, and they are added as given, without trimming or lower-casing; the
                    // sorted boxes then order them.
                    foreach (string address in settings.UserWhiteListEmails) {
                        _lstWhitelistEmails.Items.Add(address);
                    }

                    foreach (string domain in settings.UserWhiteListDomains) {
                        _lstWhitelistDomains.Items.Add(domain);
                    }

                    foreach (string address in settings.UserBlackListEmails) {
                        _lstBlacklistEmails.Items.Add(address);
                    }

                    foreach (string domain in settings.UserBlackListDomains) {
                        _lstBlacklistDomains.Items.Add(domain);
                    }

                    _chkWhitelistEmailAddressOnUnblock.Checked = settings.WhitelistEmailAddressOnUnblock;
                }
            }
        }

        /// <summary>
        /// Layout stays suspended while the base class reacts and every caption is rewritten, so
        /// the page lays out once at ResumeLayout instead of once per changed label.
        /// </summary>
        protected override void OnLanguageIDChanged(int newLanguageID) {
            this.SuspendLayout();

            base.OnLanguageIDChanged(newLanguageID);

            // Passes the new ID explicitly instead of reading it from the toolbar environment,
            // unlike the parameterless overload used at construction.
            this.SetTextResources(newLanguageID);

            this.Refresh();

            this.ResumeLayout();
        }

        /// <summary>
        /// Used at construction, when the environment's current language is the one to show.
        /// </summary>
        private void SetTextResources() {
            this.SetTextResources(base.ToolbarEnvironment.LanguageID);
        }

        /// <summary>
        /// Sets every user-visible caption for the given language; each group box title joins a
        /// list name and a list kind with " :: ", for example the whitelist name followed by the
        /// address-list name.
        /// </summary>
        private void SetTextResources(int languageID) {
            _tabPageWhitelist.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.IDs.LIST_WHITELIST);
            _tabPageBlacklist.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.IDs.LIST_BLACKLIST);
            _tabPageHelp.Text = CommonPhrases.GetText(languageID, CommonPhrases.IDs.HELP);

            _lblWhitelistNewEmailAddresstoAdd.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.IDs.LABEL_NEW_EMAIL_ADDRESS);
            _lblWhitelistNewDomainToAdd.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.IDs.LABEL_NEW_DOMAIN);

            _lblBlacklistNewEmailAddressToAdd.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.IDs.LABEL_NEW_EMAIL_ADDRESS);
            _lblBlacklistNewDomainToAdd.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.IDs.LABEL_NEW_DOMAIN);

            _grpWhitelistEmails.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.IDs.LIST_WHITELIST) + " :: " + SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.IDs.ADDRESS_LIST);
            _grpWhitelistDomains.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.IDs.LIST_WHITELIST) + " :: " + SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.IDs.DOMAIN_LIST);

            _btnWhitelistEmailAdd.Text = CommonPhrases.GetText(languageID, CommonPhrases.IDs.ADD);
            _btnWhitelistDomainAdd.Text = CommonPhrases.GetText(languageID, CommonPhrases.IDs.ADD);

            _btnWhitelistEmailsRemove.Text = CommonPhrases.GetText(languageID, CommonPhrases.IDs.REMOVE);
            _btnWhitelistDomainsRemove.Text = CommonPhrases.GetText(languageID, CommonPhrases.IDs.REMOVE);

            _chkWhitelistEmailAddressOnUnblock.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.IDs.WHITELIST_EMAILADDRESS_ON_UNBLOCK);

            _grpBlacklistEmails.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.IDs.LIST_BLACKLIST) + " :: " + SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.IDs.ADDRESS_LIST);
            _grpBlacklistDomains.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.IDs.LIST_BLACKLIST) + " :: " + SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.IDs.DOMAIN_LIST);

            _btnBlacklistEmailAdd.Text = CommonPhrases.GetText(languageID, CommonPhrases.IDs.ADD);
            _btnBlacklistDomainAdd.Text = CommonPhrases.GetText(languageID, CommonPhrases.IDs.ADD);

            _btnBlacklistEmailsRemove.Text = CommonPhrases.GetText(languageID, CommonPhrases.IDs.REMOVE);
            _btnBlacklistDomainsRemove.Text = CommonPhrases.GetText(languageID, CommonPhrases.IDs.REMOVE);

            // The help label renders HTML, so this shows the module name in bold, a blank line,
            // then the long description; the name comes from ModuleFullName, which reads the
            // environment's language rather than languageID.
            _lblHelpDescription.Text = string.Format("<b>{0}</b><br/><br/>{1}", this.ModuleFullName, SenderFilterTextResource.GetText(languageID, SenderFilterTextResource.IDs.MODULE_DESCRIPTION));
        }

        /// <summary>
        /// Localized module name, looked up each time it is read using the toolbar environment's
        /// current language.
        /// </summary>
        public override string ModuleFullName {
            get {
                return SenderFilterTextResource.GetText(this.ToolbarEnvironment.LanguageID, SenderFilterTextResource.IDs.MODULE_NAME);
            }
        }

        /// <summary>
        /// Localized short description, looked up the same way as ModuleFullName.
        /// </summary>
        public override string ModuleDescription {
            get {
                return SenderFilterTextResource.GetText(this.ToolbarEnvironment.LanguageID, SenderFilterTextResource.IDs.MODULE_DESCRIPTION_SHORT);
            }
        }

        /// <summary>
        /// Built from the two constants on each read.
        /// </summary>
        public override DrawingSizeType OutlookAdministrationPreferredSize {
            get {
                return new DrawingSizeType(DEFAULT_WIDTH_PIXELS, DEFAULT_HEIGHT_PIXELS);
            }
        }

        /// <summary>
        /// Case-insensitive linear scan: returns true at the first entry for which
        /// Functions.StringCompareIgnoreCase reports a match, and false for an empty box.
        /// </summary>
        private static bool AddressExistsInListBox(string address, ListBox lstBox) {
            foreach (string existing in lstBox.Items) {
                if (PellaLor.Common.Functions.StringCompareIgnoreCase(address, existing)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Shared by all four Add buttons and by OnTextBoxKeyDown; the sender picks the text box,
        /// the target list, the opposing list, the validator and the localized messages.
        /// </summary>
        private void OnAddItemButtonClicked(object sender, EventArgs e) {
            TextBox txtSource = null;
            ListBox lstAllowSource = null;
            ListBox lstBlockSource = null;
            string messageForValidationError = null;
            string messageForExisting = null;
            string messageBoxTitle = null;
            Predicate<string> validator = null;

            // For each list, the opposing list is the same kind on the other tab, so an address
            // cannot be both whitelisted and blacklisted through this path.
            if (object.ReferenceEquals(sender, _btnWhitelistEmailAdd)) {
                txtSource = _txtWhitelistEmail;
                lstAllowSource = _lstWhitelistEmails;
                lstBlockSource = _lstBlacklistEmails;
                messageForExisting = SenderFilterTextResource.GetText(base.ToolbarEnvironment.LanguageID, SenderFilterTextResource.IDs.EMAIL_ADDRESS_ENTRY_EXISTS_BLACKLIST);
                messageForValidationError = SenderFilterTextResource.GetText(base.ToolbarEnvironment.LanguageID, SenderFilterTextResource.IDs.EMAIL_ADDRESS_VALIDATION_ERROR);
                messageBoxTitle = SenderFilterTextResource.GetText(base.ToolbarEnvironment.LanguageID, SenderFilterTextResource.IDs.ADDRESS_ADD_ERROR);
                validator = new Predicate<string>(MailStrategy.ValidateEmail);
            } else if (object.ReferenceEquals(sender, _btnWhitelistDomainAdd)) {
                txtSource = _txtWhitelistDomain;
                lstAllowSource = _lstWhitelistDomains;
                lstBlockSource = _lstBlacklistDomains;
                messageForExisting = SenderFilterTextResource.GetText(base.ToolbarEnvironment.LanguageID, SenderFilterTextResource.IDs.DOMAIN_ENTRY_EXISTS_BLACKLIST);
                messageForValidationError = SenderFilterTextResource.GetText(base.ToolbarEnvironment.LanguageID, SenderFilterTextResource.IDs.DOMAIN_VALIDATION_ERROR);
                messageBoxTitle = SenderFilterTextResource.GetText(base.ToolbarEnvironment.LanguageID, SenderFilterTextResource.IDs.DOMAIN_ADD_ERROR);
                validator = new Predicate<string>(MailStrategy.ValidateDomain);
            } else if (object.ReferenceEquals(sender, _btnBlacklistEmailAdd)) {
                txtSource = _txtBlacklistEmail;
                lstAllowSource = _lstBlacklistEmails;
                lstBlockSource = _lstWhitelistEmails;
                messageForExisting = SenderFilterTextResource.GetText(base.ToolbarEnvironment.LanguageID, SenderFilterTextResource.IDs.EMAIL_ADDRESS_ENTRY_EXISTS_WHITELIST);
                messageForValidationError = SenderFilterTextResource.GetText(base.ToolbarEnvironment.LanguageID, SenderFilterTextResource.IDs.EMAIL_ADDRESS_VALIDATION_ERROR);
                messageBoxTitle = SenderFilterTextResource.GetText(base.ToolbarEnvironment.LanguageID, SenderFilterTextResource.IDs.ADDRESS_ADD_ERROR);
                validator = new Predicate<string>(MailStrategy.ValidateEmail);
            } else if (object.ReferenceEquals(sender, _btnBlacklistDomainAdd)) {
                txtSource = _txtBlacklistDomain;
                lstAllowSource = _lstBlacklistDomains;
                lstBlockSource = _lstWhitelistDomains;
                messageForExisting = SenderFilterTextResource.GetText(base.ToolbarEnvironment.LanguageID, SenderFilterTextResource.IDs.DOMAIN_ENTRY_EXISTS_WHITELIST);
                messageForValidationError = SenderFilterTextResource.GetText(base.ToolbarEnvironment.LanguageID, SenderFilterTextResource.IDs.DOMAIN_VALIDATION_ERROR);
                messageBoxTitle = SenderFilterTextResource.GetText(base.ToolbarEnvironment.LanguageID, SenderFilterTextResource.IDs.DOMAIN_ADD_ERROR);
                validator = new Predicate<string>(MailStrategy.ValidateDomain);
            }

            // An unrecognized sender leaves txtSource null and the handler does nothing.
            if (!object.ReferenceEquals(txtSource, null)) {
                // Normalized exactly as the FilterSettings getter does, so the stored form and the
                // saved form agree; blank or whitespace-only input is ignored without a message.
                string value = txtSource.Text.Trim().ToLowerInvariant();

                if (!string.IsNullOrEmpty(value)) {
                    // A match in the opposing list is a hard stop: an error box is shown and the
                    // typed text is left in place so the user can correct it.
                    bool ok = !AddressExistsInListBox(value, lstBlockSource);

                    if (!ok) {
                        MessageBox.Show(this, messageForExisting, messageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                        return;
                    }

                    // Failed validation is only a warning; answering Yes adds the entry anyway, No
                    // leaves it in the text box.
                    ok = validator(value);

                    if (!ok) {
                        ok = MessageBox.Show(this, messageForValidationError, messageBoxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
                    }

                    if (ok) {
                        // The text box is cleared once the entry is accepted, even when the
                        // duplicate check below then skips adding it.
                        txtSource.Text = string.Empty;

                        // This duplicate check uses String.Equals, which is ordinal and
                        // case-sensitive, so it matches only entries already stored in the same
                        // lower-case form; entries typed here always are.
                        foreach (string item in lstAllowSource.Items) {
                            if (item.Equals(value)) {
                                ok = false;

                                break;
                            }
                        }

                        if (ok) {
                            lstAllowSource.Items.Add(value);
                            // DataChanged is set only when an entry was really appended.
                            this.DataChanged = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every selected entry from the list chosen by the sender; an unrecognized sender
        /// or an empty selection changes nothing.
        /// </summary>
        private void OnRemoveItemsButtonClicked(object sender, EventArgs e) {
            ListBox lstSource = null;

            if (object.ReferenceEquals(sender, _btnWhitelistEmailsRemove)) {
                lstSource = _lstWhitelistEmails;
            } else if (object.ReferenceEquals(sender, _btnWhitelistDomainsRemove)) {
                lstSource = _lstWhitelistDomains;
            } else if (object.ReferenceEquals(sender, _btnBlacklistEmailsRemove)) {
                lstSource = _lstBlacklistEmails;
            } else if (object.ReferenceEquals(sender, _btnBlacklistDomainsRemove)) {
                lstSource = _lstBlacklistDomains;
            }

            if (!object.ReferenceEquals(lstSource, null) && lstSource.SelectedItems.Count > 0) {
                // Selected items are copied first because removing from Items while enumerating
                // SelectedItems would change the collection being enumerated and throw.
                List<string> items = new List<string>();

                foreach (string item in lstSource.SelectedItems) {
                    items.Add(item);
                }

                foreach (string item in items) {
                    // Remove deletes the first item equal to the value, so with two equal entries
                    // both selected, both are removed one at a time.
                    lstSource.Items.Remove(item);
                }

                this.DataChanged = true;
            }
        }

        /// <summary>
        /// This method is used to prompt the user with a file save dialog and export the selected
        /// filter entry listing to a TXT format file.  The contents of the listing are serialized
        /// into a delimited string for review should the need arise.  The sender specifies what
        /// listing is to be exported since the listings are associated with each export link.
        /// </summary>
        /// <param name="sender">
        /// The link establishing which filter entry listing to export to a new file.
        /// </param>
        /// <param name="e">
        /// A contextual parameter to identify if the event was generated via keyboard or mouse input.
        /// </param>
        private void OnExportLinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            string defaultFileName = null;
            ListBox lstExport = null;

            if (object.ReferenceEquals(sender, _lnkWhitelistEmailsExport)) {
                lstExport = _lstWhitelistEmails;
                defaultFileName = "SenderFilter_Email_Whitelist.txt";
            } else if (object.ReferenceEquals(sender, _lnkWhitelistDomainsExport)) {
                lstExport = _lstWhitelistDomains;
                defaultFileName = "SenderFilter_Domain_Whitelist.txt";
            } else if (object.ReferenceEquals(sender, _lnkBlacklistEmailsExport)) {
                lstExport = _lstBlacklistEmails;
                defaultFileName = "SenderFilter_Email_Blacklist.txt";
            } else if (object.ReferenceEquals(sender, _lnkBlacklistDomainsExport)) {
                lstExport = _lstBlacklistDomains;
                defaultFileName = "SenderFilter_Domain_Blacklist.txt";
            }

            if (!object.ReferenceEquals(lstExport, null)) {
                StringBuilder export = new StringBuilder(1024);

                foreach (string entry in lstExport.Items) {
                    if (export.Length > 0) {
                        export.Append(';');
                    }

                    // Each entry is HTML-decoded before writing, so an entry holding "&amp;" is
                    // written with a plain "&".
                    export.Append(HttpUtility.HtmlDecode(entry));
                }

                // An empty list produces no dialog and no file.
                if (export.Length > 0) {
                    // Presets the file name for this list; the one save dialog is shared by all
                    // four links.
                    _dlgSaveFile.FileName = defaultFileName;

                    if (_dlgSaveFile.ShowDialog(this) == DialogResult.OK) {
                        // Written as UTF-8, the same encoding the import handler reads with.
                        FileHelper.FileSave(_dlgSaveFile.FileName, export.ToString(), false, Encoding.UTF8);
                    }
                }
            }
        }

        /// <summary>
        /// This method is used to prompt the user with a file open dialog and add the entries
        /// read from the chosen file to the selected listing.  The file contents must be a list
        /// of filter entries delimited by semi-colons, commas or line breaks.  Entries that fail
        /// validation or already exist in either the opposing or the selected listing are skipped.
        /// </summary>
        /// <param name="sender">
        /// The link establishing which listing to import from an existing file structured as
        /// previously described.
        /// </param>
        /// <param name="e">
        /// A contextual parameter to identify if the event was generated via keyboard or mouse input.
        /// </param>
        private void OnImportLinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            // lstClear is the opposing list; it is only consulted for conflicts and is never
            // cleared here.
            ListBox lstImport = null;
            ListBox lstClear = null;
            Predicate<string> validator = null;

            if (object.ReferenceEquals(sender, _lnkWhitelistEmailsImport)) {
                lstImport = _lstWhitelistEmails;
                lstClear = _lstBlacklistEmails;
                validator = new Predicate<string>(MailStrategy.ValidateEmail);
            } else if (object.ReferenceEquals(sender, _lnkWhitelistDomainsImport)) {
                lstImport = _lstWhitelistDomains;
                lstClear = _lstBlacklistDomains;
                validator = new Predicate<string>(MailStrategy.ValidateDomain);
            } else if (object.ReferenceEquals(sender, _lnkBlacklistEmailsImport)) {
                lstImport = _lstBlacklistEmails;
                lstClear = _lstWhitelistEmails;
                validator = new Predicate<string>(MailStrategy.ValidateEmail);
            } else if (object.ReferenceEquals(sender, _lnkBlacklistDomainsImport)) {
                lstImport = _lstBlacklistDomains;
                lstClear = _lstWhitelistDomains;
                validator = new Predicate<string>(MailStrategy.ValidateDomain);
            }

            string import;

            // Short-circuit order matters: the open dialog appears only for a recognized sender,
            // and parsing runs only if the user confirms and FileLoad succeeds and fills import.
            if (!object.ReferenceEquals(lstImport, null) && _dlgOpenFile.ShowDialog(this) == DialogResult.OK && FileHelper.FileLoad(_dlgOpenFile.FileName, out import, false, Encoding.UTF8)) {
                List<string> entries = new List<string>();
                int startIndex = 0;
                int i = startIndex;
                int length = import.Length;

                if (length > 0) {
                    do {
                        char c = import[i];

                        switch (c) {
                            case ';':
                            case ',':
                            case '\r':
                            case '\n':
                                // Consecutive delimiters, as in ";;" or CR LF, produce no token;
                                // only the indexes advance.
                                if (startIndex != i) {
                                    entries.Add(import.Substring(startIndex, i - startIndex).Trim().ToLowerInvariant());
                                    startIndex = i = i + 1;
                                } else {
                                    startIndex = i = i + 1;
                                }

                                break;
                            default:
                                // Reaching the end inside a token emits that final token; a
                                // trailing delimiter ends the loop without an empty token, since
                                // its branch moves i to length.
                                if (++i == length) {
                                    entries.Add(import.Substring(startIndex).Trim().ToLowerInvariant());
                                }

                                break;
                        }
                    } while (i != length);

                    if (entries.Count > 0) {
                        bool addedEntry = false;

                        foreach (string entry in entries) {
                            // Each token must be non-empty after trimming and pass the validator,
                            // with no prompt unlike manual adding, and must be absent from both
                            // lists; checking lstImport after each add also keeps a value repeated
                            // in the file from being added twice.
                            if (!string.IsNullOrEmpty(entry) && validator(entry) && !AddressExistsInListBox(entry, lstClear) && !AddressExistsInListBox(entry, lstImport)) {
                                addedEntry = true;
                                lstImport.Items.Add(entry);
                            }
                        }

                        // DataChanged is set only if at least one entry was added.
                        if (addedEntry) {
                            this.DataChanged = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enter in any of the four text boxes acts as a click on the matching Add button; passing
        /// that button as sender is what lets OnAddItemButtonClicked's reference checks select the
        /// right list.
        /// </summary>
        private void OnTextBoxKeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Enter) {
                e.Handled = true;

                if (object.ReferenceEquals(sender, _txtWhitelistEmail)) {
                    this.OnAddItemButtonClicked(_btnWhitelistEmailAdd, EventArgs.Empty);
                } else if (object.ReferenceEquals(sender, _txtWhitelistDomain)) {
                    this.OnAddItemButtonClicked(_btnWhitelistDomainAdd, EventArgs.Empty);
                } else if (object.ReferenceEquals(sender, _txtBlacklistEmail)) {
                    this.OnAddItemButtonClicked(_btnBlacklistEmailAdd, EventArgs.Empty);
                } else if (object.ReferenceEquals(sender, _txtBlacklistDomain)) {
                    this.OnAddItemButtonClicked(_btnBlacklistDomainAdd, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Releases the designer component container, if any, when disposing, then lets the base
        /// class release the child controls.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this._tabMain = new System.Windows.Forms.TabControl();
            this._tabPageWhitelist = new System.Windows.Forms.TabPage();
            this._splitWhitelist = new System.Windows.Forms.SplitContainer();
            this._grpWhitelistEmails = new System.Windows.Forms.GroupBox();
            this._lnkWhitelistEmailsExport = new System.Windows.Forms.LinkLabel();
            this._lnkWhitelistEmailsImport = new System.Windows.Forms.LinkLabel();
            this._btnWhitelistEmailsRemove = new PellaLor.Common.Windows.Controls.GlassButton();
            this._btnWhitelistEmailAdd = new PellaLor.Common.Windows.Controls.GlassButton();
            this._lstWhitelistEmails = new System.Windows.Forms.ListBox();
            this._txtWhitelistEmail = new System.Windows.Forms.TextBox();
            this._lblWhitelistNewEmailAddresstoAdd = new System.Windows.Forms.Label();
            this._grpWhitelistDomains = new System.Windows.Forms.GroupBox();
            this._lnkWhitelistDomainsExport = new System.Windows.Forms.LinkLabel();
            this._lnkWhitelistDomainsImport = new System.Windows.Forms.LinkLabel();
            this._btnWhitelistDomainsRemove = new PellaLor.Common.Windows.Controls.GlassButton();
            this._btnWhitelistDomainAdd = new PellaLor.Common.Windows.Controls.GlassButton();
            this._lstWhitelistDomains = new System.Windows.Forms.ListBox();
            this._txtWhitelistDomain = new System.Windows.Forms.TextBox();
            this._lblWhitelistNewDomainToAdd = new System.Windows.Forms.Label();
            this._tabPageBlacklist = new System.Windows.Forms.TabPage();
            this._splitBlacklist = new System.Windows.Forms.SplitContainer();
            this._grpBlacklistEmails = new System.Windows.Forms.GroupBox();
            this._lnkBlacklistEmailsExport = new System.Windows.Forms.LinkLabel();
            this._lnkBlacklistEmailsImport = new System.Windows.Forms.LinkLabel();
            this._btnBlacklistEmailsRemove = new PellaLor.Common.Windows.Controls.GlassButton();
            this._btnBlacklistEmailAdd = new PellaLor.Common.Windows.Controls.GlassButton();
            this._lstBlacklistEmails = new System.Windows.Forms.ListBox();
            this._txtBlacklistEmail = new System.Windows.Forms.TextBox();
            this._lblBlacklistNewEmailAddressToAdd = new System.Windows.Forms.Label();
            this._grpBlacklistDomains = new System.Windows.Forms.GroupBox();
            this._lnkBlacklistDomainsExport = new System.Windows.Forms.LinkLabel();
            this._lnkBlacklistDomainsImport = new System.Windows.Forms.LinkLabel();
            this._btnBlacklistDomainsRemove = new PellaLor.Common.Windows.Controls.GlassButton();
            this._btnBlacklistDomainAdd = new PellaLor.Common.Windows.Controls.GlassButton();
            this._lstBlacklistDomains = new System.Windows.Forms.ListBox();
            this._txtBlacklistDomain = new System.Windows.Forms.TextBox();
            this._lblBlacklistNewDomainToAdd = new System.Windows.Forms.Label();
            this._tabPageHelp = new System.Windows.Forms.TabPage();
            this._lblHelpDescription = new PellaLor.Common.Windows.Controls.HtmlLabel();
            this._dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
            this._dlgSaveFile = new System.Windows.Forms.SaveFileDialog();
            this._chkWhitelistEmailAddressOnUnblock = new System.Windows.Forms.CheckBox();
            this._tabMain.SuspendLayout();
            this._tabPageWhitelist.SuspendLayout();
            this._splitWhitelist.Panel1.SuspendLayout();
            this._splitWhitelist.Panel2.SuspendLayout();
            this._splitWhitelist.SuspendLayout();
            this._grpWhitelistEmails.SuspendLayout();
            this._grpWhitelistDomains.SuspendLayout();
            this._tabPageBlacklist.SuspendLayout();
            this._splitBlacklist.Panel1.SuspendLayout();
            this._splitBlacklist.Panel2.SuspendLayout();
            this._splitBlacklist.SuspendLayout();
            this._grpBlacklistEmails.SuspendLayout();
            this._grpBlacklistDomains.SuspendLayout();
            this._tabPageHelp.SuspendLayout();
            this.SuspendLayout();
            // 
            // _tabMain
            // 
            this._tabMain.Controls.Add(this._tabPageWhitelist);
            this._tabMain.Controls.Add(this._tabPageBlacklist);
            this._tabMain.Controls.Add(this._tabPageHelp);
            this._tabMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tabMain.Location = new System.Drawing.Point(0, 0);
            this._tabMain.Name = "_tabMain";
            this._tabMain.SelectedIndex = 0;
            this._tabMain.Size = new System.Drawing.Size(500, 460);
            this._tabMain.TabIndex = 0;
            // 
            // _tabPageWhitelist
            // 
            this._tabPageWhitelist.BackColor = System.Drawing.Color.Transparent;
            this._tabPageWhitelist.Controls.Add(this._splitWhitelist);
            this._tabPageWhitelist.Location = new System.Drawing.Point(4, 22);
            this._tabPageWhitelist.Name = "_tabPageWhitelist";
            this._tabPageWhitelist.Padding = new System.Windows.Forms.Padding(3);
            this._tabPageWhitelist.Size = new System.Drawing.Size(492, 434);
            this._tabPageWhitelist.TabIndex = 0;
            this._tabPageWhitelist.Text = "Whitelist";
            // 
            // _splitWhitelist
            // 
            this._splitWhitelist.Dock = System.Windows.Forms.DockStyle.Fill;
            this._splitWhitelist.IsSplitterFixed = true;
            this._splitWhitelist.Location = new System.Drawing.Point(3, 3);
            this._splitWhitelist.Name = "_splitWhitelist";
            this._splitWhitelist.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // _splitWhitelist.Panel1
            // 
            this._splitWhitelist.Panel1.Controls.Add(this._grpWhitelistEmails);
            // 
            // _splitWhitelist.Panel2
            // 
            this._splitWhitelist.Panel2.Controls.Add(this._grpWhitelistDomains);
            this._splitWhitelist.Size = new System.Drawing.Size(486, 428);
            this._splitWhitelist.SplitterDistance = 214;
            this._splitWhitelist.TabIndex = 0;
            // 
            // _grpWhitelistEmails
            // 
            this._grpWhitelistEmails.BackColor = System.Drawing.Color.Transparent;
            this._grpWhitelistEmails.Controls.Add(this._chkWhitelistEmailAddressOnUnblock);
            this._grpWhitelistEmails.Controls.Add(this._lnkWhitelistEmailsExport);
            this._grpWhitelistEmails.Controls.Add(this._lnkWhitelistEmailsImport);
            this._grpWhitelistEmails.Controls.Add(this._btnWhitelistEmailsRemove);
            this._grpWhitelistEmails.Controls.Add(this._btnWhitelistEmailAdd);
            this._grpWhitelistEmails.Controls.Add(this._lstWhitelistEmails);
            this._grpWhitelistEmails.Controls.Add(this._txtWhitelistEmail);
            this._grpWhitelistEmails.Controls.Add(this._lblWhitelistNewEmailAddresstoAdd);
            this._grpWhitelistEmails.Dock = System.Windows.Forms.DockStyle.Fill;
            this._grpWhitelistEmails.Location = new System.Drawing.Point(0, 0);
            this._grpWhitelistEmails.Name = "_grpWhitelistEmails";
            this._grpWhitelistEmails.Size = new System.Drawing.Size(486, 214);
            this._grpWhitelistEmails.TabIndex = 1;
            this._grpWhitelistEmails.TabStop = false;
            this._grpWhitelistEmails.Text = "Whitelist :: E-mail Addresses";
            // 
            // _lnkWhitelistEmailsExport
            // 
            this._lnkWhitelistEmailsExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._lnkWhitelistEmailsExport.AutoSize = true;
            this._lnkWhitelistEmailsExport.Location = new System.Drawing.Point(375, 11);
            this._lnkWhitelistEmailsExport.Name = "_lnkWhitelistEmailsExport";
            this._lnkWhitelistEmailsExport.Size = new System.Drawing.Size(37, 13);
            this._lnkWhitelistEmailsExport.TabIndex = 19;
            this._lnkWhitelistEmailsExport.TabStop = true;
            this._lnkWhitelistEmailsExport.Text = "Export";
            this._lnkWhitelistEmailsExport.VisitedLinkColor = System.Drawing.Color.Blue;
            this._lnkWhitelistEmailsExport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnExportLinkClicked);
            // 
            // _lnkWhitelistEmailsImport
            // 
            this._lnkWhitelistEmailsImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._lnkWhitelistEmailsImport.AutoSize = true;
            this._lnkWhitelistEmailsImport.Location = new System.Drawing.Point(323, 11);
            this._lnkWhitelistEmailsImport.Name = "_lnkWhitelistEmailsImport";
            this._lnkWhitelistEmailsImport.Size = new System.Drawing.Size(36, 13);
            this._lnkWhitelistEmailsImport.TabIndex = 20;
            this._lnkWhitelistEmailsImport.TabStop = true;
            this._lnkWhitelistEmailsImport.Text = "Import";
            this._lnkWhitelistEmailsImport.VisitedLinkColor = System.Drawing.Color.Blue;
            this._lnkWhitelistEmailsImport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnImportLinkClicked);
            // 
            // _btnWhitelistEmailsRemove
            // 
            this._btnWhitelistEmailsRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnWhitelistEmailsRemove.BackColor = System.Drawing.Color.LightGray;
            this._btnWhitelistEmailsRemove.ForeColor = System.Drawing.Color.Black;
            this._btnWhitelistEmailsRemove.Location = new System.Drawing.Point(401, 181);
            this._btnWhitelistEmailsRemove.Name = "_btnWhitelistEmailsRemove";
            this._btnWhitelistEmailsRemove.Size = new System.Drawing.Size(75, 23);
            this._btnWhitelistEmailsRemove.TabIndex = 3;
            this._btnWhitelistEmailsRemove.Tag = "";
            this._btnWhitelistEmailsRemove.Text = "Remove";
            this._btnWhitelistEmailsRemove.Click += new System.EventHandler(this.OnRemoveItemsButtonClicked);
            // 
            // _btnWhitelistEmailAdd
            // 
            this._btnWhitelistEmailAdd.BackColor = System.Drawing.Color.LightGray;
            this._btnWhitelistEmailAdd.ForeColor = System.Drawing.Color.Black;
            this._btnWhitelistEmailAdd.Location = new System.Drawing.Point(6, 63);
            this._btnWhitelistEmailAdd.Name = "_btnWhitelistEmailAdd";
            this._btnWhitelistEmailAdd.Size = new System.Drawing.Size(75, 23);
            this._btnWhitelistEmailAdd.TabIndex = 1;
            this._btnWhitelistEmailAdd.Tag = "";
            this._btnWhitelistEmailAdd.Text = "Add";
            this._btnWhitelistEmailAdd.Click += new System.EventHandler(this.OnAddItemButtonClicked);
            // 
            // _lstWhitelistEmails
            // 
            this._lstWhitelistEmails.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._lstWhitelistEmails.FormattingEnabled = true;
            this._lstWhitelistEmails.Location = new System.Drawing.Point(256, 33);
            this._lstWhitelistEmails.Name = "_lstWhitelistEmails";
            this._lstWhitelistEmails.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this._lstWhitelistEmails.Size = new System.Drawing.Size(220, 134);
            this._lstWhitelistEmails.Sorted = true;
            this._lstWhitelistEmails.TabIndex = 2;
            // 
            // _txtWhitelistEmail
            // 
            this._txtWhitelistEmail.Location = new System.Drawing.Point(6, 37);
            this._txtWhitelistEmail.Name = "_txtWhitelistEmail";
            this._txtWhitelistEmail.Size = new System.Drawing.Size(235, 20);
            this._txtWhitelistEmail.TabIndex = 0;
            this._txtWhitelistEmail.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnTextBoxKeyDown);
            // 
            // _lblWhitelistNewEmailAddresstoAdd
            // 
            this._lblWhitelistNewEmailAddresstoAdd.AutoSize = true;
            this._lblWhitelistNewEmailAddresstoAdd.Location = new System.Drawing.Point(3, 20);
            this._lblWhitelistNewEmailAddresstoAdd.Name = "_lblWhitelistNewEmailAddresstoAdd";
            this._lblWhitelistNewEmailAddresstoAdd.Size = new System.Drawing.Size(135, 13);
            this._lblWhitelistNewEmailAddresstoAdd.TabIndex = 14;
            this._lblWhitelistNewEmailAddresstoAdd.Text = "New e-mail address to add:";
            // 
            // _grpWhitelistDomains
            // 
            this._grpWhitelistDomains.BackColor = System.Drawing.Color.Transparent;
            this._grpWhitelistDomains.Controls.Add(this._lnkWhitelistDomainsExport);
            this._grpWhitelistDomains.Controls.Add(this._lnkWhitelistDomainsImport);
            this._grpWhitelistDomains.Controls.Add(this._btnWhitelistDomainsRemove);
            this._grpWhitelistDomains.Controls.Add(this._btnWhitelistDomainAdd);
            this._grpWhitelistDomains.Controls.Add(this._lstWhitelistDomains);
            this._grpWhitelistDomains.Controls.Add(this._txtWhitelistDomain);
            this._grpWhitelistDomains.Controls.Add(this._lblWhitelistNewDomainToAdd);
            this._grpWhitelistDomains.Dock = System.Windows.Forms.DockStyle.Fill;
            this._grpWhitelistDomains.Location = new System.Drawing.Point(0, 0);
            this._grpWhitelistDomains.Name = "_grpWhitelistDomains";
            this._grpWhitelistDomains.Size = new System.Drawing.Size(486, 210);
            this._grpWhitelistDomains.TabIndex = 2;
            this._grpWhitelistDomains.TabStop = false;
            this._grpWhitelistDomains.Text = "Whitelist :: Domains";
            // 
            // _lnkWhitelistDomainsExport
            // 
            this._lnkWhitelistDomainsExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._lnkWhitelistDomainsExport.AutoSize = true;
            this._lnkWhitelistDomainsExport.Location = new System.Drawing.Point(375, 11);
            this._lnkWhitelistDomainsExport.Name = "_lnkWhitelistDomainsExport";
            this._lnkWhitelistDomainsExport.Size = new System.Drawing.Size(37, 13);
            this._lnkWhitelistDomainsExport.TabIndex = 19;
            this._lnkWhitelistDomainsExport.TabStop = true;
            this._lnkWhitelistDomainsExport.Text = "Export";
            this._lnkWhitelistDomainsExport.VisitedLinkColor = System.Drawing.Color.Blue;
            this._lnkWhitelistDomainsExport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnExportLinkClicked);
            // 
            // _lnkWhitelistDomainsImport
            // 
            this._lnkWhitelistDomainsImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._lnkWhitelistDomainsImport.AutoSize = true;
            this._lnkWhitelistDomainsImport.Location = new System.Drawing.Point(323, 11);
            this._lnkWhitelistDomainsImport.Name = "_lnkWhitelistDomainsImport";
            this._lnkWhitelistDomainsImport.Size = new System.Drawing.Size(36, 13);
            this._lnkWhitelistDomainsImport.TabIndex = 20;
            this._lnkWhitelistDomainsImport.TabStop = true;
            this._lnkWhitelistDomainsImport.Text = "Import";
            this._lnkWhitelistDomainsImport.VisitedLinkColor = System.Drawing.Color.Blue;
            this._lnkWhitelistDomainsImport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnImportLinkClicked);
            // 
            // _btnWhitelistDomainsRemove
            // 
            this._btnWhitelistDomainsRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnWhitelistDomainsRemove.BackColor = System.Drawing.Color.LightGray;
            this._btnWhitelistDomainsRemove.ForeColor = System.Drawing.Color.Black;
            this._btnWhitelistDomainsRemove.Location = new System.Drawing.Point(401, 179);
            this._btnWhitelistDomainsRemove.Name = "_btnWhitelistDomainsRemove";
            this._btnWhitelistDomainsRemove.Size = new System.Drawing.Size(75, 23);
            this._btnWhitelistDomainsRemove.TabIndex = 3;
            this._btnWhitelistDomainsRemove.Tag = "";
            this._btnWhitelistDomainsRemove.Text = "Remove";
            this._btnWhitelistDomainsRemove.Click += new System.EventHandler(this.OnRemoveItemsButtonClicked);
            // 
            // _btnWhitelistDomainAdd
            // 
            this._btnWhitelistDomainAdd.BackColor = System.Drawing.Color.LightGray;
            this._btnWhitelistDomainAdd.ForeColor = System.Drawing.Color.Black;
            this._btnWhitelistDomainAdd.Location = new System.Drawing.Point(6, 63);
            this._btnWhitelistDomainAdd.Name = "_btnWhitelistDomainAdd";
            this._btnWhitelistDomainAdd.Size = new System.Drawing.Size(75, 23);
            this._btnWhitelistDomainAdd.TabIndex = 1;
            this._btnWhitelistDomainAdd.Tag = "";
            this._btnWhitelistDomainAdd.Text = "Add";
            this._btnWhitelistDomainAdd.Click += new System.EventHandler(this.OnAddItemButtonClicked);
            // 
            // _lstWhitelistDomains
            // 
            this._lstWhitelistDomains.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._lstWhitelistDomains.FormattingEnabled = true;
            this._lstWhitelistDomains.Location = new System.Drawing.Point(256, 33);
            this._lstWhitelistDomains.Name = "_lstWhitelistDomains";
            this._lstWhitelistDomains.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this._lstWhitelistDomains.Size = new System.Drawing.Size(220, 134);
            this._lstWhitelistDomains.Sorted = true;
            this._lstWhitelistDomains.TabIndex = 2;
            // 
            // _txtWhitelistDomain
            // 
            this._txtWhitelistDomain.Location = new System.Drawing.Point(6, 37);
            this._txtWhitelistDomain.Name = "_txtWhitelistDomain";
            this._txtWhitelistDomain.Size = new System.Drawing.Size(235, 20);
            this._txtWhitelistDomain.TabIndex = 0;
            this._txtWhitelistDomain.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnTextBoxKeyDown);
            // 
            // _lblWhitelistNewDomainToAdd
            // 
            this._lblWhitelistNewDomainToAdd.AutoSize = true;
            this._lblWhitelistNewDomainToAdd.Location = new System.Drawing.Point(3, 20);
            this._lblWhitelistNewDomainToAdd.Name = "_lblWhitelistNewDomainToAdd";
            this._lblWhitelistNewDomainToAdd.Size = new System.Drawing.Size(102, 13);
            this._lblWhitelistNewDomainToAdd.TabIndex = 14;
            this._lblWhitelistNewDomainToAdd.Text = "New domain to add:";
            // 
            // _tabPageBlacklist
            // 
            this._tabPageBlacklist.Controls.Add(this._splitBlacklist);
            this._tabPageBlacklist.Location = new System.Drawing.Point(4, 22);
            this._tabPageBlacklist.Name = "_tabPageBlacklist";
            this._tabPageBlacklist.Padding = new System.Windows.Forms.Padding(3);
            this._tabPageBlacklist.Size = new System.Drawing.Size(492, 434);
            this._tabPageBlacklist.TabIndex = 1;
            this._tabPageBlacklist.Text = "Blacklist";
            this._tabPageBlacklist.UseVisualStyleBackColor = true;
            // 
            // _splitBlacklist
            // 
            this._splitBlacklist.Dock = System.Windows.Forms.DockStyle.Fill;
            this._splitBlacklist.IsSplitterFixed = true;
            this._splitBlacklist.Location = new System.Drawing.Point(3, 3);
            this._splitBlacklist.Name = "_splitBlacklist";
            this._splitBlacklist.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // _splitBlacklist.Panel1
            // 
            this._splitBlacklist.Panel1.Controls.Add(this._grpBlacklistEmails);
            // 
            // _splitBlacklist.Panel2
            // 
            this._splitBlacklist.Panel2.Controls.Add(this._grpBlacklistDomains);
            this._splitBlacklist.Size = new System.Drawing.Size(486, 428);
            this._splitBlacklist.SplitterDistance = 214;
            this._splitBlacklist.TabIndex = 0;
            // 
            // _grpBlacklistEmails
            // 
            this._grpBlacklistEmails.BackColor = System.Drawing.Color.Transparent;
            this._grpBlacklistEmails.Controls.Add(this._lnkBlacklistEmailsExport);
            this._grpBlacklistEmails.Controls.Add(this._lnkBlacklistEmailsImport);
            this._grpBlacklistEmails.Controls.Add(this._btnBlacklistEmailsRemove);
            this._grpBlacklistEmails.Controls.Add(this._btnBlacklistEmailAdd);
            this._grpBlacklistEmails.Controls.Add(this._lstBlacklistEmails);
            this._grpBlacklistEmails.Controls.Add(this._txtBlacklistEmail);
            this._grpBlacklistEmails.Controls.Add(this._lblBlacklistNewEmailAddressToAdd);
            this._grpBlacklistEmails.Dock = System.Windows.Forms.DockStyle.Fill;
            this._grpBlacklistEmails.Location = new System.Drawing.Point(0, 0);
            this._grpBlacklistEmails.Name = "_grpBlacklistEmails";
            this._grpBlacklistEmails.Size = new System.Drawing.Size(486, 214);
            this._grpBlacklistEmails.TabIndex = 2;
            this._grpBlacklistEmails.TabStop = false;
            this._grpBlacklistEmails.Text = "Blacklist :: E-mail Addresses";
            // 
            // _lnkBlacklistEmailsExport
            // 
            this._lnkBlacklistEmailsExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._lnkBlacklistEmailsExport.AutoSize = true;
            this._lnkBlacklistEmailsExport.Location = new System.Drawing.Point(375, 11);
            this._lnkBlacklistEmailsExport.Name = "_lnkBlacklistEmailsExport";
            this._lnkBlacklistEmailsExport.Size = new System.Drawing.Size(37, 13);
            this._lnkBlacklistEmailsExport.TabIndex = 19;
            this._lnkBlacklistEmailsExport.TabStop = true;
            this._lnkBlacklistEmailsExport.Text = "Export";
            this._lnkBlacklistEmailsExport.VisitedLinkColor = System.Drawing.Color.Blue;
            this._lnkBlacklistEmailsExport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnExportLinkClicked);
            // 
            // _lnkBlacklistEmailsImport
            // 
            this._lnkBlacklistEmailsImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._lnkBlacklistEmailsImport.AutoSize = true;
            this._lnkBlacklistEmailsImport.Location = new System.Drawing.Point(323, 11);
            this._lnkBlacklistEmailsImport.Name = "_lnkBlacklistEmailsImport";
            this._lnkBlacklistEmailsImport.Size = new System.Drawing.Size(36, 13);
            this._lnkBlacklistEmailsImport.TabIndex = 20;
            this._lnkBlacklistEmailsImport.TabStop = true;
            this._lnkBlacklistEmailsImport.Text = "Import";
            this._lnkBlacklistEmailsImport.VisitedLinkColor = System.Drawing.Color.Blue;
            this._lnkBlacklistEmailsImport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnImportLinkClicked);
            // 
            // _btnBlacklistEmailsRemove
            // 
            this._btnBlacklistEmailsRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnBlacklistEmailsRemove.BackColor = System.Drawing.Color.LightGray;
            this._btnBlacklistEmailsRemove.ForeColor = System.Drawing.Color.Black;
            this._btnBlacklistEmailsRemove.Location = new System.Drawing.Point(401, 181);
            this._btnBlacklistEmailsRemove.Name = "_btnBlacklistEmailsRemove";
            this._btnBlacklistEmailsRemove.Size = new System.Drawing.Size(75, 23);
            this._btnBlacklistEmailsRemove.TabIndex = 3;
            this._btnBlacklistEmailsRemove.Tag = "";
            this._btnBlacklistEmailsRemove.Text = "Remove";
            this._btnBlacklistEmailsRemove.Click += new System.EventHandler(this.OnRemoveItemsButtonClicked);
            // 
            // _btnBlacklistEmailAdd
            // 
            this._btnBlacklistEmailAdd.BackColor = System.Drawing.Color.LightGray;
            this._btnBlacklistEmailAdd.ForeColor = System.Drawing.Color.Black;
            this._btnBlacklistEmailAdd.Location = new System.Drawing.Point(6, 63);
            this._btnBlacklistEmailAdd.Name = "_btnBlacklistEmailAdd";
            this._btnBlacklistEmailAdd.Size = new System.Drawing.Size(75, 23);
            this._btnBlacklistEmailAdd.TabIndex = 1;
            this._btnBlacklistEmailAdd.Tag = "";
            this._btnBlacklistEmailAdd.Text = "Add";
            this._btnBlacklistEmailAdd.Click += new System.EventHandler(this.OnAddItemButtonClicked);
            // 
            // _lstBlacklistEmails
            // 
            this._lstBlacklistEmails.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._lstBlacklistEmails.FormattingEnabled = true;
            this._lstBlacklistEmails.Location = new System.Drawing.Point(256, 33);
            this._lstBlacklistEmails.Name = "_lstBlacklistEmails";
            this._lstBlacklistEmails.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this._lstBlacklistEmails.Size = new System.Drawing.Size(220, 134);
            this._lstBlacklistEmails.Sorted = true;
            this._lstBlacklistEmails.TabIndex = 2;
            // 
            // _txtBlacklistEmail
            // 
            this._txtBlacklistEmail.Location = new System.Drawing.Point(6, 37);
            this._txtBlacklistEmail.Name = "_txtBlacklistEmail";
            this._txtBlacklistEmail.Size = new System.Drawing.Size(235, 20);
            this._txtBlacklistEmail.TabIndex = 0;
            this._txtBlacklistEmail.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnTextBoxKeyDown);
            // 
            // _lblBlacklistNewEmailAddressToAdd
            // 
            this._lblBlacklistNewEmailAddressToAdd.AutoSize = true;
            this._lblBlacklistNewEmailAddressToAdd.Location = new System.Drawing.Point(3, 20);
            this._lblBlacklistNewEmailAddressToAdd.Name = "_lblBlacklistNewEmailAddressToAdd";
            this._lblBlacklistNewEmailAddressToAdd.Size = new System.Drawing.Size(135, 13);
            this._lblBlacklistNewEmailAddressToAdd.TabIndex = 14;
            this._lblBlacklistNewEmailAddressToAdd.Text = "New e-mail address to add:";
            // 
            // _grpBlacklistDomains
            // 
            this._grpBlacklistDomains.BackColor = System.Drawing.Color.Transparent;
            this._grpBlacklistDomains.Controls.Add(this._lnkBlacklistDomainsExport);
            this._grpBlacklistDomains.Controls.Add(this._lnkBlacklistDomainsImport);
            this._grpBlacklistDomains.Controls.Add(this._btnBlacklistDomainsRemove);
            this._grpBlacklistDomains.Controls.Add(this._btnBlacklistDomainAdd);
            this._grpBlacklistDomains.Controls.Add(this._lstBlacklistDomains);
            this._grpBlacklistDomains.Controls.Add(this._txtBlacklistDomain);
            this._grpBlacklistDomains.Controls.Add(this._lblBlacklistNewDomainToAdd);
            this._grpBlacklistDomains.Dock = System.Windows.Forms.DockStyle.Fill;
            this._grpBlacklistDomains.Location = new System.Drawing.Point(0, 0);
            this._grpBlacklistDomains.Name = "_grpBlacklistDomains";
            this._grpBlacklistDomains.Size = new System.Drawing.Size(486, 210);
            this._grpBlacklistDomains.TabIndex = 3;
            this._grpBlacklistDomains.TabStop = false;
            this._grpBlacklistDomains.Text = "Blacklist :: Domains";
            // 
            // _lnkBlacklistDomainsExport
            // 
            this._lnkBlacklistDomainsExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._lnkBlacklistDomainsExport.AutoSize = true;
            this._lnkBlacklistDomainsExport.Location = new System.Drawing.Point(375, 11);
            this._lnkBlacklistDomainsExport.Name = "_lnkBlacklistDomainsExport";
            this._lnkBlacklistDomainsExport.Size = new System.Drawing.Size(37, 13);
            this._lnkBlacklistDomainsExport.TabIndex = 19;
            this._lnkBlacklistDomainsExport.TabStop = true;
            this._lnkBlacklistDomainsExport.Text = "Export";
            this._lnkBlacklistDomainsExport.VisitedLinkColor = System.Drawing.Color.Blue;
            this._lnkBlacklistDomainsExport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnExportLinkClicked);
            // 
            // _lnkBlacklistDomainsImport
            // 
            this._lnkBlacklistDomainsImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._lnkBlacklistDomainsImport.AutoSize = true;
            this._lnkBlacklistDomainsImport.Location = new System.Drawing.Point(323, 11);
            this._lnkBlacklistDomainsImport.Name = "_lnkBlacklistDomainsImport";
            this._lnkBlacklistDomainsImport.Size = new System.Drawing.Size(36, 13);
            this._lnkBlacklistDomainsImport.TabIndex = 20;
            this._lnkBlacklistDomainsImport.TabStop = true;
            this._lnkBlacklistDomainsImport.Text = "Import";
            this._lnkBlacklistDomainsImport.VisitedLinkColor = System.Drawing.Color.Blue;
            this._lnkBlacklistDomainsImport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnImportLinkClicked);
            // 
            // _btnBlacklistDomainsRemove
            // 
            this._btnBlacklistDomainsRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnBlacklistDomainsRemove.BackColor = System.Drawing.Color.LightGray;
            this._btnBlacklistDomainsRemove.ForeColor = System.Drawing.Color.Black;
            this._btnBlacklistDomainsRemove.Location = new System.Drawing.Point(401, 179);
            this._btnBlacklistDomainsRemove.Name = "_btnBlacklistDomainsRemove";
            this._btnBlacklistDomainsRemove.Size = new System.Drawing.Size(75, 23);
            this._btnBlacklistDomainsRemove.TabIndex = 3;
            this._btnBlacklistDomainsRemove.Tag = "";
            this._btnBlacklistDomainsRemove.Text = "Remove";
            this._btnBlacklistDomainsRemove.Click += new System.EventHandler(this.OnRemoveItemsButtonClicked);
            // 
            // _btnBlacklistDomainAdd
            // 
            this._btnBlacklistDomainAdd.BackColor = System.Drawing.Color.LightGray;
            this._btnBlacklistDomainAdd.ForeColor = System.Drawing.Color.Black;
            this._btnBlacklistDomainAdd.Location = new System.Drawing.Point(6, 63);
            this._btnBlacklistDomainAdd.Name = "_btnBlacklistDomainAdd";
            this._btnBlacklistDomainAdd.Size = new System.Drawing.Size(75, 23);
            this._btnBlacklistDomainAdd.TabIndex = 1;
            this._btnBlacklistDomainAdd.Tag = "";
            this._btnBlacklistDomainAdd.Text = "Add";
            this._btnBlacklistDomainAdd.Click += new System.EventHandler(this.OnAddItemButtonClicked);
            // 
            // _lstBlacklistDomains
            // 
            this._lstBlacklistDomains.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._lstBlacklistDomains.FormattingEnabled = true;
            this._lstBlacklistDomains.Location = new System.Drawing.Point(256, 33);
            this._lstBlacklistDomains.Name = "_lstBlacklistDomains";
            this._lstBlacklistDomains.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this._lstBlacklistDomains.Size = new System.Drawing.Size(220, 134);
            this._lstBlacklistDomains.Sorted = true;
            this._lstBlacklistDomains.TabIndex = 2;
            // 
            // _txtBlacklistDomain
            // 
            this._txtBlacklistDomain.Location = new System.Drawing.Point(6, 37);
            this._txtBlacklistDomain.Name = "_txtBlacklistDomain";
            this._txtBlacklistDomain.Size = new System.Drawing.Size(235, 20);
            this._txtBlacklistDomain.TabIndex = 0;
            this._txtBlacklistDomain.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnTextBoxKeyDown);
            // 
            // _lblBlacklistNewDomainToAdd
            // 
            this._lblBlacklistNewDomainToAdd.AutoSize = true;
            this._lblBlacklistNewDomainToAdd.Location = new System.Drawing.Point(3, 20);
            this._lblBlacklistNewDomainToAdd.Name = "_lblBlacklistNewDomainToAdd";
            this._lblBlacklistNewDomainToAdd.Size = new System.Drawing.Size(102, 13);
            this._lblBlacklistNewDomainToAdd.TabIndex = 14;
            this._lblBlacklistNewDomainToAdd.Text = "New domain to add:";
            // 
            // _tabPageHelp
            // 
            this._tabPageHelp.Controls.Add(this._lblHelpDescription);
            this._tabPageHelp.Location = new System.Drawing.Point(4, 22);
            this._tabPageHelp.Name = "_tabPageHelp";
            this._tabPageHelp.Padding = new System.Windows.Forms.Padding(10);
            this._tabPageHelp.Size = new System.Drawing.Size(492, 434);
            this._tabPageHelp.TabIndex = 2;
            this._tabPageHelp.Text = "Help";
            this._tabPageHelp.UseVisualStyleBackColor = true;
            // 
            // _lblHelpDescription
            // 
            this._lblHelpDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this._lblHelpDescription.Location = new System.Drawing.Point(10, 10);
            this._lblHelpDescription.Name = "_lblHelpDescription";
            this._lblHelpDescription.Size = new System.Drawing.Size(472, 414);
            this._lblHelpDescription.TabIndex = 0;
            // 
            // _chkWhitelistEmailAddressOnUnblock
            // 
            this._chkWhitelistEmailAddressOnUnblock.AutoSize = true;
            this._chkWhitelistEmailAddressOnUnblock.Location = new System.Drawing.Point(7, 181);
            this._chkWhitelistEmailAddressOnUnblock.Name = "_chkWhitelistEmailAddressOnUnblock";
            this._chkWhitelistEmailAddressOnUnblock.Size = new System.Drawing.Size(192, 17);
            this._chkWhitelistEmailAddressOnUnblock.TabIndex = 21;
            this._chkWhitelistEmailAddressOnUnblock.Text = "Whitelist e-mail address on unblock";
            this._chkWhitelistEmailAddressOnUnblock.UseVisualStyleBackColor = true;
            // 
            // SenderFilterOutlookAdministration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._tabMain);
            this.Name = "SenderFilterOutlookAdministration";
            this.Size = new System.Drawing.Size(500, 460);
            this._tabMain.ResumeLayout(false);
            this._tabPageWhitelist.ResumeLayout(false);
            this._splitWhitelist.Panel1.ResumeLayout(false);
            this._splitWhitelist.Panel2.ResumeLayout(false);
            this._splitWhitelist.ResumeLayout(false);
            this._grpWhitelistEmails.ResumeLayout(false);
            this._grpWhitelistEmails.PerformLayout();
            this._grpWhitelistDomains.ResumeLayout(false);
            this._grpWhitelistDomains.PerformLayout();
            this._tabPageBlacklist.ResumeLayout(false);
            this._splitBlacklist.Panel1.ResumeLayout(false);
            this._splitBlacklist.Panel2.ResumeLayout(false);
            this._splitBlacklist.ResumeLayout(false);
            this._grpBlacklistEmails.ResumeLayout(false);
            this._grpBlacklistEmails.PerformLayout();
            this._grpBlacklistDomains.ResumeLayout(false);
            this._grpBlacklistDomains.PerformLayout();
            this._tabPageHelp.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private IContainer components;
        private TabControl _tabMain;
        private TabPage _tabPageWhitelist;
        private TabPage _tabPageBlacklist;
        private TabPage _tabPageHelp;
        private SplitContainer _splitWhitelist;
        private GroupBox _grpWhitelistEmails;
        private LinkLabel _lnkWhitelistEmailsExport;
        private LinkLabel _lnkWhitelistEmailsImport;
        private GlassButton _btnWhitelistEmailsRemove;
        private GlassButton _btnWhitelistEmailAdd;
        /// <summary>
        /// All four list boxes are Sorted with MultiExtended selection, so the arrays built by the
        /// FilterSettings getter follow alphabetical display order, not the order entries were
        /// added.
        /// </summary>
        private ListBox _lstWhitelistEmails;
        private TextBox _txtWhitelistEmail;
        private Label _lblWhitelistNewEmailAddresstoAdd;
        private GroupBox _grpWhitelistDomains;
        private LinkLabel _lnkWhitelistDomainsExport;
        private LinkLabel _lnkWhitelistDomainsImport;
        private GlassButton _btnWhitelistDomainsRemove;
        private GlassButton _btnWhitelistDomainAdd;
        private ListBox _lstWhitelistDomains;
        private TextBox _txtWhitelistDomain;
        private Label _lblWhitelistNewDomainToAdd;
        private SplitContainer _splitBlacklist;
        private GroupBox _grpBlacklistEmails;
        private LinkLabel _lnkBlacklistEmailsExport;
        private LinkLabel _lnkBlacklistEmailsImport;
        private GlassButton _btnBlacklistEmailsRemove;
        private GlassButton _btnBlacklistEmailAdd;
        private ListBox _lstBlacklistEmails;
        private TextBox _txtBlacklistEmail;
        private Label _lblBlacklistNewEmailAddressToAdd;
        private GroupBox _grpBlacklistDomains;
        private LinkLabel _lnkBlacklistDomainsExport;
        private LinkLabel _lnkBlacklistDomainsImport;
        private GlassButton _btnBlacklistDomainsRemove;
        private GlassButton _btnBlacklistDomainAdd;
        private ListBox _lstBlacklistDomains;
        private TextBox _txtBlacklistDomain;
        private Label _lblBlacklistNewDomainToAdd;
        /// <summary>
        /// One open dialog and one save dialog serve all four lists; only the save dialog gets a
        /// per-list file name before it is shown.
        /// </summary>
        private OpenFileDialog _dlgOpenFile;
        private SaveFileDialog _dlgSaveFile;
        private HtmlLabel _lblHelpDescription;
        /// <summary>
        /// Sits in the whitelist e-mail group; its Checked state round-trips through FilterSettings
        /// as WhitelistEmailAddressOnUnblock.
        /// </summary>
        private CheckBox _chkWhitelistEmailAddressOnUnblock;
    }
}
