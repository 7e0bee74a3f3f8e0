/*
 * Defines what a sender filter administration host exposes: read-only common administration
 * settings, writable plugin settings of one ISettings type, a writable language ID and read-only
 * about-description text.
 */
namespace PellaLor.Common.Policy.Filter.Sender.Web
{
    internal interface ISenderFilterCommonAdministrationHost<TSETTINGS>
        where TSETTINGS : PellaLor.Common.Plugin.v1.ISettings
    {
        #region Public Properties

        TSETTINGS CommonAdministrationPluginSettings { get; }

        TSETTINGS PluginSettings { get; set; }

        int LanguageID { get; set; }

        string AboutDescriptionText { get; }
        #endregion
    }
}
