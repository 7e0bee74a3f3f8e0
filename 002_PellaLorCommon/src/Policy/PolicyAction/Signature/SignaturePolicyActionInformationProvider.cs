/*
 * Describes the signature action to the policy framework: its default order, its localized title
 * and description, its default settings and the type of its web administration control. An action
 * creates one through the internal constructors, passing a mail direction and a GUID given either
 * as a string or as a Guid. The public parameterless constructor, the SerializationReader
 * constructor and the SerializationInfo constructor let the base class rebuild an instance from
 * stored data.
 */
using System;

using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.PolicyAction.Signature
{
    /// <summary>
    /// Information provider for the signature policy action.
    /// </summary>
    [Serializable]
    public sealed class SignaturePolicyActionInformationProvider : PolicyActionInformationProviderBase
    {
        #region Constants

        /// <summary>
        /// Equal to the ActionOrder value returned by the signature action base class.
        /// </summary>
        internal const int DEFAULT_ACTION_ORDER = 8000;

        #endregion Constants

        #region Constructors

        /// <summary>
        /// Builds an instance holding only the base class defaults.
        /// </summary>
        public SignaturePolicyActionInformationProvider()
        {
        }

        /// <summary>
        /// Creates a new instance of the <c>SignaturePolicyActionInformationProvider</c> class.
        /// </summary>
        internal SignaturePolicyActionInformationProvider(MailDirectionEnum mailDirection, string policyActionGuid)
            : base(mailDirection, policyActionGuid)
        {
        }

        /// <summary>
        /// Creates a new instance of the <c>SignaturePolicyActionInformationProvider</c> class.
        /// </summary>
        internal SignaturePolicyActionInformationProvider(MailDirectionEnum mailDirection, Guid policyActionGuid)
            : base(mailDirection, policyActionGuid)
        {
        }

        /// <summary>
        /// Creates a new instance of the <c>SignaturePolicyActionInformationProvider</c> class.
        /// </summary>
        public SignaturePolicyActionInformationProvider(SerializationReader reader)
            : base(reader)
        {
        }

        /// <summary>
        /// Private constructor used on deserialization.
        /// </summary>
        /// <param name="info">The <c>SerializationInfo</c>.</param>
        /// <param name="context">The <c>StreamingContext</c>.</param>
        private SignaturePolicyActionInformationProvider(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// The default policy action order.
        /// </summary>
        public override int DefaultPolicyActionOrder
        {
            get
            {
                // Every signature action starts at this order unless the policy configuration
                // assigns another.
                return DEFAULT_ACTION_ORDER;
            }
        }

        /// <summary>
        /// Gets the title of this policy action.
        /// </summary>
        /// <param name="languageID">LCID for the text to be returned in.</param>
        /// <returns>The description of the policy action.</returns>
        public override string GetPolicyActionTitle(int languageID)
        {
            // Uses the same text resource entry as the action's GetModuleFullName, so the title
            // and the full name always match.
            return SignaturePolicyActionTextResource.GetText(languageID, SignaturePolicyActionTextResource.TextIDEnum.FullName);
        }

        /// <summary>
        /// Gets the description of this policy action.
        /// </summary>
        /// <param name="languageID">LCID for the text to be returned in.</param>
        /// <returns>The description of the policy action.</returns>
        public override string GetPolicyActionDescription(int languageID)
        {
            // Shares its text entry with the action's GetModuleDescription.
            return SignaturePolicyActionTextResource.GetText(languageID, SignaturePolicyActionTextResource.TextIDEnum.Description);
        }

        /// <summary>
        /// Creates the default settings for a policy action.
        /// </summary>
        /// <param name="policyActionType">The policy action type.</param>
        /// <returns>The policy action default settings.</returns>
        public override IPolicyActionSettings CreateDefaultSettings(PolicyActionTypeEnum policyActionType)
        {
            // The action type is ignored, so every type gets the same defaults, already switched
            // to the signature variant that fits the current antivirus configuration.
            return SignaturePolicyActionSettings.CreateDefaultSettings();
        }

        #endregion Public methods

        /// <summary>
        /// The action's administration control.
        /// </summary>
        public override System.Type WebAdministration
        {
            // Returns only the control's Type; no instance is created here.
            get { return typeof(Web.SignaturePolicyActionAdministration); }
        }
    }
}
