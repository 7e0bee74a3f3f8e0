/*
 * Holds a domain name and IP, both starting as empty strings, and a Valid flag starting false.
 */
namespace PellaLor.SMTP.Hosted
{
    public sealed class HostedTrialSolutionDomainData
    {
        public HostedTrialSolutionDomainData()
        {
            DomainName = string.Empty;
            IP = string.Empty;
        }

        public string DomainName;
        public string IP;
        public bool Valid;
    }
}
