using System;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Enterprise.Administration.WebMethods.Plugins.JSON
{
    /// <summary>
    /// Data container for serializing filter information.
    /// </summary>
    public sealed class FilterInformationData : IJSONWritableObject
    {
        #region MailFilterTypeEnum type enumeration

        /// <summary>
        /// Contains flags describing what this filter represents.
        /// </summary>
        [Flags]
        private enum MailFilterTypeEnum
        {
            /// <summary>
            /// The filter type is unknown.
            /// </summary>
            Unknown = 0,

            /// <summary>
            /// The filter type is a valid global filter.
            /// </summary>
            GlobalFilter = 1,

            /// <summary>
            /// The filter type is a valid user filter.
            /// </summary>
            UserFilter = 2,
        }

        #endregion

        #region Member variables

        /// <summary>
        /// All fields are read once in the constructor and never change, so an instance is a
        /// snapshot of the provider at build time.
        /// </summary>
        private readonly Guid _filterGuid;
        private readonly string _title;
        private readonly string _description;
        private readonly int _defaultOrder;
        private readonly MailFilterLicenseTypeRequiredEnum _licenseTypeRequired;
        private readonly MailFilterTypeEnum _filterType;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterInformationData" /> class.
        /// </summary>
        /// <param name="filterInformation">The filter information.</param>
        /// <param name="languageID">The language ID.</param>
        internal FilterInformationData(MailFilterInformationProviderBase filterInformation, int languageID)
        {
            _filterGuid = filterInformation.FilterGuid;
            _defaultOrder = filterInformation.DefaultFilterOrder;
            _licenseTypeRequired = filterInformation.LicenseTypeRequired;

            // The filter type starts at Unknown (0) and gains a bit for each role, so a filter
            // that is both global and user ends up as 3, and one that is neither stays 0.
            _filterType = MailFilterTypeEnum.Unknown;

            if (filterInformation.IsGlobalFilter)
            {
                _filterType |= MailFilterTypeEnum.GlobalFilter;
            }

            if (filterInformation.IsUserFilter)
            {
                _filterType |= MailFilterTypeEnum.UserFilter;
            }

            // Title and description are resolved for the requested language when the object is
            // built, so the JSON carries no language switch.
            _title = filterInformation.GetMailFilterTitle(languageID);
            _description = filterInformation.GetMailFilterDescription(languageID);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the license type required.
        /// </summary>
        public MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
        {
            get { return _licenseTypeRequired; }
        }

        /// <summary>
        /// Gets the filter Guid.
        /// </summary>
        public Guid FilterGuid
        {
            get { return _filterGuid; }
        }

        /// <summary>
        /// Gets the filter title.
        /// </summary>
        public string Title
        {
            get { return _title; }
        }

        /// <summary>
        /// Gets the filter description.
        /// </summary>
        public string Description
        {
            get { return _description; }
        }

        /// <summary>
        /// Gets the default order (priority).
        /// </summary>
        public int DefaultOrder
        {
            get { return _defaultOrder; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Serializes this instance to JSON format using a specified JSON writer.
        /// </summary>
        /// <param name="writer">The JSON writer to use.</param>
        public void JsonSerialize(JsonWriter writer)
        {
            // The JSON attribute names form the contract with the browser script, so renaming one
            // breaks the client. LicenseTypeRequired is written as a byte, while
            // MailFilterSettingsData writes the same enum as an int; both give the same number for
            // values up to 255.
            writer.Serialize(
                writer.CreateAttributeSerializer("FilterGuid", _filterGuid),
                writer.CreateAttributeSerializer("Title", _title),
                writer.CreateAttributeSerializer("Description", _description),
                writer.CreateAttributeSerializer("DefaultOrder", _defaultOrder),
                writer.CreateAttributeSerializer("LicenseTypeRequired", (byte)_licenseTypeRequired),
                writer.CreateAttributeSerializer("FilterType", (int)_filterType)
                );
        }

        #endregion
    }
}
