#region #usings

using System;
using System.Globalization;
using Microsoft.Win32;

#endregion

namespace PellaLor.Exchange.Platform.Exchange.Server
{
    /// <summary>
    /// Exchange 2003 server. Integration is done either once for the installation's lifetime or on
    /// each Add/RemoveIntegration, depending on SupportsInstallationLifetimeIntegration.
    /// </summary>
    internal sealed class ExchangeServer2003Instance : ExchangeServer2000Instance
    {
        /// <summary>
        /// If set to true, will override the default support for an integration lifetime that would avoid the stopping and starting
        /// of the IIS website. It is generally recommended to always leave this at <code>false</code>,
        /// unless configured to support the <code>ViewDelta</code> API.
        /// </summary>
        private readonly bool _forceDisableSupportLifetimeIntegration;

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="name">Name of server.</param>
        /// <param name="directoryPath">Directory path descripter.</param>
        /// <param name="legacyExchangeDN">Legacy Exchange DN.</param>
        /// <param name="role">Exchange role.</param>
        /// <param name="networkAddress">Network address.</param>
        /// <param name="smtpDomain">SMTP domain.</param>
        /// <param name="isLocalMachine">Flag indicating whether the server instance represents the local machine.</param>
        /// <param name="smtpDirectory">Smtp directoy instance.</param>
        /// <param name="forceDisableSupportLifetimeIntegration">If support lifetime integration should not be supported.</param>
        internal ExchangeServer2003Instance(string name, string directoryPath, string legacyExchangeDN,
                                            ExchangeServerRoleTypeEnum role, string networkAddress, string smtpDomain,
                                            bool isLocalMachine,
                                            ExchangeServerResourceDirectory<ExchangeServerSMTPInstance> smtpDirectory,
                                            bool forceDisableSupportLifetimeIntegration)
            : base(
                name, directoryPath, legacyExchangeDN, role, networkAddress, smtpDomain, isLocalMachine, smtpDirectory
                )
        {
            _forceDisableSupportLifetimeIntegration = forceDisableSupportLifetimeIntegration;
        }

        internal override ExchangeServerVersionEnum ExchangeVersion
        {
            get { return ExchangeServerVersionEnum.Exchange2003; }
        }

        /// <summary>
        /// Indicates whether the integration requires the specification of an impersonating identity that
        /// has administrator rights.
        /// </summary>
        internal override bool IntegrationRequiresImpersonation
        {
            get { return false; }
        }

        /// <summary>
        /// Reads ServicePackBuild from HKLM\SOFTWARE\Microsoft\Exchange\Setup on every access, with
        /// no caching. Yields int.MinValue when the key or value is missing or the value does not
        /// parse as an integer.
        /// </summary>
        private static int ExchangeBuildNumber
        {
            get
            {
                int buildNumber = int.MinValue;
                var setupSubKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Exchange\Setup", false);

                if (setupSubKey != null)
                {
                    object buildValue = setupSubKey.GetValue("ServicePackBuild", null);
                    if (buildValue != null)
                    {
                        int buildNumberValue;
                        if (int.TryParse(buildValue.ToString(), out buildNumberValue))
                        {
                            buildNumber = buildNumberValue;
                        }
                    }
                    // The key is only opened when present, so Close is only needed inside this
                    // branch.
                    setupSubKey.Close();
                    setupSubKey = null;
                }
                return buildNumber;
            }
        }

        private static bool IsExchangeServicePack1
        {
            // Only this exact build counts as service pack 1. Any other build, including
            // int.MinValue when nothing could be read, does not.
            get { return ExchangeBuildNumber == 7226; }
        }

        internal override bool SupportsInstallationLifetimeIntegration
        {
            // Lifetime integration is on unless it is forced off by configuration or the build
            // matches the service pack 1 check.
            get { return !_forceDisableSupportLifetimeIntegration && !IsExchangeServicePack1; }
        }

        internal override bool Register()
        {
            // With lifetime integration, Register and Unregister return true and do nothing;
            // AddIntegration and RemoveIntegration do the work. Without it, the roles swap.
            // Exactly one pair ever calls the internal methods.
            return SupportsInstallationLifetimeIntegration || AddIntegrationInternal();
        }

        internal override bool Unregister()
        {
            return SupportsInstallationLifetimeIntegration || RemoveIntegrationInternal();
        }

        internal override bool AddIntegration()
        {
            // This is the complement of Register: it does the work only when lifetime integration
            // is supported.
            return !SupportsInstallationLifetimeIntegration || AddIntegrationInternal();
        }

        internal override bool RemoveIntegration()
        {
            return !SupportsInstallationLifetimeIntegration || RemoveIntegrationInternal();
        }

        public override string ToString()
        {
            // Read once so the sentinel test and the printed number come from the same registry
            // read.
            int buildNumber = ExchangeBuildNumber;
            return
                base.ToString()+
                "\tExchange Build Number :: " + (buildNumber==int.MinValue ? "No build number in registry ; defaulting to 6944" :
                buildNumber.ToString(CultureInfo.InvariantCulture)) +
                System.Environment.NewLine;
        }
    }
}
