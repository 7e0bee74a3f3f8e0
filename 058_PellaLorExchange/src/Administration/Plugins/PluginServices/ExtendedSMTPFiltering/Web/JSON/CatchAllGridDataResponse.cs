/*
 * Turns the full list of catch-all rows into one datagrid page. It sorts the rows by the requested
 * column and direction, then copies the requested page's slice into Data along with the total
 * count.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Web.Controls.Datagrid.JSON;
using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Exchange.Administration.Plugins.PluginServices.ExtendedSMTPFiltering.Web.JSON
{
	public sealed class CatchAllGridDataResponse : DataGridDataList<CatchAllGridData>
	{
		/// <summary>
		/// Sorts the caller's list in place, and List.Sort is not stable, so rows that compare
		/// equal may come out in any order. Pages count from 1: with 25 rows, PageSize 10 and
		/// PageNumber 3, startIndex is min(20, 25) = 20 and endIndex is min(30, 25) = 25, giving 5
		/// rows.
		/// </summary>
		internal static CatchAllGridDataResponse Create(List<CatchAllGridData> list, CatchAllGridDataRequest ddr)
		{
			list.Sort(
				(e1, e2) =>
				{
					var compareValue = e1.CompareTo(e2, ddr.SortColumnIndex);
					if (ddr.SortDirection == Common.Web.Controls.Datagrid.JSON.SortDirectionEnum.Descending)
					{
						compareValue = -compareValue;
					}

					return compareValue;
				}
				);

			// This means "unlimited rows" and then we send all available
			int pageNumber = ddr.PageNumber;
			// If PageNumber is past the last page, startIndex stops at the list end and the page
			// is empty.
			int startIndex = ddr.PageSize == -1 ? 0 : Math.Min((pageNumber - 1) * ddr.PageSize, list.Count);
			// end index
			int endIndex = ddr.PageSize == -1 ? list.Count : Math.Min(pageNumber * ddr.PageSize, list.Count);

			var jsonData = new CatchAllGridDataResponse();
			// TotalCount is the size of the whole list, not of this page.
			jsonData.TotalCount = list.Count;
			jsonData.PageNumber = pageNumber;
			jsonData.Data = new CatchAllGridData[endIndex - startIndex];
			int j = 0;
			for (int i = startIndex; i < endIndex; ++i)
			{
				jsonData.Data[j] = list[i];
				++j;
			}

			return jsonData;
		}

		#region DataGridDataList<TWRITABLE> Members
		protected override JsonAttributeSerializer[] GetAttributeSerializers(JsonWriter writer)
		{
			return null;
		}
		#endregion
	}
}
