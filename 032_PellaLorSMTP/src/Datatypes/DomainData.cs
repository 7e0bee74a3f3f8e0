/*
 * Plain holder for a domain name, an IP string and a validity flag.
 */
namespace PellaLor.SMTP.Datatypes
{
	public sealed class DomainData
	{
		public DomainData()
		{
			this.DomainName = string.Empty;
			this.IP = string.Empty;
		}

		public string DomainName;
		public string IP;
		public bool Valid;
	}
}
