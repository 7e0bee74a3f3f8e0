/*
 * Builds one page of product-key rows for a data grid. Create sorts the caller's whole list in
 * place by the requested column and direction, slices out the requested page, and records the
 * total count and page number beside it. Five license and filter totals passed to Create are kept
 * in readonly fields. GetAttributeSerializers writes them as extra JSON attributes together with
 * the server's current UTC time. The constructor is private, so Create is the only way to obtain
 * an instance.
 */
using System;
using System.Collections.Generic;

using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.License;
using static PellaLor.Common.License.LicenseData;
using PellaLor.Common.Web.Controls.Datagrid.JSON;

namespace PellaLor.Enterprise.Administration.Pages.Administration.ProductKeys.JSON
{
    public sealed class ProductKeyGridDataList : DataGridDataList<ProductKeyData>
    {
        #region Fields

        /// <summary>
        /// Read only by GetAttributeSerializers, under the name ActiveSpamLicenseCount; the other
        /// four fields follow the same pattern with their own attribute names.
        /// </summary>
        private readonly long _activeSpamLicenseCount;
        private readonly long _activeSpamFiltered;
        private readonly long _activeVirusLicenseCount;
        private readonly long _activeVirusFiltered;
        /// <summary>
        /// Written to JSON as AntivirusInstalled, not under the field's own name.
        /// </summary>
        private readonly bool _virusfighterInstalled;

        #endregion

        #region Constructors

        private ProductKeyGridDataList(long activeSpamLicenseCount, long activeSpamFiltered, long activeVirusLicenseCount, long activeVirusFiltered, bool virusfighterInstalled)
        {
            _activeSpamLicenseCount = activeSpamLicenseCount;
            _activeSpamFiltered = activeSpamFiltered;
            _activeVirusLicenseCount = activeVirusLicenseCount;
            _activeVirusFiltered = activeVirusFiltered;
            _virusfighterInstalled = virusfighterInstalled;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// The list passed in is reordered in place, so the caller also sees it sorted afterwards.
        /// A sort column index outside 0 to 6 throws from inside the comparison, which happens only
        /// when the list has at least two items to compare.
        /// </summary>
        internal static ProductKeyGridDataList Create(List<ProductKeyData> productKeys,
            DataGridDataRequest ddr, long activeSpamLicenseCount, long activeSpamFiltered, long activeVirusLicenseCount, long activeVirusFiltered, bool virusfighterInstalled)
        {
            // Sort items first
            productKeys.Sort((p1, p2) =>
            {
                int sortResult;

                switch (ddr.SortColumnIndex)
                {
                    // When neither the reserved-versus-expired rule nor the in-use rule separates
                    // two keys, keys of the same type are ordered by ValidTo ascending and keys of
                    // different types by KeyType.Value, lower first. Descending order then
                    // reverses the whole chain.
                    case 0: // Status
                        if (p1.IsReserved && p2.IsExpired) sortResult = -1; // Place never used product key on top
                        else if (p1.IsExpired && p2.IsReserved) sortResult = 1; // Place expired product key in the bottom
                        else if (p1.InUse && !p2.InUse) sortResult = -1; // Place active product key on top
                        else if (!p1.InUse && p2.InUse) sortResult = 1;
                        else if (p1.KeyType == p2.KeyType) sortResult = p1.ValidTo.CompareTo(p2.ValidTo);
                        else sortResult = (p1.KeyType.Value < p2.KeyType.Value) ? -1 : 1;
                        break;
                    case 1: // Type
                        sortResult = p1.KeyType.Value.CompareTo(p2.KeyType.Value);
                        break;
                    case 2: // Key
                        // Uses the invariant culture, so the order of keys does not depend on the
                        // server's culture settings.
                        sortResult = String.Compare(p1.ProductKey, p2.ProductKey, StringComparison.InvariantCulture);
                        break;
                    case 3: // Mailboxes
                        sortResult = p1.Mailboxes.CompareTo(p2.Mailboxes);
                        break;
                    case 4: // Valid From
                        sortResult = p1.ValidFrom.CompareTo(p2.ValidFrom);
                        break;
                    case 5: // Valid To
                        sortResult = p1.ValidTo.CompareTo(p2.ValidTo);
                        break;
                    case 6: // Expires In
                        sortResult = p1.ExpiresIn.CompareTo(p2.ExpiresIn);
                        break;
                    default: throw new ArgumentOutOfRangeException("Invalid sort column index");
                }

                // Reverse result if user sorted in descending order.
                if (ddr.SortDirection == SortDirectionEnum.Descending) sortResult *= -1;

                return sortResult;
            });

            // Calculate index of start and end of page
            var startIndex = ddr.PageSize != -1 ? Math.Min((ddr.PageNumber - 1) * ddr.PageSize, productKeys.Count) : 0;
            // A PageSize of -1 selects the whole list. Otherwise both ends are clamped to Count.
            // For example, PageSize 10, PageNumber 3 and 25 keys give start 20 and end 25, which
            // is five rows. PageNumber 4 gives start 25 and end 25, which is an empty page.
            var endIndex = ddr.PageSize != -1 ? Math.Min(ddr.PageNumber * ddr.PageSize, productKeys.Count) : productKeys.Count;

            var instance = new ProductKeyGridDataList(activeSpamLicenseCount, activeSpamFiltered, activeVirusLicenseCount, activeVirusFiltered, virusfighterInstalled);
            // TotalCount is the size of the full list, not of the page, so the grid can work out
            // how many pages exist.
            instance.TotalCount = productKeys.Count;
            instance.PageNumber = ddr.PageNumber;
            // The array length is endIndex - startIndex, so a page number beyond the data gives an
            // empty page.
            instance.Data = new ProductKeyData[endIndex - startIndex];
            // j fills Data from index 0 while i walks the source list from startIndex.
            var j = 0;
            for (var i = startIndex; i < endIndex; i++)
            {
                instance.Data[j] = productKeys[i];
                j++;
            }
            return instance;
        }

        #endregion

        #region DataGridDataList<ProductKeyData> overrides

        /// <summary>
        /// These attributes are added beside the base grid data. ServerUtc is taken at the moment
        /// of serialization, not when Create ran.
        /// </summary>
        protected override JsonAttributeSerializer[] GetAttributeSerializers(JsonWriter writer)
        {
            return new[]
            {
                writer.CreateAttributeSerializer("ActiveSpamLicenseCount", _activeSpamLicenseCount, true),
                writer.CreateAttributeSerializer("ActiveSpamFiltered", _activeSpamFiltered, true),
                writer.CreateAttributeSerializer("ActiveVirusLicenseCount", _activeVirusLicenseCount, true),
                writer.CreateAttributeSerializer("ActiveVirusFiltered", _activeVirusFiltered, true),
                writer.CreateAttributeSerializer("AntivirusInstalled", _virusfighterInstalled, true),
                writer.CreateAttributeSerializer("ServerUtc", DateTime.UtcNow, true)
            };
        }

        #endregion
    }
}
