namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.JSON
{
    #region Using directives.
    using System;
    using System.Collections.Generic;

    using PellaLor.Common.IO.Serialization.JSON;
    using PellaLor.Common.Web.Controls.Datagrid.JSON;
    using PellaLor.MailGateway.Security;
    #endregion

    /// <summary>
    /// Represents a JSON response containing a collection of certificates.
    /// </summary>
    internal sealed class CertificateRequestsResponse : DataGridDataList<DatagridNewCertificatesCertificateSigningRequestInfo>
    {
        /// <summary>
        /// Used to specify if writing is allowed.
        /// </summary>
        /// <value><c>true</c> if can edit; otherwise, <c>false</c>.</value>
        internal bool CanEdit
        {
            // Passed through to the client in the JSON response.
            get;
            set;
        }

        /// <summary>
        /// Used to specify if creation is allowed.
        /// </summary>
        /// <value><c>true</c> if certificates can be created; otherwise, <c>false</c>.</value>
        internal bool CanCreate
        {
            // Passed through to the client in the JSON response.
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="CertificateRequestsResponse"/> class.
        /// </summary>
        private CertificateRequestsResponse()
        {
        }

        /// <summary>
        /// Gets all JSON serializers.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <returns>A collection of serializers.</returns>
        protected override JsonAttributeSerializer[] GetAttributeSerializers(JsonWriter writer)
        {
            // These flags are written next to the base paging fields so the client can decide
            // which actions to show.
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
        /// <param name="certificateKeyInfoList">The list of certificate key information.</param>
        /// <param name="canEdit">Specifies if writing is allowed.</param>
        /// <param name="canCreate">Specifies if creation is allowed.</param>
        /// <returns>The response to return to the client.</returns>
        internal static CertificateRequestsResponse Create(CertificateRequestsRequest ddr, List<CertificateKeyInfo> certificateKeyInfoList, bool canEdit, bool canCreate)
        {
            // Capacity is set to the source count because the list holds one row per key info.
            var list = new List<DatagridNewCertificatesCertificateSigningRequestInfo>(certificateKeyInfoList.Count);
            foreach (var certificateKeyInfo in certificateKeyInfoList)
            {
                list.Add(new DatagridNewCertificatesCertificateSigningRequestInfo(certificateKeyInfo));
            }

            // Sort the list.
            list.Sort(
                delegate(DatagridNewCertificatesCertificateSigningRequestInfo csri1, DatagridNewCertificatesCertificateSigningRequestInfo csri2)
                {
                    int result;
                    // Column indexes match the grid layout: 0 domains, by the text form of the
                    // signing request, and 1 creation time in UTC. Any other index throws.
                    switch (ddr.SortColumnIndex)
                    {
                        // Domains
                        case 0:
                            result = string.Compare(csri1.CertificateSigningRequestInfo.ToString(), csri2.CertificateSigningRequestInfo.ToString(), StringComparison.InvariantCultureIgnoreCase);
                            break;

                        // Created.
                        case 1:
                            // Times in UTC keep the order correct across daylight-saving changes.
                            result = csri1.CertificateKeyInfo.CreateTimeUTC.CompareTo(csri2.CertificateKeyInfo.CreateTimeUTC);
                            break;

                        default:
                            throw new ArgumentOutOfRangeException("Invalid sort column index");
                    }

                    // Descending order comes from negating the ascending comparison.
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
            var ret = new CertificateRequestsResponse
                          {
                              CanEdit = canEdit,
                              CanCreate = canCreate,
                              TotalCount = list.Count,
                              PageNumber = pageNumber,
                              Data = new DatagridNewCertificatesCertificateSigningRequestInfo[upperIndex - lowerIndex]
                          };

            // Insert the wanted range in the response
            list.CopyTo(lowerIndex, ret.Data, 0, ret.Data.Length);

            // A page size of -1 returns all rows. Otherwise page 3 with size 5 over 12 requests
            // copies indexes 10 and 11.
            return ret;
        }
    }
}
