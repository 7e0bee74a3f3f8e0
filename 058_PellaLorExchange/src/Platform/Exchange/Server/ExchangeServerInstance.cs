/*
 * Models one Exchange server and sends mail on its behalf through several delivery strategies. The
 * base class keeps the server's identity fields and caches whether this product is integrated with
 * it. Subclasses supply version-specific behaviour through the abstract members. For sending, a
 * subclass picks a SMTPSendMailTypeEnum value and calls the protected SendEmail, which maps it to
 * an overload of the private SendEmailImpl struct. Those overloads fill in defaults (security
 * type, port 25, the current system account, the directory's SMTP registration) and end in one
 * method that opens an SMTP client, or they deliver through DNS MX lookup or by writing straight
 * into recipients' inboxes. MX and inbox delivery narrow the caller's recipient list to the
 * addresses that failed, so a later strategy only retries those.
 */
using System;
using System.Collections.Generic;
using System.Security;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Resources;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.UserDirectory.LDAP;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Exchange.Platform.Exchange.Server.Operations;
using PellaLor.Exchange.Security;
using PellaLor.Exchange.UserDirectory;


#region Namespace Platform.Exchange.Server

namespace PellaLor.Exchange.Platform.Exchange.Server
{
    // inside the namespace, so that Net and Diagnostics name PellaLor.Common's before the namespaces PellaLor.Exchange.Net and .Diagnostics
    using Net = PellaLor.Common.Net;
    using Diagnostics = PellaLor.Common.Diagnostics;

    /// <summary>
    /// Derived classes must chain to the protected constructor, because the parameterless one is
    /// private.
    /// </summary>
    internal abstract class ExchangeServerInstance
    {
        internal readonly string Name;
        internal readonly string DistinguishedName;
        internal readonly ExchangeServerRoleTypeEnum Role;
        internal readonly bool IsLocalMachine;
        /// <summary>
        /// Compared case-insensitively with a user's ExchangeHomeServerName in IsMailboxOwner.
        /// </summary>
        internal readonly string LegacyExchangeDN;
        internal readonly string NetworkAddress;
        /// <summary>
        /// Set only when IsLocalMachine is true; for a remote server it stays null.
        /// </summary>
        internal readonly string InstallationDirectory;
        /// <summary>
        /// Read by ToString for one line per SMTP instance. When no instance is passed in, the
        /// Normal send path uses GetRegistration on it to get an address.
        /// </summary>
        internal readonly ExchangeServerResourceDirectory<ExchangeServerSMTPInstance> SMTPDirectory;

        /// <summary>
        /// Cache behind IsIntegrated. Unknown means CheckIntegrationStatus has not been run yet.
        /// </summary>
        private TriState _integrationStatus = TriState.Unknown;
        private readonly SystemUserAccountProvider _systemUserAccountProvider;

        private ExchangeServerInstance()
        {
        }

        protected ExchangeServerInstance(string name, string distinguishedName, string legacyExchangeDN, ExchangeServerRoleTypeEnum role, string networkAddress, bool isLocalMachine, ExchangeServerResourceDirectory<ExchangeServerSMTPInstance> smtpDirectory)
        {
            Name = name;
            DistinguishedName = distinguishedName;
            LegacyExchangeDN = legacyExchangeDN;
            Role = role;
            IsLocalMachine = isLocalMachine;
            NetworkAddress = networkAddress;
            SMTPDirectory = smtpDirectory;
            // Unknown means the first read of IsIntegrated asks the subclass for the real status.
            _integrationStatus = TriState.Unknown;
            // The provider is stored, not the account, so the SystemUserAccount property always
            // reads whichever account is current at send time.
            _systemUserAccountProvider = ObjectContainer.ResolveSingleton<SystemUserAccountProvider>(true);

            if (IsLocalMachine)
            {
                // A readonly field can be filled through an out argument only inside a
                // constructor, which is why the lookup happens here.
                new SimpleServerDirectory().GetExchangeServerInstallationDirectoryUsingSimpleCheck(out InstallationDirectory);
            }
        }

        /// <summary>
        /// Read fresh on every access. The send overloads that take no account use this value, so a
        /// change to the current account applies to later sends.
        /// </summary>
        protected SystemUserAccount SystemUserAccount { get { return _systemUserAccountProvider.Current; } }
        internal abstract ExchangeServerVersionEnum ExchangeVersion { get; }
        /// <summary>
        /// When the user has a home server name, ownership is a case-insensitive match against
        /// LegacyExchangeDN. A public-folder user with no home server name counts as owned by every
        /// instance. Any other user with no home server name is owned by none.
        /// </summary>
        internal bool IsMailboxOwner(IExchangeUser user)
        {
            if (!string.IsNullOrEmpty(user.ExchangeHomeServerName))
            {
                return Functions.StringCompareIgnoreCase(user.ExchangeHomeServerName, LegacyExchangeDN);
            }
            else if (user.UserType == UserTypeEnum.PublicFolder)// Public folder
            {
                return true;
            }
            return false;
        }

        internal abstract bool SupportEWS { get; }

        #region Property - DefaultEWSWebsitePath

        /// <summary>
        /// IIS site/application path of the EWS virtual directory. Subclasses can override it for
        /// servers that use a different location.
        /// </summary>
        internal virtual string DefaultEWSWebsitePath { get { return "Default Web Site/EWS"; } }
        #endregion

        /// <summary>
        /// Builds a tab-indented, multi-line dump for logging. Reading ExchangeVersion and
        /// SupportsInstallationLifetimeIntegration runs the subclass's overrides.
        /// </summary>
        public override string ToString()
        {
            string returnValue =
                "\tName :: " + Name + System.Environment.NewLine +
                "\tDirectoryPath :: " + DistinguishedName + System.Environment.NewLine +
                "\tLegacyExchangeDN :: " + LegacyExchangeDN + System.Environment.NewLine +
                "\tIsLocalMachine :: " + IsLocalMachine + System.Environment.NewLine +
                "\tRole :: " + Role + System.Environment.NewLine +
                "\tExchangeVersion :: " + ExchangeVersion + System.Environment.NewLine +
                "\tNetworkAddress :: " + NetworkAddress + System.Environment.NewLine +
                "\tSupportLifetimeIntegration :: " + SupportsInstallationLifetimeIntegration;

            ExchangeServerResourceDirectory<ExchangeServerSMTPInstance> resourceDirectory = SMTPDirectory;

            int length = resourceDirectory.Count;

            // An empty SMTP directory produces one "SMTP :: Failed" line instead of no SMTP lines.
            if (length > 0)
            {
                for (int i = 0; i != length; i++)
                {
                    ExchangeServerSMTPInstance instance = resourceDirectory[i];

                    returnValue += System.Environment.NewLine + "\tSMTP :: " + instance.Address + ":" + instance.Port + " ; isLocal=" + instance.IsLocal;
                }
            }
            else
            {
                returnValue += System.Environment.NewLine + "\tSMTP :: Failed" ;
            }

            return returnValue;
        }

        internal abstract MailDirectionEnum[] SupportedMailDirections { get; }

        /// <summary>
        /// Protected so SendEmailImpl can call it on whichever instance hosts a recipient, which
        /// may not be this one.
        /// </summary>
        protected abstract IMailboxFolder GetInboxFolder(IMailboxInteraction interaction);

        /// <summary>
        /// Printed by ToString. Subclasses return false to opt out.
        /// </summary>
        internal virtual bool SupportsInstallationLifetimeIntegration { get { return true; } }

        internal abstract List<string> GhostRegistrations { get; }

        internal abstract void RemoveGhostRegistrations(string ghostRegistrationPath);

        /// <summary>
        /// Default implementations report success without doing anything. Subclasses override them
        /// when registration needs real work.
        /// </summary>
        internal virtual bool Register()
        {
            return true;
        }

        internal virtual bool Unregister()
        {
            return true;
        }

        internal abstract bool CanIntegrate { get; }

        internal abstract bool IntegrationRequiresImpersonation { get; }
        /// <summary>
        /// The first read calls CheckIntegrationStatus once and caches the answer as Yes or No.
        /// Later reads reuse the cache. The setter only overwrites the cache and does not call
        /// AddIntegration or RemoveIntegration, so the caller must keep it in step with what was
        /// actually done.
        /// </summary>
        internal bool IsIntegrated
        {
            get
            {
                if (_integrationStatus == TriState.Unknown)
                {
                    _integrationStatus = CheckIntegrationStatus() ? TriState.Yes : TriState.No;
                }

                return _integrationStatus == TriState.Yes;
            }
            set
            {
                _integrationStatus = value ? TriState.Yes : TriState.No;
            }
        }

        /// <summary>
        /// Because the last argument is passed by ref, an implementation can return an updated
        /// domain-name type to the caller.
        /// </summary>
        internal abstract bool TestPowershellConnection(string username, SecureString password, string domain, ref int powerShellDomainNameType);

        internal abstract bool AddIntegration();
        internal abstract bool RemoveIntegration();
        internal abstract bool CheckIntegrationStatus();

        internal abstract bool ConfigureSystemUserAccount(string username, SecureString password, string domain, int powerShellAuthenticationType, ActiveDirectoryContextInformation contextInfo, bool isCalledByInstaller);

        internal abstract string[] ServiceDependencies { get; }

        internal abstract IMailboxInteraction GetMailboxInteraction(IExchangeUser user);

        /// <summary>
        /// Public entry point for sending. Subclasses can build it from SortSendMailTypes and the
        /// protected SendEmail overload below.
        /// </summary>
        public abstract bool SendEmail(IPluginMail mail, string fromAddress, string[] recipientAddresses);

        /// <summary>
        /// Each value names one delivery attempt that the protected SendEmail understands. The
        /// values vary by account use, SMTP host, TLS mode and port. Only Normal has an explicit
        /// number, so inserting a member renumbers every member after it.
        /// </summary>
        protected enum SMTPSendMailTypeEnum
        {
            Normal = 0,
            NormalUseExplicitTLS,
            NormalUseExplicitTLS_UseDefaultTLSPort,
            NormalUseExplicitTLS_UseDefaultSSLPort,
            NormalDoNotUseExplicitTLS,

            NormalUseImplicitTLS,
            NormalUseImplicitTLS_UseDefaultTLSPort,
            NormalDoNotUseImplicitTLS,
            NormalUseImplicitTLS_UseDefaultSSLPort,

            NormalWithoutSendUsingAccount,
            NormalWithoutSendUsingAccountUseExplicitTLS,
            NormalWithoutSendUsingAccountUseExplicitTLS_UseDefaultTLSPort,
            NormalWithoutSendUsingAccountUseExplicitTLS_UseDefaultSSLPort,
            NormalWithoutSendUsingAccountDoNotUseExplicitTLS,

            NormalWithoutSendUsingAccountUseImplicitTLS,
            NormalWithoutSendUsingAccountUseImplicitTLS_UseDefaultTLSPort,
            NormalWithoutSendUsingAccountUseImplicitTLS_UseDefaultSSLPort,
            NormalWithoutSendUsingAccountDoNotUseImplicitTLS,

            NormalWithLocalSMTP,
            NormalWithLocalSMTPUseExplicitTLS,
            NormalWithLocalSMTPDoNotUseExplicitTLS,

            NormalWithLocalSMTPUseExplicitTLS_UseDefaultTLSPort,
            NormalWithLocalSMTPUseExplicitTLS_UseDefaultSSLPort,

            NormalWithLocalSMTPUseImplicitTLS,
            NormalWithLocalSMTPUseImplicitTLS_UseDefaultTLSPort,
            NormalWithLocalSMTPUseImplicitTLS_UseDefaultSSLPort,
            NormalWithLocalSMTPDoNotUseImplicitTLS,

            NormalWithoutSendUsingAccountWithLocalSMTP,
            NormalWithoutSendUsingAccountWithLocalSMTPUseExplicitTLS,
            NormalWithoutSendUsingAccountWithLocalSMTPUseExplicitTLS_UseDefaultTLSPort,
            NormalWithoutSendUsingAccountWithLocalSMTPUseExplicitTLS_UseDefaultSSLPort,
            NormalWithoutSendUsingAccountWithLocalSMTPDoNotUseExplicitTLS,

            NormalWithoutSendUsingAccountWithLocalSMTPUseImplicitTLS,
            NormalWithoutSendUsingAccountWithLocalSMTPUseImplicitTLS_UseDefaultTLSPort,
            NormalWithoutSendUsingAccountWithLocalSMTPUseImplicitTLS_UseDefaultSSLPort,
            NormalWithoutSendUsingAccountWithLocalSMTPDoNotUseImplicitTLS,

            UseMXLookup,
            UseMXLookupUseExplicitTLS,
            UseMXLookupUseExplicitTLS_UseDefaultTLSPort,
            UseMXLookupUseExplicitTLS_UseDefaultSSLPort,
            UseMXLookupDoNotUseExplicitTLS,

            UseMXLookupUseImplicitTLS,
            UseMXLookupUseImplicitTLS_UseDefaultTLSPort,
            UseMXLookupUseImplicitTLS_UseDefaultSSLPort,
            UseMXLookupDoNotUseImplicitTLS,

            PlaceDirectlyInMailbox,

            UsingPickUpDirectory,
        }

        /// <summary>
        /// Rotates the array left until the last successful method is at the front, keeping the
        /// cyclic order. Example: [A,B,C,D] with last C gives [B,C,D,A], then [C,D,A,B], and stops
        /// rotating because C is now first. If the value is absent, all j rotations run and the
        /// original order comes back in a new array. An empty array is returned unchanged. The
        /// caller's array is never written to.
        /// </summary>
        protected static SMTPSendMailTypeEnum[] SortSendMailTypes(SMTPSendMailTypeEnum[] sendTypeOrder, SMTPSendMailTypeEnum lastSuccessfullSendMailType)
        {
            for (int i = 0, j = sendTypeOrder.Length; i != j; i++)
            {
                // It always looks at index 0, because each rotation brings the next candidate to
                // the front.
                SMTPSendMailTypeEnum currentMethod = sendTypeOrder[0];

                if (currentMethod != lastSuccessfullSendMailType)
                {
                    SMTPSendMailTypeEnum[] newOrder = new SMTPSendMailTypeEnum[j];

                    // Each rotation copies into a fresh array, so the array passed in is left as
                    // it was.
                    Array.Copy(sendTypeOrder, 1, newOrder, 0, j - 1);
                    newOrder[j - 1] = currentMethod;

                    sendTypeOrder = newOrder;
                }
            }

            return sendTypeOrder;
        }

        /// <summary>
        /// False when there is no instance. Because the callers use &amp;&amp;, this also stops
        /// them from reading smtpInstance.Address on null. It is also false when the instance
        /// already listens on the default port, so that variant is skipped.
        /// </summary>
        private static bool ShouldAttemptSecureSend(ExchangeServerSMTPInstance smtpInstance, int defaultPort)
        {
            return (smtpInstance != null && smtpInstance.Port != defaultPort);
        }

        /// <summary>
        /// Runs exactly one delivery attempt of the given kind and reports whether it succeeded.
        /// For MX and direct-inbox kinds, a failure replaces recipientAddresses with the addresses
        /// not delivered. A TLS variant whose Configuration switch is not Yes returns false without
        /// trying and without touching the list.
        /// </summary>
        protected bool SendEmail(IPluginMail mail, string fromAddress, ref string[] recipientAddresses, ExchangeServerSMTPInstance smtpInstance, SMTPSendMailTypeEnum sendType)
        {
            // The struct holds only a reference back to this instance, so creating one per call is
            // cheap.
            SendEmailImpl stripped = new SendEmailImpl(this);

            string[] missingSendEmailAddresses;

            switch (sendType)
            {
                #region Normal

                // The directory's SMTP registration address on port 25 with explicit TLS, signed
                // in as the current system account.
                case SMTPSendMailTypeEnum.Normal:
                    return stripped.SendEmail(mail, fromAddress, recipientAddresses);

                case SMTPSendMailTypeEnum.NormalUseExplicitTLS:
                    // The && short-circuits, so nothing is sent unless explicit TLS is switched on
                    // in Configuration.
                    return Configuration.UseExplicitTLS == Configuration.UseExplicitTLSEnum.Yes && stripped.SendEmail(mail, fromAddress, recipientAddresses, Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit);

                case SMTPSendMailTypeEnum.NormalUseExplicitTLS_UseDefaultTLSPort:
                    // Sends to the supplied instance's host, but on Configuration's default TLS
                    // port instead of the instance's own port.
                    return Configuration.UseExplicitTLS == Configuration.UseExplicitTLSEnum.Yes &&
                        ShouldAttemptSecureSend(smtpInstance, Configuration.DefaultTlsSocketPort) &&
                        stripped.SendEmail(mail, fromAddress, recipientAddresses, smtpInstance.Address, Configuration.DefaultTlsSocketPort, Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit);

                case SMTPSendMailTypeEnum.NormalUseExplicitTLS_UseDefaultSSLPort:
                    return Configuration.UseExplicitTLS == Configuration.UseExplicitTLSEnum.Yes &&
                        ShouldAttemptSecureSend(smtpInstance, Configuration.DefaultSslSocketPort) &&
                        stripped.SendEmail(mail, fromAddress, recipientAddresses, smtpInstance.Address, Configuration.DefaultSslSocketPort, Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit);

                case SMTPSendMailTypeEnum.NormalDoNotUseExplicitTLS:
                    // Same host and port as Normal, but with SSLSecurityTypeEnum.None, so no TLS
                    // is requested.
                    return stripped.SendEmail(mail, fromAddress, recipientAddresses, Net.Sockets.SSL.SSLSecurityTypeEnum.None);

                case SMTPSendMailTypeEnum.NormalUseImplicitTLS:
                    return Configuration.UseImplicitTLS == Configuration.UseImplicitTLSEnum.Yes && stripped.SendEmail(mail, fromAddress, recipientAddresses, Net.Sockets.SSL.SSLSecurityTypeEnum.Implicit);

                case SMTPSendMailTypeEnum.NormalUseImplicitTLS_UseDefaultTLSPort:
                    return Configuration.UseImplicitTLS == Configuration.UseImplicitTLSEnum.Yes &&
                        ShouldAttemptSecureSend(smtpInstance, Configuration.DefaultTlsSocketPort) &&
                        stripped.SendEmail(mail, fromAddress, recipientAddresses, smtpInstance.Address, Configuration.DefaultTlsSocketPort, Net.Sockets.SSL.SSLSecurityTypeEnum.Implicit);

                case SMTPSendMailTypeEnum.NormalUseImplicitTLS_UseDefaultSSLPort:
                    return Configuration.UseImplicitTLS == Configuration.UseImplicitTLSEnum.Yes &&
                        ShouldAttemptSecureSend(smtpInstance, Configuration.DefaultSslSocketPort) &&
                        stripped.SendEmail(mail, fromAddress, recipientAddresses, smtpInstance.Address, Configuration.DefaultSslSocketPort, Net.Sockets.SSL.SSLSecurityTypeEnum.Implicit);

                #endregion

                #region NormalWithoutSendUsingAccount

                case SMTPSendMailTypeEnum.NormalWithoutSendUsingAccount:
                    // The cast chooses the overload that takes an account, so the send happens
                    // with no credentials.
                    return stripped.SendEmail(mail, fromAddress, recipientAddresses, (SystemUserAccount)null);

                case SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountUseExplicitTLS:
                    return Configuration.UseExplicitTLS == Configuration.UseExplicitTLSEnum.Yes &&
                        stripped.SendEmail(mail, fromAddress, recipientAddresses, (SystemUserAccount)null, Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit);

                case SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountUseExplicitTLS_UseDefaultTLSPort:
                    return Configuration.UseExplicitTLS == Configuration.UseExplicitTLSEnum.Yes &&
                        ShouldAttemptSecureSend(smtpInstance, Configuration.DefaultTlsSocketPort) &&
                        stripped.SendEmail(mail, fromAddress, recipientAddresses, null, smtpInstance.Address, Configuration.DefaultTlsSocketPort, Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit);

                case SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountUseExplicitTLS_UseDefaultSSLPort:
                    return Configuration.UseExplicitTLS == Configuration.UseExplicitTLSEnum.Yes &&
                        ShouldAttemptSecureSend(smtpInstance, Configuration.DefaultSslSocketPort) &&
                        stripped.SendEmail(mail, fromAddress, recipientAddresses, null, smtpInstance.Address, Configuration.DefaultSslSocketPort, Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit);

                case SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountDoNotUseExplicitTLS:
                    return stripped.SendEmail(mail, fromAddress, recipientAddresses, (SystemUserAccount)null, Net.Sockets.SSL.SSLSecurityTypeEnum.None);

                case SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountUseImplicitTLS:
                    return Configuration.UseImplicitTLS == Configuration.UseImplicitTLSEnum.Yes && stripped.SendEmail(mail, fromAddress, recipientAddresses, (SystemUserAccount)null, Net.Sockets.SSL.SSLSecurityTypeEnum.Implicit);

                case SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountUseImplicitTLS_UseDefaultTLSPort:
                    return Configuration.UseImplicitTLS == Configuration.UseImplicitTLSEnum.Yes &&
                        ShouldAttemptSecureSend(smtpInstance, Configuration.DefaultTlsSocketPort) &&
                        stripped.SendEmail(mail, fromAddress, recipientAddresses, null, smtpInstance.Address, Configuration.DefaultTlsSocketPort, Net.Sockets.SSL.SSLSecurityTypeEnum.Implicit);

                case SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountUseImplicitTLS_UseDefaultSSLPort:
                    return Configuration.UseImplicitTLS == Configuration.UseImplicitTLSEnum.Yes &&
                        ShouldAttemptSecureSend(smtpInstance, Configuration.DefaultSslSocketPort) &&
                        stripped.SendEmail(mail, fromAddress, recipientAddresses, null, smtpInstance.Address, Configuration.DefaultSslSocketPort, Net.Sockets.SSL.SSLSecurityTypeEnum.Implicit);

                #endregion

                #region NormalWithLocalSMTP

                case SMTPSendMailTypeEnum.NormalWithLocalSMTP:
                    // The supplied instance gives both address and port, and the current system
                    // account is used. A null instance is not screened out here the way
                    // ShouldAttemptSecureSend screens it in the default-port cases.
                    return stripped.SendEmail(mail, fromAddress, recipientAddresses, smtpInstance);

                case SMTPSendMailTypeEnum.NormalWithLocalSMTPUseExplicitTLS:
                    return Configuration.UseExplicitTLS == Configuration.UseExplicitTLSEnum.Yes && stripped.SendEmail(mail, fromAddress, recipientAddresses, smtpInstance, Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit);

                case SMTPSendMailTypeEnum.NormalWithLocalSMTPUseExplicitTLS_UseDefaultTLSPort:
                    return Configuration.UseExplicitTLS == Configuration.UseExplicitTLSEnum.Yes &&
                        ShouldAttemptSecureSend(smtpInstance, Configuration.DefaultTlsSocketPort) &&
                        stripped.SendEmail(mail, fromAddress, recipientAddresses, smtpInstance.Address, Configuration.DefaultTlsSocketPort, Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit);

                case SMTPSendMailTypeEnum.NormalWithLocalSMTPUseExplicitTLS_UseDefaultSSLPort:
                    return Configuration.UseExplicitTLS == Configuration.UseExplicitTLSEnum.Yes &&
                        ShouldAttemptSecureSend(smtpInstance, Configuration.DefaultSslSocketPort) &&
                        stripped.SendEmail(mail, fromAddress, recipientAddresses, smtpInstance.Address, Configuration.DefaultSslSocketPort, Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit);

                case SMTPSendMailTypeEnum.NormalWithLocalSMTPDoNotUseExplicitTLS:
                    return stripped.SendEmail(mail, fromAddress, recipientAddresses, smtpInstance, Net.Sockets.SSL.SSLSecurityTypeEnum.None);

                case SMTPSendMailTypeEnum.NormalWithLocalSMTPUseImplicitTLS:
                    return Configuration.UseImplicitTLS == Configuration.UseImplicitTLSEnum.Yes && stripped.SendEmail(mail, fromAddress, recipientAddresses, smtpInstance, Net.Sockets.SSL.SSLSecurityTypeEnum.Implicit);

                case SMTPSendMailTypeEnum.NormalWithLocalSMTPUseImplicitTLS_UseDefaultTLSPort:
                    return Configuration.UseImplicitTLS == Configuration.UseImplicitTLSEnum.Yes &&
                        ShouldAttemptSecureSend(smtpInstance, Configuration.DefaultTlsSocketPort) &&
                        stripped.SendEmail(mail, fromAddress, recipientAddresses, smtpInstance.Address, Configuration.DefaultTlsSocketPort, Net.Sockets.SSL.SSLSecurityTypeEnum.Implicit);

                case SMTPSendMailTypeEnum.NormalWithLocalSMTPUseImplicitTLS_UseDefaultSSLPort:
                    return Configuration.UseImplicitTLS == Configuration.UseImplicitTLSEnum.Yes &&
                        ShouldAttemptSecureSend(smtpInstance, Configuration.DefaultSslSocketPort) &&
                        stripped.SendEmail(mail, fromAddress, recipientAddresses, smtpInstance.Address, Configuration.DefaultSslSocketPort, Net.Sockets.SSL.SSLSecurityTypeEnum.Implicit);

                #endregion

                #region NormalWithoutSendUsingAccountWithLocalSMTP

                case SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountWithLocalSMTP:
                    // Supplied host and port with no credentials and explicit TLS.
                    return stripped.SendEmail(mail, fromAddress, recipientAddresses, (SystemUserAccount)null, smtpInstance);

                case SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountWithLocalSMTPUseExplicitTLS:
                    return Configuration.UseExplicitTLS == Configuration.UseExplicitTLSEnum.Yes &&
                        stripped.SendEmail(mail, fromAddress, recipientAddresses, null, smtpInstance, Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit);

                case SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountWithLocalSMTPUseExplicitTLS_UseDefaultTLSPort:
                    return Configuration.UseExplicitTLS == Configuration.UseExplicitTLSEnum.Yes &&
                        ShouldAttemptSecureSend(smtpInstance, Configuration.DefaultTlsSocketPort) &&
                        stripped.SendEmail(mail, fromAddress, recipientAddresses, null, smtpInstance.Address, Configuration.DefaultTlsSocketPort, Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit);

                case SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountWithLocalSMTPUseExplicitTLS_UseDefaultSSLPort:
                    return Configuration.UseExplicitTLS == Configuration.UseExplicitTLSEnum.Yes &&
                        ShouldAttemptSecureSend(smtpInstance, Configuration.DefaultSslSocketPort) &&
                        stripped.SendEmail(mail, fromAddress, recipientAddresses, null, smtpInstance.Address, Configuration.DefaultSslSocketPort, Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit);

                case SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountWithLocalSMTPDoNotUseExplicitTLS:
                    return stripped.SendEmail(mail, fromAddress, recipientAddresses, null, smtpInstance, Net.Sockets.SSL.SSLSecurityTypeEnum.None);

                case SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountWithLocalSMTPUseImplicitTLS:
                    return Configuration.UseImplicitTLS == Configuration.UseImplicitTLSEnum.Yes &&
                        stripped.SendEmail(mail, fromAddress, recipientAddresses, null, smtpInstance, Net.Sockets.SSL.SSLSecurityTypeEnum.Implicit);

                case SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountWithLocalSMTPUseImplicitTLS_UseDefaultTLSPort:
                    return Configuration.UseImplicitTLS == Configuration.UseImplicitTLSEnum.Yes &&
                        ShouldAttemptSecureSend(smtpInstance, Configuration.DefaultTlsSocketPort) &&
                        stripped.SendEmail(mail, fromAddress, recipientAddresses, null, smtpInstance.Address, Configuration.DefaultTlsSocketPort, Net.Sockets.SSL.SSLSecurityTypeEnum.Implicit);

                case SMTPSendMailTypeEnum.NormalWithoutSendUsingAccountWithLocalSMTPUseImplicitTLS_UseDefaultSSLPort:
                    return Configuration.UseImplicitTLS == Configuration.UseImplicitTLSEnum.Yes &&
                        ShouldAttemptSecureSend(smtpInstance, Configuration.DefaultSslSocketPort) &&
                        stripped.SendEmail(mail, fromAddress, recipientAddresses, null, smtpInstance.Address, Configuration.DefaultSslSocketPort, Net.Sockets.SSL.SSLSecurityTypeEnum.Implicit);

                #endregion

                #region UsingMXLookup

                // On failure, the caller's list shrinks to the recipients that no MX host
                // accepted.
                case SMTPSendMailTypeEnum.UseMXLookup:
                    if (stripped.SendUsingMXLookup(mail, fromAddress, recipientAddresses, out missingSendEmailAddresses)) return true;
                    recipientAddresses = missingSendEmailAddresses;
                    return false;

                case SMTPSendMailTypeEnum.UseMXLookupUseExplicitTLS:
                    if (Configuration.UseExplicitTLS == Configuration.UseExplicitTLSEnum.Yes)
                    {
                        if (stripped.SendUsingMXLookup(mail, fromAddress, recipientAddresses, out missingSendEmailAddresses, Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit)) return true;
                        recipientAddresses = missingSendEmailAddresses;
                    }
                    return false;

                case SMTPSendMailTypeEnum.UseMXLookupUseExplicitTLS_UseDefaultTLSPort:
                    // ShouldAttemptSecureSend checks the supplied instance's port, although the MX
                    // path sends to the hosts found through DNS on the default port.
                    if (Configuration.UseExplicitTLS == Configuration.UseExplicitTLSEnum.Yes && ShouldAttemptSecureSend(smtpInstance, Configuration.DefaultTlsSocketPort))
                    {
                        if (stripped.SendUsingMXLookup(mail, fromAddress, recipientAddresses, Configuration.DefaultTlsSocketPort, out missingSendEmailAddresses, Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit))
                            return true;
                        recipientAddresses = missingSendEmailAddresses;
                    }
                    return false;

                case SMTPSendMailTypeEnum.UseMXLookupUseExplicitTLS_UseDefaultSSLPort:
                    if (Configuration.UseExplicitTLS == Configuration.UseExplicitTLSEnum.Yes && ShouldAttemptSecureSend(smtpInstance, Configuration.DefaultSslSocketPort))
                    {
                        if (stripped.SendUsingMXLookup(mail, fromAddress, recipientAddresses, Configuration.DefaultSslSocketPort, out missingSendEmailAddresses, Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit))
                            return true;
                        recipientAddresses = missingSendEmailAddresses;
                    }
                    return false;

                case SMTPSendMailTypeEnum.UseMXLookupDoNotUseExplicitTLS:
                    if (stripped.SendUsingMXLookup(mail, fromAddress, recipientAddresses, out missingSendEmailAddresses, Net.Sockets.SSL.SSLSecurityTypeEnum.None)) return true;
                    recipientAddresses = missingSendEmailAddresses;
                    return false;

                case SMTPSendMailTypeEnum.UseMXLookupUseImplicitTLS:
                    if (Configuration.UseImplicitTLS == Configuration.UseImplicitTLSEnum.Yes)
                    {
                        if (stripped.SendUsingMXLookup(mail, fromAddress, recipientAddresses, out missingSendEmailAddresses, Net.Sockets.SSL.SSLSecurityTypeEnum.Implicit)) return true;
                        recipientAddresses = missingSendEmailAddresses;
                    }
                    return false;

                case SMTPSendMailTypeEnum.UseMXLookupUseImplicitTLS_UseDefaultTLSPort:
                    if (Configuration.UseImplicitTLS == Configuration.UseImplicitTLSEnum.Yes && ShouldAttemptSecureSend(smtpInstance, Configuration.DefaultTlsSocketPort))
                    {
                        if (stripped.SendUsingMXLookup(mail, fromAddress, recipientAddresses, Configuration.DefaultTlsSocketPort, out missingSendEmailAddresses, Net.Sockets.SSL.SSLSecurityTypeEnum.Implicit))
                            return true;
                        recipientAddresses = missingSendEmailAddresses;
                    }
                    return false;

                case SMTPSendMailTypeEnum.UseMXLookupUseImplicitTLS_UseDefaultSSLPort:
                    if (Configuration.UseImplicitTLS == Configuration.UseImplicitTLSEnum.Yes && ShouldAttemptSecureSend(smtpInstance, Configuration.DefaultSslSocketPort))
                    {
                        if (stripped.SendUsingMXLookup(mail, fromAddress, recipientAddresses, Configuration.DefaultSslSocketPort, out missingSendEmailAddresses, Net.Sockets.SSL.SSLSecurityTypeEnum.Implicit))
                            return true;
                        recipientAddresses = missingSendEmailAddresses;
                    }
                    return false;

                #endregion

                #region PlaceDirectlyInMailbox

                // Writes the message into each recipient's Exchange inbox instead of using SMTP.
                // Recipients that could not be reached are handed back.
                case SMTPSendMailTypeEnum.PlaceDirectlyInMailbox:
                    if (stripped.SendUsingPlaceDirectlyInInbox(mail, fromAddress, recipientAddresses, out missingSendEmailAddresses)) return true;
                    recipientAddresses = missingSendEmailAddresses;
                    return false;

                #endregion
            }

            // Enum values with no case above, such as UsingPickUpDirectory and the
            // DoNotUseImplicitTLS members, end here as a failure.
            return false;
        }

        #region Object - SendEmailImpl
        /// <summary>
        /// A chain of overloads that each add one default and forward the call. The defaults are
        /// explicit TLS, port 25, the server's current SystemUserAccount, and the SMTP directory's
        /// registration address. Every SMTP route ends in the eight-argument overload that talks to
        /// the server.
        /// </summary>
        private struct SendEmailImpl
        {
            private readonly ExchangeServerInstance _serverInstance;

            public SendEmailImpl(ExchangeServerInstance serverInstance)
            {
                _serverInstance = serverInstance;
            }

            #region Method - SendEmail
            /// <summary>
            /// Wraps a single recipient in an array so it follows the same path as a list.
            /// </summary>
            public bool SendEmail(IPluginMail mail, string fromAddress, string recipientAddress)
            {
                return SendEmail(mail, fromAddress, new [] { recipientAddress });
            }

            public bool SendEmail(IPluginMail mail, string fromAddress, string[] recipientAddresses)
            {
                return SendEmail(mail, fromAddress, recipientAddresses, Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit);
            }

            public bool SendEmail(IPluginMail mail, string fromAddress, string[] recipientAddresses, Net.Sockets.SSL.SSLSecurityTypeEnum securityType)
            {
                return SendEmail(mail, fromAddress, recipientAddresses, 25, securityType);
            }

            /// <summary>
            /// Exceptions from reading the account or from later steps are logged and turned into
            /// false, so one strategy cannot break the caller's loop.
            /// </summary>
            public bool SendEmail(IPluginMail mail, string fromAddress, string[] recipientAddresses, int port, Net.Sockets.SSL.SSLSecurityTypeEnum securityType)
            {
                try
                {
                    return SendEmail(mail, fromAddress, recipientAddresses, _serverInstance.SystemUserAccount, port, securityType);
                }
                catch (Exception ex)
                {
                    if (Diagnostics.ExceptionLog.Enabled)
                        Diagnostics.ExceptionLog.Publish(ex, Diagnostics.ExceptionLevelEnum.Error);
                }

                return false;
            }

            public bool SendEmail(IPluginMail mail, string fromAddress, string[] recipientAddresses, ExchangeServerSMTPInstance smtpInstance)
            {
                return SendEmail(mail, fromAddress, recipientAddresses, smtpInstance, Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit);
            }

            /// <summary>
            /// Forwards to the address-and-port overload, which adds the current system account.
            /// </summary>
            public bool SendEmail(IPluginMail mail, string fromAddress, string[] recipientAddresses, ExchangeServerSMTPInstance smtpInstance, Net.Sockets.SSL.SSLSecurityTypeEnum securityType)
            {
                return SendEmail(mail, fromAddress, recipientAddresses, smtpInstance.Address, smtpInstance.Port, securityType);
            }

            public bool SendEmail(IPluginMail mail, string fromAddress, string[] recipientAddresses, string smtpAddress, int smtpPort, Net.Sockets.SSL.SSLSecurityTypeEnum securityType)
            {
                try
                {
                    return SendEmail(mail, fromAddress, recipientAddresses, _serverInstance.SystemUserAccount, smtpAddress, smtpPort, securityType);
                }
                catch (Exception ex)
                {
                    if (Diagnostics.ExceptionLog.Enabled)
                        Diagnostics.ExceptionLog.Publish(ex, Diagnostics.ExceptionLevelEnum.Error);
                }

                return false;
            }

            #endregion

            #region Method - SendEmail (WithSendUsingAccount)
            /// <summary>
            /// Overloads in this region take the account explicitly. Null means send without
            /// credentials.
            /// </summary>
            public bool SendEmail(IPluginMail mail, string fromAddress, string[] recipientAddresses, SystemUserAccount sendUsingAccount)
            {
                return SendEmail(mail, fromAddress, recipientAddresses, sendUsingAccount, Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit);
            }

            public bool SendEmail(IPluginMail mail, string fromAddress, string[] recipientAddresses, SystemUserAccount sendUsingAccount, Net.Sockets.SSL.SSLSecurityTypeEnum securityType)
            {
                return SendEmail(mail, fromAddress, recipientAddresses, sendUsingAccount, 25, securityType);
            }

            public bool SendEmail(IPluginMail mail, string fromAddress, string[] recipientAddresses, SystemUserAccount sendUsingAccount, int port, Net.Sockets.SSL.SSLSecurityTypeEnum securityType)
            {
                try
                {
                    // Only the registration's address is used. The port comes from the caller, 25
                    // when defaulted, not from the registration.
                    ExchangeServerSMTPInstance instance = _serverInstance.SMTPDirectory.GetRegistration();

                    if (instance != null)
                    {
                        return SendEmail(mail, fromAddress, recipientAddresses, sendUsingAccount, instance.Address, port, securityType);
                    }

                    // With no registration there is nothing to connect to, so this is logged as an
                    // error and the method returns false.
                    if (Diagnostics.ExceptionLog.Enabled) Diagnostics.ExceptionLog.Publish("Failed to acquire smtp server registration", Diagnostics.ExceptionLevelEnum.Error);
                }
                catch (Exception ex)
                {
                    if (Diagnostics.ExceptionLog.Enabled) Diagnostics.ExceptionLog.Publish(ex, Diagnostics.ExceptionLevelEnum.Error);
                }

                return false;
            }

            public bool SendEmail(IPluginMail mail, string fromAddress, string[] recipientAddresses, SystemUserAccount sendUsingAccount, ExchangeServerSMTPInstance smtpInstance)
            {
                return SendEmail(mail, fromAddress, recipientAddresses, sendUsingAccount, smtpInstance, Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit);
            }

            /// <summary>
            /// The bool is passed through as UseTLSIfAvailable. It only applies while the security
            /// type is Explicit.
            /// </summary>
            public bool SendEmail(IPluginMail mail, string fromAddress, string[] recipientAddresses, SystemUserAccount sendUsingAccount, ExchangeServerSMTPInstance smtpInstance, bool forceExplicitTLSIfAvailable)
            {
                return SendEmail (mail, fromAddress, recipientAddresses,sendUsingAccount, smtpInstance,Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit, forceExplicitTLSIfAvailable);
            }

            public bool SendEmail(IPluginMail mail, string fromAddress, string[] recipientAddresses, SystemUserAccount sendUsingAccount, ExchangeServerSMTPInstance smtpInstance, Net.Sockets.SSL.SSLSecurityTypeEnum securityType)
            {
                return SendEmail(mail, fromAddress, recipientAddresses, sendUsingAccount, smtpInstance.Address, smtpInstance.Port, securityType, false);
            }

            public bool SendEmail(IPluginMail mail, string fromAddress, string[] recipientAddresses, SystemUserAccount sendUsingAccount, string smtpAddress, int smtpPort, Net.Sockets.SSL.SSLSecurityTypeEnum securityType)
            {
                return SendEmail(mail, fromAddress, recipientAddresses, sendUsingAccount, smtpAddress, smtpPort, securityType, false);
            }

            public bool SendEmail(IPluginMail mail, string fromAddress, string[] recipientAddresses, SystemUserAccount sendUsingAccount, ExchangeServerSMTPInstance smtpInstance, Net.Sockets.SSL.SSLSecurityTypeEnum securityType, bool forceExplicitTLSIfAvailable)
            {
                return SendEmail(mail, fromAddress, recipientAddresses, sendUsingAccount, smtpInstance.Address, smtpInstance.Port, securityType, forceExplicitTLSIfAvailable);
            }

            /// <summary>
            /// Tries one SMTP send for each domain-name form the account allows and stops at the
            /// first success. The result is true only when some attempt broke out of the loop.
            /// Failures and exceptions are logged, and the next form is tried.
            /// </summary>
            public bool SendEmail(IPluginMail mail, string fromAddress, string[] recipientAddresses, SystemUserAccount sendUsingAccount, string smtpAddress, int smtpPort, Net.Sockets.SSL.SSLSecurityTypeEnum securityType, bool forceExplicitTLSIfAvailable)
            {
                bool returnValue = false;
                Net.Mail.SMTPClientEx sendClient = null;

                // Without an account there are no credentials to vary, so a single DnsDomainName
                // entry makes the loop run exactly once. An account that lists no SMTP domain
                // types makes no attempt and returns false.
                SystemUserAccountDomainNameTypeEnum[] tryLogonWithTheseDomainNameTypes =  sendUsingAccount != null ? sendUsingAccount.SMTPSupportedDomainTypes : new[] { SystemUserAccountDomainNameTypeEnum.DnsDomainName };

                foreach (SystemUserAccountDomainNameTypeEnum tryMethod in tryLogonWithTheseDomainNameTypes)
                {
                    try
                    {
                        // A new client for each attempt, because the finally block disposes the
                        // previous one.
                        sendClient = new Net.Mail.SMTPClientEx(smtpAddress, smtpPort, securityType);
                        // Forced off for implicit or no security. It only takes the caller's flag
                        // when the connection is explicit TLS.
                        sendClient.UseTLSIfAvailable = securityType != Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit ? false : forceExplicitTLSIfAvailable;

                        if (sendUsingAccount != null)
                        {
                            // NetworkCredential needs a plain string, so the SecureString password
                            // is converted. The domain part changes with each tryMethod.
                            sendClient.Credentials = new System.Net.NetworkCredential(sendUsingAccount.Username, Conversion.ConvertToUnsecureString(sendUsingAccount.Password), sendUsingAccount.GetDomainNameFromType(tryMethod));
                        }

                        Net.Mail.SMTPClientStatusEnum respons = sendClient.SendEmail(
                                fromAddress,
                                new List<string>(recipientAddresses),
                                mail);

                        // The status is a flag set. Only the EmailSentSuccesfully bit decides
                        // success, whatever other bits come with it.
                        returnValue = (respons & Net.Mail.SMTPClientStatusEnum.EmailSentSuccesfully) == Net.Mail.SMTPClientStatusEnum.EmailSentSuccesfully;

                        // Error text is logged as a warning even when the send succeeded.
                        string errorMessage = sendClient.ErrorMessages;

                        if (!string.IsNullOrEmpty(errorMessage))
                            if (Diagnostics.ExceptionLog.Enabled)
                                Diagnostics.ExceptionLog.Publish("ExchangeServerInstance.SendEmail() :: One or more errors occurred during send of e-mail ; Error message is " + errorMessage, Diagnostics.ExceptionLevelEnum.Warning, false);

                        if (returnValue)
                        {
                            // Records the domain-name form that worked, and saves the account only
                            // when that value actually changed, to avoid needless store writes.
                            if (sendUsingAccount != null && sendUsingAccount.SMTPDomainNameType != tryMethod)
                            {
                                sendUsingAccount.SMTPDomainNameType = tryMethod;
                                sendUsingAccount.SaveToStore();
                            }
                            break; //We are successful just proceed
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception here only ends this attempt. The loop goes on to the next
                        // domain-name form, and returnValue keeps its last value.
                        if (Diagnostics.ExceptionLog.Enabled) Diagnostics.ExceptionLog.Publish(ex, Diagnostics.ExceptionLevelEnum.Error);
                    }
                    finally
                    {
                        if (sendClient != null)
                        {
                            sendClient.Dispose();
                            sendClient = null;
                        }
                    }
                }

                // Stays false when every attempt failed or the loop never ran.
                return returnValue;
            }
            #endregion

            public bool SendUsingMXLookup(IPluginMail mail, string fromAddress, string[] recipientAddresses, out string[] missingSendEmailAddresses)
            {
                // Port 25 with explicit TLS, as in the other defaulted overloads.
                return SendUsingMXLookup(mail, fromAddress, recipientAddresses, 25, out missingSendEmailAddresses);
            }

            public bool SendUsingMXLookup(IPluginMail mail, string fromAddress, string[] recipientAddresses, int smtpPort, out string[] missingSendEmailAddresses)
            {
                return SendUsingMXLookup(mail, fromAddress, recipientAddresses, smtpPort, out missingSendEmailAddresses, Net.Sockets.SSL.SSLSecurityTypeEnum.Explicit);
            }

            public bool SendUsingMXLookup(IPluginMail mail, string fromAddress, string[] recipientAddresses, out string[] missingSendEmailAddresses, Net.Sockets.SSL.SSLSecurityTypeEnum securityType)
            {
                return SendUsingMXLookup(mail, fromAddress, recipientAddresses, 25, out missingSendEmailAddresses, securityType);
            }

            /// <summary>
            /// Delivers each recipient separately to its domain's mail exchangers found through
            /// DNS, trying them by MX preference. Returns true with a null list when every handled
            /// recipient got through, otherwise false with the undelivered addresses. An empty
            /// input returns true.
            /// </summary>
            public bool SendUsingMXLookup(IPluginMail mail, string fromAddress, string[] recipientAddresses, int smtpPort, out string[] missingSendEmailAddresses, Net.Sockets.SSL.SSLSecurityTypeEnum securityType)
            {
                List<string> missingEmailAddresses = new List<string>(recipientAddresses.Length);
                Net.DNS.Resolver resolver = new Net.DNS.Resolver();

                foreach (string recipientAddress in recipientAddresses)
                {
                    // Normalises the recipient to a plain address and splits it so the domain can
                    // be queried.
                    Net.Mail.MailStrategy.EmailAddressData emailData = Net.Mail.MailStrategy.SplitEmailAddress(Net.Mail.MailStrategy.ConvertToEmailAddress(recipientAddress));

                    // An address that splits to empty is skipped entirely. It is neither sent nor
                    // added to the missing list.
                    if (!emailData.IsEmpty)
                    {
                        bool sentEmail = false;
                        Net.DNS.Response response = resolver.Query(emailData.Domain, Net.DNS.QType.MX);

                        // A DNS error leaves sentEmail false, so the recipient is reported as
                        // missing.
                        if (string.IsNullOrEmpty(response.Error))
                        {
                            Net.DNS.AnswerRR[] answerRR = response.Answers.ToArray();

                            int answerRRlength = answerRR.Length;

                            List<Pair<string, int>> exchanges = new List<Pair<string, int>>(answerRRlength);

                            for (int i = 0; i < answerRRlength; i++)
                            {
                                // Answer records that are not MX, such as CNAMEs, give null here
                                // and are ignored.
                                Net.DNS.RecordMX mx = answerRR[i].RECORD as Net.DNS.RecordMX;

                                if (mx != null)
                                {
                                    string exchange = mx.EXCHANGE;

                                    // DNS names can end with the root dot, for example
                                    // "mx.example.org.". It is stripped before the name is used as
                                    // an SMTP host.
                                    if (exchange.EndsWith("."))
                                        exchange = exchange.Remove(exchange.Length - 1);

                                    exchanges.Add(new Pair<string, int>(exchange, mx.PREFERENCE));
                                }
                            }

                            answerRRlength = exchanges.Count;

                            if (answerRRlength > 0)
                            {
                                // Ascending sort, so the lowest preference value is tried first.
                                // Example: preferences 20 and 10 put the 10 host first. List.Sort
                                // is not stable, so hosts with equal preference may come in any
                                // order.
                                exchanges.Sort(new Comparison<Pair<string, int>>(delegate(Pair<string, int> exchange1, Pair<string, int> exchange2)
                                                                                {
                                                                                    return exchange1.Second.CompareTo(exchange2.Second);
                                                                                }));

                                for (int i = 0; i < answerRRlength; i++)
                                {
                                    // Direct-to-MX delivery uses no account and sends on the
                                    // caller's port with the chosen security type. The first host
                                    // that accepts stops the loop.
                                    if (SendEmail(
                                            mail,
                                            fromAddress,
                                            new [] { recipientAddress },
                                            null,
                                            new ExchangeServerSMTPInstance(exchanges[i].First, smtpPort, false),
                                            securityType))
                                    {
                                        sentEmail = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (!sentEmail)
                        {
                            missingEmailAddresses.Add(recipientAddress);
                        }
                    }
                }

                // Only a non-empty missing list makes the call fail, and that list becomes the
                // caller's new recipient set.
                int length = missingEmailAddresses.Count;
                if (length > 0)
                {
                    missingSendEmailAddresses = missingEmailAddresses.ToArray();
                    return false;
                }

                missingSendEmailAddresses = null;
                return true;
            }

            /// <summary>
            /// Puts the message into each recipient's inbox through the Exchange instance that
            /// hosts that user. If no user directory is available, nothing is attempted and the
            /// whole input is returned as missing.
            /// </summary>
            public bool SendUsingPlaceDirectlyInInbox(IPluginMail mail, string fromAddress, string[] recipientAddresses, out string[] missingSendEmailAddresses)
            {
                IExchangeUserDirectory userDirectory = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(true).Current;

                if (userDirectory != null)
                {
                    List<string> missingEmailAddresses = new List<string>(recipientAddresses.Length);

                    foreach (string recipientAddress in recipientAddresses)
                    {
                        bool sentEmail = false;
                        string smtpAddress = Net.Mail.MailStrategy.ConvertToEmailAddress(recipientAddress);

                        // Addresses that do not resolve to a directory user are reported missing
                        // as the original string. Resolved but undelivered ones are reported in
                        // normalised form.
                        IExchangeUser user = userDirectory.GetUserFromSMTPAddress(smtpAddress);

                        if (user != null)
                        {
                            ExchangeServerInstance exchangeServerInstance = null;
                            IMailboxInteraction mailboxInteraction = null;
                            IMailboxFolder inboxFolder = null;

                            try
                            {
                                // The hosting server comes from the ServerDirectory for this user,
                                // so it may be a different instance from the one this struct was
                                // built for.
                                exchangeServerInstance = ObjectContainer.ResolveSingleton<ServerDirectory>(true).GetExchangeServer(user);

                                if (exchangeServerInstance != null)
                                {
                                    mailboxInteraction = exchangeServerInstance.GetMailboxInteraction(user);

                                    if (mailboxInteraction != null)
                                    {
                                        // Calls the protected abstract on the hosting instance,
                                        // which a nested type is allowed to do.
                                        inboxFolder = exchangeServerInstance.GetInboxFolder(mailboxInteraction);

                                        if (inboxFolder != null)
                                        {
                                            // Only a completed AddMail marks the recipient as
                                            // delivered. Any exception leaves sentEmail false, and
                                            // the empty catch below swallows it.
                                            inboxFolder.AddMail(mail, false, false, int.MinValue, false);
                                            sentEmail = true;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                // The folder is disposed before the mailbox interaction it was
                                // opened from, in the reverse order of acquisition.
                                if (inboxFolder != null)
                                {
                                    inboxFolder.Dispose();
                                    inboxFolder = null;
                                }
                                if (mailboxInteraction != null)
                                {
                                    mailboxInteraction.Dispose();
                                    mailboxInteraction = null;
                                }

                                exchangeServerInstance = null;
                            }

                            if (!sentEmail)
                            {
                                missingEmailAddresses.Add(smtpAddress);
                            }
                        }
                        else
                        {
                            missingEmailAddresses.Add(recipientAddress);
                        }
                    }

                    int length = missingEmailAddresses.Count;
                    if (length > 0)
                    {
                        missingSendEmailAddresses = missingEmailAddresses.ToArray();
                        return false;
                    }

                    missingSendEmailAddresses = null;
                    return true;
                }

                // With no user directory, every recipient is handed back unchanged so a later
                // strategy can try them all.
                missingSendEmailAddresses = recipientAddresses;

                return false;
            }


        }
        #endregion
    }
}

#endregion
