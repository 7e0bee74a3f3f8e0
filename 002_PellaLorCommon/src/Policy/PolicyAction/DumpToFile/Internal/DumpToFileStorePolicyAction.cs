/*
 * Internal-direction dump-to-file action. One GUID constant serves the provider and ModuleGUID,
 * and the same value is listed as internal in the dump-to-file dialog.
 */
using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.PolicyAction.DumpToFile.Internal
{
	public sealed class DumpToFileStorePolicyAction : DumpToFileStorePolicyActionBase
	{
		internal const string SW_MODULE_GUID = "{5A4AFE90-F0BF-4350-BBC3-D253698E4BFE}";

		public DumpToFileStorePolicyAction()
			: base(new DumpToFileStorePolicyActionInformationProvider(MailDirectionEnum.Internal, SW_MODULE_GUID))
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
