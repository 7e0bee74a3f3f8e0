namespace PellaLor.Common.Security
{
    /// <summary>
    /// Checksums of texts that are compared later, such as the user name and password that a
    /// password reset link carries.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class Checksum
    {
        /// <summary>
        /// The MD5 digest of the UTF-8 text as a hex string of 32 characters.
        /// </summary>
        public static string GenerateChecksum(string data)
        {
            return Hashing.MD5Hash(data);
        }

        /// <summary>
        /// The ID of this machine's hardware, as the licence server knows the installation by it.
        /// </summary>
        public static string GetHardwareID()
        {
            return PellaLor.Common.License.MachineID.CreateMachineID();
        }
    }
}
