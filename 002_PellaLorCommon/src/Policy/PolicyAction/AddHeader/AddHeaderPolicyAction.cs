namespace PellaLor.Common.Policy.PolicyAction.AddHeader
{
    using System;
    using PellaLor.Common;
    using PellaLor.Common.Net.Mail;
    using PellaLor.Common.Net.Mail.Mime;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Plugin.v1.UserDirectory;

    /// <summary>
    /// Policy Action execution class, adding SMTP header
    /// </summary>
    public sealed class AddHeaderPolicyAction :
        PolicyAction
    {
        /// <summary>
        /// Plung-in GUID
        /// </summary>
        private const string SW_MODULE_GUID = "{2A6CA797-369D-4800-85C4-85B71A5F1785}";

        /// <summary>
        /// Pluing GUId
        /// </summary>
        private static readonly Guid _moduleGuid = new Guid(SW_MODULE_GUID);

        /// <summary>
        /// Suggestive action order
        /// </summary>
        private const int DEFAULT_ACTION_ORDER = 2000;

        /// <summary>
        /// The incode plug-in settings storage
        /// </summary>
        private AddHeaderPolicyActionSettings _settings = new AddHeaderPolicyActionSettings();

        /// <summary>
        /// Initializes a new instance of the AddHeaderPolicyAction class
        /// </summary>
        public AddHeaderPolicyAction()
            : base()
        {
        }

        /// <summary>
        /// Loads the plug-in settings from stream
        /// </summary>
        /// <param name="settings">Plug-in settings instance</param>
        protected override void LoadSettingsCallback(ISettings settings)
        {
            // A settings object of another type becomes null and leaves the current settings in
            // place.
            this.LoadSettingsCallback(settings as AddHeaderPolicyActionSettings);
        }

        /// <summary>
        /// Loads the plug-in settings from field
        /// </summary>
        /// <param name="settings">AddHeaderPolicyAction settings instance</param>
        private void LoadSettingsCallback(AddHeaderPolicyActionSettings settings)
        {
            // Null settings keep the defaults created in the field initializer, so
            // ApplyActionCallback always has settings.
            if (settings != null)
            {
                _settings = settings;
            }
        }

        /// <summary>
        /// Create default settings for plug-in
        /// </summary>
        /// <returns>A default settings instance</returns>
        protected override ISettings CreateDefaultSettings()
        {
            AddHeaderPolicyActionSettings result = new AddHeaderPolicyActionSettings();

            // The default text depends on whether this instance runs for accepted or blocked mail;
            // %reason% is filled in when the action is applied.
            result.HeaderValue = (this.PolicyActionType == PolicyActionTypeEnum.Accept ?
                "E-mail accepted (%reason%)" :
                "E-mail blocked (%reason%)");


            return result;
        }

        /// <summary>
        /// Update plug-in guid
        /// </summary>
        public override Guid UpdateModuleGUID
        {
            get { return PolicyActionCommonConfiguration.UPDATE_MODULE_GUID; }
        }

        /// <summary>
        /// Gets action execution order
        /// </summary>
        public override int ActionOrder
        {
            get { return DEFAULT_ACTION_ORDER; }
        }

        /// <summary>
        /// Gets if the AddHeaderPolicyAction is enabled to run
        /// </summary>
        public override bool Enabled
        {
            // Always enabled; with default settings a header is still written on every message.
            get { return true; }
        }

        /// <summary>
        /// The applies the action
        /// </summary>
        /// <param name="user">Owner of the mail transaction</param>
        /// <param name="transaction">Mail transaction</param>
        /// <returns>Type of result, if the AddHeader did not work it should return an exceptional result</returns>
        protected override PolicyActionApplyActionResultEnum ApplyActionCallback(IPluginUser user, IMailTransaction transaction)
        {
            IMailHeaderCollection headers = transaction.Mail.AllHeaders;

            // Every occurrence of %reason% is replaced with the filter's reason, e.g. "E-mail
            // blocked (%reason%)" becomes "E-mail blocked (spam score)". The header is appended,
            // so existing headers of the same name remain.
            headers.Add(new MailHeaderItem(_settings.HeaderName, _settings.HeaderValue.Replace("%reason%", transaction.FilterResult.Reason)));

            if (_settings.ApplyFilterHeaders)
            {
                // Copies the headers the filters produced onto the mail, after the result header.
                foreach (MailHeaderItem item in transaction.FilterResultMailHeaders)
                {
                    headers.Add(item);
                }
            }

            return PolicyActionApplyActionResultEnum.Success;
        }

        /// <summary>
        /// Plugin administration user interface component
        /// </summary>
        public override Type PluginAdmin
        {
            get { return typeof(AddHeaderPolicyActionAdminstration); }
        }

        /// <summary>
        /// Get the short module description
        /// </summary>
        /// <param name="languageID">Language of the output</param>
        /// <returns>Module description</returns>
        public override string GetModuleDescription(int languageID)
        {
            return AddHeaderPolicyActionTextResource.GetText(
                languageID,
                1);
        }

        /// <summary>
        /// Get the module full name
        /// </summary>
        /// <param name="languageID">Language of the output</param>
        /// <returns>Full module name</returns>
        public override string GetModuleFullName(int languageID)
        {
            return AddHeaderPolicyActionTextResource.GetText(
                languageID, 0);
        }

        /// <summary>
        /// Gets a value indicating the GUID of the e-mail filter
        /// </summary>
        public override Guid ModuleGUID
        {
            get { return _moduleGuid; }
        }
    }
}
