/*
 * Registers the localized strings that the usergroups datagrid looks up by key, drawing on the
 * grid's own text resources and the shared common phrases for the given language.
 */
namespace PellaLor.Enterprise.Administration.Pages.Configuration.Usergroups.Datagrid
{
	using System.Collections.Specialized;

	using PellaLor.Common.Resources.Text;
	using PellaLor.Enterprise.Administration.Resources.Text;

	/// <summary>
	/// Text manager for usergroups datagrid
	/// </summary>
	public static class UsergroupsDatagridTextManager
	{
		/// <summary>
		/// Add custom I18
		/// </summary>
		/// <param name="i18">i18</param>
		/// <param name="languageID">LanguageID</param>
		public static void AddCustomI18(NameValueCollection i18, int languageID)
		{
			// NameValueCollection.Add appends to an existing key rather than replacing it, so
			// calling this twice on the same collection gives each key two values.
			i18.Add("dgusergroups_name", EnterpriseDataGridUsergroupsTextResources.GetText(languageID, 0));
			i18.Add("dgusergroups_company", EnterpriseDataGridUsergroupsTextResources.GetText(languageID, 2));
			i18.Add("dgusergroups_SystemMailAddress", EnterpriseDataGridUsergroupsTextResources.GetText(languageID, 1));
			i18.Add("dgusergroups_delete", CommonPhrases.GetText(languageID, CommonPhrases.Delete));
			i18.Add("dgusergroups_configure", CommonPhrases.GetText(languageID, 70));
		}
	}
}
