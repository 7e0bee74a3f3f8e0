/*
 * Declares the community filter for internal mail. It differs from the inbound one only in its
 * module GUID and in building its shared information provider for the internal direction;
 * CommunityFilterBase does all filtering.
 */
using System;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
namespace PellaLor.Common.Policy.Filter.Community.Internal
{
	public sealed class CommunityFilter : CommunityFilterBase
	{	// ----- Constants --------------
		internal const String SW_MODULE_GUID = "{084244CA-387A-45B0-A9AB-9A20A969E8E6}";

		internal static readonly Guid MODULE_GUID = new Guid(SW_MODULE_GUID);
		private static readonly CommunityFilterInformationProvider _informationProvider = new CommunityFilterInformationProvider(MailDirectionEnum.Internal, MODULE_GUID);

		public CommunityFilter()
			: base(_informationProvider)
		{}

		public override Guid ModuleGUID
		{
			get { return MODULE_GUID; }
		}
	}
}
