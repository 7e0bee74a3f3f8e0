/*
 * A datagrid data request that reads the catch-all mailbox infos sent under the "catchAllInfoList"
 * attribute, on top of its base's paging and sort values. It exposes them through
 * CatchAllMailboxInfoList.
 */
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls.Datagrid.JSON;
using PellaLor.Common.Web.Resources;
using PellaLor.Exchange.Plugin.v1.Client;
using PellaLor.Exchange.Plugin.v1.Client.Service;
using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering;

namespace PellaLor.Exchange.Administration.Plugins.PluginServices.ExtendedSMTPFiltering.Web.JSON
{
	public sealed class CatchAllGridDataRequest : DataGridDataRequest
	{
		// initialized in GetAttributeDeserializers
		private ExtendedSMTPFilteringCatchAllMailboxInfoList _catchAllMailboxInfoList;

		public CatchAllGridDataRequest()
		{
		}

		/// <summary>
		/// Never returns null: if the attribute was absent or null, the first read stores and
		/// returns a new empty list, and later reads return that same list.
		/// </summary>
		internal ExtendedSMTPFilteringCatchAllMailboxInfoList CatchAllMailboxInfoList
		{
			get
			{
				if (_catchAllMailboxInfoList == null)
				{
					_catchAllMailboxInfoList = new ExtendedSMTPFilteringCatchAllMailboxInfoList(0);
				}

				return _catchAllMailboxInfoList;
			}
		}

		/// <summary>
		/// The callback stores null when the incoming value is null, leaving the property to
		/// replace it with an empty list on first read.
		/// </summary>
		protected override JsonAttributeDeserializer[] GetAttributeDeserializers(JsonReader reader)
		{
			return new[]
			{
				reader.CreateAttributeDeserializer<ExtendedSMTPFilteringCatchAllMailboxInfo>(
					"catchAllInfoList",
					v => _catchAllMailboxInfoList = v == null ? null : new ExtendedSMTPFilteringCatchAllMailboxInfoList(v),
					null,
					true
					),
			};
		}
	}
}
