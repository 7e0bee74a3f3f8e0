/*
 * Inbound-direction dump-to-file action. SW_MODULE_GUID feeds both the provider and ModuleGUID,
 * and it must match the inbound entry in the dump-to-file dialog's ModuleGuids.
 */
using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.PolicyAction.DumpToFile.Inbound
{
	public sealed class DumpToFileStorePolicyAction : DumpToFileStorePolicyActionBase
	{
		internal const string SW_MODULE_GUID = "{61E45910-3BEA-42b4-B183-FBCE2F69B1BC}";


		public DumpToFileStorePolicyAction()
			: base(new DumpToFileStorePolicyActionInformationProvider(MailDirectionEnum.Inbound, SW_MODULE_GUID))
		{
		}

		#region Overrides

		public override Guid ModuleGUID
		{
			get
			{
				return new Guid(SW_MODULE_GUID);
			}
		}

		#endregion
	}
}
