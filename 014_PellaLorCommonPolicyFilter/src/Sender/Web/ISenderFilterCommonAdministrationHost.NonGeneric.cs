/*
 * Gives the sender filter's shared administration control its settings, language and About text,
 * fixing the settings type to ISettings.
 */
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.Filter.Sender.Web
{
	using String = System.String;

	internal interface ISenderFilterCommonAdministrationHost : ISenderFilterCommonAdministrationHost<ISettings>
	{
		ISettings CommonAdministrationPluginSettings
		{ get; }

		ISettings PluginSettings
		{ get; set; }

		int LanguageID
		{ get; set; }

		string AboutDescriptionText
		{ get; }
	}
}
