using PellaLor.Common.Net.Mail.Mime;

namespace PellaLor.Common.Policy.PolicyAction.Forward
{
    using System;
    using System.Collections.Generic;
    using PellaLor.Common;
    using PellaLor.Common.Net.Mail;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Plugin.v1.Client.Filter;
    using PellaLor.Common.Plugin.v1.Server;
    using PellaLor.Common.Plugin.v1.UserDirectory;

    /// <summary>
    /// Policy Action execution class, forwarding e-mail
    /// </summary>
    public sealed class ForwardEmailPolicyAction :
        PolicyAction
    {
        /// <summary>
        /// Plung-in GUID
        /// </summary>
        private const string SW_MODULE_GUID = "{07E897A8-4B5B-43b7-B6FB-E1069D1BEF65}";

        /// <summary>
        /// Plug-in guid
        /// </summary>
        private static readonly Guid _moduleGuid = new Guid(SW_MODULE_GUID);

        /// <summary>
        /// Fixed action order
        /// </summary>
        private const int _actionOrder = 6000;

        /// <summary>
        /// Processing type used throughout
        /// </summary>
        private const PluginHostCallbackProcessingTypeEnum _processType =
            PluginHostCallbackProcessingTypeEnum.Synchronous;

        /// <summary>
        /// List of recipients to forward to
        /// </summary>
        private string[] _receipients = null;

        /// <summary>
        /// Plugin enabled flags
        /// </summary>
        private bool _enabled = true;

        /// <summary>
        /// Initializes a new instance of the ForwardEmailPolicyAction class
        /// </summary>
        public ForwardEmailPolicyAction()
            : base()
        {
        }

        /// <summary>
        /// Loads the plug-in settings from stream
        /// </summary>
        /// <param name="settings">Plug-in settings instance</param>
        protected override void LoadSettingsCallback(ISettings settings)
        {
            // A settings object of another type becomes null here, which disables the action
            // rather than throwing.
            this.LoadSettingsCallback(settings as ForwardEmailPolicyActionSettings);
        }

        /// <summary>
        /// Loads the plug-in settings from field
        /// </summary>
        /// <param name="settings">ForwardEmailPolicyAction settings instance</param>
        private void LoadSettingsCallback(ForwardEmailPolicyActionSettings settings)
        {
            // Null settings disable forwarding; the previous recipient list is kept but never used
            // while disabled.
            if (settings != null)
            {
                List<string> recipients = new List<string>();
                string value;

                // Blank or whitespace-only entries are dropped, so a list of only blanks leaves
                // the action disabled.
                foreach (string recipient in settings.Receipients)
                {
                    value = recipient.Trim();

                    if (value.Length != 0)
                    {
                        recipients.Add(value);
                    }
                }

                _receipients = recipients.ToArray();

                // The action runs only with at least one recipient, which is what makes the index
                // into the first recipient valid in ApplyActionCallback.
                _enabled = !(_receipients.Length == 0);
            }
            else
            {
                _enabled = false;
            }
        }

        /// <summary>
        /// Create default settings for plug-in
        /// </summary>
        /// <returns>A default settings instance</returns>
        protected override ISettings CreateDefaultSettings()
        {
            return new ForwardEmailPolicyActionSettings();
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
        /// Gets if the ForwardEmailPolicyAction is enabled to run
        /// </summary>
        public override bool Enabled
        {
            get { return _enabled; }
        }

        /// <summary>
        /// The applies the action
        /// </summary>
        /// <param name="user">Owner of the mail transaction</param>
        /// <param name="transaction">Mail transaction</param>
        /// <returns>Type of result, if the action did not work it should return an exceptional result</returns>
        protected override PolicyActionApplyActionResultEnum ApplyActionCallback(IPluginUser user, IMailTransaction transaction)
        {
            // Only mail the filter did not accept is forwarded; accepted mail passes through
            // untouched.
            if (transaction.FilterResult.Result != MailFilterResponseEnum.Accept)
            {
                // The copy is wrapped so the headers and message ID added below change the
                // forwarded message, not the transaction's mail.
                using (PluginMail mail = new PluginMail(transaction.Mail))
                {
                    // Asks receiving clients not to generate delivery, read or out-of-office
                    // replies to the forwarded copy.
                    mail.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
                    mail.AllHeaders.Add(new MailHeaderItem("Resent-From", MailStrategy.ConvertToSMTPAddress(user.PrimarySMTPAddress)));
                    // A fresh message ID keeps the forwarded copy from being treated as a
                    // duplicate of the original.
                    mail.MessageID = MailStrategy.GenerateMessageID();
                    IPluginUsergroup userGroup = PluginHost.UsergroupList.GetUsergroup(user.UsergroupID);
                    // Only the first configured recipient receives the copy; later entries are
                    // loaded but not used here. The send is synchronous, so the mail is still
                    // alive when disposed.
                    PluginHost.SendMail(_processType, MailStrategy.ConvertToSMTPAddress(userGroup.SystemFromAddress), _receipients[0], mail, this);
                }
            }

            return PolicyActionApplyActionResultEnum.Success;
        }

        /// <summary>
        /// Plugin administration user interface component
        /// </summary>
        public override Type PluginAdmin
        {
            get { return typeof(ForwardEmailPolicyActionAdministration); }
        }

        /// <summary>
        /// Get the short module description
        /// </summary>
        /// <param name="languageID">Language of the output</param>
        /// <returns>Module description</returns>
        public override string GetModuleDescription(int languageID)
        {
            return ForwardEmailTextResource.GetText(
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
            return ForwardEmailTextResource.GetText(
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
