using System;
using System.Security;
using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.UserDirectory.LDAP;
using PellaLor.Exchange.Platform.Exchange.Server.Operations;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2010;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2013;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2016;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2019;
using PellaLor.Exchange.Platform.Exchange.Transport;
using PellaLor.Exchange.Security;
using PellaLor.Exchange.UserDirectory;

namespace PellaLor.Exchange.Platform.Exchange.Server
{
    /// <summary>
    /// Implements <see cref="ExchangeServerInstance">base class</see> used to represent an Exchange 2010 Server
    /// </summary>
    internal class ExchangeServer2010Instance : ExchangeServer2007Instance
    {
        #region Public instance properties

        internal readonly ExchangeServerResourceDirectory<ExchangeServerPowerShellInstance> PowerShellRegistrations;

        #endregion

        #region Construction & destruction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The name of the Exchange Server</param>
        /// <param name="directoryPath">The directory path where the server instance is registered in the Directory Service</param>
        /// <param name="legacyExchangeDN">The Legacy Exchange DN for the server instance</param>
        /// <param name="role">The role assigned to the Exchange Server</param>
        /// <param name="networkAddress">The network address used to identify and locate the server instance in the network</param>
        /// <param name="smtpDirectory">Directory of the SMTP registrations in the Exchange Server</param>
        /// <param name="ewsRegistrations">The list of Exchange Web Service URLs related with the Exchange Server</param>
        /// <param name="powerShellRegistrations">The list of Powershell Uris related with the Exchange Server</param>
        /// <param name="isLocalMachine">Indicates if the Exchange Server is local on the PellaLor Administration Service's machine or not</param>
        internal ExchangeServer2010Instance(string name, string directoryPath, string legacyExchangeDN, ExchangeServerRoleTypeEnum role, string networkAddress, bool isLocalMachine, ExchangeServerResourceDirectory<ExchangeServerSMTPInstance> smtpDirectory, ExchangeServerResourceDirectory<ExchangeServerEWSInstance> ewsRegistrations, ExchangeServerResourceDirectory<ExchangeServerPowerShellInstance> powerShellRegistrations)
            : base(name, directoryPath, legacyExchangeDN, role, networkAddress, isLocalMachine, smtpDirectory, ewsRegistrations)
        {
            PowerShellRegistrations = powerShellRegistrations;
        }

        #endregion

        #region Internal instance properties

        /// <summary>
        /// Gets the supported mail traffic directions intercepted by PellaLor for this version of Exchange Server
        /// </summary>
        internal override MailDirectionEnum[] SupportedMailDirections { get { return new MailDirectionEnum[] { MailDirectionEnum.AllDirections, MailDirectionEnum.Inbound, MailDirectionEnum.Outbound }; } }

        /// <summary>
        /// Gets the actual version of this instance of ExchangeServerInstance
        /// </summary>
        internal override ExchangeServerVersionEnum ExchangeVersion { get { return ExchangeServerVersionEnum.Exchange2010; } }

        /// <summary>
        /// gets a value indicating whether this version's operations require an impersonable user account
        /// </summary>
        internal override bool IntegrationRequiresImpersonation
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Internal instance methods

        /// <summary>
        /// Makes sure this instance has all appropriate information on how to connect to the Exchange Server using the PowershellRegistrations container
        /// </summary>
        internal void EnsurePowershellWebsiteConfiguration()
        {
            // Only when no PowerShell registration is known does this build fallback endpoints;
            // existing registrations are never replaced. Candidates come first from every EWS host
            // and then from every local IP address, and the sort afterwards decides which one
            // GetRegistration returns.
            if (PowerShellRegistrations.Count == 0)
            {
                ExchangeServerResourceDirectory<ExchangeServerEWSInstance> ewsRegistrations = EWSRegistrations;
                for (int i = 0, count = ewsRegistrations.Count; i != count; i++)
                {
                    ExchangeServerEWSInstance ewsRegistration = ewsRegistrations[i];
                    try
                    {
                        Uri powerShellUri = new Uri(string.Format("http://{0}/powershell", new Uri(ewsRegistration.Url).Host));
                        // Every fallback registration is created with the second argument set to
                        // true, which ToString reports as isLocal.
                        PowerShellRegistrations.AddRegistration(new ExchangeServerPowerShellInstance(powerShellUri, true));
                        if (ActivityLog.Enabled)
                            ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Warning, "All Powershell website registrations failed ; created backup Powershell website registration using EWS data " + powerShellUri.ToString());
                    }
                    catch (Exception) { }
                }

                // IP fallbacks are added unconditionally, even when EWS fallbacks were created, so
                // the directory can end up holding both kinds for the same server.
                foreach (System.Net.IPAddress ip in (new IPConfig().IPAddresses))
                {
                    // (an IPv6 address stands in brackets in a URI; without them the URI throws and ends the server list's build)
                    Uri powerShellUri = new Uri(string.Format("http://{0}/powershell", ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? "[" + ip + "]" : ip.ToString()));
                    PowerShellRegistrations.AddRegistration(new ExchangeServerPowerShellInstance(powerShellUri, true));
                    if (ActivityLog.Enabled)
                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Warning, "All Powershell website registrations failed ; created backup Powershell website registration using IP data " + powerShellUri.ToString());
                }
                // Sorting after all additions fixes the order that GetRegistration later picks
                // from; adding entries after this point would leave them unsorted.
                PowerShellRegistrations.Sort();
            }
        }

        /// <summary>
        /// Tests if the provided credentials can connect to this instance's Exchange Server using powershell
        /// </summary>
        /// <param name="username">The username to use in the test</param>
        /// <param name="password">The password of the user to authenticate</param>
        /// <param name="domain">The domain the user belongs to</param>
        /// <param name="powershellAuthenticationType">In out argument that initially specifies suggested powershell authentication format, and returns actual format if connection was successful</param>
        /// <returns>System.Boolean indicating whether the attempt to connect was successful</returns>
        internal override bool TestPowershellConnection(string username, SecureString password, string domain, ref int powershellAuthenticationType)
        {
            TransportRegistrationProviderStub provider = new TransportRegistrationProviderStub();
            if (provider.Initialize())
            {
                ExchangeServerPowerShellInstance powerShell = PowerShellRegistrations.GetRegistration();
                if (powerShell != null)
                {
                    provider.SetPowershellCredentials(powerShell.Uri, domain + "\\" + username, password, powershellAuthenticationType);
                    // On failure the provider's exception, if any, is rethrown so the caller sees
                    // the underlying cause; a failure without an exception falls through and
                    // returns false.
                    if (provider.TestPowershellConnection(this.ExchangeVersion))
                    {
                        // The ref argument is updated only on success, so on failure the caller
                        // keeps its original suggested authentication type.
                        powershellAuthenticationType = provider.PowerShellAuthenticationType;
                        return true;
                    }
                    else
                    {
                        Exception providerException = provider.Exception;
                        if (providerException != null)
                            throw providerException;
                    }
                }
            }
            // Reached when the provider fails to initialize, no PowerShell registration exists, or
            // the test fails without an exception.
            return false;
        }

        /// <summary>
        /// Adds PellaLor integration to this instance's Exchange Server
        /// </summary>
        internal override bool AddIntegration()
        {
            // AddIntegration, RemoveIntegration, CheckIntegrationStatusInternal and
            // AddPublicFolderOwnerRights share one pattern: initialize the provider, require the
            // system account and a PowerShell registration, set credentials, then run one
            // operation. A missing account or URI throws, while a failed initialization returns
            // false without throwing.
            TransportRegistrationProviderStub provider = new TransportRegistrationProviderStub();
            bool result = provider.Initialize();
            if (result)
            {
                SystemUserAccount account = this.SystemUserAccount;
                if (account != null)
                {
                    ExchangeServerPowerShellInstance powerShell = PowerShellRegistrations.GetRegistration();
                    if (powerShell != null)
                    {
                        // Credentials are built from the stored system account, with the domain
                        // part chosen by its PowerShellDomainNameType.
                        provider.SetPowershellCredentials(powerShell.Uri, account.GetDomainNameFromType(account.PowerShellDomainNameType) + "\\" + account.Username, account.Password, account.PowerShellAuthenticationType);
                        // apply routing agent registration
                        result = provider.RegisterRoutingAgent(ExchangeServer2007Instance.ROUTINGAGENT_NAME, typeof(TransportRegistrationServiceHandler), this.ExchangeVersion);
                        if (!result)
                        {
                            Exception providerException = provider.Exception;
                            if (providerException != null)
                                throw providerException;
                        }
                        else
                        {
                            // registration was successful, see if we can update our PellaLor.System user account data
                            if (account.PowerShellAuthenticationType != provider.PowerShellAuthenticationType)
                            {
                                // The provider may settle on a different authentication type than
                                // the stored one; persisting it lets later connections start with
                                // the type that worked.
                                account.PowerShellAuthenticationType = provider.PowerShellAuthenticationType;
                                account.SaveToStore();
                            }
                        }
                    }
                    else
                        throw new Exception("Failed to acquire powershell uri");
                }
                else
                    throw new Exception("Failed to acquire system account details");
            }
            provider = null;
            // IsIntegrated mirrors the registration result, including false when the provider
            // could not be initialized.
            this.IsIntegrated = result;
            return result;
        }

        /// <summary>
        /// Removed PellaLor integration from this instance's Exchange Server
        /// </summary>
        internal override bool RemoveIntegration()
        {
            TransportRegistrationProviderStub provider = new TransportRegistrationProviderStub();
            bool result = provider.Initialize();
            if (result)
            {
                SystemUserAccount account = this.SystemUserAccount;
                if (account != null)
                {
                    ExchangeServerPowerShellInstance powerShell = PowerShellRegistrations.GetRegistration();
                    if (powerShell != null)
                    {
                        provider.SetPowershellCredentials(powerShell.Uri, account.GetDomainNameFromType(account.PowerShellDomainNameType) + "\\" + account.Username, account.Password, account.PowerShellAuthenticationType);
                        // apply routing agent unregistration
                        result = provider.UnRegisterRoutingAgent(ExchangeServer2007Instance.ROUTINGAGENT_NAME, typeof(TransportRegistrationServiceHandler), this.ExchangeVersion);
                        if (!result)
                        {
                            Exception providerException = provider.Exception;
                            if (providerException != null)
                                throw providerException;
                        }
                        else
                        {
                            // unregistration was successful, see if we can update our PellaLor.System user account data
                            if (account.PowerShellAuthenticationType != provider.PowerShellAuthenticationType)
                            {
                                account.PowerShellAuthenticationType = provider.PowerShellAuthenticationType;
                                account.SaveToStore();
                            }
                        }
                    }
                    else
                        throw new Exception("Failed to acquire powershell uri");
                }
                else
                    throw new Exception("Failed to acquire system account details");
            }
            provider = null;
            // Integration is marked as absent even when unregistration fails or the provider
            // cannot be initialized, so the flag does not show that the agent was actually
            // removed.
            this.IsIntegrated = false;
            return result;
        }

        /// <summary>
        /// Checks the integration status of the Exchange Server this instance represents
        /// </summary>
        internal override bool CheckIntegrationStatus()
        {
            TransportRegistrationIntegrationStatusEnum integrationStatus;
            return CheckIntegrationStatusInternal(out integrationStatus);
        }

        /// <summary>
        /// Returns true only when the provider reports IntegratedSuccessfully; the detailed status
        /// is passed out so overrides can tell other states apart. The status stays Unknown if no
        /// check runs.
        /// </summary>
        protected bool CheckIntegrationStatusInternal(out TransportRegistrationIntegrationStatusEnum integrationStatus)
        {
            integrationStatus = TransportRegistrationIntegrationStatusEnum.Unknown;
            TransportRegistrationProviderStub provider = new TransportRegistrationProviderStub();
            bool result = provider.Initialize();
            if (result)
            {
                SystemUserAccount account = this.SystemUserAccount;
                if (account != null)
                {
                    ExchangeServerPowerShellInstance powerShell = PowerShellRegistrations.GetRegistration();
                    if (powerShell != null)
                    {
                        provider.SetPowershellCredentials(powerShell.Uri, account.GetDomainNameFromType(account.PowerShellDomainNameType) + "\\" + account.Username, account.Password, account.PowerShellAuthenticationType);
                        integrationStatus = provider.CheckIntegrationStatus(ExchangeServer2007Instance.ROUTINGAGENT_NAME, this.ExchangeVersion);
                        // Any status other than IntegratedSuccessfully counts as not integrated. A
                        // provider exception is rethrown, but a non-integrated status without one
                        // just returns false.
                        result = (integrationStatus == TransportRegistrationIntegrationStatusEnum.IntegratedSuccessfully);
                        if (!result)
                        {
                            Exception providerException = provider.Exception;
                            if (providerException != null)
                                throw providerException;
                        }

                        // Unlike add and remove, the authentication type is persisted whatever the
                        // check result, as long as no exception was thrown first.
                        if (account.PowerShellAuthenticationType != provider.PowerShellAuthenticationType)
                        {
                            account.PowerShellAuthenticationType = provider.PowerShellAuthenticationType;
                            account.SaveToStore();
                        }
                    }
                    else
                        throw new Exception("Failed to acquire powershell uri");
                }
                else
                    throw new Exception("Failed to acquire system account details");
            }
            provider = null;
            return result;
        }

        internal override bool AddPublicFolderOwnerRights(string publicFolderPath)
        {
            TransportRegistrationProviderStub provider = new TransportRegistrationProviderStub();
            bool result = provider.Initialize();
            if (result)
            {
                SystemUserAccount account = this.SystemUserAccount;
                if (account != null)
                {
                    ExchangeServerPowerShellInstance powerShell = PowerShellRegistrations.GetRegistration();
                    if (powerShell != null)
                    {
                        provider.SetPowershellCredentials(powerShell.Uri, account.GetDomainNameFromType(account.PowerShellDomainNameType) + "\\" + account.Username, account.Password, account.PowerShellAuthenticationType);

                        // The system account named here receives the owner rights on the folder,
                        // and the server name is passed along to the provider.
                        result = provider.AddPublicFolderOwnerRights(publicFolderPath, this.Name, account.GetDomainNameFromType(account.PowerShellDomainNameType) + "\\" + account.Username, this.ExchangeVersion);
                    }
                    else
                        throw new Exception("Failed to acquire powershell uri");
                }
                else
                    throw new Exception("Failed to acquire system account details");
            }
            provider = null;
            return result;
        }

        /// <summary>
        /// Runs the base account setup first and, only if it succeeds, adds the user to
        /// "Organization Management". Failing to join the group throws rather than returning false,
        /// so a false result here can only come from the base step.
        /// </summary>
        protected override bool ConfigureSystemUserAccountCallback(string username, SecureString password, string domain, ActiveDirectoryContextInformation contextInfo)
        {
            bool result = base.ConfigureSystemUserAccountCallback(username, password, domain, contextInfo);
            if (result)
            {
                result = (ActiveDirectoryHelper.AddUserToGroup(username, "Organization Management", contextInfo) == ActiveDirectoryHelper.UserAccountErrorEnum.NoError);
                if (!result)
                    throw new ExchangeInstanceException("Failed to add user (username=\"" + username + "\", domain=\"" + domain + "\") to Active Directory group \"Organization Management\"");
            }
            return result;
        }

        /// <summary>
        /// Connects as the account that is being granted rights, so that account must already be
        /// able to open a PowerShell session. Every failure path throws; a true result is the only
        /// value returned.
        /// </summary>
        protected override bool AddImpersonationRights(string username, SecureString password, string domain, int powershellAuthenticationType)
        {
            TransportRegistrationProviderStub provider = new TransportRegistrationProviderStub();
            bool result = provider.Initialize();
            if (result)
            {
                ExchangeServerPowerShellInstance powerShell = PowerShellRegistrations.GetRegistration();
                if (powerShell != null)
                {
                    provider.SetPowershellCredentials(powerShell.Uri, domain + "\\" + username, password, powershellAuthenticationType);
                    result = provider.AddImpersonationRights(this.ExchangeVersion, domain + "\\" + username);
                }
                else
                    throw new Exception("Failed to acquire powershell uri");
                // The provider's exception, which may be null, is attached as the inner exception.
                if (!result)
                    throw new ExchangeInstanceException("Failed to add impersonation rights for \"" + domain + "\\" + username + "\"", provider.Exception);
            }
            else
                throw new ExchangeInstanceException("Failed to initialize Transport Registration Provider");
            return result;
        }

        #endregion

        #region Internal class methods

        /// <summary>
        /// Static factory methods like this one are version specific. The session they return must
        /// match the type that GetInboxFolder casts to, or the cast yields null and GetFolder
        /// throws.
        /// </summary>
        internal static IMailboxInteraction GetEWS2010Interaction(SystemUserAccount account, IExchangeUser user, ExchangeServerEWSInstance ewsUrl)
        {
            return new Exchange2010EWSInteraction(account, user, ewsUrl.Url);
        }

        #endregion

        #region Public instance methods

        /// <summary>
        /// Returns a System.String that represents this ExchangeServer2010Instance
        /// </summary>
        /// <returns>A System.String that represents this ExchangeServer2010Instance</returns>
        public override string ToString()
        {
            string result = base.ToString();
            var powerShellRegs = this.PowerShellRegistrations;
            int registryCount = powerShellRegs.Count;
            // An empty directory is reported as "Failed", since after
            // EnsurePowershellWebsiteConfiguration an empty list means no endpoint could be found.
            if (registryCount > 0)
            {
                for (int i = 0; i != registryCount; i++)
                {
                    ExchangeServerPowerShellInstance powerShellRegistry = powerShellRegs[i];
                    result += System.Environment.NewLine + "\tPowerShell :: " + powerShellRegistry.Uri + " ; isLocal=" + powerShellRegistry.IsLocal;
                }
            }
            else
                result += System.Environment.NewLine + "\tPowerShell :: Failed";
            return result;
        }

        #endregion

        #region Abstract methods implementation

        internal override bool SupportsOnCategorizedMessage
        {
            get
            {
                return true;
            }
        }

        protected override IMailboxFolder GetInboxFolder(IMailboxInteraction interaction)
        {
            // The "as" cast yields null for any other interaction type, which then fails with a
            // NullReferenceException instead of an InvalidCastException.
            return (interaction as Exchange2010EWSInteraction).GetFolder(MailboxFolderTypeEnum.Inbox);
        }

        #endregion
    }

    #region ExchangeServerInstance 2013

    /// <summary>
    /// Changes only the reported version, the EWS session type and the default EWS path; PowerShell
    /// integration is inherited from the 2010 implementation unchanged.
    /// </summary>
    internal class ExchangeServer2013Instance : ExchangeServer2010Instance
    {
        #region Construction & destruction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The name of the Exchange Server</param>
        /// <param name="directoryPath">The directory path where the server instance is registered in the Directory Service</param>
        /// <param name="legacyExchangeDN">The Legacy Exchange DN for the server instance</param>
        /// <param name="role">The role assigned to the Exchange Server</param>
        /// <param name="networkAddress">The network address used to identify and locate the server instance in the network</param>
        /// <param name="smtpDirectory">Directory of the SMTP registrations in the Exchange Server</param>
        /// <param name="ewsRegistrations">The list of Exchange Web Service URLs related with the Exchange Server</param>
        /// <param name="powerShellRegistrations">The list of Powershell Uris related with the Exchange Server</param>
        /// <param name="isLocalMachine">Indicates if the Exchange Server is local on the PellaLor Administration Service's machine or not</param>
        internal ExchangeServer2013Instance(string name, string directoryPath, string legacyExchangeDN, ExchangeServerRoleTypeEnum role, string networkAddress, bool isLocalMachine, ExchangeServerResourceDirectory<ExchangeServerSMTPInstance> smtpDirectory, ExchangeServerResourceDirectory<ExchangeServerEWSInstance> ewsRegistrations, ExchangeServerResourceDirectory<ExchangeServerPowerShellInstance> powerShellRegistrations)
            : base(name, directoryPath, legacyExchangeDN, role, networkAddress, isLocalMachine, smtpDirectory, ewsRegistrations, powerShellRegistrations)
        {
        }

        #endregion

        #region Internal instance properties

        /// <summary>
        /// Gets the actual version of this instance of ExchangeServerInstance
        /// </summary>
        internal override ExchangeServerVersionEnum ExchangeVersion { get { return ExchangeServerVersionEnum.Exchange2013; } }

        #endregion

        #region Internal class methods

        internal static IMailboxInteraction GetEWS2013Interaction(SystemUserAccount account, IExchangeUser user, ExchangeServerEWSInstance ewsUrl)
        {
            return new Exchange2013EWSInteraction(account, user, ewsUrl.Url);
        }

        #endregion

        #region Abstract methods implementation

        protected override IMailboxFolder GetInboxFolder(IMailboxInteraction interaction)
        {
            return (interaction as Exchange2013EWSInteraction).GetFolder(MailboxFolderTypeEnum.Inbox);
        }

        internal override string DefaultEWSWebsitePath
        {
            get
            {
                // This value is a relative path with spaces and no leading slash.
                return @"Exchange Back End/EWS";
            }
        }

        #endregion
    }

    #endregion

    #region ExchanceServerInstance 2016

    /// <summary>
    /// Adds nothing beyond the version and its EWS session type; everything else is inherited from
    /// the 2013 class.
    /// </summary>
    internal class ExchangeServer2016Instance : ExchangeServer2013Instance
    {
        #region Construction & destruction

        internal ExchangeServer2016Instance(string name, string directoryPath, string legacyExchangeDN, ExchangeServerRoleTypeEnum role, string networkAddress, bool isLocalMachine, ExchangeServerResourceDirectory<ExchangeServerSMTPInstance> smtpDirectory, ExchangeServerResourceDirectory<ExchangeServerEWSInstance> ewsRegistrations, ExchangeServerResourceDirectory<ExchangeServerPowerShellInstance> powerShellRegistrations)
            : base(name, directoryPath, legacyExchangeDN, role, networkAddress, isLocalMachine, smtpDirectory, ewsRegistrations, powerShellRegistrations)
        { }

        #endregion
        #region Internal instance properties

        /// <summary>
        /// Gets the actual version of this instance of ExchangeServerInstance
        /// </summary>
        internal override ExchangeServerVersionEnum ExchangeVersion { get { return ExchangeServerVersionEnum.Exchange2016; } }

        #endregion

        #region Abstract methods implementation

        /// <summary>
        /// Expects an Exchange2016EWSInteraction, matching GetEWS2016Interaction.
        /// </summary>
        protected override IMailboxFolder GetInboxFolder(IMailboxInteraction interaction)
        {
            return (interaction as Exchange2016EWSInteraction).GetFolder(MailboxFolderTypeEnum.Inbox);
        }

        #endregion

        #region Internal class methods

        internal static IMailboxInteraction GetEWS2016Interaction(SystemUserAccount account, IExchangeUser user, ExchangeServerEWSInstance ewsUrl)
        {
            return new Exchange2016EWSInteraction(account, user, ewsUrl.Url);
        }

        #endregion
    }

    #endregion

    #region ExchanceServerInstance 2019

    /// <summary>
    /// Sealed as the last version in this chain; it differs from 2016 only in the version and the
    /// EWS session type.
    /// </summary>
    internal sealed class ExchangeServer2019Instance : ExchangeServer2016Instance
    {
        #region Construction & destruction

        internal ExchangeServer2019Instance(string name, string directoryPath, string legacyExchangeDN, ExchangeServerRoleTypeEnum role, string networkAddress, bool isLocalMachine, ExchangeServerResourceDirectory<ExchangeServerSMTPInstance> smtpDirectory, ExchangeServerResourceDirectory<ExchangeServerEWSInstance> ewsRegistrations, ExchangeServerResourceDirectory<ExchangeServerPowerShellInstance> powerShellRegistrations)
            : base(name, directoryPath, legacyExchangeDN, role, networkAddress, isLocalMachine, smtpDirectory, ewsRegistrations, powerShellRegistrations)
        { }

        #endregion
        #region Internal instance properties

        /// <summary>
        /// Gets the actual version of this instance of ExchangeServerInstance
        /// </summary>
        internal override ExchangeServerVersionEnum ExchangeVersion { get { return ExchangeServerVersionEnum.Exchange2019; } }

        #endregion

        #region Abstract methods implementation

        protected override IMailboxFolder GetInboxFolder(IMailboxInteraction interaction)
        {
            // Expects an Exchange2019EWSInteraction, matching GetEWS2019Interaction.
            return (interaction as Exchange2019EWSInteraction).GetFolder(MailboxFolderTypeEnum.Inbox);
        }

        #endregion

        #region Internal class methods

        internal static IMailboxInteraction GetEWS2019Interaction(SystemUserAccount account, IExchangeUser user, ExchangeServerEWSInstance ewsUrl)
        {
            return new Exchange2019EWSInteraction(account, user, ewsUrl.Url);
        }

        #endregion
    }

    #endregion
    }
