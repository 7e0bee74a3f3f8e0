/*
 * A datagrid data request that reads the wildcard address infos sent under the
 * "wildcardAddressInfoList" attribute, on top of its base's paging and sort values. It exposes
 * them through WildcardAddressInfoList.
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
	public sealed class DynamicAddressingGridDataRequest : DataGridDataRequest
	{
		// initialized in GetAttributeDeserializers
		private ExtendedSMTPFilteringWildcardAddressInfoList _wildcardAddressInfoList;

		public DynamicAddressingGridDataRequest()
		{
		}

		/// <summary>
		/// Never returns null: if the attribute was absent or null, the first read stores and
		/// returns a new empty list, and later reads return that same list.
		/// </summary>
		internal ExtendedSMTPFilteringWildcardAddressInfoList WildcardAddressInfoList
		{
			get
			{
				if (_wildcardAddressInfoList == null)
				{
					_wildcardAddressInfoList = new ExtendedSMTPFilteringWildcardAddressInfoList(0);
				}

				return _wildcardAddressInfoList;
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
				reader.CreateAttributeDeserializer<ExtendedSMTPFilteringWildcardAddressInfo>(
					"wildcardAddressInfoList",
					v => _wildcardAddressInfoList = v == null ? null : new ExtendedSMTPFilteringWildcardAddressInfoList(v),
					null,
					true
					),
			};
		}
	}
}
