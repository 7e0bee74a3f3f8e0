/*
 * Holds fixed identifiers and names for the ISAPIOwaInteraction COM component, its COM+
 * application, and its ISAPI filter, extension and web service extension registrations.
 */
using System.Runtime.InteropServices;
using System.Reflection;
using PellaLor.Common.Reflection;

namespace PellaLor.Exchange.Toolbar.OWA.ISAPI.Interop
{
	/// <summary>
	/// Definition of constant values of the ISAPIOwaInteraction COM component.
	/// </summary>
	[ComVisible(false)]
	internal static class ISAPIOWAInteractionConstants
	{
		internal const string CLSID_ISAPIOWAInteraction = "5A3E437B-E39B-4701-8CE6-3A0F38E53C00";
		/// <summary>
		/// The IISAPIOwaInteraction interface uses this as its Guid attribute, so changing it
		/// changes that interface's COM identity.
		/// </summary>
		internal const string IID_IISAPIOWAInteraction = "CD8A051F-493A-499F-91AC-F43402FB7095";
		internal const string DIID_ISAPIOWAInteractionEvents = "6F5F1599-326B-4057-8FA8-0DD212C33227";
		internal const string PROGID = "PellaLor.Exchange.Toolbar.OWA.ISAPI.OWAInteraction";

		internal const string ComPlus_Application_Name = "PellaLor Exchange Module OWA Toolbar";

		internal const string ISAPI_Filter_Filename = "PellaLor.Exchange.Toolbar.ISAPI.dll";
		internal const string  ISAPI_Filter_LogicalName = "SEMOWAISAPI";

		/// <summary>
		/// This is the same DLL file as the filter; the filter and extension registrations differ
		/// only by logical name.
		/// </summary>
		internal const string ISAPI_Extension_Filename = "PellaLor.Exchange.Toolbar.ISAPI.dll";
		internal const string ISAPI_Extension_LogicalName      = "SEMOWAISAPIEx";

		internal const string ISAPI_WebServiceExtension_Description = "PellaLor Exchange Module OWA Toolbar";
		internal const string ISAPI_WebServiceExtension_Identifier = "SEMOWA";
	}
}
