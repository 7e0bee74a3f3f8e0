using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace PellaLor.Common.License
{
    /// <summary>
    /// The ID of this machine that the licence server and the activity log know an installation
    /// by: a hash of the machine's name and the hardware addresses of its network adapters, so it
    /// stays the same from one start to the next.
    /// </summary>
    public static class MachineID
    {
        /// <summary>
        /// Creates the machine ID: the SHA-1 hash of the machine name and the adapters' hardware
        /// addresses, as 40 upper-case hexadecimal digits.
        /// </summary>
        public static string CreateMachineID()
        {
            StringBuilder source = new StringBuilder(Environment.MachineName);
            try
            {
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        source.Append('|').Append(adapter.GetPhysicalAddress());
                }
            }
            catch (NetworkInformationException)
            {
                // Without the adapter list the machine name alone identifies the machine.
            }

            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(source.ToString()));
                StringBuilder result = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                    result.Append(b.ToString("X2"));
                return result.ToString();
            }
        }
    }
}
