namespace PellaLor.Common.Policy.PolicyAction.SendNDR
{
    using System;
    using PellaLor.Common;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Net.Mail;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Plugin.v1.Server;
    using PellaLor.Common.Plugin.v1.UserDirectory;

    /// <summary>
    /// Policy Action execution class, sending non-delivery report
    /// </summary>
    public sealed class SendNDRPolicyAction :
        PolicyAction
    {
        /// <summary>
        /// Plung-in GUID
        /// </summary>
        private const string SW_MODULE_GUID = "{2A125BF0-F25A-4a6d-85EB-9A0FA5A67985}";

        /// <summary>
        /// Plug-in guid
        /// </summary>
        private static readonly Guid _moduleGuid = new Guid(SW_MODULE_GUID);

        /// <summary>
        /// Suggestive action order
        /// </summary>
        private const int DEFAULT_ACTION_ORDER = 3000;

        /// <summary>
        /// The incode plug-in settings storage
        /// </summary>
        private SendNDRPolicyActionSettings _settings = new SendNDRPolicyActionSettings();


        /// <summary>
        /// Initializes a new instance of the SendNDRPolicyAction class
        /// </summary>
        public SendNDRPolicyAction()
            : base(new SendNDRPolicyActionInformationProvider(MailDirectionEnum.InboundOrOutboundOrInternalMail, SW_MODULE_GUID))
        {
        }

        /// <summary>
        /// Loads the plug-in settings from stream
        /// </summary>
        /// <param name="settings">Plug-in settings instance</param>
        protected override void LoadSettingsCallback(IPolicyActionSettings settings)
        {
            // A settings object of another type becomes null and leaves the current settings in
            // place.
            this.LoadSettingsCallback(settings as SendNDRPolicyActionSettings);
        }

        /// <summary>
        /// Loads the plug-in settings from field
        /// </summary>
        /// <param name="settings">SendNDRPolicyAction settings instance</param>
        private void LoadSettingsCallback(SendNDRPolicyActionSettings settings)
        {
            // Null settings keep the defaults from the field initializer.
            if (settings != null)
            {
                _settings = settings;
            }
        }

        /// <summary>
        /// The suggested order among the actions of a set, as the information provider reports it
        /// </summary>
        internal static int DefaultActionOrder
        {
            get { return DEFAULT_ACTION_ORDER; }
        }

        /// <summary>
        /// Create default settings for plug-in
        /// </summary>
        /// <returns>A default settings instance</returns>
        internal static IPolicyActionSettings CreateDefaultSettings(PolicyActionTypeEnum policyActionType)
        {
            SendNDRPolicyActionSettings result = new SendNDRPolicyActionSettings();

            // The default report text depends on the action type; %reason% is replaced when the
            // report is built.
            result.ErrorMessage = (
                policyActionType == PolicyActionTypeEnum.Accept ?
                "E-mail accepted (%reason%)" :
                "E-mail blocked (%reason%)");

            return result;
        }

        /// <summary>
        /// Gets action execution order
        /// </summary>
        public override int ActionOrder
        {
            get { return DEFAULT_ACTION_ORDER; }
        }

        /// <summary>
        /// Gets if the SendNDRPolicyAction is enabled to run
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
        /// <returns>Type of result, if the action did not work it should return an exceptional result</returns>
        protected override PolicyActionApplyActionResult ApplyActionCallback(IPluginUser user, IMailTransaction transaction)
        {
            // emailaddress collection empty?
            if (transaction.Mail.SenderEmailAddressCollection.Count != 0)
            {
                // reply to the first sender
                string originalSender = transaction.Mail.SenderEmailAddressCollection[0];
                // generate the message
                string message = _settings.ErrorMessage.Replace("%reason%", transaction.FilterResult.Reason);
                // count recipients
                int toCount = transaction.MailTo.Count;
                // copy the recepients
                string[] recepients = new string[toCount];

                // Copies the transaction's envelope recipients so the report lists every address
                // the mail was meant for.
                for (int i = 0; i != toCount; i++)
                {
                    recepients[i] = transaction.MailTo[i];
                }

                // generate an NDR email message
                IPluginMail toReturn = ObjectContainer.ResolveSingleton<MailFactory>().CreateNonDeliveryMail(transaction.Mail, originalSender, message, recepients);

                // everything went fine so far
                if (toReturn != null)
                {
                    // send the email, dont wait for processing
                    PluginHost.SendMail(PluginHostCallbackProcessingTypeEnum.Asynchronous, "<>", new string[] { originalSender }, toReturn, null);
                    // The report is disposed right after being handed to the host even though the
                    // send is asynchronous, so the host must not depend on this instance
                    // afterwards.
                    toReturn.Dispose();
                    toReturn = null;
                }
            }

            // Returns success even when there is no sender or no report could be built; nothing is
            // sent in those cases.
            return PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_APPLIED;
        }

        /// <summary>
        /// The action is set up in the administration (SendNDRPolicyActionAdministration)
        /// </summary>
        public override bool PluginAdmin
        {
            get { return true; }
        }

        /// <summary>
        /// Get the short module description
        /// </summary>
        /// <param name="languageID">Language of the output</param>
        /// <returns>Module description</returns>
        public override string GetModuleDescription(int languageID)
        {
            return SendNDRPolicyActionTextResource.GetText(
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
            return SendNDRPolicyActionTextResource.GetText(
                languageID, 0);
        }

        /// <summary>
        /// Gets a value indicating the GUID of the e-mail filter
        /// </summary>
        public override Guid ModuleGUID
        {
            get { return _moduleGuid; }
        }

        /// <summary>
        /// The action stands alone in its policy plug-in group
        /// </summary>
        public override Guid PolicyPluginGroupGuid
        {
            get { return _moduleGuid; }
        }

        /// <summary>
        /// Update plug-in guid
        /// </summary>
        public override Guid UpdateModuleGUID
        {
            get { return PolicyActionCommonConfiguration.UPDATE_MODULE_GUID; }
        }
    }
}
