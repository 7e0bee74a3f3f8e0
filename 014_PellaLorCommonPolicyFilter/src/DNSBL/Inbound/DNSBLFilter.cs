/*
 * Inbound DNSBL filter that supplies its module GUID and a shared information provider marked
 * Inbound.
 */
namespace PellaLor.Common.Policy.Filter.DNSBL.Inbound
{
	using System;

	using PellaLor.Common.Plugin.v1;
	using PellaLor.Common.Plugin.v1.Client.Filter;

	public sealed class DNSBLFilter : DNSBLFilterBase
	{
		internal const string SW_MODULE_GUID = "{858C383D-D11B-497a-B4DC-8DA279B0063E}";
		public DNSBLFilter()
			: base(_informationProvider)
		{
		}

		public override Guid ModuleGUID
		{
			get { return DNSBLFilter.MODULE_GUID; }
		}
		internal static readonly Guid MODULE_GUID = new Guid(DNSBLFilter.SW_MODULE_GUID);
		/// <summary>
		/// Static initializers run in textual order, so MODULE_GUID must stay declared above this
		/// field, or the provider would receive Guid.Empty.
		/// </summary>
		private static readonly DNSBLFilterInformationProvider _informationProvider =
			new DNSBLFilterInformationProvider(MailDirectionEnum.Inbound, DNSBLFilter.MODULE_GUID);
	}
}
