/*
 * Connects an event-sink component to an Exchange 2000 server through ExOLEDB, COM+, and store
 * event sinks, and sends mail through a list of fallback SMTP strategies. Register registers the
 * system DLLs, re-registers the COM+ component under the system user account, and then registers
 * mailbox and public folder store handlers through a SinkRegistrator. Unregister removes those
 * handlers and then the COM+ component. ConfigureSystemUserAccount writes and runs a temporary
 * VBScript that grants the account rights on the server's directory object, adds the account to
 * two groups, and re-registers COM+ when not called by the installer. SendEmail starts from the
 * strategy that last worked, which is kept in _lastSuccessfullSendMailType across calls, while
 * AddIntegration and RemoveIntegration only return true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Security.Principal;
using Microsoft.Win32;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Interop.Win32;
using PellaLor.Common.IO;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.UserDirectory.LDAP;
using PellaLor.Exchange.Net.Mail;
using PellaLor.Exchange.Platform.Exchange.Server.Operations;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB;
using PellaLor.Exchange.Platform.Exchange.Sink;
using PellaLor.Exchange.Security;
using PellaLor.Exchange.UserDirectory;
using PellaLor.Exchange.Platform.ComPlus;

namespace PellaLor.Exchange.Platform.Exchange.Server
{
    /// <summary>
    /// Exchange Server 2000 integration which use ExOLEDB.
    /// </summary>
    internal class ExchangeServer2000Instance : ExchangeServerInstance
    {
        /// <summary>
        /// Returned by UseExchangeDirectoryServer, so every SinkRegistrator built in this class
        /// receives true for this setting.
        /// </summary>
        private const bool USE_EXCHANGE_DIRECTORY_SERVER = true;

        /// <summary>
        /// SMTP domain where the mailbox resides.
        /// </summary>
        internal readonly string SMTPDomain;

        /// <summary>
        /// Last successful sen email type from which we start next time
        /// </summary>
        private ExchangeServerInstance.SMTPSendMailTypeEnum _lastSuccessfullSendMailType;

        /// <summary>
        /// Everything except the SMTP domain goes to the base constructor; in this class SMTPDomain
        /// is only read by ToString.
        /// </summary>
        internal ExchangeServer2000Instance(string name, string directoryPath, string legacyExchangeDN, ExchangeServerRoleTypeEnum role, string networkAddress, string smtpDomain, bool isLocalMachine, ExchangeServerResourceDirectory<ExchangeServerSMTPInstance> smtpDirectory) : base(name, directoryPath, legacyExchangeDN, role, networkAddress, isLocalMachine, smtpDirectory)
        {
            SMTPDomain = smtpDomain;
        }

        /// <summary>
        /// Describes if the EWS is supported or not
        /// </summary>
        internal override bool SupportEWS
        {
            get
            {
                // No EWS for this version; mailbox access from this class goes through the
                // ExOleDbInteraction made by GetMailboxInteraction.
                return false;
            }
        }

        /// <summary>
        /// Supported Mail directions
        /// </summary>
        internal override MailDirectionEnum[] SupportedMailDirections
        {
            get
            {
                // Only incoming mail is listed, and a new array is built on every read, so a
                // caller that changes it does not affect later reads.
                return new [] { MailDirectionEnum.Incoming };
            }
        }

        /// <summary>
        /// Gets the version of the Exchange implementation on this platform
        /// </summary>
        internal override ExchangeServerVersionEnum ExchangeVersion
        {
            get
            {
                return ExchangeServerVersionEnum.Exchange2000;
            }
        }

        /// <summary>
        /// Gets a list of DLL paths left in COM+ and Outlook
        /// With incorrect CLSID
        /// </summary>
        internal override List<string> GhostRegistrations
        {
            get
            {
                // A new SinkRegistrator is built on every read, and nothing is cached in this
                // class between reads.
                var registrator = new SinkRegistrator(this.ExchangeVersion,
                    this.ExchangeServerName, this.UseExchangeDirectoryServer);
                return registrator.GhostRegistrations;
            }
        }

        /// <summary>
        /// Removes the incorrect COM+ registration
        /// </summary>
        /// <param name="ghostRegistrationPath">The path to the DLL to remove</param>
        internal override void RemoveGhostRegistrations(string ghostRegistrationPath)
        {
            // Static call: removal works from the DLL path alone and uses none of this instance's
            // server settings.
            SinkRegistrator.RemoveRegistration(ghostRegistrationPath);
        }

        /// <summary>
        /// Check if Exchange is integrated with PellaLor
        /// </summary>
        /// <returns>True if Exchange is integrated</returns>
        internal override bool CheckIntegrationStatus()
        {
            // Reports integrated when the registrator returns one or more entries, and also stores
            // the result in IsIntegrated; reading GhostRegistrations here builds a fresh
            // registrator.
            var isIntegrated = (this.GhostRegistrations.Count != 0);
            this.IsIntegrated = isIntegrated;
            return isIntegrated;
        }

        public override string ToString()
        {
            // Appends a tab-indented SMTPDomain line plus a trailing newline to the base text.
            return base.ToString() + System.Environment.NewLine
                + "\tSMTPDomain :: " + SMTPDomain + System.Environment.NewLine;
        }

        #region Integration

        internal override bool CanIntegrate
        {
            // Only a back-end server accepts integration; every other role reports false.
            get { return this.Role == ExchangeServerRoleTypeEnum.BackEnd; }
        }

        internal override string[] ServiceDependencies
        {
            get
            {
                // Case-insensitive comparison of the product type text with "Small business".
                bool isSmallBusinesServer = Functions.StringCompareIgnoreCase(
                    OSInfoEx.GetOperatingProductType(), "Small business");
                // True whenever the OS type matches the 2003 class, regardless of the product type
                // checked above.
                var isSmallBusinessServer2003 = OSInfoEx.GetOperatingSystemType() == OperatingSystemVersionEnum.OperatingSystemClassMicrosoftVer2003;
                // Either condition adds the COM+ System Application service (COMSysApp) as a
                // dependency; otherwise only the Exchange Information Store service is returned.
                if (isSmallBusinesServer || isSmallBusinessServer2003)
                {
                    return new[] { "MSExchangeIS", "COMSysApp" };
                }
                return new[] { "MSExchangeIS" };
            }
        }

        internal override IMailboxInteraction
            GetMailboxInteraction(IExchangeUser user)
        {
            // Each call creates a new ExOleDbInteraction for the user; GetInboxFolder depends on
            // receiving this type back.
            return new ExOleDbInteraction(user, ExchangeVersion);
        }

        /// <summary>
        /// Name of the Exchange Server.
        /// </summary>
        public string ExchangeServerName
        {
            get
            {
                // The local machine name is used, not the name passed to the constructor, so sink
                // registration and ghost lookups target the machine this code runs on.
                return EnvironmentEx.MachineName;
            }
        }

        /// <summary>
        /// Indicates if Exchange Directory Server should be used in COM+ registration.
        /// </summary>
        public bool UseExchangeDirectoryServer
        {
            get
            {
                // Always the constant true.
                return USE_EXCHANGE_DIRECTORY_SERVER;
            }
        }

        /// <summary>
        /// Indicates if the mailbox store should be integrated.
        /// </summary>
        protected bool IntegrateMailboxStore
        {
            get
            {
                // Always true, so AddIntegrationInternal always attempts mailbox store
                // registration.
                return true;
            }
        }

        /// <summary>
        /// Indicates if the public folder store should be integrated.
        /// </summary>
        protected bool IntegratePublicFolderStore
        {
            get
            {
                // Always true, so AddIntegrationInternal always attempts public folder store
                // registration.
                return true;
            }
        }

        /// <summary>
        /// Obtains the path where Exchange was installed (ex: C:\Program Files\Exchsrvr).
        /// </summary>
        private static string ExchangeInstallationPath
        {
            get
            {
                string path = string.Empty;
                // Opens the Exchange Setup key under HKLM read-only; when the key or its
                // "Services" value is absent, the result is an empty string, which
                // RegisterExchangeDLLs treats as "skip the Exchange DLLs".
                RegistryKey keySetup = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Exchange\Setup", false);
                if (keySetup != null)
                {
                    // Convert.ToString turns whatever value type is stored into text, and the key
                    // is closed before returning.
                    path = Convert.ToString(keySetup.GetValue("Services", string.Empty));
                    keySetup.Close();
                    keySetup = null;
                }
                return path;
            }
        }


        /// <summary>
        /// Registers all Exchange related dll's for usage with COM+ or with regsvr32
        /// </summary>
        /// <returns>true if dlls successful registered, otherwise false</returns>
        internal static bool RegisterExchangeDLLs()
        {
            try
            {
                // ADO is registered first from Common Files\System\ADO, independent of the
                // Exchange install path.
                EnvironmentEx.RegisterDll(Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles),
                    @"System\ADO\msado15.dll"));

                string exchangeInstallPath = ExchangeInstallationPath;

                //In EBE this is not set
                if (!string.IsNullOrEmpty(exchangeInstallPath))
                {
                    // The four Exchange bin DLLs are registered only when the install path is
                    // known; with an empty path they are skipped and the method can still return
                    // true.
                    EnvironmentEx.RegisterDll(Path.Combine(exchangeInstallPath, @"bin\cdo.dll"));
                    EnvironmentEx.RegisterDll(Path.Combine(exchangeInstallPath, @"bin\cdoexm.dll"));
                    EnvironmentEx.RegisterDll(Path.Combine(exchangeInstallPath, @"bin\exoledb.dll"));
                    EnvironmentEx.RegisterDll(Path.Combine(exchangeInstallPath, @"bin\exodbprx.dll"));
                }

                // ole32 from the system directory is registered last, after the Exchange DLLs.
                EnvironmentEx.RegisterDll(Path.Combine(System.Environment.SystemDirectory, "ole32.dll"));
            }
            catch (Exception)
            {
                // Any exception stops the remaining registrations where it occurred, and nothing
                // already registered is undone.
                return false;
            }
            return true;
        }

        internal override bool IntegrationRequiresImpersonation
        {
            // Always true for this version.
            get { return true; }
        }

        /// <summary>
        /// Register Exchange Server with current version of PellaLor.
        /// </summary>
        /// <returns>true on successful registration.</returns>
        internal override bool Register()
        {
            // In this class, Register does the integration work; AddIntegration does not.
            return this.AddIntegrationInternal();
        }

        internal override bool TestPowershellConnection(string username, SecureString password, string domain, ref int powerShellDomainNameType)
        {
            // Reports success without contacting anything or using the credentials, and sets the
            // out type to int.MinValue.
            powerShellDomainNameType = int.MinValue;
            return true;
        }

        /// <summary>
        /// Adds integration of PellaLor with Exchange.
        /// </summary>
        /// <returns>True if Integrated, false if any error occurs.</returns>
        internal override bool AddIntegration()
        {
            // Returns true without doing any work; because SupportsInstallationLifetimeIntegration
            // is false, integration here runs through Register.
            return true;
        }

        /// <summary>
        /// Adds integration of PellaLor with Exchange.
        /// </summary>
        /// <returns>True if Integrated, false if any error occurs.</returns>
        protected bool AddIntegrationInternal()
        {
            bool success = true;

            // The system user account from the singleton provider supplies the COM+ identity.
            // Without an account, no DLL or COM+ work is done and the result is false, but the
            // store sink registration below still runs.
            PellaLor.Exchange.Security.SystemUserAccount systemUserAccount = ObjectContainer.ResolveSingleton<PellaLor.Exchange.Security.SystemUserAccountProvider>(true).Current;

            if (systemUserAccount != null)
            {
                // The return value of this call has no effect on success.
                RegisterExchangeDLLs();
                try
                {
                    // Clears any earlier COM+ registration before registering again; any exception
                    // is swallowed so the registration below is still attempted.
                    UnRegisterComPlusObject();
                }
                catch (Exception)
                { }
                try
                {
                    // The account's PowerShellDomainNameType decides which domain name form is
                    // used for the identity. Any exception is logged when the exception log is on
                    // and turns the result false, but sink registration still continues.
                    RegisterComPlusObject(systemUserAccount.GetDomainNameFromType(systemUserAccount.PowerShellDomainNameType), systemUserAccount.Username, systemUserAccount.Password);
                }
                catch (Exception exception)
                {
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(exception, ExceptionLevelEnum.Error, false);
                    }

                    success = false;
                }
            }
            else
            {
                success = false;
            }

            // RemoveIntegrationInternal builds identical values; changing one copy without the
            // other leaves registration and removal using different data.
            SyncSaveRegistrationData syncRegistration = new SyncSaveRegistrationData("PellaLorSS", "PellaLor.SinkProcessor");
            SinkRegistrator registrator = new SinkRegistrator(this.ExchangeVersion,
                this.ExchangeServerName, this.UseExchangeDirectoryServer);
            // Integrate Mailbox store.
            if (IntegrateMailboxStore)
            {
                // A failed mailbox store registration makes the overall result false.
                if (!IntegrateMailboxStorageHandler(registrator, syncRegistration))
                {
                    success = false;
                }
            }
            // Integrate Public folder store.
            if (IntegratePublicFolderStore)
            {
                // The result of the public store registration is not checked, so only the mailbox
                // store can change the return value here.
                IntegratePublicStorageHandler(registrator, syncRegistration);
            }
            return success;
        }

        /// <summary>
        /// Integrate Mailbox store event sink. Used by software installation,
        /// when Exchange installation plugin's callback is called.
        /// </summary>
        private static bool IntegrateMailboxStorageHandler(SinkRegistrator registrator, SyncSaveRegistrationData syncRegistration)
        {
            // Start and end entries are logged around the call when activity logging is on; the
            // value returned is whatever RegisterMailboxStorageHandlers returns.
            bool success = true;
            // Register sync Event Sink.
            if (ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Error, "Registering Maibox Storages");
            }
            success = registrator.RegisterMailboxStorageHandlers(syncRegistration);
            if (ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Error, "Registering Maibox Storages Complete");
            }
            return success;
        }

        /// <summary>
        /// Integrate Public store event sink. Used by software installation,
        /// when Exchange installation plugin's callback is called.
        /// </summary>
        private static bool IntegratePublicStorageHandler(SinkRegistrator registrator, SyncSaveRegistrationData syncRegistration)
        {
            // Mirrors the mailbox version for public stores: logs around the call when activity
            // logging is on and returns RegisterPublicStorageHandlers' result.
            bool success = true;
            // Register Sync Event Sink.
            if (ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Error, "Registering Public Storages");
            }
            success = registrator.RegisterPublicStorageHandlers(syncRegistration);
            if (ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Error, "Registering Public Storages Complete");
            }
            return success;
        }

        /// <summary>
        /// If true, the ExchangeIntegrationFactory will call AddIntegration() and RemoveIntegration() when PellaLor installation status changes.
        /// </summary>
        internal override bool SupportsInstallationLifetimeIntegration
        {
            // False, so the factory does not call the no-op AddIntegration and RemoveIntegration
            // when installation status changes.
            get { return false; }
        }

        #endregion

        #region Unintegration

        /// <summary>
        /// Removes integration of PellaLor from Exchange.
        /// </summary>
        internal override bool RemoveIntegration()
        {
            // Returns true without doing any work; removal here runs through Unregister.
            return true;
        }

        /// <summary>
        /// Removes integration of PellaLor from Exchange.
        /// </summary>
        internal override bool Unregister()
        {
            // Carries the actual removal work, as Register does for integration.
            return this.RemoveIntegrationInternal();
        }


        /// <summary>
        /// Removes integration of PellaLor from Exchange.
        /// </summary>
        protected bool RemoveIntegrationInternal()
        {
            // Only the COM+ step below can turn this false.
            bool success = true;
            // Must match the values built in AddIntegrationInternal so that removal uses the same
            // registration data.
            SyncSaveRegistrationData syncRegistration = new SyncSaveRegistrationData("PellaLorSS", "PellaLor.SinkProcessor");
            SinkRegistrator registrator = new SinkRegistrator(this.ExchangeVersion,
                this.ExchangeServerName, this.UseExchangeDirectoryServer);

            // Sinks are removed before the COM+ component; both removal helpers return true in
            // every case, and their results are not read here.
            RemoveMailboxStorageHandler(registrator, ref syncRegistration);

            RemovePublicStorageHandler(registrator, ref syncRegistration);

            try
            {
                // A failed COM+ unregistration is caught and reported as false, after the sinks
                // have already been removed.
                UnRegisterComPlusObject();
            }
            catch (Exception)
            {
                //Not a major concern
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Remove Mailbox store event sink. 
        /// </summary>
        private static bool RemoveMailboxStorageHandler(SinkRegistrator registrator, ref SyncSaveRegistrationData syncRegistration)
        {
            // Logs around UnRegisterMailboxStorageHandlers when activity logging is on, does not
            // check its outcome, and always returns true; syncRegistration is passed by ref but
            // not reassigned.
            if (ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Error, "Removing Maibox Storages");
            }
            registrator.UnRegisterMailboxStorageHandlers(syncRegistration);
            if (ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Error, "Removal of Maibox Storages Complete");
            }
            return true;
        }

        /// <summary>
        /// Remove Public store event sink. Used by software installation,
        /// when Exchange installation plugin's callback is called.
        /// </summary>
        private static bool RemovePublicStorageHandler(SinkRegistrator registrator, ref SyncSaveRegistrationData syncRegistration)
        {
            // Same pattern as the mailbox removal: logs around UnRegisterPublicStorageHandlers,
            // ignores its outcome, and always returns true.
            if (ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Error, "Removing Public Storages");
            }
            registrator.UnRegisterPublicStorageHandlers(syncRegistration);
            if (ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Error, "Removal of Public Storages Complete");
            }
            return true;
        }

        #endregion

        internal override bool ConfigureSystemUserAccount(string username, SecureString password, string domain, int powerShellAuthenticationType, ActiveDirectoryContextInformation contextInfo, bool isCalledByInstaller)
        {
            // Directory rights and group memberships are set first; this helper either returns
            // true or throws, and exceptions propagate to the caller.
            bool success = ConfigureSystemUserAccountCallback(username, password, domain, contextInfo);
            // When the installer calls, COM+ registration is left to Register; otherwise the
            // component is unregistered and registered again with the new credentials, and
            // exceptions from either call are not caught here.
            if (success && !isCalledByInstaller)
            {
                //Needed when the password of the system user account changes after installation of PellaLor
                UnRegisterComPlusObject();
                RegisterComPlusObject(domain, username, password);
            }
            return success;
        }

        /// <summary>
        /// Register COM+ Object
        /// </summary>
        private static void RegisterComPlusObject(string domain, string username, SecureString password)
        {
            // The COM+ component is the assembly file containing EventSink, located by that
            // assembly's load path.
            string eventSinkPath = typeof(EventSink).Assembly.Location;
            // Registration, identity setting and starting run in this order; a failed registration
            // or identity set throws ExchangeInstanceException.
            if (ComPlusHelper.RegisterComPlusComponent(eventSinkPath))
            {
                // SetIdentity takes the password as a string, so the SecureString is converted to
                // plain text for each call.
                if (!ComPlusHelper.SetIdentity("PellaLor for Microsoft Exchange",
                    domain,
                    username,
                    password.ConvertToUnsecureString()))
                {
                    throw new ExchangeInstanceException("Failed to set identity on COM+ object");
                }
                // Starting the application serves as the identity check. If it will not start, the
                // identity is set again with the NetBIOS form of the domain, and the start is not
                // retried after that second SetIdentity.
                if (!ComPlusHelper.StartComPlusComponent("PellaLor for Microsoft Exchange"))
                {
                    // This could be caused by the specific domain controller not being updated
                    // Try setting the identity using NETBIOS domain name
                    if (!ComPlusHelper.SetIdentity("PellaLor for Microsoft Exchange",
                        DomainTrusts.ConvertDnsDomainNameToNetbiosDomainName(domain), 
                        username,
                        password.ConvertToUnsecureString()))
                    {
                        throw new ExchangeInstanceException("Failed to set identity on COM+ object");
                    }
                }
                // The component is stopped once the check is done, whether the first start
                // succeeded or the fallback identity was applied.
                ComPlusHelper.StopComPlusComponent("PellaLor for Microsoft Exchange");
            }
            else
            {
                throw new ExchangeInstanceException("Failed to register COM+ object");
            }
        }
        private static void UnRegisterComPlusObject()
        {
            string eventSinkPath = typeof(EventSink).Assembly.Location;
            // Throws when the helper reports failure: AddIntegrationInternal swallows this,
            // RemoveIntegrationInternal turns it into false, and ConfigureSystemUserAccount lets
            // it propagate.
            if (!ComPlusHelper.UnRegisterComPlusComponent(eventSinkPath))
            {
                throw new ExchangeInstanceException("Failed to unregister COM+ object");
            }
        }

        private static bool ConfigureSystemUserAccountCallback(string username, SecureString password, string domain, ActiveDirectoryContextInformation contextInfo)
        {
            // Every failure below throws ExchangeInstanceException, so this method either returns
            // true or throws.
            bool success = true;

            // The VBScript opens the server's directory object and reads its ntSecurityDescriptor.
            // It adds an access entry for the trustee to the DACL, re-sorts the DACL into deny,
            // deny-object, allow, allow-object and inherited groups, and writes the descriptor
            // back. ServerP fills the script-level sServerADPath through CDOEXM for
            // SetExchServerFullPerm to use.
            string script = @"

	Function SetExchServerFullPerm(sServer , sTrustee )
'    On Error GoTo ErrHandler
    Dim oAce                 ' variable for the new ACE
    Dim oDacl                ' variable for the DACL of the object
    Dim oSD                  ' variable for the Security Descriptor of the object
    Dim oADObj       ' Variable to contiain the Directory object
    
    ' Create an ACE object
    Set oAce = CreateObject(""AccessControlEntry"")
    
    ' Retreive the Security Descriptor for the given Directory Object
    Set oADObj = GetObject(sServer)
    Set oSD = oADObj.Get(""ntSecurityDescriptor"")
    
    ' Retrieve the Discrestionary ACL for the Object
    Set oDacl = oSD.DiscretionaryAcl
    
    ' Set the IADsAccessControlEntry::Trustee attribute
    oAce.Trustee = sTrustee
    
    ' Set the IADsAccessControlEntry::AccessMask attribute
    oAce.AccessMask = 983551
    
    ' Set the IADsAccessControlEntry::AceType attribute
    oAce.AceType = 0
    
    ' Set the IADsAccessControlEntry::AceFlags attribute
    oAce.AceFlags = 2
    
    oAce.InheritedObjectType = ""{BF967ABA-0DE6-11D0-A285-00AA003049E2}""
    
    ' Place the Ace on the DACL
    oDacl.AddAce oAce
    
    'Reorder the DACL
    ReorderDacl oDacl
    
    ' Place the DACL back onto the SD
    oSD.DiscretionaryAcl = oDacl
    
    ' Stuff the SD back onto the object
    oADObj.Put ""ntSecurityDescriptor"", oSD
    oADObj.SetInfo
    
    ' Clean up
    Set oAce = Nothing
    Set oDacl = Nothing
    Set oSD = Nothing
    Set oADObj = Nothing
    SetExchServerFullPerm = True
    Exit Function
ErrHandler:
    SetExchServerFullPerm = False
End Function

' Sub to reorder an ACL
' Comments in the subroutine explain how the ACL should be ordered.
' The IADsAccessControlList::AddAce method makes not attempt to properly
' order the ACE being added.
'
Sub ReorderDacl(dacl)
   '
   ' Initialize all of the new ACLs
   '
   ' VBS methods of creating the ACL bins
   '
   Set newdacl = CreateObject(""AccessControlList"")
   Set ImpDenyDacl = CreateObject(""AccessControlList"")
   Set InheritedDacl = CreateObject(""AccessControlList"")
   Set ImpAllowDacl = CreateObject(""AccessControlList"")
   Set InhAllowDacl = CreateObject(""AccessControlList"")
   Set ImpDenyObjectDacl = CreateObject(""AccessControlList"")
   Set impAllowObjectDacl = CreateObject(""AccessControlList"")
   '
   ' Sift the DACL into 5 bins:
   ' Inherited Aces
   ' Implicit Deny Aces
   ' Implicit Deny Object Aces
   ' Implicit Allow Aces
   ' Implicit Allow object aces
   '
   For Each ace In dacl
      '
      ' Sort the orignal ACEs into thier appropriate
      ' ACLs
      '
      If ((ace.AceFlags And ADS_ACEFLAG_INHERITED_ACE) = ADS_ACEFLAG_INHERITED_ACE) Then
         '
         ' Don't really care about the order of inherited aces.  Since we are
         ' adding them to the top of a new list, when they are added back
         ' to the Dacl for the object, they will be in the same order as
         ' they were orginally.  Just a positive side affect of adding items
         ' of a LIFO ( Last In First Out) type list.
         '
         InheritedDacl.AddAce ace
      Else
         '
         ' We have an Implicit ACE, lets put it the proper pool
         '
         Select Case ace.AceType
         Case ADS_ACETYPE_ACCESS_ALLOWED
            '
            ' We have an implicit allow ace
            '
            ImpAllowDacl.AddAce ace
         Case ADS_ACETYPE_ACCESS_DENIED
            '
            ' We have a implicit Deny ACE
            '
            ImpDenyDacl.AddAce ace
         Case ADS_ACETYPE_ACCESS_ALLOWED_OBJECT
            '
            ' We have an object allowed ace
            ' Does it apply to a property? or an Object?
            '
            impAllowObjectDacl.AddAce ace
         Case ADS_ACETYPE_ACCESS_DENIED_OBJECT
            '
            ' We have a object Deny ace
            '
            ImpDenyObjectDacl.AddAce ace
         Case Else
            '
            ' Missed a bin?
            '
         End Select
      End If
   Next
   '
   ' Combine the ACEs in the proper order
   ' Implicit Deny
   ' Implicit Deny Object
   ' Implicit Allow
   ' Implicit Allow Object
   ' Inherited aces
   '
   ' Implicit Deny
   '
   For Each ace In ImpDenyDacl
       newdacl.AddAce ace
   Next
   '
   ' Implicit Deny Object
   '
   For Each ace In ImpDenyObjectDacl
        newdacl.AddAce ace
   Next
   '
   ' Implicit Allow
   '
   For Each ace In ImpAllowDacl
        newdacl.AddAce ace
   Next
   '
   ' Implicit Allow Object
   '
   For Each ace In impAllowObjectDacl
      newdacl.AddAce ace
   Next
   '
   ' Inherited Aces
   '
   For Each ace In InheritedDacl
        newdacl.AddAce ace
   Next
   '
   ' Clean up
   '
   Set InheritedDacl = Nothing
   Set ImpAllowDacl = Nothing
   Set ImpDenyObjectDacl = Nothing
   Set ImpDenyDacl = Nothing
   '
   ' Set the appropriate revision level
   '  for the DACL
   '
   newdacl.AclRevision = dacl.AclRevision
   '
   ' Replace the Security Discriptor
   '
   Set dacl = Nothing
   Set dacl = newdacl
End Sub
Dim sServerADPath
Function ServerP(sServer)
    IsExchange2003 = False
    On Error Resume Next
    Dim iServer : set iServer = CreateObject(""CDOEXM.ExchangeServer"")
    Dim sTemp
    iServer.DataSource.Open sServer
    sServerADPath = iServer.Fields(""ADsPath"")
End Function

";

            script += "ServerP(\"" + System.Environment.MachineName + "\")" + System.Environment.NewLine;
            // Domain and username pass through EscapeVbsString so a quote cannot close the literal
            // early; for example, a username a"b is written as a""b.
            script += @"SetExchServerFullPerm sServerADPath,""" + EscapeVbsString(domain) + @"\" + EscapeVbsString(username) + @"""";


            // The script is written as ASCII to the platform temporary directory under a fixed
            // file name.
            string fileName = Path.Combine(EnvironmentEx.GetPlatformTemporaryDirectory(),
                "_0x1248445_.vbs");
            success = FileHelper.FileSave(fileName, script, false, System.Text.Encoding.ASCII);
            try
            {
                if (success)
                {
                    var shellExecute = new ShellExecute("\"" + fileName + "\"",
                        string.Empty, true);
                    // The script's exit code decides what happens next: zero continues, anything
                    // else throws with the exit code in the message.
                    shellExecute.Launch();
                    success = (shellExecute.ExitCode == 0);
                    if (success)
                    {
                        string name;
                        string referencedDomainName;
                        // Resolves the well-known Administrators SID into an account name and a
                        // referenced domain name.
                        success = EnvironmentEx.GetWellKnownUserName(Win32Kernel.WELL_KNOWN_SID_TYPE.WinBuiltinAdministratorsSid,
                            out name, out referencedDomainName);
                        if (success)
                        {

                            // When the returned text contains a NUL, everything from the first NUL
                            // onward is cut off; for example, "NAME\0\0" becomes "NAME".
                            if (referencedDomainName.IndexOf("\0", StringComparison.Ordinal) != -1)
                            {
                                referencedDomainName = referencedDomainName.Substring(0, referencedDomainName.IndexOf("\0", StringComparison.Ordinal));
                            }
                            // The trimmed referenced domain name is passed as the group name, and
                            // only UserAccountErrorOk counts as success.
                            success = (ActiveDirectoryHelper.AddUserToGroup(username,
                                referencedDomainName, contextInfo) == ActiveDirectoryHelper.UserAccountErrorEnum.UserAccountErrorOk);
                            if (success)
                            {
                                // Reached only after the first group add succeeded; failure here
                                // throws with the group name in the message.
                                success = (ActiveDirectoryHelper.AddUserToGroup(username,
                                    "Exchange Domain Servers", contextInfo)
                                    == ActiveDirectoryHelper.UserAccountErrorEnum.UserAccountErrorOk);
                                if (!success)
                                    throw new ExchangeInstanceException(
    "Failed to add user (username=\"" + username + "\", domain=\"" + domain + "\") to Active Directory group \"Exchange Domain Servers\"");
                            }
                            else
                                throw new ExchangeInstanceException(
                                    "Failed to add user (username=\"" + username + "\", domain=\"" + domain + "\") to Active Directory group \"" + referencedDomainName + "\"");
                        }
                        else
                        {
                            throw new ExchangeInstanceException(
                                "Failed to get wellknown username of type \"WinBuiltinAdministratorsSid\"");
                        }
                    }
                    else
                    {
                        throw new ExchangeInstanceException(
                            "Failed to execute identity script \""
                            + fileName + "\" ; ExitCode = " + shellExecute.ExitCode);
                    }
                }
                else
                {
                    throw new ExchangeInstanceException(
                        "Failed to save identity script to path \"" + fileName + "\"");
                }
            }
            finally
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    // Runs after success and after every throw above, so the script file is
                    // deleted whether or not it ran.
                    FileHelper.FileDelete(fileName);
                }
            }
            return success;
        }

        /// <summary>
        /// Escapes a value for use inside a VBScript string literal.
        /// </summary>
        private static string EscapeVbsString(string value)
        {
            // Doubles every double quote, which is how VBScript writes a quote inside a string
            // literal; null is returned unchanged and becomes empty text when concatenated.
            return value == null ? value : value.Replace("\"", "\"\"");
        }

        /// <summary>
        /// Send an email.
        /// </summary>
        /// <param name="mail">IPluginMail object representing the mail to be sent. May not be null.</param>
        /// <param name="fromAddress">The sender of the email</param>
        /// <param name="recipientAddresses">The email addresses to send the mail to. May not be null.</param>
        /// <returns>True if email successfully sent, otherwise false.</returns>
        public override bool SendEmail(IPluginMail mail, string fromAddress, string[] recipientAddresses)
        {
            // The registered SMTP instance is used only when it is local; otherwise a localhost
            // port 25 instance is built.
            ExchangeServerSMTPInstance sendingServer = SMTPDirectory.GetRegistration();

            if (sendingServer == null || !sendingServer.IsLocal)
            {
                sendingServer = new ExchangeServerSMTPInstance("localhost", 25, true);
                // This overwrites any remembered strategy, so every call that falls back to
                // localhost starts from the local-SMTP type.
                _lastSuccessfullSendMailType = SMTPSendMailTypeEnum.NormalWithLocalSMTP;
            }

            // Strategies run from normal send, through sending without the send-using account, via
            // local SMTP, then MX lookup, and end with the pickup directory. Each group tries
            // explicit TLS, implicit TLS, their default TLS and SSL port variants, and no TLS.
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
                    SMTPSendMailTypeEnum.UsingPickUpDirectory
                };

            // put the last sent type to the beginning of the array for quick send
            sendTypes = SortSendMailTypes(sendTypes, _lastSuccessfullSendMailType);

            foreach (SMTPSendMailTypeEnum sendType in sendTypes)
            {
                // Pickup-directory delivery ignores sendingServer and goes through CdoSmtpClient;
                // if it fails, the loop moves on to the next type.
                if (sendType == SMTPSendMailTypeEnum.UsingPickUpDirectory)
                {
                    CdoSmtpClient cdoSmtpClient = new CdoSmtpClient();
                    if (cdoSmtpClient.Send(mail, fromAddress, recipientAddresses))
                    {
                        _lastSuccessfullSendMailType = SMTPSendMailTypeEnum.UsingPickUpDirectory;
                        return true;
                    }
                    else
                    {
                        continue;
                    }
                }

                // Other types go to the base-class overload with the chosen server;
                // recipientAddresses is passed by ref, so any change the overload makes is seen by
                // later attempts in this loop.
                if (SendEmail(mail, fromAddress, ref recipientAddresses, sendingServer, sendType))
                {
                    // The successful type is remembered so the next call tries it first.
                    _lastSuccessfullSendMailType = sendType;
                    return true;
                }
            }
            // Reached only when every type has failed; the loop leaves the remembered type
            // unchanged in that case.
            return false;
        }

        protected override IMailboxFolder GetInboxFolder(IMailboxInteraction interaction)
        {
            // Expects the ExOleDbInteraction produced by GetMailboxInteraction; with any other
            // type the as cast yields null and the GetFolder call throws NullReferenceException.
            return (interaction as ExOleDbInteraction)
                .GetFolder(
                    MailboxFolderTypeEnum.Inbox, false);
        }

    }
}
