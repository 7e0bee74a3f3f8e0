using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Policy.PolicyAction;

namespace PellaLor.Enterprise.Administration.WebMethods.Plugins.JSON
{
    /// <summary>Describes a specific instance of policy information.</summary>
    public sealed class PolicyActionInformationData :
        IJSONWritableObject
    {
        /// <summary>
        /// Fields are readonly and set only in the constructor, so each instance is a snapshot.
        /// </summary>
        private readonly System.Guid _policyActionGuid;
        private readonly string _title;
        private readonly string _description;
        private readonly int _defaultOrder;
        private readonly bool _isAcceptAction;
        private readonly bool _isBlockAction;
        private readonly System.Guid[] _mutuallyExclusivePolicyActionGuids;

        /// <summary>Initializes a new instance.</summary>
        /// <param name="policyActionInformation">The policy action for which a data instance should be created.</param>
        /// <param name="languageID">The language under which to create this instance.</param>
        internal PolicyActionInformationData(PellaLor.Common.Policy.PolicyAction.PolicyActionInformationProviderBase policyActionInformation,
                                             int languageID)
        {
            // All values are read once here, so later changes to the provider are not seen by this
            // instance or its JSON.
            _policyActionGuid = policyActionInformation.PolicyActionGuid;
            _defaultOrder = policyActionInformation.DefaultPolicyActionOrder;
            // Accept and block are asked separately, so an action can report both, or neither.
            _isAcceptAction = policyActionInformation.SupportsPolicyActionType(PolicyActionTypeEnum.Accept);
            _isBlockAction = policyActionInformation.SupportsPolicyActionType(PolicyActionTypeEnum.Block);
            // The array is kept by reference and returned as is by the property, so changes made
            // through either side show up in both.
            _mutuallyExclusivePolicyActionGuids = policyActionInformation.MutuallyExclusivePolicyActionGuids;
            // Title and description are fixed to the language passed in; a different language
            // needs a new instance.
            _title = policyActionInformation.GetPolicyActionTitle(languageID);
            _description = policyActionInformation.GetPolicyActionDescription(languageID);
        }

        /// <summary>Gets a GUID array that each represents a policy action that is mutually exclusive with this policy action.</summary>
        public System.Guid[] MutuallyExclusivePolicyActionGuids
        {
            get { return _mutuallyExclusivePolicyActionGuids; }
        }

        /// <summary>Gets the GUID of this policy action.</summary>
        public System.Guid PolicyActionGuid
        {
            get { return _policyActionGuid; }
        }

        /// <summary>Gets a value indicating whether this is an accept action.</summary>
        public bool IsAcceptAction
        {
            get { return _isAcceptAction; }
        }

        /// <summary>Gets a value indicating whether this is a block action.</summary>
        public bool IsBlockAction
        {
            get { return _isBlockAction; }
        }

        /// <summary>Gets the title of the policy action.</summary>
        public string Title
        {
            get { return _title; }
        }

        /// <summary>Gets the description of the policy action.</summary>
        public string Description
        {
            get { return _description; }
        }

        /// <summary>Gets the default order of the policy action.</summary>
        public int DefaultOrder
        {
            get { return _defaultOrder; }
        }

        /// <summary>Serialize this instance to JSON.</summary>
        /// <param name="writer">The <see cref="JsonWriter"/> to which to serialize to.</param>
        public void JsonSerialize(JsonWriter writer)
        {
            // These attribute names are what the client script reads. Renaming one changes the
            // JSON the console receives.
            writer.Serialize(
                writer.CreateAttributeSerializer("PolicyActionGuid", _policyActionGuid, true),
                writer.CreateAttributeSerializer("IsAcceptAction", _isAcceptAction, true),
                writer.CreateAttributeSerializer("IsBlockAction", _isBlockAction, true),
                writer.CreateAttributeSerializer("Title", _title, true),
                writer.CreateAttributeSerializer("Description", _description, true),
                writer.CreateAttributeSerializer("DefaultOrder", _defaultOrder, true),
                writer.CreateAttributeSerializer("MutuallyExclusivePolicyActionGuids", _mutuallyExclusivePolicyActionGuids, true)
            );
        }
    }
}
