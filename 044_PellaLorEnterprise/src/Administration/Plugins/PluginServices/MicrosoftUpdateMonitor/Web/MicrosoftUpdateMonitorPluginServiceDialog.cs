/*
 * Configures the administration dialog for the update monitor plugin service and supplies all of
 * its localized text. The base class is keyed with "microsoftupdate", and ModuleGuids returns the
 * same GUID that MicrosoftUpdateMonitorWebMethodHandler passes to its base, which ties the two
 * together. The base class calls InitializeI18, InitializeTitleTemplate and
 * PostProcessContentTemplate with the viewer's language ID. Each pulls numbered entries from the
 * plugin's text resource or from CommonPhrases.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls.TimeSelection;
using PellaLor.Common.Web.Plugins.PluginServices;
using PellaLor.Enterprise.Plugin.v1.Client.Service.MicrosoftUpdateMonitor;
using TextResource = PellaLor.Enterprise.Plugin.v1.Client.Service.MicrosoftUpdateMonitor.WindowsUpdateMonitorServiceTextResource;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Administration;

namespace PellaLor.Enterprise.Administration.Plugins.PluginServices.MicrosoftUpdateMonitor.Web
{
	/// <summary>
    /// Represents the Microsoft update monitor dialog.
    /// </summary>
    public sealed class MicrosoftUpdateMonitorPluginServiceDialog<TREQUESTCONTEXT> : PluginServiceConfigurationDialog<TREQUESTCONTEXT> where TREQUESTCONTEXT : RequestHandlerContext
	{
		public MicrosoftUpdateMonitorPluginServiceDialog() : base("microsoftupdate") { }
		
		/// <summary>
        /// Gets the module guids.
        /// </summary>
        public override Guid[] ModuleGuids
        {
        	get
        	{
        		// A new array is built on every read. The GUID has to stay equal to the one in the
        		// web method handler's constructor.
        		return new Guid[] { new Guid("{9B5994B5-E561-4740-A738-B9E69D5DD23B}") };
        	}
        }
		
		/// <summary>
        /// Initializes the I18n
        /// </summary>
        /// <param name="languageID">The language ID to identify the language of the translation.</param>
        protected override NameValueCollection InitializeI18(Int32 languageID)
        {
        	// NameValueCollection.Add appends to an existing key instead of replacing it. If two
        	// text managers used the same key, their values would merge.
        	NameValueCollection i18 = new NameValueCollection();

			// add time picker
			TimeSelectionTextManager.AddCustomI18(i18, languageID);
			
			// add custom microsoft update entries
			MicrosoftUpdateEntryTextManager.AddCustomI18(i18, languageID);
			
			// add custom microsoft update strings
			i18.Add("CheckNowMessage", TextResource.GetText(languageID, 8));
			i18.Add("NoWindowsUpdatesPresent", TextResource.GetText(languageID, 12));
			
			return i18;
        }

        protected override String InitializeTitleTemplate(Int32 languageID)
        {
            return TextResource.GetText(languageID, 0);
        }
        
        protected override String PostProcessContentTemplate(String dialogTemplate, Int32 languageID)
        {
        	// The arguments fill placeholders {0} to {7} in the order written, so the dialog
        	// template's indices must follow this list. An index of 8 or more makes String.Format
        	// throw a FormatException. Literal braces in the template must be doubled.
        	return String.Format(dialogTemplate,
				CommonPhrases.GetText(languageID, 37),
					TextResource.GetText(languageID, 4),
					CommonPhrases.GetText(languageID, 31),
						TextResource.GetText(languageID, 5),
						TextResource.GetText(languageID, 6),
				TextResource.GetText(languageID, 2),
						TextResource.GetText(languageID, 0),
						TextResource.GetText(languageID, 7)
        	);
        }
    }
}
