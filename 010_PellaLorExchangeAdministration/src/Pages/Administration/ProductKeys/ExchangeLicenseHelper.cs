/*
 * Handles the two Exchange product keys: it names them for the current partner and language, and
 * decides which licence warning popups the administration shows. The constructor registers both
 * key types with the enterprise base. ValidateProductKeys counts a user group's users per key type
 * and passes each count to LicenseDataList.HasValidLicense. The resulting key state sets the
 * expired, about-to-expire or missing-licence flag.
 */
namespace PellaLor.Exchange.Administration.Pages.Administration.ProductKeys
{
  using System;
  using System.Collections.Generic;

  using PellaLor.Common.License;
  using PellaLor.Common.Plugin.v1.Client.Filter;
  using PellaLor.Common.Plugin.v1.UserDirectory;
  using PellaLor.Common.Resources;
  using PellaLor.Common.Resources.Text;
  using PellaLor.Common.UserDirectory;
  using PellaLor.Enterprise.Administration.Controls;
  using PellaLor.Enterprise.Administration.Pages.Administration.ProductKeys;
  using PellaLor.Exchange.License;

  internal sealed class ExchangeLicenseHelper : EnterpriseLicenseHelper
  {
    /// <summary>
    /// The order and set of key types here match the pair checked in ValidateProductKeys.
    /// </summary>
    internal ExchangeLicenseHelper() : base(new LicenseKeyTypeEnum[] { ExchangeLicenseKeyTypeEnum.SEMServer, ExchangeLicenseKeyTypeEnum.VIRUSfighterServer }) { }

    public override String GetProductKeyName(Int32 languageID, LicenseKeyTypeEnum type)
    {
      // Names come from the partner phrase table for the configured partner ID. Any key type other
      // than the two Exchange ones gets an empty string.
      if (type == ExchangeLicenseKeyTypeEnum.SEMServer)
      {
        return global::PellaLor.Common.Resources.Text.CommonPartnerPhrases.GetText(global::PellaLor.Common.Configuration.PartnerID, languageID, 1);
      }
      else if (type == ExchangeLicenseKeyTypeEnum.VIRUSfighterServer)
      {
        return CommonPartnerPhrases.GetText(global::PellaLor.Common.Configuration.PartnerID, languageID, 2);
      }

      return string.Empty;
    }

    /// <summary>
    /// Checks all relevant product keys and sets which popups should be shown.
    /// </summary>
    /// <param name="showExpiredPopup"><c>true</c> if expired popup should be shown, otherwise <c>false</c>.</param>
    /// <param name="showAboutToExpirePopup"><c>true</c> if about to expired popup should be shown, otherwise <c>false</c>.</param>
    /// <param name="showMissingValidLicensesPopUp"><c>true</c> if missing license popup should be shown, otherwise<c>false</c>.</param>
    /// <param name="licenseDataList">Object containing information about all license keys and user seats.</param>
    /// <param name="usergroupID">Partner ID for partner customers or user group ID for non partner customers.</param>
    public override void ValidateProductKeys(
      out Boolean showExpiredPopup, 
      out Boolean showAboutToExpirePopup, 
      out Boolean showMissingValidLicensesPopUp,
      LicenseDataList licenseDataList,
      Guid usergroupID)
    {
      // The flags start false and are only ever set to true. A popup raised by the first key type
      // therefore stays raised after the second is checked.
      showExpiredPopup = false;
      showAboutToExpirePopup = false;
      showMissingValidLicensesPopUp = false;
      // Read once, and used only when the VIRUSfighter key is not valid.
      MailFilterLicenseTypeRequiredEnum mailFilterLicenseTypeRequired = EnterpriseCacheManager.GetMailFilterLicenseTypeRequired(usergroupID);

      List<LicenseKeyTypeEnum> productKeyTypeList = new List<LicenseKeyTypeEnum>(2);
      productKeyTypeList.Add(ExchangeLicenseKeyTypeEnum.SEMServer);
      productKeyTypeList.Add(ExchangeLicenseKeyTypeEnum.VIRUSfighterServer);
      
      LicenseKeyCheckStateEnum licensekeyStateOut;
      UInt32 remainingCount;

      foreach (ExchangeLicenseKeyTypeEnum productKeyType in productKeyTypeList)
      {
        // The count is reset for each key type, so the two types are counted independently.
        remainingCount = 0;
        List<IPluginUser> userList = EnterpriseCacheManager.GetUserList(true).GetUsergroupUsers(usergroupID);
        foreach (IPluginUser user in userList)
        {
          // A user counts toward a key type when that type's bit is set in UserState. Example:
          // states {SEMServer}, {SEMServer|VIRUSfighterServer} and {} give 2 for SEMServer and 1
          // for VIRUSfighterServer.
          if (productKeyType == ExchangeLicenseKeyTypeEnum.SEMServer && (user.UserState & UserStateEnum.SEMServer) == UserStateEnum.SEMServer)
          {
            remainingCount += 1;
          }
          else if (productKeyType == ExchangeLicenseKeyTypeEnum.VIRUSfighterServer && (user.UserState & UserStateEnum.VIRUSfighterServer) == UserStateEnum.VIRUSfighterServer)
          {
            remainingCount += 1;
          }
        }

        // The user count goes in as the fourth argument, and the out value then overwrites
        // remainingCount. That overwritten value is not used again in this method.
        licenseDataList.HasValidLicense((LicenseKeyTypeEnum)productKeyType, remainingCount, out licensekeyStateOut, out remainingCount, usergroupID);

        // Checked in priority order, so each key type raises at most one popup: a missing key
        // first, then renewal time at zero without a valid key, then a non-valid key.
        if ((licensekeyStateOut & LicenseKeyCheckStateEnum.GreatValueNoKey) == LicenseKeyCheckStateEnum.GreatValueNoKey)
        {
          showMissingValidLicensesPopUp = true;
        }
        else if ((licensekeyStateOut & LicenseKeyCheckStateEnum.RenewalTimeLeftZero) == LicenseKeyCheckStateEnum.RenewalTimeLeftZero
          && (licensekeyStateOut & LicenseKeyCheckStateEnum.ValidKey) != LicenseKeyCheckStateEnum.ValidKey)
        {
          showAboutToExpirePopup = true;
        }
        else if ((licensekeyStateOut & LicenseKeyCheckStateEnum.NonValidKey) == LicenseKeyCheckStateEnum.NonValidKey)
        {
          // An invalid VIRUSfighter key triggers the expired popup only if the group's mail filter
          // requires VIRUSfighter. An invalid SEMServer key always does.
          if (productKeyType == ExchangeLicenseKeyTypeEnum.VIRUSfighterServer)
          {
            if ((mailFilterLicenseTypeRequired & MailFilterLicenseTypeRequiredEnum.VIRUSfighter) == MailFilterLicenseTypeRequiredEnum.VIRUSfighter)
            {
              showExpiredPopup = true;
            }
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
