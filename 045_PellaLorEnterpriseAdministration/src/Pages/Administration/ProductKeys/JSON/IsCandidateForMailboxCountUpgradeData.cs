/*
 * Carries the figures used to offer a mailbox-count upgrade on a license key, moving them as JSON
 * between server and page: a key type and four mailbox counts (suggested, minimum, maximum and
 * current). Values arrive either through the internal constructor or through JsonDeserialize on an
 * instance made with the public parameterless constructor, and the internal getters read them
 * back. Validate then checks the filled fields together. It rejects a trial key, any zero count,
 * and a current count outside the minimum-to-maximum range.
 */
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.License;

namespace PellaLor.Enterprise.Administration.Pages.Administration.ProductKeys.JSON
{
    /// <summary>
    /// Implements both directions of IJSONSerializableObject, so one class serves as the request
    /// payload and the response payload.
    /// </summary>
    public sealed class IsCandidateForMailboxCountUpgradeData : IJSONSerializableObject
    {
        #region Fields

        LicenseKeyTypeEnum _licenseKeyType;
        uint _suggestedUpgradeMailboxCount;
        uint _minUpgradeMailboxCount;
        uint _maxUpgradeMailboxCount;
        uint _currentLicenseMailboxCount;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every count at 0, so an instance built this way fails Validate until
        /// JsonDeserialize or direct field assignment fills it.
        /// </summary>
        public IsCandidateForMailboxCountUpgradeData()
        {

        }

        /// <summary>
        /// Stores the arguments unchanged and checks none of them; callers that need consistent
        /// figures must call Validate themselves.
        /// </summary>
        internal IsCandidateForMailboxCountUpgradeData(LicenseKeyTypeEnum licenseKeyType,
                                                   uint suggestedUpgradeMailboxCount,
                                                   uint minUpgradeMailboxCount,
                                                   uint maxUpgradeMailboxCount,
                                                   uint currentLicensedMailboxCount)
        {
            _licenseKeyType = licenseKeyType;
            _suggestedUpgradeMailboxCount = suggestedUpgradeMailboxCount;
            _minUpgradeMailboxCount = minUpgradeMailboxCount;
            _maxUpgradeMailboxCount = maxUpgradeMailboxCount;
            _currentLicenseMailboxCount = currentLicensedMailboxCount;
        }

        #endregion

        #region Properties

        internal LicenseKeyTypeEnum LicenseKeyType { get { return _licenseKeyType; } }

        internal uint SuggestedUpgradeMailboxCount { get { return _suggestedUpgradeMailboxCount; } }

        internal uint MinUpgradeMailboxCount { get { return _minUpgradeMailboxCount; } }

        internal uint MaxUpgradeMailboxCount { get { return _maxUpgradeMailboxCount; } }

        internal uint CurrentLicenseMailboxCount { get { return _currentLicenseMailboxCount; } }

        #endregion

        #region IJSONSerializableObject Members

        /// <summary>
        /// Writes the key type as its underlying Value under the name KeyType rather than as the
        /// object. The five attribute names here must match the ones read in JsonDeserialize, or a
        /// value written by one side is not read back by the other.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("KeyType", _licenseKeyType.Value, true),

                writer.CreateAttributeSerializer("SuggestedUpgradeMailboxCount", _suggestedUpgradeMailboxCount, true),

                writer.CreateAttributeSerializer("MinUpgradeMailboxCount", _minUpgradeMailboxCount, true),

                writer.CreateAttributeSerializer("MaxUpgradeMailboxCount", _maxUpgradeMailboxCount, true),

                writer.CreateAttributeSerializer("CurrentLicenseMailboxCount", _currentLicenseMailboxCount, true)
            );
        }

        public void JsonDeserialize(JsonReader reader)
        {
            // Each deserializer gets a fallback value as its third argument: TRIAL's value for the
            // key type and 0 for every count. These are exactly the values Validate rejects, so a
            // payload that leaves a field at its fallback fails validation. The byte read for
            // KeyType is cast back to LicenseKeyTypeEnum.
            reader.Deserialize(
                reader.CreateAttributeDeserializer("KeyType",
                    delegate(byte v) { _licenseKeyType = (LicenseKeyTypeEnum)v; },
                    LicenseKeyTypeEnum.TRIAL.Value, true),

                reader.CreateAttributeDeserializer("SuggestedUpgradeMailboxCount", delegate(uint v) { _suggestedUpgradeMailboxCount = v; }, 0, true),

                reader.CreateAttributeDeserializer("MinUpgradeMailboxCount", delegate(uint v) { _minUpgradeMailboxCount = v; }, 0, true),

                reader.CreateAttributeDeserializer("MaxUpgradeMailboxCount", delegate(uint v) { _maxUpgradeMailboxCount = v; }, 0, true),

                reader.CreateAttributeDeserializer("CurrentLicenseMailboxCount", delegate(uint v) { _currentLicenseMailboxCount = v; }, 0, true)
            );
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// The range check is inclusive and ignores the suggested count, which only has to be
        /// nonzero. For example, with a non-trial key, suggested 50, minimum 25 and maximum 100, a
        /// current count of 25, 60 or 100 passes. A current count of 20 or 150 fails.
        /// </summary>
        internal bool Validate()
        {
            if (_licenseKeyType == LicenseKeyTypeEnum.TRIAL ||
                _suggestedUpgradeMailboxCount == 0 ||
                _minUpgradeMailboxCount == 0 ||
                _maxUpgradeMailboxCount == 0 ||
                _currentLicenseMailboxCount == 0 ||
                _currentLicenseMailboxCount < _minUpgradeMailboxCount ||
                _currentLicenseMailboxCount > _maxUpgradeMailboxCount) 
                return false;

            return true;
        }

        #endregion
    }
}
