/*
 * Configuration dialog for the dump-to-file action in all three directions. It passes "dumptofile"
 * to the base and takes its title from the module's full name. It also adds an invalid-path
 * message under a fixed key and fills five texts into its content template.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Policy.PolicyAction.DumpToFile;

namespace PellaLor.Common.Web.Plugins.PolicyActions.DumpToFile.Web
{
	public sealed class DumpToFilePolicyActionDialog<TREQUESTCONTEXT> : PolicyActionConfigurationDialog<TREQUESTCONTEXT>
		where TREQUESTCONTEXT : RequestHandlerContext
	{
		#region Constructors

		public DumpToFilePolicyActionDialog()
			: base("dumptofile")
		{
		}

		#endregion

		#region Overrides

		public override Guid[] ModuleGuids
		{
			get
			{
				return new Guid[]
				{
				new Guid("{61E45910-3BEA-42b4-B183-FBCE2F69B1BC}"),	// inbound
				new Guid("{5A4AFE90-F0BF-4350-BBC3-D253698E4BFE}"),	// internal
				new Guid("{98833F1C-131C-448A-9EA8-9CC0AF7115C6}"),	// outbound
				};
			}
		}

		protected override string InitializeTitleTemplate(int languageID)
		{
			return DumpToFileStoreTextResource.GetText(languageID,
				DumpToFileStoreTextResource.TextIDModuleFullName);
		}

		protected override NameValueCollection InitializeI18(int languageID)
		{
			var i18n = new NameValueCollection();
			// The message is stored under the key "invalidpath", so any code reading it must use
			// the same key.
			i18n["invalidpath"] = DumpToFileStoreTextResource.GetText(languageID,
				DumpToFileStoreTextResource.TextIDInvalidPath);
			return i18n;
		}

		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			// Slots {0} to {4} receive CommonPhrases entry 37, the description header, the
			// description body, the field label and then the watermark hint. Reordering the
			// arguments shifts every later slot.
			return string.Format(dialogTemplate,
				CommonPhrases.GetText(languageID, 37),
				DumpToFileStoreTextResource.GetText(languageID,
					DumpToFileStoreTextResource.TextIDDescriptionHeader),
				DumpToFileStoreTextResource.GetText(languageID,
					DumpToFileStoreTextResource.TextIDDescription),
				DumpToFileStoreTextResource.GetText(languageID,
					DumpToFileStoreTextResource.TextIDDirectoryToStoreEmailsIn),
				DumpToFileStoreTextResource.GetText(languageID,
					DumpToFileStoreTextResource.TextIDDirectoryPathWatermarkText));
		}

		#endregion
	}
}
