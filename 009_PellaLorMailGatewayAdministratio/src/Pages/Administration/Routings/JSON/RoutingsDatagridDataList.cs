namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.JSON
{
    #region Using directives.

    using System;
    using System.Collections.Generic;

    using PellaLor.Common.IO.Serialization.JSON;
    using PellaLor.Common.Web.Controls.Datagrid.JSON;
    using PellaLor.MailGateway.Net.Routing;
    #endregion

    /// <summary>
    /// Represents a routing datagrid that can be sent through JSON callbacks.
    /// </summary>
    public sealed class RoutingsDatagridDataList : DataGridDataList<RoutingEntry>
    {
        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="RoutingsDatagridDataList"/> class.
        /// </summary>
        private RoutingsDatagridDataList()
        {
        }

        /// <summary>
        /// Used to specify if writing is allowed.
        /// </summary>
        /// <value><c>true</c> if can edit; otherwise, <c>false</c>.</value>
        internal bool CanEdit
        {
            get;
            set;
        }

        /// <summary>
        /// Used to specify if creation is allowed.
        /// </summary>
        /// <value><c>true</c> if connectors can be created; otherwise, <c>false</c>.</value>
        internal bool CanCreate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets all JSON serializers.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <returns>A collection of serializers.</returns>
        protected override JsonAttributeSerializer[] GetAttributeSerializers(JsonWriter writer)
        {
            return new JsonAttributeSerializer[]
                       {
                           writer.CreateAttributeSerializer("CanEdit", this.CanEdit, true), 
                           writer.CreateAttributeSerializer("CanCreate", this.CanCreate, true)
                       };
        }

        /// <summary>
        /// Creates a response that contains the correct data based on the information passed in the request.
        /// </summary>
        /// <param name="ddr">The request information.</param>
        /// <param name="routingList">The list of all routings.</param>
        /// <param name="canEdit">Specifies if writing is allowed.</param>
        /// <param name="canCreate">Specifies if creation is allowed.</param>
        /// <returns>The response to return to the client.</returns>
        internal static RoutingsDatagridDataList Create(RoutingsGridDataRequest ddr, List<RoutingEntry> routingList, bool canEdit, bool canCreate)
        {
            // The caller's list is sorted in place, so the caller sees the new order afterwards.
            routingList.Sort(
                delegate(RoutingEntry r1, RoutingEntry r2)
                    {
                        int result;
                        switch (ddr.SortColumnIndex)
                        {
                            // State
                            case 0:
                                // The state column returns early because DetermineStateValue
                                // already applies the direction, and negating again would undo it.
                                return DetermineStateValue(r1, ddr.SortDirection).CompareTo(DetermineStateValue(r2, ddr.SortDirection));

                            // Name
                            case 1:
                                result = string.Compare(r1.Name, r2.Name, StringComparison.InvariantCultureIgnoreCase);
                                break;

                            // Address
                            case 2:
                                // Only the first address is compared, so every entry needs at
                                // least one address or this sort throws.
                                result = string.Compare(r1.AddressList[0].Address, r2.AddressList[0].Address, StringComparison.InvariantCultureIgnoreCase);
                                break;

                            // Domains
                            case 3:
                                // Domains are compared using their own CompareTo, not
                                // case-insensitively.
                                result = r1.Domains.CompareTo(r2.Domains);
                                break;

                            default:
                                throw new ArgumentOutOfRangeException("Invalid sort column index");
                        }

                        if (ddr.SortDirection == SortDirectionEnum.Descending)
                        {
                            result *= -1;
                        }

                        return result;
                    });

            // Get the page number.
            var pageNumber = ddr.PageNumber;

            // Calculate the lower index.
            var lowerIndex = ddr.PageSize != -1 ? (pageNumber - 1) * ddr.PageSize : 0;

            // Calculate the upper index.
            var upperIndex = ddr.PageSize != -1 ? Math.Min(pageNumber * ddr.PageSize, routingList.Count) : routingList.Count;
            lowerIndex = Math.Min(lowerIndex, upperIndex);

            var ret = new RoutingsDatagridDataList
                          {
                              CanEdit = canEdit, 
                              CanCreate = canCreate, 
                              TotalCount = routingList.Count, 
                              PageNumber = pageNumber, 
                              Data = new RoutingEntry[upperIndex - lowerIndex]
                          };

            // Copies the rows lowerIndex to upperIndex-1 into the page. With size 10, page 2 over
            // 14 entries gives 4 rows.
            var dataIndex = 0;
            for (var i = lowerIndex; i < upperIndex; i++)
            {
                ret.Data[dataIndex] = routingList[i];
                dataIndex++;
            }

            return ret;
        }

        /// <summary>
        /// Determines the state value.
        /// </summary>
        /// <param name="route">The route.</param>
        /// <param name="sortDirection">Direction of the sort.</param>
        /// <returns>A value proportional with the state of a route.</returns>
        private static int DetermineStateValue(RoutingEntry route, SortDirectionEnum sortDirection)
        {
            // Rank order is Bad first, then Unreachable. NotChecked stays the result only when no
            // address has either of those states.
            var worstState = RoutingStateEnum.NotChecked;
            for (int i = 0, count = route.AddressList.Count; i != count; i++)
            {
                var state = route.AddressList[i].State;

                // If we find a bad state - immediately break and return the corresponding value.
                if (state == RoutingStateEnum.Bad)
                {
                    worstState = state;
                    break;
                }

                // If we find a undetermined state - save it and continue to look for a bad state.
                if (state == RoutingStateEnum.Unreachable)
                {
                    worstState = state;
                }
            }

            // Ascending gives Bad 1, Unreachable 2, NotChecked 3. Descending swaps the first two
            // but keeps NotChecked last, so unchecked routes end up at the bottom in both
            // directions.
            if (sortDirection == SortDirectionEnum.Ascending)
            {
                switch (worstState)
                {
                    case RoutingStateEnum.Bad: return 1;
                    case RoutingStateEnum.Unreachable: return 2;
                    case RoutingStateEnum.NotChecked: return 3;
                }
            }
            else if (sortDirection == SortDirectionEnum.Descending)
            {
                switch (worstState)
                {
                    case RoutingStateEnum.Unreachable: return 1;
                    case RoutingStateEnum.Bad: return 2;
                    case RoutingStateEnum.NotChecked: return 3;
                }
            }

            // Reached for any other sort direction, which places such routes after all ranked
            // ones.
            return 4;
        }
    }
}
