using System.Net;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Net
{
	[ComVisible(false)]
	public sealed class IPConfig
	{
        #region Methods
        /// <summary>
        /// If it can not get the machine name it will return the ip
        /// </summary>
        public static string GetMachineNameFromIP(IPAddress ip)
        {
            // Any DNS failure falls back to the textual IP, so callers always get a non-null
            // string for a non-null address.
            try
            {
                IPHostEntry ipHostEntry = Dns.GetHostEntry(ip);
                return ipHostEntry.HostName;
            }
            catch
            {
                return ip.ToString();
            }
        }
        /// <summary>
        /// IPAddress.Parse runs outside the try block, so a malformed string throws instead of
        /// falling back.
        /// </summary>
        public static string GetMachineNameFromIP(string ip)
        {
            return GetMachineNameFromIP(IPAddress.Parse(ip));
        }
		#endregion
	}
}
