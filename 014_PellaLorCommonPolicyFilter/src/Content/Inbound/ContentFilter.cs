/*
 * Registers the Content filter for inbound mail by passing the shared base class a provider built
 * for that direction with this module's GUID. MODULE_GUID must stay above _informationProvider,
 * because static initializers run in textual order.
 */
using System;

using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Web;

namespace PellaLor.Common.Policy.Filter.Content.Inbound
{
	public sealed class ContentFilter
		: ContentFilterBase
	{
		public ContentFilter()
			: base(_informationProvider)
		{ }

		public override Guid ModuleGUID
		{
			get
			{
				return MODULE_GUID;
			}
		}

		internal static readonly Guid MODULE_GUID = new Guid("{11E5FDC8-B33A-4f60-B06C-A3046551BEA2}");
		private static readonly ContentFilterInformationProvider _informationProvider = new ContentFilterInformationProvider(MailDirectionEnum.Inbound, MODULE_GUID);
	}
}
