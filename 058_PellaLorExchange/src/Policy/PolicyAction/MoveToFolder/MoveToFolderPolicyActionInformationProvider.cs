using System;
using System.Runtime.Serialization;
using System.Web;

using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Policy.Filter;

namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder
{
    /// <summary>
    /// Provides information about the <i>Move to Folder</i> policy action.
    /// </summary>
    [Serializable]
    public sealed class MoveToFolderPolicyActionInformationProvider : PolicyActionInformationProviderBase
    {
        /// <summary>
        /// The default order of this policy action relative to others.
        /// Behind the delete policy actions and in front of the redirect policy actions.
        /// </summary>
        internal const int DEFAULT_ACTION_ORDER = 5999;


        /// <summary>
        /// Standard default constructor as required by .Net Framework.
        /// </summary>
        public MoveToFolderPolicyActionInformationProvider()
        {
        }

        /// <summary>
        /// Creates a new information provided based on the given mail direction and policy action GUID.
        /// </summary>
        /// <param name="mailDirection">The used mail direction.</param>
        /// <param name="policyActionGuid">The policy action GUID.</param>
        internal MoveToFolderPolicyActionInformationProvider(MailDirectionEnum mailDirection, string policyActionGuid)
            : base(mailDirection, policyActionGuid)
        {
        }

        /// <summary>
        /// Creates a new information provided based on the given mail direction and policy action GUID.
        /// </summary>
        /// <param name="mailDirection">The used mail direction.</param>
        /// <param name="policyActionGuid">The policy action GUID.</param>
        internal MoveToFolderPolicyActionInformationProvider(MailDirectionEnum mailDirection, Guid policyActionGuid)
            : base(mailDirection, policyActionGuid)
        {
        }

        /// <summary>
        /// For de-serialization.
        /// </summary>
        /// <param name="reader">The reader</param>
        public MoveToFolderPolicyActionInformationProvider(SerializationReader reader) : base(reader)
        {
        }

        /// <summary>
        /// For deserialization.
        /// </summary>
        /// <param name="info">The serialization info</param>
        /// <param name="context">The streaming context</param>
        private MoveToFolderPolicyActionInformationProvider(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #region Methods
        /// <summary>
        /// Only the filter-all policy type can use this action; every other type is rejected.
        /// </summary>
        public override bool SupportsPolicyActionType(PolicyActionTypeEnum policyActionType)
        {
            return policyActionType == PolicyActionTypeEnum.FilterAllPolicy;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Cached across all instances. It stays NotSet until the server version is read, and it
        /// also stays NotSet if the version matches no case below.
        /// </summary>
        private static TriState _supportFilteringOfContacts = TriState.NotSet;

        /// <summary>
        /// Gets the GUIDs of all mutually exclusive policy actions.
        /// </summary>
        public override Guid[] MutuallyExclusivePolicyActionGuids
        {
            get
            {
                // Each call returns a new array, so callers may change it freely. Any direction
                // other than incoming or outgoing has no exclusive actions and gets null.
                switch (SupportedMailDirection)
                {
                    case MailDirectionEnum.EmailIncoming:
                        return new Guid[]{
							new Guid("{724CF6BF-06F9-4398-A31F-493E39B0927F}"), 
							new Guid("{B6D085B0-8DF7-4676-9E9D-5E3508084651}")};
                    case MailDirectionEnum.EmailOutgoing:
                        return new Guid[]{
							new Guid("{61871871-6795-4E5E-BFBB-C3D4F62E51D7}"),
							new Guid("{628C94A8-4C19-4276-A69E-F0D4BFAC1D19}")};
                    default: return null;
                }
            }
        }

        /// <summary>
        /// The default policy action order.
        /// </summary>
        public override int DefaultPolicyActionOrder
        {
            get
            {
                return DEFAULT_ACTION_ORDER;
            }
        }

        #endregion

        #region IPolicyActionInformationProvider Members
        /// <summary>
        /// Gets a short title for the policy action.
        /// </summary>
        public override string GetPolicyActionTitle(int languageID)
        {
            // Text resource index 0 holds the title.
            return MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDModuleFullName);
        }

        /// <summary>
        /// Gets a description for the policy action.
        /// </summary>
        /// <returns>The policy action description.</returns>
        public override string GetPolicyActionDescription(int languageID)
        {
            // Text resource index 1 holds the description.
            return MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDModuleDescription);
        }

        /// <summary>
        /// Creates a new default settings instance.
        /// </summary>
        /// <param name="policyActionType">The policy action type</param>
        /// <returns>The created default settings instance.</returns>
        public override IPolicyActionSettings CreateDefaultSettings(PolicyActionTypeEnum policyActionType)
        {
            MoveToFolderPolicyActionSettings newSettings = new MoveToFolderPolicyActionSettings();

            // Not all machines support the contacts filtering. Try to determine the default setting and fall back to enabling it if that fails
            try
            {
                // Reading the property resolves the server directory, which can throw. Any
                // exception falls back to enabling contact filtering.
                newSettings.SupportFilteringOfContacts = MoveToFolderPolicyActionInformationProvider.SupportFilteringOfContacts;
            }
            catch
            {
                newSettings.SupportFilteringOfContacts = true;
            }

            return newSettings;
        }

        internal static bool SupportFilteringOfContacts
        {
            get
            {
                // An unlisted version leaves the cache NotSet, so the lookup runs again on every
                // read until a known version is found.
                if (_supportFilteringOfContacts == TriState.NotSet)
                {
                    switch (ObjectContainer.ResolveSingleton<PellaLor.Exchange.Platform.Exchange.Server.ServerDirectory>(true).LocalExchangeServer.ExchangeVersion)
                    {
                        case PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2000:
                        case PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2003:
                            _supportFilteringOfContacts = TriState.NotSupported;
                            break;
                        case PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2007:
                        case PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2010:
                        case PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2013:
                        case PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2016:
                        case PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2019:
                            _supportFilteringOfContacts = TriState.Supported;
                            break;
                    }
                }

                // Both NotSupported and NotSet read as false.
                return _supportFilteringOfContacts == TriState.Supported;
            }
        }
        #endregion
    }
}
