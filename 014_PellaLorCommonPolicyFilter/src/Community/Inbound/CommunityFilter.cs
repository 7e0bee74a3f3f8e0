/*
 * Declares the inbound community filter: a fixed module GUID, also reported by
 * CommunityFilterUserSettings, and one shared inbound information provider that each instance
 * hands to CommunityFilterBase, which does all filtering.
 */
using System;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
namespace PellaLor.Common.Policy.Filter.Community.Inbound
{
	public sealed class CommunityFilter : CommunityFilterBase
	{	// ----- Constants --------------
		internal const String SW_MODULE_GUID = "{71E655A3-27F8-41de-A507-3DB26344810C}";

		internal static readonly Guid MODULE_GUID = new Guid(SW_MODULE_GUID);
		private static readonly CommunityFilterInformationProvider _informationProvider = new CommunityFilterInformationProvider(MailDirectionEnum.Inbound, MODULE_GUID);

		public CommunityFilter()
			: base(_informationProvider)
		{}

		public override Guid ModuleGUID
		{
			get { return MODULE_GUID; }
		}
	}
}
