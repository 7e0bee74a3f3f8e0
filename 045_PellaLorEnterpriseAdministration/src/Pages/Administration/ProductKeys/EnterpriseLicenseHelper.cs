/*
 * Holds an ordered list of license key types, with optional icons, and adds up the mailbox counts
 * of in-use, unexpired product keys per type; subclasses supply key naming and expiry validation.
 * A key belongs to the first type in the list whose flag bits it all carries, so the order of the
 * types decides both counting and icon lookup.
 */
using PellaLor.Common;
using PellaLor.Common.License;
using static PellaLor.Common.License.LicenseData;
using System;
using System.Collections.Generic;

namespace PellaLor.Enterprise.Administration.Pages.Administration.ProductKeys
{
    public abstract class EnterpriseLicenseHelper
    {
        private readonly LicenseKeyTypeEnum[] _licenseTypes;

        /// <summary>
        /// The icons of the license types, in the order of the types, for the WebForms pages' product key dialogs and
        /// grid; none where the helper gives no icons.
        /// </summary>
        private readonly string[] _licenseKeyTypeIcons;

        protected EnterpriseLicenseHelper(LicenseKeyTypeEnum[] licenseTypes)
            : this(licenseTypes, new string[licenseTypes.Length])
        {
        }

        /// <summary>
        /// The icon array is read at the same index as the types, so it needs at least as many
        /// entries; the one-argument constructor passes an all-null array, which makes every icon
        /// lookup return an empty string.
        /// </summary>
        protected EnterpriseLicenseHelper(LicenseKeyTypeEnum[] licenseTypes, string[] licenseKeyTypeIcons)
        {
            _licenseTypes = licenseTypes;
            _licenseKeyTypeIcons = licenseKeyTypeIcons;
        }

        public void GetProductMailboxCount(List<ProductKeyData> productKeys, out long[] licenseCountList )
        {
            int numberOfProducts = _licenseTypes.Length;
            licenseCountList = new long[numberOfProducts];
            for (int idx = 0; idx != numberOfProducts; idx++)
            {
                licenseCountList[idx] = 0;
            }

            foreach (ProductKeyData keyData in productKeys)
            {
                if (!keyData.IsExpired && keyData.InUse)
                {
                    // Example: with types [A, B] and an in-use, unexpired key of type A|B for 50
                    // mailboxes, only the A slot grows by 50; expired or unused keys add nothing.
                    for (int idx = 0; idx != numberOfProducts; idx++)
                    {
                        if ((keyData.KeyType & _licenseTypes[idx]) == _licenseTypes[idx])
                        {
                            licenseCountList[idx] += keyData.Mailboxes;
                            break; // only for the first matching license type
                        }
                    }

                }
            }

        }

        public string GetProductKeyTypeIcon(LicenseKeyTypeEnum type)
        {
            for (int index = 0; index != _licenseTypes.Length; index++)
            {
                if ((type & _licenseTypes[index]) == _licenseTypes[index])
                    return _licenseKeyTypeIcons[index] ?? string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the helper's own array, not a copy, so a caller that changes it changes later
        /// counts and icon lookups.
        /// </summary>
        public LicenseKeyTypeEnum[] GetLicenseKeyTypes()
        {
            return _licenseTypes;
        }

        public abstract string GetProductKeyName(int languageID, LicenseKeyTypeEnum type);

        public abstract void ValidateProductKeys(out bool showExpiredPopup, out bool showAboutToExpirePopup, out bool showMissingValidLicensesPopUp, LicenseDataList licenseDataList, Guid usergroupID);
    }
}
