/*
 * Outbound variant of the Caps Lock filter, adding nothing to the shared base logic beyond fixing
 * the mail direction and module GUID.
 */
using System;
using sw_common_plugin=PellaLor.Common.Plugin.v1;
using sw_common_plugin_client_filter=PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.CapsLock.Outbound
{
	/// <summary>
	/// Caps Lock filter for outbound mail.
	/// </summary>
	public sealed class CapsLockFilter : CapsLockFilterBase
	{
		#region Constants

		internal const string SW_MODULE_GUID = "{2A92FF4F-33D0-40E4-B0B2-302AC6E0A604}";
		/// <summary>
		/// Also read by the Caps Lock configuration dialog, which lists this GUID with the other
		/// two directions.
		/// </summary>
		internal static readonly Guid MODULE_GUID = new Guid(SW_MODULE_GUID);
		
		#endregion
		
		#region Variables

		/// <summary>
		/// One static provider serves every instance, built from the Outbound direction and
		/// MODULE_GUID; the constructor hands it to the base, which returns it as
		/// InformationProvider.
		/// </summary>
		private static readonly CapsLockFilterInformationProvider _informationProvider = 
			new CapsLockFilterInformationProvider(sw_common_plugin.MailDirectionEnum.Outbound, MODULE_GUID);

		#endregion

		#region Constructors

		public CapsLockFilter() : base(_informationProvider)
		{ }

		#endregion

		#region IGuidIdentifiable Functions

		/// <summary>
		/// Returns the Module GUID.
		/// </summary>
		public override Guid ModuleGUID
		{ get { return(MODULE_GUID); } }

		#endregion
	}
}
