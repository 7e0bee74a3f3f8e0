/*
 * Maps license key types to per-type mailbox totals and to icons, using two arrays handed in by a
 * subclass whose entries correspond by index. Both lookups test a type against each configured
 * type in order and take the first one whose bits are all set, so array order decides priority
 * when types overlap. Subclasses supply the product key names and the license validation.
 */
using PellaLor.Common;
using PellaLor.Common.License;
using System;
using System.Collections.Generic;

namespace PellaLor.Enterprise.Administration.Controls
{
    public abstract class EnterpriseLicenseHelper
    {
        readonly LicenseKeyTypeEnum[] _licenseTypes;
        readonly string[] _licenseKeyTypeIcons;

        public abstract string GetProductKeyName(int languageID, LicenseKeyTypeEnum type);
        public abstract void ValidateProductKeys(out Boolean showExpiredPopup, out Boolean showAboutToExpirePopup,
                out Boolean showMissingValidLicensesPopUp,
                LicenseDataList licenseDataList, Guid usergroupID);
        #region Constructor
        /// <summary>
        /// The arrays are stored as given; licenseKeyTypeIcons needs at least as many entries as
        /// licenseTypes.
        /// </summary>
        protected EnterpriseLicenseHelper(LicenseKeyTypeEnum[] licenseTypes, string[] licenseKeyTypeIcons)
        {
            _licenseTypes = licenseTypes;
            _licenseKeyTypeIcons = licenseKeyTypeIcons;
        }

        #endregion

        #region Public Methods

        #region GetProductMailboxCount

        /// <summary>
        /// The result has one total per configured type, in the same order as GetLicenseKeyTypes.
        /// </summary>
        public void GetProductMailboxCount(List<LicenseData.ProductKeyData> productKeys, out long[] licenseCountList)
        {
            int len = _licenseTypes.Length;
            licenseCountList = new long[len];

            int index;
            for (index = 0; index != len; index++)
                licenseCountList[index] = 0;

            foreach (LicenseData.ProductKeyData productKey in productKeys)
            {
                // Expired keys and keys not in use add nothing.
                if (productKey.IsExpired || !productKey.InUse)
                    continue;

                for (index = 0; index != len; index++)
                {
                    // Each key counts toward the first matching type only. For example, a key with
                    // Mailboxes = 50 adds 50 to that slot once, and a key that matches no type is
                    // not counted at all.
                    if ((productKey.KeyType & _licenseTypes[index]) == _licenseTypes[index])
                    {
                        licenseCountList[index] += productKey.Mailboxes;
                        break;
                    }
                }
            }
        }
        #endregion

        public string GetProductKeyTypeIcon(LicenseKeyTypeEnum type)
        {
            int len = _licenseTypes.Length;
            int index;

            for (index = 0; index != len; index++)
            {
                // An entry of zero would match every type, since any value masked with zero equals
                // zero.
                if ((type & _licenseTypes[index]) == _licenseTypes[index])
                    return _licenseKeyTypeIcons[index];
            }

            // Returned when no configured type matched.
            return string.Empty;
        }

        #endregion

        public LicenseKeyTypeEnum[] GetLicenseKeyTypes()
        {
            // Returns the stored array itself, so changes made by the caller alter this helper's
            // lookups.
            return _licenseTypes;
        }
    }
}
