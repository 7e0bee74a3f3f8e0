/*
 * Supplies localized names and descriptions for the update modules. Each text ID indexes a
 * built-in English default, which is handed to the shared text resource lookup as the fallback.
 */
namespace PellaLor.Common.Core
{
    using System.Runtime.InteropServices;
    using Resources.Text;

	#region class
    [ComVisible(false)]
	internal static class CoreTextResource
	{
		#region constants
		/// <summary>
		/// Section name under which these texts are looked up in the language resources.
		/// </summary>
		const string TEXT_SECTION = "CommonCoreProductUpdateSetting";
		#endregion

		#region text IDs

		/// <summary>
		/// Each ID is also the index of its default text in TEXT, so IDs and array order must stay
		/// in step.
		/// </summary>
		internal const int TextIDCoreUpdateModuleFullName						= 0;
		internal const int TextIDCoreUpdateModuleDescription					= 1;
		internal const int TextIDAntivirusDefinitionUpdateModuleFullName		= 2;
		internal const int TextIDAntivirusDefinitionUpdateModuleDescription		= 3;
 		/// <summary>
 		/// IDs 4 and 5 put the description before the full name, and the array follows that same
 		/// order.
 		/// </summary>
 		internal const int TextIDAntivirusEngineUpdateModuleDescription         = 4;
        internal const int TextIDAntivirusEngineUpdateModuleFullName            = 5;
		#endregion

		#region default texts
        static readonly string[] TEXT = new string[]
        {
            "Scanning engine update",								// 0  - TextIDCoreUpdateModuleFullName
            "Handles incremental update of PellaLor Scanning Engine",			    // 1  - TextIDCoreUpdateModuleDescription
            "Antivirus definitions update",							// 2  - TextIDAntivirusDefinitionUpdateModuleFullName
            "Handles incremental update of PellaLor Antivirus Definitions",		// 3  - TextIDAntivirusDefinitionUpdateModuleDescription
            "Handles update of PellaLor Antivirus Engine",		    // 4  - TextIDAntivirusEngineUpdateModuleDescription
            "Antivirus engine update"								// 5  - TextIDAntivirusEngineUpdateModuleFullName
        };
		#endregion

		#region method GetText
		internal static string GetText(int textID, int languageID)
		{
			// TEXT[textID] is evaluated before the lookup runs, so an ID outside 0 to 5 throws
			// IndexOutOfRangeException even if a localized text exists.
			return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
		}
		#endregion
	}
	#endregion
}
