using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Enterprise.Data;

namespace PellaLor.Enterprise.Administration.WebMethods.Plugins.JSON
{
    /// <summary>
    /// Data container for serializing mail direction details.
    /// </summary>
    public sealed class MailDirectionDetailsData : IJSONWritableObject
    {
        #region Member variables

        /// <summary>
        /// Both arrays keep the order of the installation lists, which the client receives
        /// unchanged.
        /// </summary>
        private readonly FilterInformationData[] _filterInformation;
        private readonly PolicyActionInformationData[] _policyActionInformation;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MailDirectionDetailsData" /> class.
        /// </summary>
        /// <param name="insDetails">The installation details.</param>
        /// <param name="mailDirection">The mail direction.</param>
        /// <param name="languageID">The language ID.</param>
        internal MailDirectionDetailsData(InstallationDetails insDetails, MailDirectionEnum mailDirection, int languageID)
        {
            // Filters and policy actions are both taken for the same direction, so a direction
            // with none of one kind yields an empty array, not null.
            var filters = insDetails.GetFilters(mailDirection);

            var count = filters.Count;

            _filterInformation = new FilterInformationData[count];

            // The loops run to the list count with != and fill every slot, so neither array holds
            // nulls unless a constructor throws.
            for (var i = 0; i != count; i++)
            {
                _filterInformation[i] = new FilterInformationData(filters[i], languageID);
            }

            var policyActions = insDetails.GetPolicyActions(mailDirection);

            count = policyActions.Count;

            _policyActionInformation = new PolicyActionInformationData[count];

            for (var i = 0; i != count; i++)
            {
                _policyActionInformation[i] = new PolicyActionInformationData(policyActions[i], languageID);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the filter information.
        /// </summary>
        public FilterInformationData[] FilterInformation
        {
            get { return _filterInformation; }
        }

        /// <summary>
        /// Gets the policy action information.
        /// </summary>
        /// <value>The policy action information.</value>
        public PolicyActionInformationData[] PolicyActionInformation
        {
            get { return _policyActionInformation; }
        }

        #endregion

        #region Method

        /// <summary>
        /// Serializes this instance to JSON format using a specified JSON writer.
        /// </summary>
        /// <param name="writer">The JSON writer to use.</param>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(writer.CreateAttributeSerializer("FilterInformation", _filterInformation),
                writer.CreateAttributeSerializer("PolicyActionInformation", _policyActionInformation)
                );
        }

        #endregion
    }
}
