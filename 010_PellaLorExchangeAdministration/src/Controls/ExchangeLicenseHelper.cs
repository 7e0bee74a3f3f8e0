namespace PellaLor.Exchange.Administration.Controls
{
    using System;
    using System.Collections.Generic;
    using PellaLor.Common.License;
    using PellaLor.Common.Plugin.v1.Client.Filter;
    using PellaLor.Common.Resources.Text;
    using PellaLor.Common.UserDirectory;
    using PellaLor.Enterprise.Administration;
    using PellaLor.Enterprise.Administration.Controls;
    using PellaLor.Exchange.License;

    /// <summary>
    /// Helper extensions related to the license data.
    /// </summary>
    public sealed class ExchangeLicenseHelper : EnterpriseLicenseHelper
    {
        /// <summary>
        /// Gets the name of the product key.
        /// </summary>
        /// <param name="languageID">The language ID.</param>
        /// <param name="type">The license key type.</param>
        /// <returns>The localised string of the function result.</returns>
        public override String GetProductKeyName(int languageID, LicenseKeyTypeEnum type)
        {
            // Only the two Exchange server key types have names; any other type yields an empty
            // string.
            if (type == ExchangeLicenseKeyTypeEnum.SEMServer)
            {
                return CommonPartnerPhrases.GetText(PellaLor.Common.Configuration.PartnerID, languageID, CommonPartnerPhraseID.ProductKey_SEMServer);
            }
            else if (type == ExchangeLicenseKeyTypeEnum.VIRUSfighterServer)
            {
                return CommonPartnerPhrases.GetText(PellaLor.Common.Configuration.PartnerID, languageID, CommonPartnerPhraseID.ProductKey_VIRUSfighterServer);
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Validates all the product keys.
        /// </summary>
        /// <param name="showExpiredPopup">if set to <c>true</c> [show expired popup].</param>
        /// <param name="showAboutToExpirePopup">if set to <c>true</c> [show about to expire popup].</param>
        /// <param name="showMissingValidLicensesPopUp">if set to <c>true</c> [show missing licenses popup or not].</param>
        /// <param name="licenseDataList">The license data list.</param>
        /// <param name="usergroupID">The usergroup ID.</param>
        public override void ValidateProductKeys(out bool showExpiredPopup, out bool showAboutToExpirePopup, out bool showMissingValidLicensesPopUp, LicenseDataList licenseDataList, Guid usergroupID)
        {
            // All three flags start false, so a usergroup with no problems shows no popup.
            showExpiredPopup = false;
            showAboutToExpirePopup = false;
            showMissingValidLicensesPopUp = false;

            // get the info whether the FILTER license is only important for licenced users or not
            MailFilterLicenseTypeRequiredEnum mailFilterLicRequired = EnterpriseCacheManager.GetMailFilterLicenseTypeRequired(usergroupID);

            // The order matters only in that both keys are checked; flags are set and never
            // cleared across the loop.
            List<LicenseKeyTypeEnum> licenses = new List<LicenseKeyTypeEnum>(2);
            licenses.Add(ExchangeLicenseKeyTypeEnum.SEMServer);
            licenses.Add(ExchangeLicenseKeyTypeEnum.VIRUSfighterServer);
            LicenseKeyCheckStateEnum errorState;
            uint missingLicenseCount;
            foreach (ExchangeLicenseKeyTypeEnum type in licenses)
            {
                // Reset for each key type, because the same variable is reused and is also
                // overwritten by the check below.
                missingLicenseCount = 0;

                // Counts users whose state needs this key; for instance 5 mail-scanning users and
                // 2 virus-filtering users give 5 and 2.
                foreach (var user in EnterpriseCacheManager.GetUserList(true).GetUsergroupUsers(usergroupID))
                {
                    if (type == ExchangeLicenseKeyTypeEnum.SEMServer &&
                        (user.UserState & UserStateEnum.MailScanning) == UserStateEnum.MailScanning)
                    {
                        missingLicenseCount++;
                    }
                    else if (type == ExchangeLicenseKeyTypeEnum.VIRUSfighterServer &&
                       (user.UserState & UserStateEnum.VIRUSfighter) == UserStateEnum.VIRUSfighter)
                    {
                        missingLicenseCount++;
                    }

                }

                // The needed count goes in and the missing count comes back through the same
                // variable, which is not read again within this pass.
                licenseDataList.HasValidLicense(type, missingLicenseCount, out errorState, out missingLicenseCount, usergroupID);

                // The branches are exclusive; a missing count outranks about-to-expire, and
                // about-to-expire outranks expired.
                if ((errorState & LicenseKeyCheckStateEnum.MissingLicenseCount) == LicenseKeyCheckStateEnum.MissingLicenseCount)
                {
                    showMissingValidLicensesPopUp = true;
                }
                else if ((errorState & LicenseKeyCheckStateEnum.AboutToExpire) == LicenseKeyCheckStateEnum.AboutToExpire &&
                         (errorState & LicenseKeyCheckStateEnum.Invalid) != LicenseKeyCheckStateEnum.Invalid)
                {
                    showAboutToExpirePopup = true;
                }
                else if ((errorState & LicenseKeyCheckStateEnum.Expired) == LicenseKeyCheckStateEnum.Expired)
                {
                    // An expired virus key is tolerated unless the usergroup requires a filter
                    // license for anyone; an expired spam key always shows the popup.
                    if (type == ExchangeLicenseKeyTypeEnum.VIRUSfighterServer && ((mailFilterLicRequired & MailFilterLicenseTypeRequiredEnum.anyonehasFILTERlic) != MailFilterLicenseTypeRequiredEnum.anyonehasFILTERlic))
                    {
                        // do nothing, expired FILTER license and no need for it, so ignore
                    }
                    else
                    {
                        showExpiredPopup = true;
                    }
                }
            }
        }
    }
}
