/*
 * Declares the inbound combined spam score filter: a fixed module GUID, returned by ModuleGUID,
 * and one static information provider built for the inbound direction, which every instance passes
 * to its base class.
 */
using System;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
namespace PellaLor.Common.Policy.Filter.CombinedSpamScore.Inbound
{
	public sealed class CombinedSpamScoreFilter : CombinedSpamScoreFilterBase
	{
		internal const string SW_MODULE_GUID = "{94B889A1-4C9B-41A3-A624-30B8EA6D7386}";

		internal static readonly Guid MODULE_GUID = new Guid(SW_MODULE_GUID);
		private static readonly CombinedSpamScoreFilterInformationProvider _informationProvider = new CombinedSpamScoreFilterInformationProvider(MailDirectionEnum.Inbound, MODULE_GUID);

		public CombinedSpamScoreFilter()
			: base(_informationProvider)
		{}

		public override Guid ModuleGUID
		{
			get { return MODULE_GUID; }
		}
	}
}
