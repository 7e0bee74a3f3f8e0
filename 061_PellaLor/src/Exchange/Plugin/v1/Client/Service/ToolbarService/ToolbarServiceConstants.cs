/*
 * Exposes a single module GUID shared by the toolbar service code, parsed once when the class is
 * first used.
 */
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService {
	#region Using Directives

	using System;
	using System.Runtime.InteropServices;

	#endregion

	[ComVisible(false)]
	internal static class ToolbarServiceConstants {
		public static System.Guid MODULE_GUID = new Guid ("{5E250CA9-BD49-48ac-936E-BB2929BD1000}");
	}
}
