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
            return CreateMachineID(new StringBuilder(Environment.MachineName));
        }

        /// <summary>
        /// The machine ID as the installations of earlier versions made it, which took the type of the operating system
        /// in as well (the upgrade of the Mail Gateway moves the licence logins over to it).
        /// </summary>
        public static string CreateLegacyMachineID(PellaLor.Common.Platform.OperatingSystemVersionEnum operatingSystem)
        {
            return CreateMachineID(new StringBuilder(Environment.MachineName).Append('|').Append(operatingSystem.ToString()));
        }

        private static string CreateMachineID(StringBuilder source)
        {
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
