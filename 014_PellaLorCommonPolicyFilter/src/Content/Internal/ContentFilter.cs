/*
 * Registers the Content filter for internal mail by passing the shared base class a provider built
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

namespace PellaLor.Common.Policy.Filter.Content.Internal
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

		internal static readonly Guid MODULE_GUID = new Guid("{9C452235-9D3A-4D8A-8119-8FE20CA173A0}");
		private static readonly ContentFilterInformationProvider _informationProvider = new ContentFilterInformationProvider(MailDirectionEnum.Internal, MODULE_GUID);
	}
}
