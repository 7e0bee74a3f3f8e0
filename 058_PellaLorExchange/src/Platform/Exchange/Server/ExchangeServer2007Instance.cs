using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.UserDirectory.LDAP;
using PellaLor.Exchange.Platform.Exchange.Server.Operations;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2007;
using PellaLor.Exchange.Platform.Exchange.Transport;
using PellaLor.Exchange.Security;
using PellaLor.Exchange.UserDirectory;

namespace PellaLor.Exchange.Platform.Exchange.Server
{
    /// <summary>
    /// Implements <see cref="ExchangeServerInstance">base class</see> used to represent an Exchange 2007 Server, the
    /// first version that PellaLor reaches through its transport agents (registered by the Exchange Management Shell of
    /// this machine, through the transport registration provider) and whose mailboxes it reaches through Exchange Web
    /// Services. The later versions derive from it.
    /// </summary>
    internal class ExchangeServer2007Instance : ExchangeServerInstance
    {
        #region Constants

        /// <summary>
        /// The name the transport agents are registered under; the provider appends the agent's kind ("PellaLorRouting").
        /// </summary>
        internal const string ROUTINGAGENT_NAME = "PellaLor";

        #endregion

        #region Public instance properties

        /// <summary>
        /// The Exchange Web Services sites of the organization, each with the server that registered it.
        /// </summary>
        internal readonly ExchangeServerResourceDirectory<ExchangeServerEWSInstance> EWSRegistrations;

        #endregion

        #region Private members

        private SMTPSendMailTypeEnum _lastSuccessfullSendMailType;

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
        /// <param name="isLocalMachine">Indicates if the Exchange Server is local on the PellaLor Administration Service's machine or not</param>
        /// <param name="smtpDirectory">Directory of the SMTP registrations in the Exchange Server</param>
        /// <param name="ewsRegistrations">The list of Exchange Web Service URLs of the organization</param>
        internal ExchangeServer2007Instance(string name, string directoryPath, string legacyExchangeDN, ExchangeServerRoleTypeEnum role, string networkAddress, bool isLocalMachine, ExchangeServerResourceDirectory<ExchangeServerSMTPInstance> smtpDirectory, ExchangeServerResourceDirectory<ExchangeServerEWSInstance> ewsRegistrations)
            : base(name, directoryPath, legacyExchangeDN, role, networkAddress, isLocalMachine, smtpDirectory)
        {
            EWSRegistrations = ewsRegistrations;
        }

        #endregion

        #region Internal instance properties

        internal override bool SupportEWS
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the supported mail traffic directions intercepted by PellaLor for this version of Exchange Server
        /// </summary>
        internal override MailDirectionEnum[] SupportedMailDirections { get { return new MailDirectionEnum[] { MailDirectionEnum.Inbound }; } }

        /// <summary>
        /// Gets the actual version of this instance of ExchangeServerInstance
        /// </summary>
        internal override ExchangeServerVersionEnum ExchangeVersion { get { return ExchangeServerVersionEnum.Exchange2007; } }

        /// <summary>
        /// The mailboxes are reached as the user, through the service account's impersonation right.
        /// </summary>
        internal override bool IntegrationRequiresImpersonation
        {
            get { return true; }
        }

        /// <summary>
        /// Whether the transport agents see a mail once it is categorized (OnCategorizedMessage).
        /// </summary>
        internal virtual bool SupportsOnCategorizedMessage
        {
            get { return false; }
        }

        /// <summary>
        /// The transport agents are registered on every server of this version.
        /// </summary>
        internal override bool CanIntegrate
        {
            get { return true; }
        }

        /// <summary>
        /// The store event registrations of Exchange 2000/2003 do not exist here.
        /// </summary>
        internal override List<string> GhostRegistrations
        {
            get { return new List<string>(0); }
        }

        /// <summary>
        /// The service waits for the transport service of the server.
        /// </summary>
        internal override string[] ServiceDependencies
        {
            get { return new[] { "MSExchangeTransport" }; }
        }

        #endregion

        #region Internal instance methods

        internal override void RemoveGhostRegistrations(string ghostRegistrationPath)
        {
        }

        /// <summary>
        /// Makes sure this instance has a web service site to reach its mailboxes through: when none of the organization's
        /// sites is this server's, the site of DefaultEWSWebsitePath on its network address is added.
        /// </summary>
        internal void EnsureEWSWebsiteConfiguration()
        {
            if (GetEWSRegistration() == null && !string.IsNullOrEmpty(NetworkAddress))
            {
                string path = DefaultEWSWebsitePath;
                string virtualDirectory = path.Substring(path.LastIndexOf('/') + 1);
                string url = string.Format("https://{0}/{1}/Exchange.asmx", NetworkAddress, virtualDirectory);
                EWSRegistrations.AddRegistration(new ExchangeServerEWSInstance(ExchangeVersion, url, this));
                if (ActivityLog.Enabled)
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Warning, "No Exchange Web Services registration found for " + Name + " ; created backup registration " + url);
                EWSRegistrations.Sort();
            }
        }

        /// <summary>
        /// Tests if the provided credentials can connect to this instance's Exchange Server through the Exchange Management
        /// Shell of this machine
        /// </summary>
        internal override bool TestPowershellConnection(string username, SecureString password, string domain, ref int powershellAuthenticationType)
        {
            TransportRegistrationProviderStub provider = new TransportRegistrationProviderStub();
            if (provider.Initialize())
            {
                provider.SetPowershellCredentials(null, domain + "\\" + username, password, powershellAuthenticationType);
                if (provider.TestPowershellConnection(this.ExchangeVersion))
                {
                    powershellAuthenticationType = provider.PowerShellAuthenticationType;
                    return true;
                }
                Exception providerException = provider.Exception;
                if (providerException != null)
                    throw providerException;
            }
            return false;
        }

        /// <summary>
        /// Adds PellaLor integration (the transport agents) to this instance's Exchange Server
        /// </summary>
        internal override bool AddIntegration()
        {
            TransportRegistrationProviderStub provider = CreateProvider();
            bool result = provider != null && provider.RegisterRoutingAgent(ROUTINGAGENT_NAME, typeof(TransportRegistrationServiceHandler), this.ExchangeVersion);
            if (provider != null && !result && provider.Exception != null)
                throw provider.Exception;
            this.IsIntegrated = result;
            return result;
        }

        /// <summary>
        /// Removes PellaLor integration from this instance's Exchange Server
        /// </summary>
        internal override bool RemoveIntegration()
        {
            TransportRegistrationProviderStub provider = CreateProvider();
            bool result = provider != null && provider.UnRegisterRoutingAgent(ROUTINGAGENT_NAME, typeof(TransportRegistrationServiceHandler), this.ExchangeVersion);
            if (provider != null && !result && provider.Exception != null)
                throw provider.Exception;
            this.IsIntegrated = false;
            return result;
        }

        /// <summary>
        /// Checks the integration status of the Exchange Server this instance represents
        /// </summary>
        internal override bool CheckIntegrationStatus()
        {
            TransportRegistrationProviderStub provider = CreateProvider();
            bool result = provider != null && provider.CheckIntegrationStatus(ROUTINGAGENT_NAME, this.ExchangeVersion) == TransportRegistrationIntegrationStatusEnum.IntegratedSuccessfully;
            if (provider != null && !result && provider.Exception != null)
                throw provider.Exception;
            return result;
        }

        /// <summary>
        /// Gives the system account the owner rights on a public folder.
        /// </summary>
        internal virtual bool AddPublicFolderOwnerRights(string publicFolderPath)
        {
            TransportRegistrationProviderStub provider = CreateProvider();
            SystemUserAccount account = this.SystemUserAccount;
            return provider != null && provider.AddPublicFolderOwnerRights(publicFolderPath, this.Name, account.GetDomainNameFromType(account.PowerShellDomainNameType) + "\\" + account.Username, this.ExchangeVersion);
        }

        /// <summary>
        /// Sets the service account up: its rights in the directory, then its right to impersonate the mailboxes.
        /// </summary>
        internal override bool ConfigureSystemUserAccount(string username, SecureString password, string domain, int powerShellAuthenticationType, ActiveDirectoryContextInformation contextInfo, bool isCalledByInstaller)
        {
            return ConfigureSystemUserAccountCallback(username, password, domain, contextInfo) &&
                   AddImpersonationRights(username, password, domain, powerShellAuthenticationType);
        }

        /// <summary>
        /// Adds the service account to the group of the organization's Exchange administrators. Failing to do so throws.
        /// </summary>
        protected virtual bool ConfigureSystemUserAccountCallback(string username, SecureString password, string domain, ActiveDirectoryContextInformation contextInfo)
        {
            bool result = (ActiveDirectoryHelper.AddUserToGroup(username, "Exchange Organization Administrators", contextInfo) == ActiveDirectoryHelper.UserAccountErrorEnum.NoError);
            if (!result)
                throw new ExchangeInstanceException("Failed to add user (username=\"" + username + "\", domain=\"" + domain + "\") to Active Directory group \"Exchange Organization Administrators\"");
            return result;
        }

        /// <summary>
        /// Gives the account the right to impersonate the mailboxes through the Exchange Management Shell of this machine.
        /// Every failure throws.
        /// </summary>
        protected virtual bool AddImpersonationRights(string username, SecureString password, string domain, int powershellAuthenticationType)
        {
            TransportRegistrationProviderStub provider = new TransportRegistrationProviderStub();
            if (!provider.Initialize())
                throw new ExchangeInstanceException("Failed to initialize Transport Registration Provider");
            provider.SetPowershellCredentials(null, domain + "\\" + username, password, powershellAuthenticationType);
            if (!provider.AddImpersonationRights(this.ExchangeVersion, domain + "\\" + username))
                throw new ExchangeInstanceException("Failed to add impersonation rights for \"" + domain + "\\" + username + "\"", provider.Exception);
            return true;
        }

        /// <summary>
        /// Opens the user's mailbox through the web service site of this server (else of the organization), with the
        /// proxies of this server's version.
        /// </summary>
        internal override IMailboxInteraction GetMailboxInteraction(IExchangeUser user)
        {
            ExchangeServerEWSInstance registration = GetEWSRegistration() ?? EWSRegistrations.GetRegistration();
            if (registration == null)
            {
                if (ExceptionLog.Enabled) ExceptionLog.Publish("Failed to acquire Exchange Web Services registration for " + Name, ExceptionLevelEnum.Error);
                return null;
            }

            SystemUserAccount account = this.SystemUserAccount;
            switch (ExchangeVersion)
            {
                case ExchangeServerVersionEnum.Exchange2007:
                    return new Exchange2007EWSInteraction(account, user, registration.Url);
                case ExchangeServerVersionEnum.Exchange2010:
                    return ExchangeServer2010Instance.GetEWS2010Interaction(account, user, registration);
                case ExchangeServerVersionEnum.Exchange2013:
                    return ExchangeServer2013Instance.GetEWS2013Interaction(account, user, registration);
                case ExchangeServerVersionEnum.Exchange2016:
                    return ExchangeServer2016Instance.GetEWS2016Interaction(account, user, registration);
                default:
                    return ExchangeServer2019Instance.GetEWS2019Interaction(account, user, registration);
            }
        }

        /// <summary>
        /// Sends a mail through this server's SMTP service (else the one of this machine), trying the ways of sending in
        /// turn from the last one that worked, and at last by placing it in the recipients' mailboxes.
        /// </summary>
        public override bool SendEmail(IPluginMail mail, string fromAddress, string[] recipientAddresses)
        {
            ExchangeServerSMTPInstance sendingServer = SMTPDirectory.GetRegistration() ?? new ExchangeServerSMTPInstance("localhost", 25, true);

            SMTPSendMailTypeEnum[] sendTypes = new SMTPSendMailTypeEnum[]
                {
                    SMTPSendMailTypeEnum.Normal,
                    SMTPSendMailTypeEnum.NormalUseExplicitTLS,
                    SMTPSendMailTypeEnum.NormalUseExplicitTLS_UseDefaultTLSPort,
                    SMTPSendMailTypeEnum.NormalUseExplicitTLS_UseDefaultSSLPort,
                    SMTPSendMailTypeEnum.NormalDoNotUseExplicitTLS,
                    SMTPSendMailTypeEnum.NormalUseImplicitTLS,
                    SMTPSendMailTypeEnum.NormalUseImplicitTLS_UseDefaultTLSPort,
                    SMTPSendMailTypeEnum.NormalUseImplicitTLS_UseDefaultSSLPort,
                    SMTPSendMailTypeEnum.NormalDoNotUseImplicitTLS,
                    SMTPSendMailTypeEnum.NormalWithoutSendUsingAccount,
                    SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountUseExplicitTLS,
                    SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountUseExplicitTLS_UseDefaultTLSPort,
                    SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountUseExplicitTLS_UseDefaultSSLPort,
                    SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountDoNotUseExplicitTLS,
                    SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountUseImplicitTLS,
                    SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountUseImplicitTLS_UseDefaultTLSPort,
                    SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountUseImplicitTLS_UseDefaultSSLPort,
                    SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountDoNotUseImplicitTLS,
                    // (the ways of sending to the server's SMTP service at its own port, as Exchange 2000/2003's)
                    SMTPSendMailTypeEnum.NormalWithLocalSMTP,
                    SMTPSendMailTypeEnum.NormalWithLocalSMTPUseExplicitTLS,
                    SMTPSendMailTypeEnum.NormalWithLocalSMTPUseExplicitTLS_UseDefaultTLSPort,
                    SMTPSendMailTypeEnum.NormalWithLocalSMTPUseExplicitTLS_UseDefaultSSLPort,
                    SMTPSendMailTypeEnum.NormalWithLocalSMTPDoNotUseExplicitTLS,
                    SMTPSendMailTypeEnum.NormalWithLocalSMTPUseImplicitTLS,
                    SMTPSendMailTypeEnum.NormalWithLocalSMTPUseImplicitTLS_UseDefaultTLSPort,
                    SMTPSendMailTypeEnum.NormalWithLocalSMTPUseImplicitTLS_UseDefaultSSLPort,
                    SMTPSendMailTypeEnum.NormalWithLocalSMTPDoNotUseImplicitTLS,
                    SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountWithLocalSMTP,
                    SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountWithLocalSMTPUseExplicitTLS,
                    SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountWithLocalSMTPUseExplicitTLS_UseDefaultTLSPort,
                    SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountWithLocalSMTPUseExplicitTLS_UseDefaultSSLPort,
                    SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountWithLocalSMTPDoNotUseExplicitTLS,
                    SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountWithLocalSMTPUseImplicitTLS,
                    SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountWithLocalSMTPUseImplicitTLS_UseDefaultTLSPort,
                    SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountWithLocalSMTPUseImplicitTLS_UseDefaultSSLPort,
                    SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountWithLocalSMTPDoNotUseImplicitTLS,
                    SMTPSendMailTypeEnum.UseMXLookup,
                    SMTPSendMailTypeEnum.UseMXLookupUseExplicitTLS,
                    SMTPSendMailTypeEnum.UseMXLookupUseExplicitTLS_UseDefaultTLSPort,
                    SMTPSendMailTypeEnum.UseMXLookupUseExplicitTLS_UseDefaultSSLPort,
                    SMTPSendMailTypeEnum.UseMXLookupDoNotUseExplicitTLS,
                    SMTPSendMailTypeEnum.UseMXLookupUseImplicitTLS,
                    SMTPSendMailTypeEnum.UseMXLookupUseImplicitTLS_UseDefaultTLSPort,
                    SMTPSendMailTypeEnum.UseMXLookupUseImplicitTLS_UseDefaultSSLPort,
                    SMTPSendMailTypeEnum.UseMXLookupDoNotUseImplicitTLS,
                    SMTPSendMailTypeEnum.PlaceDirectlyInMailbox
                };

            // put the last sent type to the beginning of the array for quick send
            sendTypes = SortSendMailTypes(sendTypes, _lastSuccessfullSendMailType);

            foreach (SMTPSendMailTypeEnum sendType in sendTypes)
            {
                if (SendEmail(mail, fromAddress, ref recipientAddresses, sendingServer, sendType))
                {
                    _lastSuccessfullSendMailType = sendType;
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Internal class methods

        /// <summary>
        /// Checks the organization's web service sites once the servers are found: with a validated service account, a site
        /// that does not answer is dropped while another one answers, so that the mailboxes are reached through one that
        /// works.
        /// </summary>
        /// <param name="ewsRegistrations">The sites of the organization</param>
        /// <param name="exchangeServerInstance">The server the check is made for (the local one, else the newest)</param>
        /// <param name="localInstance">The server of this machine, if any</param>
        /// <param name="validatedSystemAccount">Whether the service account was validated</param>
        internal static void CheckEWSWebsites(ExchangeServerResourceDirectory<ExchangeServerEWSInstance> ewsRegistrations, ExchangeServerInstance exchangeServerInstance, ExchangeServerInstance localInstance, bool validatedSystemAccount)
        {
            if (!validatedSystemAccount || exchangeServerInstance == null || ewsRegistrations.Count < 2)
            {
                return;
            }

            List<ExchangeServerEWSInstance> failed = new List<ExchangeServerEWSInstance>();
            for (int i = 0, count = ewsRegistrations.Count; i != count; i++)
            {
                ExchangeServerEWSInstance registration = ewsRegistrations[i];
                if (!Answers(registration.Url))
                {
                    failed.Add(registration);
                }
            }

            if (failed.Count != ewsRegistrations.Count)
            {
                foreach (ExchangeServerEWSInstance registration in failed)
                {
                    ewsRegistrations.RemoveRegistration(registration);
                    if (ActivityLog.Enabled)
                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Warning, "Exchange Web Services registration " + registration.Url + " does not answer ; removed");
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The site of this server, or null.
        /// </summary>
        private ExchangeServerEWSInstance GetEWSRegistration()
        {
            ExchangeServerResourceDirectory<ExchangeServerEWSInstance> registrations = EWSRegistrations;
            for (int i = 0, count = registrations.Count; i != count; i++)
            {
                ExchangeServerEWSInstance registration = registrations[i];
                if (registration.ServerInstance == this)
                {
                    return registration;
                }
            }
            return null;
        }

        /// <summary>
        /// The transport registration provider with the service account's credentials for the Exchange Management Shell of
        /// this machine, or null when it cannot be initialized; without a service account it throws.
        /// </summary>
        private TransportRegistrationProviderStub CreateProvider()
        {
            TransportRegistrationProviderStub provider = new TransportRegistrationProviderStub();
            if (!provider.Initialize())
            {
                return null;
            }
            SystemUserAccount account = this.SystemUserAccount;
            if (account == null)
                throw new Exception("Failed to acquire system account details");
            provider.SetPowershellCredentials(null, account.GetDomainNameFromType(account.PowerShellDomainNameType) + "\\" + account.Username, account.Password, account.PowerShellAuthenticationType);
            return provider;
        }

        /// <summary>
        /// Whether the endpoint answers HTTP at all (an error status counts as an answer; no connection does not).
        /// </summary>
        private static bool Answers(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = 10000;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException ex)
            {
                return ex.Response != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Abstract methods implementation

        protected override IMailboxFolder GetInboxFolder(IMailboxInteraction interaction)
        {
            return (interaction as Exchange2007EWSInteraction).GetFolder(MailboxFolderTypeEnum.Inbox);
        }

        #endregion
    }
}
