/*
 * Defines what a language filter administration host exposes: read-only common administration
 * settings, writable plugin settings of the same settings type, and a writable language ID.
 */
namespace PellaLor.Common.Policy.Filter.Language.Web
{
    internal interface ILanguageFilterCommonAdministrationHost<TSETTINGS>
        where TSETTINGS : Plugin.v1.ISettings
    {
        #region Public Properties

        TSETTINGS CommonAdministrationPluginSettings { get; }

        TSETTINGS PluginSettings { get; set; }

        int LanguageID { get; set; }
        #endregion
    }
}
