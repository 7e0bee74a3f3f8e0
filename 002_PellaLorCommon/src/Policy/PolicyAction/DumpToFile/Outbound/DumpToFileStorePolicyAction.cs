/*
 * Outbound-direction dump-to-file action. SW_MODULE_GUID feeds both the provider and ModuleGUID,
 * and it must equal the outbound entry in the dump-to-file dialog's ModuleGuids.
 */
using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.PolicyAction.DumpToFile.Outbound
{
	public sealed class DumpToFileStorePolicyAction : DumpToFileStorePolicyActionBase
	{
		internal const string SW_MODULE_GUID = "{98833F1C-131C-448A-9EA8-9CC0AF7115C6}";
		
		public DumpToFileStorePolicyAction()
			: base(new DumpToFileStorePolicyActionInformationProvider(MailDirectionEnum.Outbound, SW_MODULE_GUID))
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
