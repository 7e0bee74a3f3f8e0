using System.Collections.Generic;

namespace PellaLor.MailGateway.Hosted
{
    internal sealed class HostedTrialSolutionReceivedData
    {
        #region Public

        /// <summary>
        /// The domain and IP list counts as valid until something marks it otherwise, even while
        /// the list is still null.
        /// </summary>
        public HostedTrialSolutionReceivedData()
        {
            this.ValidDomainIPList = true;
        }

        public string CompanyName;
        public string Address;
        public string City;
        public string Country;
        public string ContactName;
        public string ContactEmail;
        public string IPAddress;
        public string Language;
        public string ZipCode;
        public string State;
        /// <summary>
        /// Unsigned, so a negative mail volume cannot be held.
        /// </summary>
        public uint ApproxEmailCount;
        /// <summary>
        /// Left null by the constructor until a list is assigned.
        /// </summary>
        public List<HostedTrialSolutionDomainData> DomainIPList;
        public bool ValidDomainIPList;

        #endregion
    }
}
