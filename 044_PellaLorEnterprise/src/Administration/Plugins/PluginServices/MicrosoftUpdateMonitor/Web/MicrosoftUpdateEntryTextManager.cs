using System;
using System.Collections.Specialized;
using PellaLor.Enterprise.Plugin.v1.Client.Service.MicrosoftUpdateMonitor;

namespace PellaLor.Enterprise.Administration.Plugins.PluginServices.MicrosoftUpdateMonitor.Web
{
    /// <summary>
    /// This Class deals with the custom I18n side of the Microsoft update Plugin.
    /// </summary>
    public static class MicrosoftUpdateEntryTextManager
    {
        /// <summary>
        /// Adds the custom entry names to <paramref name="i18"/>.
        /// </summary>
        /// <param name="i18">The i18 to add the custom entries to</param>
        /// <param name="languageID">The language ID to identify the language of the translation.</param>
        public static void AddCustomI18(NameValueCollection i18, Int32 languageID)
        {
            // Text 3 holds the four captions; a translation must keep all four entries.
            String[] customEntries = WindowsUpdateMonitorServiceTextResource.GetMultipleEntryText(languageID, 3);
            
            i18.Add("MicrosoftUpdateEntryTitle", customEntries[0]);
            i18.Add("MicrosoftUpdateEntrySeverity", customEntries[1]);
            i18.Add("MicrosoftUpdateEntryReadMore", customEntries[2]);
            i18.Add("MicrosoftUpdateEntryDescription", customEntries[3]);
        }
    }
}
