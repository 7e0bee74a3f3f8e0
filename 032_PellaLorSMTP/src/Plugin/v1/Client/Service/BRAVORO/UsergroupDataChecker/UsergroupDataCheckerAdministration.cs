/*
 * Renders an ASP.NET administration panel for a plugin's settings, with one editable list of
 * server domains and one of notification e-mail addresses. Add and remove buttons change only the
 * list boxes on the page. Nothing is stored until Save builds a new UsergroupDataCheckerSettings
 * from the list items and passes it to SetSettings. OnPreRender loads the stored settings back
 * into the lists whenever DoDataBind is true, which InitializePluginServiceAdministration and the
 * Cancel button set. Child controls must exist before binding, so OnPreRender calls
 * EnsureChildControls first. The Save button's enabled state follows the administration permission
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Net.Mail;
using UsergroupDataCheckerSettings = PellaLor.MailGateway.Plugin.v1.Client.Service.BRAVORO.UsergroupDataChecker.UsergroupDataCheckerSettings;

namespace PellaLor.SMTP.Plugin.v1.Client.Service.BRAVORO.UsergroupDataChecker
{
    public sealed class UsergroupDataCheckerAdministration : PellaLor.Common.Plugin.v1.Client.Web.Controls.PluginServiceAdministration
    {
        #region Private fields
        private ListBox _lstServerDomainList;
        private ListBox _lstNotificationEmailAddresses; 
        private ExTextBox _txtServerDomain;
        private ExTextBox _txtNotificationEmailAddress;
        private ExImageButton _btnAddServerDomain;
        private ExImageButton _btnRemoveServerDomain;
        private ExImageButton _btnAddNotificationEmailAddress;
        private ExImageButton _btnRemoveNotificationEmailAddress;
        private ExImageButton _btnSaveChanges;
        private ExImageButton _btnCancelChanges;
        private LiteralControl _litErrorMessage;
        /// <summary>
        /// When true, OnPreRender reloads both lists from stored settings, replacing any unsaved
        /// edits made on the page.
        /// </summary>
        private bool _doDataBind;
        #endregion

        #region CTOR
        public UsergroupDataCheckerAdministration()
        {
        }
        public UsergroupDataCheckerAdministration(PellaLor.Common.Plugin.v1.ISettings settings)
            : base(settings)
        {
        }
        /// <summary>
        /// Supplies a fresh UsergroupDataCheckerSettings as this module's default settings object.
        /// </summary>
        protected override PellaLor.Common.Plugin.v1.ISettings CreateDefaultSettings()
        {
		    return new UsergroupDataCheckerSettings();
        }
        /// <summary>
        /// Only Save is toggled. The add and remove buttons stay usable, so when administration is
        /// not allowed the lists can still be edited on the page but not saved.
        /// </summary>
        protected override void SetControlAdministrationStatusCallback(Boolean administrationAllowed)
        {
            this._btnSaveChanges.Enabled = administrationAllowed;
        }
        #endregion

        #region Public properties
        public override string ModuleDescription
        {
            get
            {
                // Text 1 of this module's section is the description and text 0 the full name,
                // which ModuleShortName reuses.
                return UsergroupDataCheckerTextSection.GetText(LanguageID, 1);
            }
        }
        public override string ModuleFullName
        {
            get
            {
                return UsergroupDataCheckerTextSection.GetText(this.LanguageID, 0);
            }
        }
        public override string ModuleShortName
        {
            get
            {
                return ModuleFullName;
            }
        }
        internal bool DoDataBind
        {
            get
            {
                return _doDataBind;
            }
            set
            {
                _doDataBind = value;
            }
        }
        /// <summary>
        /// Always true, so the only check on input is the e-mail test when an address is added.
        /// </summary>
        public override Boolean ValidateSettings()
        {
            return true;
        }
        #endregion

        #region Protected methods
        protected override void CreateChildControls()
        {
            // The guard keeps repeated calls from adding a second set of controls.
            if (!this.ChildControlsCreated)
            {
                base.CreateChildControls();
                this._litErrorMessage = new LiteralControl(string.Empty);
                this._litErrorMessage.ID = "_litErrorMessage";
                // Create ListBoxes
                this._lstServerDomainList = new System.Web.UI.WebControls.ListBox();
                this._lstServerDomainList.ID = "_lstServerDomainList";
                this._lstServerDomainList.Width = Unit.Pixel(200);
                this._lstServerDomainList.Height = Unit.Pixel(150);
                // Multiple selection lets a single remove click drop several items.
                this._lstServerDomainList.SelectionMode = ListSelectionMode.Multiple;
                this._lstNotificationEmailAddresses = new System.Web.UI.WebControls.ListBox();
                this._lstNotificationEmailAddresses.ID = "_lstNotificationEmailAddresses";
                this._lstNotificationEmailAddresses.Width = Unit.Pixel(200);
                this._lstNotificationEmailAddresses.Height = Unit.Pixel(150);
                this._lstNotificationEmailAddresses.SelectionMode = ListSelectionMode.Multiple;
                    
                // Create TextBox(es), ExButton(s) and ExImageButton(s)
                this._txtServerDomain = new ExTextBox();
                this._txtServerDomain.ID = "_txtServerDomain";
                this._txtServerDomain.Width = Unit.Pixel(200);

                this._txtNotificationEmailAddress = new ExTextBox();
                this._txtNotificationEmailAddress.ID = "_txtNotificationEmailAddress ";
                this._txtNotificationEmailAddress.Width = Unit.Pixel(200);

                this._btnAddServerDomain = new ExImageButton();
                this._btnAddServerDomain.ID = "_btnAddServerDomain";
                // Both add buttons use common phrase 3 and both remove buttons phrase 4; Save uses
                // 0 and Cancel 1.
                this._btnAddServerDomain.Text = CommonPhrases.GetText(LanguageID, 3);
                this._btnAddServerDomain.Click += new EventHandler(_btnAddServerDomain_Click);

                this._btnAddNotificationEmailAddress = new ExImageButton();
                this._btnAddNotificationEmailAddress.ID = "_btnAddNotificationEmailAddress";
                this._btnAddNotificationEmailAddress.Text = CommonPhrases.GetText(LanguageID, 3);
                this._btnAddNotificationEmailAddress.Click += new EventHandler(_btnAddNotificationEmailAddress_Click);

                this._btnRemoveServerDomain = new ExImageButton();
                this._btnRemoveServerDomain.ID = "_btnRemoveServerDomain";
                this._btnRemoveServerDomain.Text = CommonPhrases.GetText(LanguageID, 4);
                this._btnRemoveServerDomain.Click += new EventHandler(_btnRemoveServerDomain_Click);

                this._btnRemoveNotificationEmailAddress = new ExImageButton();
                this._btnRemoveNotificationEmailAddress.ID = "_btnRemoveNotificationEmailAddress";
                this._btnRemoveNotificationEmailAddress.Text = CommonPhrases.GetText(LanguageID, 4);
                this._btnRemoveNotificationEmailAddress.Click += new EventHandler(_btnRemoveNotificationEmailAddress_Click);

                this._btnSaveChanges = new ExImageButton();
                this._btnSaveChanges.ID = "_btnSaveChanges";
                this._btnSaveChanges.Text = CommonPhrases.GetText(LanguageID, 0);
                this._btnSaveChanges.Click += new EventHandler(this._btnSaveChanges_Click);

                this._btnCancelChanges = new ExImageButton();
                this._btnCancelChanges.ID = "_btnCancelChanges";
                this._btnCancelChanges.Text = CommonPhrases.GetText(LanguageID, 1);
                this._btnCancelChanges.Click += new EventHandler(this._btnCancelChanges_Click);
                    
                // Add controls to child controls
                Controls.Add(new LiteralControl("<table cellspacing=\"2\" cellpadding=\"2\" style=\"width:100%;border-width:0px;\"><tr><td style=\"white-space:nowrap;width:1px;vertical-align:top;\">" + UsergroupDataCheckerTextSection.GetText(LanguageID, 2) + ":</td><td style=\"width:1px;vertical-align:top;\">"));
                Controls.Add(this._lstServerDomainList);
                Controls.Add(new LiteralControl("</td><td>"));
                Controls.Add(this._btnRemoveServerDomain);
                Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;width:1px;vertical-align:top;\">&nbsp;</td><td>"));
                Controls.Add(this._txtServerDomain);
                Controls.Add(new LiteralControl("</td><td style=\"text-align:left;width:100%;\">"));
                Controls.Add(this._btnAddServerDomain);
                Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;width:1px;vertical-align:top;\">" + UsergroupDataCheckerTextSection.GetText(LanguageID, 3) + "</td><td style=\"width:1px;vertical-align:top;\">"));
                Controls.Add(this._lstNotificationEmailAddresses);
                Controls.Add(new LiteralControl("</td><td>"));
                Controls.Add(this._btnRemoveNotificationEmailAddress);
                Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;width:1px;vertical-align:top;\">&nbsp;</td><td>"));
                Controls.Add(this._txtNotificationEmailAddress );
                Controls.Add(new LiteralControl("</td><td style=\"text-align:left;width:100%;\">"));
                Controls.Add(this._btnAddNotificationEmailAddress);
                Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"3\" style=\"text-align:right;\">"));
                Controls.Add(this._btnSaveChanges);
                Controls.Add(new LiteralControl("&nbsp;"));
                Controls.Add(this._btnCancelChanges);                    
                Controls.Add(new LiteralControl("</td></tr></table>"));

                // Runs after _btnSaveChanges exists, since SetControlAdministrationStatusCallback
                // writes to that button.
                this.SetControlAdministrationStatus();
                

                this.ChildControlsCreated = true;
            }
        }
        #endregion

        #region Private methods
        private void SetErrorMessage(string msg)
        {
            // Replaces any earlier message, wrapping the text in a red span.
            this._litErrorMessage.Text = "<span style=\"color:#ff0000\">" + msg + "</span>";
        }
        #endregion

        #region Event handlers
        private void _btnCancelChanges_Click(object sender, EventArgs e)
        {
            // No list is reset here. The flag makes OnPreRender, which runs after this click
            // handler, reload both lists from the stored settings.
            DoDataBind = true;
        }

        private void _btnSaveChanges_Click(object sender, EventArgs e)
        {
          // Builds the settings from the list items in display order, so duplicates are kept and
          // removed entries are dropped.
          UsergroupDataCheckerSettings newSettings = new UsergroupDataCheckerSettings();
          foreach (ListItem li in this._lstServerDomainList.Items)
            {
            newSettings.ServerDomainList.Add(li.Text );
            }
          foreach (ListItem li in this._lstNotificationEmailAddresses.Items)
          {
              newSettings.NotificationEmailAddresses.Add(li.Text);
          }

          // Both lists are handed to the base SetSettings together in one new object.
          this.SetSettings(newSettings);
          
        }

        private void _btnAddServerDomain_Click(object sender, EventArgs e)
        {
            // Domains are lower-cased but not otherwise checked, and duplicates are accepted; the
            // text box is cleared only after a successful add.
            if (!this._txtServerDomain.IsEmpty)
            {
                this._lstServerDomainList.Items.Add(this._txtServerDomain.Text.ToLower());
                this._txtServerDomain.Text = string.Empty;
            }
        }

        private void _btnRemoveServerDomain_Click(object sender, EventArgs e)
        {
            // save indexes of items to be removed in reverse order 
            // so if items will be removed removed from the 
            // collection one by one their indexes will not shift
            List<int> domainsToRemove = new List<int>();
            // c counts positions alongside the enumeration, since ListItem carries no index of its
            // own.
            Int32 c = 0;
            foreach (ListItem li in _lstServerDomainList.Items)
            {
              if (li.Selected)
                  domainsToRemove.Add(c);
              c++;
            }
            // Example: with items 1 and 3 selected, index 3 is removed first and then 1; removing
            // 1 first would move the old item 3 to index 2.
            for (int i = domainsToRemove.Count; i > 0; i--)
            {
              _lstServerDomainList.Items.RemoveAt(domainsToRemove[i-1]);
            }
        }
        private void _btnAddNotificationEmailAddress_Click(object sender, EventArgs e)
        {
          // An address is added only when the box is not empty and MailStrategy.ValidateEmail
          // accepts it. Rejected text stays in the box and no message is shown.
          if (!this._txtNotificationEmailAddress.IsEmpty )
          {
            if (MailStrategy.ValidateEmail(this._txtNotificationEmailAddress.Text))
            {
              // Stored lower-cased, with no check against entries already in the list.
              this._lstNotificationEmailAddresses.Items.Add(this._txtNotificationEmailAddress.Text.ToLower());
              this._txtNotificationEmailAddress.Text = string.Empty;
            }
          }
        }

        private void _btnRemoveNotificationEmailAddress_Click(object sender, EventArgs e)
        {
          // save indexes of items to be removed in reverse order 
          // so if items will be removed removed from the 
          // collection one by one their indexes will not shift
          List<int> addressToRemove = new List<int>();
          // Same back-to-front removal as for domains, with c tracking each item's index.
          Int32 c = 0;
          foreach (ListItem address in _lstNotificationEmailAddresses.Items)
          {
            if (address.Selected)
            {
              addressToRemove.Add(c);
            }
            c++;
          }
          for (int i = addressToRemove.Count; i > 0; i--)
          {
            _lstNotificationEmailAddresses.Items.RemoveAt(addressToRemove[i - 1]);
          }
        }

        #endregion

        #region PluginServiceAdministration members
        protected override void InitializePluginServiceAdministration()
        {
            // Requests a load of the stored settings at the next pre-render.
            this.DoDataBind = true;
        }
        #endregion

        #region Private methods
        private void BindData()
        {
            // If the stored settings are null or of another type, both lists are left as they are.
            UsergroupDataCheckerSettings goodsSenderReortingToolSettings = GetSettings() as UsergroupDataCheckerSettings;
            if (goodsSenderReortingToolSettings != null)
            {
                // Both lists are cleared before refilling so repeated binds do not duplicate
                // entries.
                this._lstServerDomainList.Items.Clear();
                this._lstNotificationEmailAddresses.Items.Clear();
                foreach (string host in goodsSenderReortingToolSettings.ServerDomainList )
                {
                    this._lstServerDomainList.Items.Add(host);
                }
                foreach (string address in goodsSenderReortingToolSettings.NotificationEmailAddresses)
                    this._lstNotificationEmailAddresses.Items.Add(address);
            }
        }
        #endregion

        #region Protected Methods
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Ensures the list boxes exist before BindData fills them.
            this.EnsureChildControls();
            // Pre-render comes after postback click handlers, so a flag set by Cancel in the same
            // request is applied before the page is rendered.
            if (this.DoDataBind)
            {
                // Databind the listbox
                this.BindData();
            }
        }
        #endregion
    }
}
