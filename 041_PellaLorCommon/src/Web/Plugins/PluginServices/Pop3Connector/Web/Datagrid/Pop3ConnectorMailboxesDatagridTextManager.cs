/*
 * Adds the five localized labels that the POP3 mailbox datagrid looks up by its dgpop3connector_
 * keys to a collection supplied by the caller. Adding a key that the NameValueCollection already
 * holds appends a second value instead of replacing the first.
 */
#region Using


using System.Collections.Specialized;
using PellaLor.Common.PluginService.Pop3Connector.Resources.Text;

#endregion

namespace PellaLor.Common.Web.Plugins.PluginServices.Pop3Connector.Web.Datagrid
{
	internal static class Pop3ConnectorMailboxesDatagridTextManager
	{
		#region Public methods


		public static void AddCustomI18(NameValueCollection i18, int languageID)
		{
			i18.Add("dgpop3connector_username", Pop3TextResource.GetText(languageID, Pop3TextConstants.MAILBOX_INFORMATION));
			i18.Add("dgpop3connector_remotepop3server", Pop3TextResource.GetText(languageID, Pop3TextConstants.REMOTE_SERVER));
			i18.Add("dgpop3connector_lastretrieval", Pop3TextResource.GetText(languageID, Pop3TextConstants.LAST_RETRIEVAL));
			i18.Add("dgpop3connector_retrieveemailsnow", Pop3TextResource.GetText(languageID, Pop3TextConstants.RETREIVE_EMAILS));
			i18.Add("dgpop3connector_configure", Pop3TextResource.GetText(languageID, Pop3TextConstants.CONFIGURE));
		}


		#endregion
	}
}
