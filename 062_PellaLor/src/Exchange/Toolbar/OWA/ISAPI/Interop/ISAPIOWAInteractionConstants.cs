/*
 * Identifiers and names used to register the OWA interaction COM component, its COM+ application,
 * and the ISAPI filter and extension.
 */
using System.Runtime.InteropServices;


namespace PellaLor.Exchange.Toolbar.OWA.ISAPI.Interop
{
	[ComVisible(false)]
	internal static class ISAPIOWAInteractionConstants
	{
		internal const string CLSID_ISAPIOWAInteraction = "5A3E437B-E39B-4701-8CE6-3A0F38E53C00";
		/// <summary>
		/// Must equal the Guid attribute on IISAPIOwaInteraction.
		/// </summary>
		internal const string IID_IISAPIOWAInteraction = "CD8A051F-493A-499F-91AC-F43402FB7095";
		internal const string DIID_ISAPIOWAInteractionEvents = "6F5F1599-326B-4057-8FA8-0DD212C33227";

		internal const string PROGID = "PellaLor.Exchange.Toolbar.OWA.ISAPI.OWAInteraction";

		internal const string ComPlus_Application_Name = "PellaLor Exchange Module OWA Toolbar";

		/// <summary>
		/// The filter and the extension are one DLL, registered under two different logical names.
		/// </summary>
		internal const string ISAPI_Filter_Filename = "PellaLor.Exchange.Toolbar.ISAPI.dll";
		internal const string ISAPI_Filter_LogicalName = "SEMOWAISAPI";
		internal const string ISAPI_Extension_Filename = "PellaLor.Exchange.Toolbar.ISAPI.dll";
		internal const string ISAPI_Extension_LogicalName = "SEMOWAISAPIEx";

		/// <summary>
		/// Reuses the COM+ application name, so renaming that constant also renames this
		/// description.
		/// </summary>
		internal const string ISAPI_WebServiceExtension_Description = ComPlus_Application_Name;
		internal const string ISAPI_WebServiceExtension_Identifier = "SEMOWA";
	}
}
