using System;
using System.Collections;

namespace PellaLor.Common.Platform.Firewall
{
    /// <summary>
    /// The Windows Firewall's rules (HNetCfg.FwPolicy2 and HNetCfg.FWRule, Windows Vista and later): each program or port
    /// let through is an enabled inbound rule that allows, named by the application.
    /// </summary>
    internal sealed class WindowsFirewall : IFirewall
    {
        private const int PROTOCOL_TCP = 6;
        private const int PROTOCOL_UDP = 17;
        private const int ACTION_ALLOW = 1;

        private readonly dynamic _policy;

        internal WindowsFirewall()
        {
            Type policyType = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
            if (policyType == null)
            {
                throw new PlatformNotSupportedException("The Windows Firewall is not on this machine");
            }
            _policy = Activator.CreateInstance(policyType);
        }

        public FirewallTypeEnum FirewallType
        {
            get { return FirewallTypeEnum.WindowsFirewall; }
        }

        public bool AddProgram(string fullpath, string applicationName)
        {
            dynamic rule = NewRule(applicationName);
            rule.ApplicationName = fullpath;
            _policy.Rules.Add(rule);
            return true;
        }

        public bool AddTCPPort(int port, string applicationName)
        {
            return AddPort(port, PROTOCOL_TCP, applicationName);
        }

        public bool AddUDPPort(int port, string applicationName)
        {
            return AddPort(port, PROTOCOL_UDP, applicationName);
        }

        public bool RemoveProgram(string fullpath)
        {
            return RemoveRules(rule => string.Equals((string)rule.ApplicationName, fullpath, StringComparison.OrdinalIgnoreCase));
        }

        public bool RemoveTCPPort(int port)
        {
            return RemoveRules(rule => (int)rule.Protocol == PROTOCOL_TCP && (string)rule.LocalPorts == port.ToString());
        }

        public bool RemoveUDPPort(int port)
        {
            return RemoveRules(rule => (int)rule.Protocol == PROTOCOL_UDP && (string)rule.LocalPorts == port.ToString());
        }

        private bool AddPort(int port, int protocol, string applicationName)
        {
            dynamic rule = NewRule(applicationName);
            rule.Protocol = protocol;
            rule.LocalPorts = port.ToString();
            _policy.Rules.Add(rule);
            return true;
        }

        private static dynamic NewRule(string name)
        {
            dynamic rule = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
            rule.Name = name;
            rule.Action = ACTION_ALLOW;
            rule.Enabled = true;
            return rule;
        }

        private bool RemoveRules(Func<dynamic, bool> matches)
        {
            ArrayList names = new ArrayList();
            foreach (dynamic rule in _policy.Rules)
            {
                if (matches(rule))
                {
                    names.Add((string)rule.Name);
                }
            }
            foreach (string name in names)
            {
                _policy.Rules.Remove(name);
            }
            return names.Count != 0;
        }
    }
}
