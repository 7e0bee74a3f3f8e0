/*
 * Builds the outbound Community filter by handing the shared base class an information provider
 * created for outbound mail and this filter's module GUID. Both are held in static fields.
 */
using System;

using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Web;

namespace PellaLor.Common.Policy.Filter.Community.Outbound
{
	public sealed class CommunityFilter : CommunityFilterBase
	{
		public CommunityFilter()
			: base(_informationProvider)
		{ }

		public override Guid ModuleGUID
		{
			get
			{
				return MODULE_GUID;
			}
		}

		#region SW_MODULE_GUID
		internal const string SW_MODULE_GUID = "{A8538AB3-F7DE-451B-883C-50258255AB5B}";
		#endregion
		internal static readonly Guid MODULE_GUID = new Guid(SW_MODULE_GUID);
		/// <summary>
		/// Static initializers run in textual order, so MODULE_GUID must stay declared above this
		/// field. Otherwise the provider would be built with Guid.Empty.
		/// </summary>
		private static readonly CommunityFilterInformationProvider _informationProvider = new CommunityFilterInformationProvider(MailDirectionEnum.Outbound, MODULE_GUID);
	}
}
