/*
 * Builds the JSON payload for the notifications datagrid. It copies the list into an array, sorts
 * it by the requested column and direction, and slices out one page. It also records the total
 * count and page number. The CanEdit flag fixed at construction is emitted as an extra attribute
 * through GetAttributeSerializers.
 */
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Web.Controls.Datagrid.JSON;
using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager;
using System;

namespace PellaLor.Enterprise.Administration.Pages.Notifications.JSON
{
    /// <summary>
    /// Datagrid notifications JSON payload
    /// </summary>
    public sealed class DatagridNotificationsPayload : DataGridDataList<NotificationEntry>
    {
        /// <summary>
        /// Set once by Create and written out only as the CanEdit attribute.
        /// </summary>
        private readonly bool _canEdit;

        private DatagridNotificationsPayload(bool canEdit)
        {
            _canEdit = canEdit;
        }
    
        internal static DatagridNotificationsPayload Create(NotificationList list, bool canEdit, DataGridDataRequest ddr)
        {
            // Sorting works on an array copy, so the passed list keeps its order.
            var reg = list.ToArray();

            // Column 0 compares addresses with invariant culture. Columns 1 to 7 each map to one
            // notification type flag, and masking an entry's Type with it yields either zero or
            // that flag, so entries split into two groups: with and without the type. Any other
            // index throws, which Array.Sort surfaces as InvalidOperationException. With fewer
            // than two entries the comparer is never called, so a bad index then goes unnoticed.
            Array.Sort(reg, delegate(NotificationEntry e1, NotificationEntry e2)
            {
                int ret;
                switch(ddr.SortColumnIndex)
                {
                    case 0:
                        ret = String.Compare(e1.EmailAddress, e2.EmailAddress, StringComparison.InvariantCulture);
                        break;
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                        var testNot = NotificationTypeEnum.None;
                        switch(ddr.SortColumnIndex)
                        {
                            case 1:
                                testNot = NotificationTypeEnum.DailyStatistics;
                                break;
                            case 2:
                                testNot = NotificationTypeEnum.WeeklyStatistics;
                                break;
                            case 3:
                                testNot = NotificationTypeEnum.UpdateAvailable;
                                break;
                            case 4:
                                testNot = NotificationTypeEnum.ImportantInformation;
                                break;
                            case 5:
                                testNot = NotificationTypeEnum.LatestNews;
                                break;
                            case 6:
                                testNot = NotificationTypeEnum.Usergroup;
                                break;
                            case 7:
                                testNot = NotificationTypeEnum.QuarantineCount;
                                break;
                        }
                        var subset1 = e1.Type & testNot;
                        var subset2 = e2.Type & testNot;
                        ret = subset1.CompareTo(subset2);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("Invalid sort column index");
                }
                // Descending order is produced by negating the comparison result instead of
                // re-sorting.
                if(ddr.SortDirection == SortDirectionEnum.Descending)
                    ret *= -1;

                return ret;
            });

            // Calculte the offset
            var pageNumber = ddr.PageNumber;
            // Pages are 1-based, and a PageSize of -1 returns everything. Example: 25 entries,
            // PageSize 10, page 3 gives offset min(20, 25) = 20 and maxOffset min(30, 25) = 25, so
            // five entries.
            var offset = ddr.PageSize != -1 ? Math.Min((pageNumber - 1) * ddr.PageSize, reg.Length) : 0;
            var maxOffset = ddr.PageSize != -1 ? Math.Min(pageNumber * ddr.PageSize, reg.Length) : reg.Length;
            var payload = new DatagridNotificationsPayload(canEdit);
            // TotalCount is the full filtered count, not the size of this page.
            payload.TotalCount = reg.Length;
            payload.PageNumber = pageNumber;

            // A page past the end has offset and maxOffset both at the end, so the array is empty.
            payload.Data = new NotificationEntry[maxOffset - offset];

            // Insert data
            for(int dataOffset = 0, i = offset; i < maxOffset; dataOffset++, i++)
                payload.Data[dataOffset] = reg[i];

            return payload;
        }

        /// <summary>
        /// CanEdit is the only extra attribute added beside the base datagrid fields.
        /// </summary>
        protected override JsonAttributeSerializer[] GetAttributeSerializers(JsonWriter writer)
        {
            return new JsonAttributeSerializer[]
            {
                writer.CreateAttributeSerializer("CanEdit", _canEdit, true)
            };
        }

    }
}
