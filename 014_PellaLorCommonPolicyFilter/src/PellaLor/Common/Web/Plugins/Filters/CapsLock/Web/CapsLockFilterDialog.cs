/*
 * Configuration dialog for the Caps Lock filter, keyed "capslock", that serves the inbound,
 * internal and outbound variants at once. Its title and content hooks draw their texts from
 * CapsLockFilterTextResource and from common phrases.
 */
using System;

using PellaLor.Common.Web;
using PellaLor.Common.Policy.Filter.CapsLock;
using PellaLor.Common.Policy.Filter.CapsLock.Inbound;
using PellaLor.Common.Policy.Filter.CapsLock.Internal;
using PellaLor.Common.Policy.Filter.CapsLock.Outbound;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Plugins.Filters.CapsLock.Web
{
	/// <summary>
	/// Configuration dialog for the Caps Lock filter.
	/// </summary>
	public sealed class CapsLockFilterDialog<TREQUESTCONTEXT> : MailFilterConfigurationDialog<TREQUESTCONTEXT>
		where TREQUESTCONTEXT : RequestHandlerContext
	{
		#region Constructor

		/// <summary>
		/// Creates a new instance of the CapsLockFilterDialog class.
		/// </summary>
		public CapsLockFilterDialog()
			: base("capslock", "capslock")
		{
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Builds a new array on each call holding all three direction GUIDs, so this one dialog
		/// configures every variant of the filter.
		/// </summary>
		public override Guid[] ModuleGuids
		{
			get
			{
				// The plug-in in general belongs to the Inbound, Internal and Outbound plug-in guids
				return (new Guid[] {Policy.Filter.CapsLock.Inbound.CapsLockFilter.MODULE_GUID, Policy.Filter.CapsLock.Internal.CapsLockFilter.MODULE_GUID, Policy.Filter.CapsLock.Outbound.CapsLockFilter.MODULE_GUID});
			}
		}

		#endregion

		#region MailFilterConfigurationDialog Overrides

		protected override string InitializeTitleTemplate(int languageID)
		{ return(CapsLockFilterTextResource.GetText(languageID, CapsLockFilterTextResource.TextIDModuleFullName)); }
		
		/// <summary>
		/// Argument order must match the template's placeholders {0} to {7}: two common phrases,
		/// the threshold title and description cut from the header, the word-count label, the
		/// filter name, the about text and the percentage label. Reordering would put texts in the
		/// wrong places on the page.
		/// </summary>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			return(string.Format(dialogTemplate,
				CommonPhrases.GetText(languageID, 37),
				CommonPhrases.GetText(languageID, 31),
				CapsLockFilterTextResource.GetText(languageID, CapsLockFilterTextResource.TextIDFilterThreshold),
				CapsLockFilterTextResource.GetText(languageID, CapsLockFilterTextResource.TextIDFilterThresholdDescription),
				CapsLockFilterTextResource.GetText(languageID, CapsLockFilterTextResource.TextIDMinimumNumberOfWordsInEmail),
				CapsLockFilterTextResource.GetText(languageID, CapsLockFilterTextResource.TextIDModuleFullName),
				CapsLockFilterTextResource.GetText(languageID, CapsLockFilterTextResource.TextIDAboutDescription),
				CapsLockFilterTextResource.GetText(languageID, CapsLockFilterTextResource.TextIDPercentageOfCapitalizedWords)));
		}

		#endregion
	}
}
