/*
 * Lists what the language filter's shared administration control reads from its host: the
 * settings, the editable plugin settings and the language ID.
 */
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.Filter.Language.Web
{
	using String = System.String;

	internal interface ILanguageFilterCommonAdministrationHost
	{
		ISettings CommonAdministrationPluginSettings
		{ get; }

		ISettings PluginSettings
		{ get; set; }

		int LanguageID
		{ get; set; }
	}
}
