/*
 * Adds the quarantine grid's localized labels to a shared i18 collection for one language. These
 * include the check-all, bulk action, column header and paging texts. Quarantine-specific texts
 * come from the quarantine resource table, and the paging texts from the common phrases.
 */
using System.Collections.Specialized;

using PellaLor.Common.Policy.PolicyAction.Quarantine;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Plugins.PageControl.Quarantine
{
  #region QuarantinePageControlTextManager
  /// <summary>
  /// Provides a method to add additional Quarantine i18 entries.
  /// </summary>
  public static class QuarantinePageControlTextManager
  {
    #region Public
    /// <summary>
    /// Adds the additional Quarantine i18 entries to the supplied collection.
    /// </summary>
    /// <param name="i18">The i18 <see cref="NameValueCollection"/>.</param>
    /// <param name="languageID">The language ID.</param>
    public static void AddCustomI18(NameValueCollection i18, int languageID)
    {
      // NameValueCollection.Add appends, so if a key such as "From" already exists, its values are
      // joined with a comma rather than replaced.
      i18.Add("CheckAll", QuarantinePolicyActionTextResource.GetText(languageID, 45));
      i18.Add("UncheckAll", QuarantinePolicyActionTextResource.GetText(languageID, 46));
      i18.Add("UnlockSelectedEmails", QuarantinePolicyActionTextResource.GetText(languageID, 38));
      i18.Add("DeleteSelectedEmails", QuarantinePolicyActionTextResource.GetText(languageID, 37));
      i18.Add("EmptyQuarantine", QuarantinePolicyActionTextResource.GetText(languageID, 36));
      i18.Add("From", QuarantinePolicyActionTextResource.GetText(languageID, 31));
      i18.Add("Subject", QuarantinePolicyActionTextResource.GetText(languageID, 32));
      i18.Add("Date", QuarantinePolicyActionTextResource.GetText(languageID, 30));
      // The indexer replaces any existing value, so these three common keys always end up holding
      // exactly this text.
      i18["PageEntryCount"] = Common.Resources.Text.CommonPhrases.GetText(languageID, 174);
      i18["PageNumberOfTotalNumber"] = Common.Resources.Text.CommonPhrases.GetText(languageID, 59);
      i18["All"] = Common.Resources.Text.CommonPhrases.GetText(languageID, 74);
    }
    #endregion Public
  }
  #endregion QuarantinePageControlTextManager
}
