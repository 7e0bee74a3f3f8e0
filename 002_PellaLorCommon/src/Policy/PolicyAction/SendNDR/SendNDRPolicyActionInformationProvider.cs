namespace PellaLor.Common.Policy.PolicyAction.SendNDR
{
    using System;
    using System.Runtime.Serialization;
    using PellaLor.Common.IO.Serialization;
    using PellaLor.Common.Plugin.v1;

    /// <summary>
    /// Information about the send-NDR policy action for the administration
    /// </summary>
    [Serializable]
    public sealed class SendNDRPolicyActionInformationProvider : PolicyActionInformationProviderBase
    {
        /// <summary>
        /// Required by the serialization
        /// </summary>
        public SendNDRPolicyActionInformationProvider()
        {
        }

        internal SendNDRPolicyActionInformationProvider(MailDirectionEnum mailDirection, string policyActionGuid)
            : base(mailDirection, policyActionGuid)
        {
        }

        public SendNDRPolicyActionInformationProvider(SerializationReader reader)
            : base(reader)
        {
        }

        private SendNDRPolicyActionInformationProvider(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets the suggested action order
        /// </summary>
        public override int DefaultPolicyActionOrder
        {
            get { return SendNDRPolicyAction.DefaultActionOrder; }
        }

        public override string GetPolicyActionTitle(int languageID)
        {
            return SendNDRPolicyActionTextResource.GetText(languageID, 0);
        }

        public override string GetPolicyActionDescription(int languageID)
        {
            return SendNDRPolicyActionTextResource.GetText(languageID, 1);
        }

        /// <summary>
        /// The report text says whether the e-mail was accepted or blocked, after the set the action stands in
        /// </summary>
        public override IPolicyActionSettings CreateDefaultSettings(PolicyActionTypeEnum policyActionType)
        {
            return SendNDRPolicyAction.CreateDefaultSettings(policyActionType);
        }

        /// <summary>
        /// The action's administration control.
        /// </summary>
        public override System.Type WebAdministration
        {
            get { return typeof(SendNDRPolicyActionAdministration); }
        }
    }
}
