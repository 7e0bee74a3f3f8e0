namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.JSON
{
    #region Using directives.
    using System;
    using System.Collections.Generic;

    using PellaLor.Common.IO.Serialization.JSON;
    using PellaLor.Common.Web.Controls.Datagrid.JSON;
    using PellaLor.MailGateway.Net.Routing;
    using PellaLor.MailGateway.Security;
    #endregion

    /// <summary>
    /// Represents a JSON response containing a collection of certificates.
    /// </summary>
    internal sealed class CertificatesResponse : DataGridDataList<DatagridCertificateInfo>
    {
        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="CertificatesResponse"/> class.
        /// </summary>
        private CertificatesResponse()
        {
        }

        /// <summary>
        /// Used to specify if writing is allowed.
        /// </summary>
        /// <value><c>true</c> if can edit; otherwise, <c>false</c>.</value>
        internal bool CanEdit
        {
            // Sent to the client together with the page, not checked on the server here.
            get;
            set;
        }

        /// <summary>
        /// Used to specify if creation is allowed.
        /// </summary>
        /// <value><c>true</c> if certificates can be created; otherwise, <c>false</c>.</value>
        internal bool CanCreate
        {
            // Sent to the client together with the page, not checked on the server here.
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
            // These flags are written next to the paging fields of the base list, so the client
            // can hide edit and create actions.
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
        internal static CertificatesResponse Create(CertificatesRequest ddr, RoutingList routingList, bool canEdit, bool canCreate)
        {
            // Routing entries carry no certificate data, so the list is built from the certificate
            // manager the routing list owns.
            var manager = routingList.SslCertificateManager;
            var activeCertificatePolicy = manager.ActiveCertificatePolicy;

            var list = new List<DatagridCertificateInfo>();
            foreach (var policy in manager.SslCertificatePolicyList)
            {
                // Policies are compared by reference against the active policy, so exactly one
                // grid row is flagged active only if the manager hands back the same instance.
                list.Add(new DatagridCertificateInfo(policy, policy == activeCertificatePolicy));
            }

            // Sort the list.
            list.Sort(
                delegate(DatagridCertificateInfo ci1, DatagridCertificateInfo ci2)
                    {
                        int result;
                        // Column indexes match the grid layout: 0 subject, 1 valid from, 2 valid
                        // to. Any other index throws from inside the sort.
                        switch (ddr.SortColumnIndex)
                        {
                            // Subject
                            case 0:
                                // Subjects are compared case-insensitively and
                                // culture-invariantly, so the order is the same for every
                                // administrator's language.
                                result = string.Compare(ci1.Subject, ci2.Subject, StringComparison.InvariantCultureIgnoreCase);
                                break;

                            // Valid from.
                            case 1:
                                var ci1ValidFrom = ci1.ValidFrom;
                                result = ci1ValidFrom.CompareTo(ci2.ValidFrom);
                                break;

                            // Valid to.
                            case 2:
                                result = ci1.ValidTo.CompareTo(ci2.ValidTo);
                                break;

                            default:
                                throw new ArgumentOutOfRangeException("Invalid sort column index");
                        }

                        // Descending order is produced by negating the ascending result, so both
                        // directions share one comparison per column.
                        if (ddr.SortDirection == SortDirectionEnum.Descending)
                        {
                            result *= -1;
                        }

                        return result;
                    });

            // Get the page number.
            var pageNumber = ddr.PageNumber;

            // Calculate the lower index.
            var lowerIndex = ddr.PageSize != -1 ? Math.Min((pageNumber - 1) * ddr.PageSize, list.Count) : 0;

            // Calculate the upper index.
            var upperIndex = ddr.PageSize != -1
                                 ? Math.Min(pageNumber * ddr.PageSize, list.Count)
                                 : list.Count;

            // Create the response.
            var ret = new CertificatesResponse
                          {
                              CanEdit = canEdit,
                              CanCreate = canCreate,
                              TotalCount = list.Count,
                              PageNumber = pageNumber,
                              Data = new DatagridCertificateInfo[upperIndex - lowerIndex]
                          };

            // Insert the wanted range in the response
            list.CopyTo(lowerIndex, ret.Data, 0, ret.Data.Length);

            // A page size of -1 returns every row. Otherwise page 2 with size 10 over 15
            // certificates copies indexes 10 to 14, five items.
            return ret;
        }
    }
}
