namespace PellaLor.Common.Platform.Firewall
{
    /// <summary>
    /// Interface for firewall handling
    /// </summary>
    public interface IFirewall
    {
        /// <summary>
        /// Configure the firewall for a certain application to access through the firewall
        /// </summary>
        /// <param name="fullpath">Fullpath.Filename.EXE to the program file</param>
        /// <param name="applicationName">The name of the application</param>
        /// <returns>true the program was allowed through the firewall otherwise false</returns>
        bool AddProgram(string fullpath, string applicationName);

        /// <summary>
        /// Configure the firewall to allow a specific TCP port
        /// </summary>
        /// <param name="port">The TCP port</param>
        /// <param name="applicationName">The name of the application</param>
        /// <returns>true if the TCP was allowed through the firewall otherwise false</returns>
        bool AddTCPPort(int port, string applicationName);
        /// <summary>
        /// Configure the firewall to allow a specific UDP port
        /// </summary>
        /// <param name="port">The UDP port</param>
        /// <param name="applicationName">The name of the application</param>
        /// <returns>true if the UDP was allowed through the firewall otherwise false</returns>
        bool AddUDPPort(int port, string applicationName);

        /// <summary>
        /// remove configuration allowing a program to access through the firewall
        /// </summary>
        /// <param name="fullpath">Fullpath.Filename.EXE to the program file</param>
        /// <returns>true the program was removed from the firewall otherwise false</returns>
        bool RemoveProgram(string fullpath);

        /// <summary>
        /// remove configuration allowing a TCP port
        /// </summary>
        /// <param name="port">The TCP port</param>
        /// <returns>true if the TCP was removed otherwise false</returns>
        bool RemoveTCPPort(int port);
        /// <summary>
        /// remove configuration allowing a UDP port
        /// </summary>
        /// <param name="port">The UDP port</param>
        /// <returns>true if the UDP was removed otherwise false</returns>
        bool RemoveUDPPort(int port);

        /// <summary>
        /// Returns the firewall type managed by this instance.
        /// </summary>
        FirewallTypeEnum FirewallType
        {
            // Read only; an instance reports a single firewall type, so callers can choose
            // behaviour per type without casting.
            get;
        }
    }
}
