using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client;

namespace PellaLor.Common.Policy.PolicyAction.Quarantine
{
    [Serializable()]
    public sealed class QuarantinePolicyActionInformationProvider : PolicyActionInformationProviderBase
    {
        #region Constants

        /// <summary>
        /// Kept equal to _actionOrder in QuarantinePolicyActionBase, which reports the same value
        /// as ActionOrder.
        /// </summary>
        internal const Int32 DEFAULT_ACTION_ORDER = 5000;

        #endregion

        #region Constructors
        
        public QuarantinePolicyActionInformationProvider()
        {
        }

        /// <summary>
        /// The string overload takes a GUID in text form, as the direction subclasses pass it. The
        /// Guid overload takes it already parsed.
        /// </summary>
        internal QuarantinePolicyActionInformationProvider(MailDirectionEnum mailDirection, String policyActionGuid)
            : base(mailDirection, policyActionGuid)
        {
        }

        internal QuarantinePolicyActionInformationProvider(MailDirectionEnum mailDirection, Guid policyActionGuid)
            : base(mailDirection, policyActionGuid)
        {
        }

        /// <summary>
        /// Used internally for deserialization.
        /// </summary>
        /// <param name="reader">The serialization reader from which to deserialize the object.</param>
        public QuarantinePolicyActionInformationProvider(SerializationReader reader)
            : base(reader)
        {
        }

        /// <summary>
        /// Deserialization Constructor
        /// </summary>
        /// <param name="info">Serialization information.</param>
        /// <param name="context">Serialization context.</param>
        private QuarantinePolicyActionInformationProvider(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Determines whether the implementing object supports the provided policy action type.
        /// </summary>
        /// <param name="policyActionType">The type of policy action for which to determine
        /// support.</param>
        /// <returns>A boolean value indicating whether the policy action type is supported by
        /// the implementing object.</returns>
        public override Boolean SupportsPolicyActionType(PolicyActionTypeEnum policyActionType)
        {
            // Only Block is supported. This matches the base class creating its default settings
            // for Block.
            return policyActionType == PolicyActionTypeEnum.Block;
        }


        /// <summary>
        /// Obtains the default ordering for this policy action.
        /// </summary>
        /// <value>An <see cref="Int32" /> that represents the default operation order for this policy action.</value>
        public override Int32 DefaultPolicyActionOrder
        {
            get { return DEFAULT_ACTION_ORDER; }
        }


        /// <summary>
        /// Returns a list of policy action GUIDs to which this policy action is mutually exclusive.  That
        /// is, two mutually exclusive actions cannot appear within the same policy.
        /// </summary>
        public override System.Guid[] MutuallyExclusivePolicyActionGuids
        {
            get
            {
                // The exclusions depend on the direction this provider was built for. Any
                // direction other than Inbound or InternalOutbound gets null, not an empty array.
                switch (SupportedMailDirection)
                {
                    case MailDirectionEnum.Inbound:
                        return new Guid[] {
                            new Guid("{D6DCC53D-D22B-4b3e-9BE2-A021F852F344}") 
                            ,new Guid("{B6D085B0-8DF7-4676-9E9D-5E3508084651}")
                        };
                    case MailDirectionEnum.InternalOutbound:
                        return new Guid[] {
                            new Guid("{9B490B5A-5D1B-4AF3-96DB-9F8EFFECB7B9}") 
                            ,new Guid("{628C94A8-4C19-4276-A69E-F0D4BFAC1D19}")
                        };
                    default:
                        return null;
                }
            }
        }

        #endregion

        #region Policy Action UI & Default Settings Creation

        /// <summary>
        /// This method returns the localized title of the action.
        /// </summary>
        /// <param name="languageID">The LCID (locale <see cref="Guid"/>) identifying the
        /// language for which to return the text resource.</param>
        /// <returns>The localized textual resource for the action's title.</returns>
        public override string GetPolicyActionTitle(int languageID)
        {
            return QuarantinePolicyActionTextResource.GetText(languageID, QuarantinePolicyActionTextResource.ID.ModuleFullName);
        }

        /// <summary>
        /// This method returns the localized textual description of the action.
        /// </summary>
        /// <param name="languageID">The LCID (locale <see cref="Guid"/>) identifying the
        /// language for which to return the text resource.</param>
        /// <returns>The localized textual resource that describes the action.</returns>
        public override string GetPolicyActionDescription(int languageID)
        {
            return QuarantinePolicyActionTextResource.GetText(languageID, QuarantinePolicyActionTextResource.ID.ModuleDescription);
        }

        /// <summary>
        /// Creates the default settings for this policy action.
        /// </summary>
        /// <param name="policyActionType">Indicates the <see cref="PolicyActionTypeEnum" /> for 
        /// which default settings are to be created.</param>
        /// <returns>A <see cref="IPolicyActionSettings" /> instance representing the default settings.</returns>
        public override IPolicyActionSettings CreateDefaultSettings(PolicyActionTypeEnum policyActionType)
        {
            // The same settings type is returned for every action type. QuarantinePolicyActionBase
            // casts the result to QuarantinePolicyActionSettings.
            return new QuarantinePolicyActionSettings();
        }

        #endregion

        /// <summary>
        /// The action's administration control.
        /// </summary>
        public override System.Type WebAdministration
        {
            get { return typeof(QuarantinePolicyActionAdministration); }
        }
    }
} // namespace PellaLor.Common.Policy.PolicyAction.Quarantine
