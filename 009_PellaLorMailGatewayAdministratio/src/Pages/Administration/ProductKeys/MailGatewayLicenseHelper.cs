/*
 * Configures the enterprise license helper for the gateway's two product-key types, gives those
 * keys localized names, and decides which license popups the admin pages show for a usergroup.
 * ValidateProductKeys walks both key types. For each one it counts the group's users whose state
 * flag needs that key, asks licenseDataList whether a valid license covers that count, and maps
 * the returned check-state flags onto three popup booleans. The booleans start false and are only
 * ever set to true, so different key types can raise different popups in the same call.
 */
namespace PellaLor.MailGateway.Administration.Pages.Administration.ProductKeys
{
    using PellaLor.Enterprise.Administration.Pages.Administration.ProductKeys;
    using PellaLor.Common.License;
    using PellaLor.MailGateway.License;
    using System.Collections.Generic;
    using System;
    using PellaLor.Enterprise.Administration.Controls;
    using PellaLor.Common.Plugin.v1.Client.Filter;
    using PellaLor.Common.Plugin.v1.UserDirectory;

    internal sealed class MailGatewayLicenseHelper : EnterpriseLicenseHelper
    {
        internal MailGatewayLicenseHelper()
            : base(
                new LicenseKeyTypeEnum[] 
                    {
                        MailGatewayLicenseKeyTypeEnum.SMTPGatewayServer,
                        MailGatewayLicenseKeyTypeEnum.VIRUSfighterServer
                    })
        { }

        /// <summary>
        /// Names come from the partner phrase table keyed by the configured partner ID, at indices
        /// 1 and 2. Any other key type yields an empty string rather than an error.
        /// </summary>
        public override string GetProductKeyName(int languageID, LicenseKeyTypeEnum type)
        {
            if (type == MailGatewayLicenseKeyTypeEnum.SMTPGatewayServer)
            {
                return PellaLor.Common.Resources.Text.CommonPartnerPhrases.GetText(Common.Configuration.PartnerID, languageID, 1);
            }
            else if (type == MailGatewayLicenseKeyTypeEnum.VIRUSfighterServer)
            {
                return PellaLor.Common.Resources.Text.CommonPartnerPhrases.GetText(Common.Configuration.PartnerID, languageID, 2);
            }
            return string.Empty;
        }

        public override void ValidateProductKeys(out bool showExpiredPopup, out bool showAboutToExpirePopup, out bool showMissingValidLicensesPopUp, LicenseDataList licenseDataList, Guid usergroupID)
        {
            showExpiredPopup = false;
            showAboutToExpirePopup = false;
            showMissingValidLicensesPopUp = false;

            // Read once before the loop. It is used only to decide whether an expired key of the
            // second type should raise the expired popup.
            MailFilterLicenseTypeRequiredEnum filterOnMax = EnterpriseCacheManager.GetMailFilterLicenseTypeRequired(usergroupID);

            List<LicenseKeyTypeEnum> licenseKeyTypeEnumList = new List<LicenseKeyTypeEnum>(2);
            licenseKeyTypeEnumList.Add(MailGatewayLicenseKeyTypeEnum.SMTPGatewayServer);
            licenseKeyTypeEnumList.Add(MailGatewayLicenseKeyTypeEnum.VIRUSfighterServer);
            // The foreach converts each element to MailGatewayLicenseKeyTypeEnum; both listed
            // values were created as that type.
            foreach (MailGatewayLicenseKeyTypeEnum type in licenseKeyTypeEnumList)
            {
                // The count is reset per key type, so each key is checked against only the users
                // that need it.
                uint numberOfUsers = 0;

                // The usergroup's user list is fetched again for each key type. For example, in a
                // group of 3 users where 2 have AnalyzeRequired and 1 has AntiVirusEnabled, the
                // first key counts 2 and the second counts 1.
                foreach (IPluginUser user in (List<IPluginUser>)EnterpriseCacheManager.GetUserList(true).GetUsergroupUsers(usergroupID))
                {
                    if (type == MailGatewayLicenseKeyTypeEnum.SMTPGatewayServer && (user.UserState & PellaLor.Common.UserDirectory.UserStateEnum.AnalyzeRequired)
                            == PellaLor.Common.UserDirectory.UserStateEnum.AnalyzeRequired)
                    {
                        numberOfUsers++;
                        continue;
                    }
                    if (type == MailGatewayLicenseKeyTypeEnum.VIRUSfighterServer && (user.UserState & PellaLor.Common.UserDirectory.UserStateEnum.AntiVirusEnabled)
                            == PellaLor.Common.UserDirectory.UserStateEnum.AntiVirusEnabled)
                    {
                        numberOfUsers++;
                    }
                }

                LicenseKeyCheckStateEnum checkState;
                // numberOfUsers is both the input count and an out argument, so it is overwritten
                // by the call; it is not read again before the next key type resets it.
                licenseDataList.HasValidLicense(type, numberOfUsers, out checkState, out numberOfUsers, usergroupID);

                // The checks run in priority order: missing or invalid first, then
                // about-to-expire, then expired. Each continue means one key type raises at most
                // one popup. For example, AboutToExpire combined with ProductKeyPrematurelyExpired
                // and Expired skips the about-to-expire branch and reaches the expired check.
                if ((checkState & LicenseKeyCheckStateEnum.LicenseMissingOrInvalid) == LicenseKeyCheckStateEnum.LicenseMissingOrInvalid)
                {
                    showMissingValidLicensesPopUp = true;
                    continue;
                }

                if (((LicenseKeyCheckStateEnum.AboutToExpire & checkState) == LicenseKeyCheckStateEnum.AboutToExpire)
                    && ((checkState & LicenseKeyCheckStateEnum.ProductKeyPrematurelyExpired) != LicenseKeyCheckStateEnum.ProductKeyPrematurelyExpired))
                {
                    showAboutToExpirePopup = true;
                    continue;
                }

                if ((checkState & LicenseKeyCheckStateEnum.Expired) == LicenseKeyCheckStateEnum.Expired)
                {
                    // An expired key of the second type raises the popup only when the group's
                    // required mail-filter license includes the AntiVirus flag.
                    if (type == MailGatewayLicenseKeyTypeEnum.VIRUSfighterServer)
                    {
                        if ((filterOnMax & MailFilterLicenseTypeRequiredEnum.AntiVirus) != MailFilterLicenseTypeRequiredEnum.AntiVirus)
                        {
                            continue;
                        }
                    }

                    showExpiredPopup = true;
                }
            }
        }
    }
}
