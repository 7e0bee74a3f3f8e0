/*
 * Adds the one localized message the quarantine unlock page needs to a shared i18 collection.
 */
using System.Collections.Specialized;

using PellaLor.Common.Policy.PolicyAction.Quarantine;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Plugins.PageControl.QuarantineUnlock
{
	#region QuarantineUnlockPageControlTextManager
	/// <summary>
	/// Provides a method to add additional QuarantineUnlock i18 entries.
	/// </summary>
	public static class QuarantineUnlockPageControlTextManager
	{
		#region Public
		/// <summary>
		/// Adds the additional QuarantineUnlock i18 entries to the supplied collection.
		/// </summary>
		/// <param name="i18">The i18 <see cref="NameValueCollection"/>.</param>
		/// <param name="languageID">The language ID.</param>
		public static void AddCustomI18(NameValueCollection i18, int languageID)
		{
			// Add appends to an existing key instead of replacing it, so calling this twice on one
			// collection gives a comma-joined duplicate value.
			i18.Add("EmailHasBeenUnlockedAndSentToMailbox", QuarantinePolicyActionTextResource.GetText(languageID,47));
		}
		#endregion Public
	}
	#endregion QuarantineUnlockPageControlTextManager
}
