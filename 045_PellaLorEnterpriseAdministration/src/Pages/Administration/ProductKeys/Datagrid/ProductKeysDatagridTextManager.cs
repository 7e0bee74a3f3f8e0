/*
 * Adds the localized captions for the product-key data grid to a collection the caller supplies,
 * each under a fixed "dgproductkeys_" key in the caller's language. The column and expiry texts
 * come from the grid's own text resources and the status texts from the license text resources.
 */
using System.Collections.Specialized;
using PellaLor.Enterprise.Administration.Resources.Text;

namespace PellaLor.Enterprise.Administration.Pages.Administration.ProductKeys.Datagrid
{
	/// <summary>
	/// This class manages the data grid texts.
	/// </summary>
	public static class ProductKeysDatagridTextManager
	{
		/// <summary>
		/// Class for translation of grid.
		/// </summary>
		/// <param name="i18">The i18.</param>
		/// <param name="languageID">The languageID.</param>
		public static void AddCustomI18(NameValueCollection i18, int languageID)
		{
            // NameValueCollection.Add appends rather than replaces, so calling this twice on one
            // collection leaves each key holding both texts joined by a comma.
            i18.Add("dgproductkeys_status", DataGridProductKeysTextResources.GetText(languageID, 0));
            i18.Add("dgproductkeys_type", DataGridProductKeysTextResources.GetText(languageID, 1));
            i18.Add("dgproductkeys_productkey", DataGridProductKeysTextResources.GetText(languageID, 2));
            i18.Add("dgproductkeys_mailboxes", DataGridProductKeysTextResources.GetText(languageID, 3));
            i18.Add("dgproductkeys_validfrom", DataGridProductKeysTextResources.GetText(languageID, 4));
            i18.Add("dgproductkeys_validto", DataGridProductKeysTextResources.GetText(languageID, 5));
            i18.Add("dgproductkeys_expiresin", DataGridProductKeysTextResources.GetText(languageID, 6));
			i18.Add("dgproductkeys_expiresindays", DataGridProductKeysTextResources.GetText(languageID, 10));
			i18.Add("dgproductkeys_inuse", LicenseTextResources.GetText(languageID, 11));
			i18.Add("dgproductkeys_reserved", LicenseTextResources.GetText(languageID, 12));
			i18.Add("dgproductkeys_expired", LicenseTextResources.GetText(languageID, 13));
		}
	}
}
