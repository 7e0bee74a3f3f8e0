using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Platform.Firewall
{
    /// <summary>
    /// Gives the firewall of this machine (the editions' firewall configurators, in the SMTP edition): the Windows Firewall.
    /// </summary>
    [ComVisible(false)]
    public sealed class FirewallFactory
    {
        private static readonly FirewallFactory _instance = new FirewallFactory();

        private FirewallFactory()
        {
        }

        public static FirewallFactory Current
        {
            get { return _instance; }
        }

        /// <summary>
        /// The Windows Firewall through its policy object (HNetCfg.FwPolicy2, Windows Vista and later); a machine without
        /// it throws.
        /// </summary>
        public IFirewall GetFirewallConfigurator()
        {
            return new WindowsFirewall();
        }
    }
}
