namespace PellaLor.Common.Policy.PolicyAction.Prefix
{
    using System;
    using System.Collections.ObjectModel;
    using PellaLor.Common;
    using PellaLor.Common.Net.Mail;
    using PellaLor.Common.Net.Mail.Mime;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Plugin.v1.UserDirectory;

    /// <summary>
    /// This policy action prefixes the subject of the mail with a string
    /// </summary>
    public sealed class PrefixSubjectPolicyAction :
        PolicyAction
    {
        /// <summary>
        /// Plung-in GUID
        /// </summary>
        private const string SW_MODULE_GUID = "{A70E1938-CF1C-4d67-A47E-55FFFF8EFF8C}";

        /// <summary>
        /// Plug-in guid
        /// </summary>
        private static readonly Guid _moduleGuid = new Guid(SW_MODULE_GUID);

        /// <summary>
        /// Fixed action order
        /// </summary>
        private const int _actionOrder = 4000;

        /// <summary>
        /// Default prefix for accepted e-mails
        /// </summary>
        internal const string DEFAULT_ACCEPT_PREFIX = "[Clean]";

        /// <summary>
        /// Default prefix for blocked e-mails
        /// </summary>
        internal const string DEFAULT_BLOCK_PREFIX = "[SPAM]";

        /// <summary>
        /// Subject prefix to apply
        /// </summary>
        private string _prefix;

        /// <summary>
        /// Initializes a new instance of the PrefixSubjectPolicyAction class
        /// </summary>
        public PrefixSubjectPolicyAction()
            : base()
        {
        }

        /// <summary>
        /// Loads the plug-in settings from stream
        /// </summary>
        /// <param name="settings">Plug-in settings instance</param>
        protected override void LoadSettingsCallback(ISettings settings)
        {
            // Settings of another type, or null, leave the prefix unchanged, which is null until
            // valid settings are loaded.
            if (settings != null && settings is PrefixSubjectPolicyActionSettings)
            {
                _prefix = (settings as PrefixSubjectPolicyActionSettings).Prefix;
            }
        }

        /// <summary>
        /// Create default settings for plug-in
        /// </summary>
        /// <returns>A default settings instance</returns>
        protected override ISettings CreateDefaultSettings()
        {
            PrefixSubjectPolicyActionSettings result = new PrefixSubjectPolicyActionSettings();

            // Accept actions default to "[Clean]", block actions to "[SPAM]".
            if (this.PolicyActionType == PolicyActionTypeEnum.Accept)
            {
                result.Prefix = DEFAULT_ACCEPT_PREFIX;
            }
            else
            {
                result.Prefix = DEFAULT_BLOCK_PREFIX;
            }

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
            get { return _actionOrder; }
        }

        /// <summary>
        /// Gets if the PrefixSubjectPolicyAction is enabled to run
        /// </summary>
        public override bool Enabled
        {
            get { return true; }
        }

        /// <summary>
        /// The applies the action
        /// </summary>
        /// <param name="user">Owner of the mail transaction</param>
        /// <param name="transaction">Mail transaction</param>
        /// <returns>Type of result, if the Prefix did not work it should return an exceptional result</returns>
        protected override PolicyActionApplyActionResultEnum ApplyActionCallback(IPluginUser user, IMailTransaction transaction)
        {
            string subject;

            // existing subject headers
            ReadOnlyCollection<MailHeaderItem> headers = transaction.Mail.AllHeaders.GetMailHeaderByType(MailHeaderTypeEnum.Subject);

            // Only the first existing Subject header is kept, behind the prefix; every Subject
            // header is removed so the mail ends up with exactly one.
            if (headers.Count != 0)
            {
                // prefix and the original subject header
                subject = MailStrategy.EncodeHeaderValue(_prefix + " ") + "\r\n\t" + headers[0].Value;

                // delete old subject headers
                transaction.Mail.AllHeaders.RemoveRange(headers);
            }
            else
            {
                // prefix only
                subject = MailStrategy.EncodeHeaderValue(_prefix);
            }

            // and finally add let it free in the wild
            transaction.Mail.AllHeaders.Add(new MailHeaderItem("Subject", subject));

            return PolicyActionApplyActionResultEnum.Success;
        }

        /// <summary>
        /// Plugin administration user interface component
        /// </summary>
        public override Type PluginAdmin
        {
            get { return typeof(PrefixSubjectPolicyActionAdministration); }
        }

        /// <summary>
        /// Get the short module description
        /// </summary>
        /// <param name="languageID">Language of the output</param>
        /// <returns>Module description</returns>
        public override string GetModuleDescription(int languageID)
        {
            return PrefixSubjectTextResource.GetText(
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
            return PrefixSubjectTextResource.GetText(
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
