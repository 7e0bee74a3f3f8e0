/*
 * Builds one page of the domains datagrid as JSON. It wraps the domains with their catch-all
 * names, sorts the full list by the requested column and direction, and then copies the requested
 * page into Data. The result also carries the total row count, the page number and a CanEdit flag,
 * which is written as an extra attribute.
 */
#region

using System;
using System.Collections.Generic;

using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Web.Controls.Datagrid.JSON;
using PellaLor.MailGateway.Administration.Pages.Configuration.Domains.Datagrid;
using PellaLor.MailGateway.UserDirectory;

#endregion

namespace PellaLor.MailGateway.Administration.Pages.Configuration.Domains.JSON
{
    public sealed class DomainGridDataList : DataGridDataList<DomainDatagridData>
    {
        internal bool CanEdit { get; set; }

        internal static DomainGridDataList Create(int languageID, DomainsGridDataRequest ddr, List<IDomain> domainsList, bool canEdit)
        {
            List<DomainDatagridData> dddl = DomainDatagridData.CreateList(domainsList);

            // Sorting runs over all rows before paging, so each page is a slice of one overall
            // order. A list with fewer than two rows never calls this comparison, so an invalid
            // column index only throws when there are two or more rows.
            dddl.Sort(delegate(DomainDatagridData d1, DomainDatagridData d2)
            {
                int cmp;

                switch (ddr.SortColumnIndex)
                {
                    case 0:
                        cmp = string.Compare(d1.Domain.DomainName, d2.Domain.DomainName, StringComparison.InvariantCulture);
                        break;

                    case 1:
                        // Column 1 compares the localized type names, so the order follows the
                        // request's language rather than the enum values.
                        cmp = string.Compare(DomainsDatagridTextManager.GetDomainType(d1.Domain.DomainType, languageID),
                            DomainsDatagridTextManager.GetDomainType(d2.Domain.DomainType, languageID),
                            StringComparison.InvariantCulture);
                        break;

                    case 2:
                        // Domains without a resolved catch-all mailbox carry an empty name and
                        // come first in ascending order.
                        cmp = string.Compare(d1.CatchAllMailboxName, d2.CatchAllMailboxName, StringComparison.InvariantCulture);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("Invalid sort column index");
                }

                if (ddr.SortDirection == SortDirectionEnum.DESC)
                {
                    cmp *= -1;
                }

                return cmp;
            });

            int pageNumber = ddr.PageNumber;
            // Example: with PageNumber 3 and PageSize 10 over 25 rows, rows 20 to 24 are copied
            // (startIndex 20, endIndex 25). A page past the end yields an empty page.
            int startIndex = ddr.PageSize != -1 ? Math.Min((pageNumber - 1) * ddr.PageSize, dddl.Count) : 0;
            // A PageSize of -1 turns paging off: startIndex is 0 and endIndex is the row count, so
            // every row is returned.
            int endIndex = ddr.PageSize != -1 ? Math.Min(pageNumber * ddr.PageSize, dddl.Count) : dddl.Count;

            DomainGridDataList dgdl = new DomainGridDataList();
            dgdl.CanEdit = canEdit;
            dgdl.TotalCount = dddl.Count;
            dgdl.PageNumber = pageNumber;
            dgdl.Data = new DomainDatagridData[endIndex - startIndex];

            int seed = 0;

            for (int index = startIndex; index < endIndex; index++)
            {
                dgdl.Data[seed] = dddl[index];
                seed++;
            }

            return dgdl;
        }

        protected override JsonAttributeSerializer[] GetAttributeSerializers(JsonWriter writer)
        {
            return new[]
            {
                writer.CreateAttributeSerializer("CanEdit", CanEdit)
            };
        }
    }
}
