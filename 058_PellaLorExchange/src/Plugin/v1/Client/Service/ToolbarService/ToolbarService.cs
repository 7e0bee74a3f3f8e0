/*
 * Serves Outlook and OWA toolbar clients as a plugin service. It takes toolbar commands in three
 * forms (parsed commands from a client, a byte payload via the web proxy, or OWA IPC commands),
 * applies block, unblock or analyze actions to the referenced mailbox messages, and answers with
 * toolbar configuration, either as returned bytes or as a mail to the user. Commands go through
 * ProcessParsedData. It sends the system-toolbar filter entry to
 * ProcessToolbarToServerSystemSettings and every other filter entry to that filter's stored user
 * settings. Mailbox access uses an operations object from ToolbarServiceOperationsFactory, which
 * each caller creates and disposes; mail lists and folders passed to the fire-and-forget workers
 * are disposed by those workers. The service also installs and uninstalls the OWA toolbar by
 * downloading and running a setup program, and it publishes and subscribes to the block and
 * unblock solution events.
 */
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using PellaLor.Common;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Datatypes.Collections;
    using PellaLor.Common.Diagnostics;
    using PellaLor.Common.IO;
    using static PellaLor.Common.IO.AssemblyLoader;
    using PellaLor.Common.License;
    using PellaLor.Common.Net.Http;
    using PellaLor.Common.Net.Mail;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Plugin.v1.Client.Filter;
    using PellaLor.Common.Plugin.v1.Client.Service;
    using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
    using PellaLor.Common.Plugin.v1.Server;
    using PellaLor.Common.Plugin.v1.UserDirectory;
    using PellaLor.Common.Platform;
    using PellaLor.Common.Platform.Process;
    using PellaLor.Common.Policy;
    using PellaLor.Common.Policy.PolicyAction;
    using PellaLor.Common.Reflection;
    using PellaLor.Common.Threading;
    using PellaLor.Common.UserDirectory;
    using PellaLor.Enterprise;
    using PellaLor.Enterprise.Data;
    using PellaLor.Enterprise.Data.Statistics;

    using PellaLor.Exchange.Data;
    using PellaLor.Exchange.Net.Mail;
    using PellaLor.Exchange.Platform.Exchange.Server.Operations;
    using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC;
    using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1;
    using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Operations;
    using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;
    using PellaLor.Exchange.UserDirectory;

    /// <summary>
    /// Derives from PluginService for lifecycle, settings storage and host access, and implements
    /// the OWA admin interaction interface so OWA IPC requests can reach the public methods in the
    /// OWA Toolbar region.
    /// </summary>
    public sealed class ToolbarService :
        PluginService,
        OWA.v1.IPC.IOWAToolbarAdminInteraction
    {
        #region [=== Constants - private ===]

        private const bool USE_ASYNC_BLOCK_UNBLOK_MAIL_PROCESSING = true;

        #endregion

        #region [=== Members - private ===]

        /// <summary>
        /// Starts with default settings so usergroup lookups work before LoadSettingsCallback runs;
        /// it is replaced only by a non-null ToolbarServiceSettings from that callback. The command
        /// paths read usergroup settings from this field, while the admin Get/Set methods work on
        /// the object returned by GetSettings().
        /// </summary>
        private ToolbarServiceSettings _settings = new ToolbarServiceSettings();

        /// <summary>
        /// Version number sent to toolbar clients in every configuration payload and disable
        /// notice; it is converted once from the same version string that OWAGetSEMVersion returns
        /// as text.
        /// </summary>
        private readonly long SEM_VERSION = PellaLor.Common.Conversion.ConvertVersionNumberToLong("6.3.0.5");

        /// <summary>
        /// Filter GUID that marks the toolbar's own system entry in a parsed command; an entry with
        /// this GUID carries block, unblock, analyze or housekeeping commands instead of per-filter
        /// user settings.
        /// </summary>
        private readonly Guid _outlookToolbarSystemGuid = new Guid("e000835d-eefb-41e2-afea-d77c7795c78d");

        /// <summary>
        /// Timer task items that this service only removes: on stop, on dispose and when global
        /// settings change. Each is checked for null first and passed by reference to
        /// RemoveTaskItem.
        /// </summary>
        private TaskItem _prepareUsergroupToolbarsTaskItem;
        private TaskItem _processUserToolbarCommandsTaskItem;

        #endregion

        #region [=== Static constructor ===]

        /// <summary>
        /// Runs once per type before first use and registers binding redirects, so a request for
        /// any version of the two OWA toolbar assemblies resolves to the executing assembly.
        /// </summary>
        static ToolbarService()
        {
            AssemblyBindingRedirectInfo.Add
                (
                new AssemblyBindingRedirectInformation
                    (
                    @"^(PellaLor.Exchange.Toolbar.OWA, Version=[0-9.]+.*)",
                    System.Reflection.Assembly.GetExecutingAssembly()
                    )
                );

            // Same redirect for the OWA40 assembly name.
            AssemblyBindingRedirectInfo.Add
                (
                new AssemblyBindingRedirectInformation
                    (
                    "^(PellaLor.Exchange.Toolbar.OWA40, Version=[0-9.]+.*)",
                    System.Reflection.Assembly.GetExecutingAssembly()
                    )
                );
        }

        #endregion

        #region [=== Constructor ===]

        /// <summary>
        /// Hands the module GUID to the information provider; ModuleGUID below returns the same
        /// constant.
        /// </summary>
        public ToolbarService()
        :
            base
                (
                new ToolbarServiceInformationProvider(ToolbarServiceConstants.MODULE_GUID)
                )
        {
        }

        #endregion

        #region [=== Abstract implementations ===]

        /// <summary>
        /// The service is offered only when the configuration enables at least one toolbar client
        /// kind, Outlook or OWA.
        /// </summary>
        public override bool PluginAllowed
        {
            get
            {
                return
                    (
                    WhitelabelConfiguration.ToolbarSupportsOutlook
                    ||
                    WhitelabelConfiguration.ToolbarSupportsOWA
                    );
            }
        }

        /// <summary>
        /// Declares the two event names this service raises before subscribing, so the block and
        /// unblock workers can fire them later.
        /// </summary>
        protected override void StartPluginServiceCallback()
        {
            SolutionEventPool.Current.Publish
                (
                    "BLOCKEMAIL",
                    "UNBLOCKEMAIL"
                );

            // The service listens to its own unblock event; OnUnblockEmail copies the mail into
            // the user's primary folder only for payloads whose third element is true.
            SolutionEventPool.Current.Subscribe("UNBLOCKEMAIL", OnUnblockEmail);
        }

        /// <summary>
        /// During a process shutdown (ShutdownFlag set) nothing is cleaned up, so timer items and
        /// the event subscription stay in place. Otherwise both task items are removed and the
        /// unblock handler is detached, which reverses StartPluginServiceCallback.
        /// </summary>
        protected override void StopPluginServiceCallback()
        {
            if (!Configuration.ShutdownFlag)
            {
                if (_prepareUsergroupToolbarsTaskItem != null)
                {
                    TaskTimer.Current.RemoveTaskItem(ref _prepareUsergroupToolbarsTaskItem, true);
                }

                if (_processUserToolbarCommandsTaskItem != null)
                {
                    TaskTimer.Current.RemoveTaskItem(ref _processUserToolbarCommandsTaskItem, true);
                }

                SolutionEventPool.Current.Unsubscribe("UNBLOCKEMAIL", OnUnblockEmail);
            }
        }

        /// <summary>
        /// A null argument or settings of another type are ignored and the current _settings object
        /// stays in use.
        /// </summary>
        protected override void LoadSettingsCallback(IPluginServiceSettings settings)
        {
            if (settings != null)
            {
                if (settings is ToolbarServiceSettings)
                {
                    LoadSettingsCallback(settings as ToolbarServiceSettings);
                }
            }
        }

        private void LoadSettingsCallback(ToolbarServiceSettings settings)
        {
            if (settings != null)
            {
                _settings = settings;
            }
        }

        public override IPluginServiceSettings CreateDefaultSettings()
        {
            return new ToolbarServiceSettings();
        }

        #endregion

        #region [=== Properties - public ===]

        public override bool PluginAdmin
        {
            get { return true; }
        }

        public override string GetModuleDescription(int languageID)
        {
            return ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDModuleDescription);
        }

        public override string GetModuleFullName(int languageID)
        {
            return ToolbarServiceTextResource.GetText(languageID, ToolbarServiceTextResource.TextIDModuleFullName);
        }

        public override Guid ModuleGUID
        {
            get { return Client.Service.ToolbarService.ToolbarServiceConstants.MODULE_GUID; }
        }

        /// <summary>
        /// Returns the shared policy-action update module GUID, not this service's own module GUID.
        /// </summary>
        public override Guid UpdateModuleGUID
        {
            get { return PellaLor.Common.Policy.PolicyAction.PolicyActionCommonConfiguration.UPDATE_MODULE_GUID; }
        }

        #endregion

        #region [=== Methods - protected ===]

        /// <summary>
        /// Does the same task-item cleanup as StopPluginServiceCallback and skips it during
        /// shutdown, but does not unsubscribe the event handler; base.Dispose runs in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!Configuration.ShutdownFlag)
            {
                if (_prepareUsergroupToolbarsTaskItem != null)
                {
                    TaskTimer.Current.RemoveTaskItem(ref _prepareUsergroupToolbarsTaskItem, true);
                }

                if (_processUserToolbarCommandsTaskItem != null)
                {
                    TaskTimer.Current.RemoveTaskItem(ref _processUserToolbarCommandsTaskItem, true);
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region [=== Upstream methods - service admin ===]

        [PluginMethodInvokeTypeAttribute(PluginInvokeTypeEnum.HostToService)]
        public ToolbarServiceGlobalSettings GetGlobalSettings()
        {
            // Reads from the object returned by GetSettings(), not from the _settings field.
            var settings = GetSettings() as ToolbarServiceSettings;
            return settings.GlobalSettings;
        }

        [PluginMethodInvokeTypeAttribute(PluginInvokeTypeEnum.InternalToServiceOnly)]
        public void SetGlobalSettings(ToolbarServiceGlobalSettings globalSettings)
        {
            var settings =
            GetSettings() as ToolbarServiceSettings;

            // The new value is stored and the tasks are reset only when it differs by Equals, so
            // passing an equal value does nothing.
            if (!settings.GlobalSettings.Equals(globalSettings))
            {
                settings.GlobalSettings = globalSettings;
                // The whole settings object is saved back, so the usergroup entries travel along
                // unchanged.
                SetSettings(settings);

                // Both task items are removed after saving, so no scheduled work continues under
                // the old global settings; nothing in this class schedules them again.
                if (_prepareUsergroupToolbarsTaskItem != null)
                {
                    TaskTimer.Current.RemoveTaskItem(ref _prepareUsergroupToolbarsTaskItem, true);
                }

                if (_processUserToolbarCommandsTaskItem != null)
                {
                    TaskTimer.Current.RemoveTaskItem(ref _processUserToolbarCommandsTaskItem, true);
                }
            }
        }

        [PluginMethodInvokeTypeAttribute(PluginInvokeTypeEnum.HostToService)]
        public ToolbarServiceUsergroupSettings GetUsergroupSettings(Guid usergroupID)
        {
            var settings = GetSettings() as ToolbarServiceSettings;
            return settings.GetUsergroupSetting(usergroupID);
        }

        /// <summary>
        /// Adds or replaces the usergroup entry in the settings from GetSettings() and saves the
        /// whole object. Unlike SetGlobalSettings there is no equality check and no task reset.
        /// </summary>
        [PluginMethodInvokeTypeAttribute(PluginInvokeTypeEnum.InternalToServiceOnly)]
        public void SetUsergroupSetting(ToolbarServiceUsergroupSettings usergroupSettings)
        {
            var settings =
            GetSettings() as ToolbarServiceSettings;

            settings.SetUsergroupSetting(usergroupSettings);
            SetSettings(settings);
        }

        #endregion

        #region [=== Upstream methods === Install / uninstall OWA Toolbar ===]

        /// <summary>
        /// Downloads the setup program into a temporary work folder, runs it silently and returns
        /// true only for exit code 0. A nonzero exit code is turned into an exception, which is
        /// logged like any other failure and gives false. The temporary folder is deleted in every
        /// case.
        /// </summary>
        [PluginMethodInvokeTypeAttribute(PluginInvokeTypeEnum.HostToService)]
        public bool InstallOWAToolbar()
        {
            bool result = false;
            // The same temporary folder is used by UninstallOWAToolbar and is deleted at the end
            // of both methods, so the two must not run at the same time.
            string destinationPath = Path.Combine(Configuration.WorkPath, @"Download\ToolbarTemp");
            string setupFilePath = Path.Combine(destinationPath, "SEMOWA.exe");
            HttpClient webClient = null;

            try
            {
                if (DirectoryHelper.DirectoryEnsureExists(destinationPath))
                {
                    webClient = new HttpClient();
                    // If the download returns false, nothing is launched and result stays false
                    // with no error log entry.
                    if (webClient.DownloadFile(GotoPageManager.GetUrl("SEMOWAT", 2057), setupFilePath))
                    {
                        // The int result is treated as the installer's exit code; only 0 counts as
                        // a successful install.
                        int exitCode = ProcessHelper.LaunchProcess(setupFilePath, "/s", true);
                        if (exitCode == 0)
                        {
                            result = true;
                        }
                        else
                        {
                            throw new Exception("Failed to install OWA Toolbar, exitcode == " + exitCode);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                PluginHost.PublishToErrorLog(this, e);
            }
            finally
            {
                // The client is released first, then the temporary folder is removed, whether or
                // not the install ran.
                if (webClient != null)
                {
                    webClient.Dispose();
                    webClient = null;
                }

                DirectoryHelper.DirectoryDelete(destinationPath);
            }

            return result;
        }

        /// <summary>
        /// Prefers the uninstaller recorded under the toolbar's Uninstall registry key. The setup
        /// program is downloaded and run with removal switches only when that value is missing or
        /// empty, has no closing quote, or its launch throws.
        /// </summary>
        [PluginMethodInvokeTypeAttribute(PluginInvokeTypeEnum.HostToService)]
        public bool UninstallOWAToolbar()
        {
            bool result = false;
            string destinationPath = Path.Combine(Configuration.WorkPath, @"Download\ToolbarTemp");
            string setupFilePath = Path.Combine(destinationPath, "SEMOWA.exe");
            HttpClient webClient = null;

            try
            {
                bool useLocalUninstaller = false;
                // In 64-bit mode the key is looked up under Wow6432Node, where 32-bit installers
                // register on Windows; the key is opened read-only and disposed by the using
                // block.
                using (var uninstallerKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + (EnvironmentEx.Is64BitMode ? @"Wow6432Node\" : String.Empty) + @"Microsoft\Windows\CurrentVersion\Uninstall\PellaLor Exchange Module OWA Toolbar", false))
                {
                    if (uninstallerKey != null)
                    {
                        string localUninstaller = uninstallerKey.GetValue("UninstallString", String.Empty) as string;
                        uninstallerKey.Close();
                        if (!String.IsNullOrEmpty(localUninstaller))
                        {
                            // Expects a quoted executable path followed by arguments. For
                            // "C:\x\setup.exe" /u the closing quote is at index 15, Substring(1,
                            // 14) gives C:\x\setup.exe, and the arguments start at index 17, two
                            // past the quote, which skips the quote and the separating space,
                            // giving /u.
                            int fileNameEndIndex = localUninstaller.LastIndexOf('"');
                            if (fileNameEndIndex != -1)
                            {
                                string localSetupFilePath = localUninstaller.Substring(1, fileNameEndIndex - 1);
                                // When the string ends at the quote or one character after it,
                                // index + 2 is not below the length and the arguments become an
                                // empty string.
                                string localSetupFileArgs = (fileNameEndIndex + 2 <= localUninstaller.Length) ? localUninstaller.Substring(fileNameEndIndex + 2) : String.Empty;
                                // Forces silent mode. This is a plain substring test, so any
                                // argument text that already contains /s counts as silent.
                                if (!localSetupFileArgs.Contains("/s"))
                                {
                                    localSetupFileArgs += " /s";
                                }
                                // The local uninstaller's return value is not checked; any launch
                                // that does not throw counts as success. A throwing launch is
                                // swallowed, leaving useLocalUninstaller false so the download
                                // path runs next.
                                try
                                {
                                    ProcessHelper.LaunchProcess(localSetupFilePath, localSetupFileArgs, true);
                                    useLocalUninstaller = true;
                                    result = true;
                                }
                                catch
                                { }
                            }
                        }
                    }
                }

                if (!useLocalUninstaller)
                {
                    if (DirectoryHelper.DirectoryEnsureExists(destinationPath))
                    {
                        webClient = new HttpClient();

                        if (webClient.DownloadFile(GotoPageManager.GetUrl("SEMOWAT", 2057), setupFilePath))
                        {
                            // Same downloaded setup program as the install, run with switches that
                            // request removal; a nonzero exit code is logged through the exception
                            // and gives false.
                            int exitCode = ProcessHelper.LaunchProcess(setupFilePath, "/s MODIFY=FALSE REMOVE=TRUE UNINSTALL=YES", true);
                            if (exitCode == 0)
                            {
                                result = true;
                            }
                            else
                            {
                                throw new Exception("Failed to uninstall OWA Toolbar, exitcode == " + exitCode);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                PluginHost.PublishToErrorLog(this, e);
            }
            finally
            {
                if (webClient != null)
                {
                    webClient.Dispose();
                    webClient = null;
                }

                // Runs even when the local uninstaller was used and the folder was never created.
                DirectoryHelper.DirectoryDelete(destinationPath);
            }

            return result;
        }

        #region [=== Event handling ===]

        /// <summary>
        /// Expects ObjectEventArgs whose Result is an object[] laid out as {user, mail,
        /// filterAgreed}, the layout UnblockMailsInternal builds. Any other Result type gives a
        /// null array and the handler does nothing. Only a payload with true in the third slot
        /// leads to the copy; the service's own unblock worker passes false.
        /// </summary>
        private void OnUnblockEmail(object sender, EventArgs e)
        {
            object[] parameters =
            (e as ObjectEventArgs).Result as object[];

            if (parameters != null)
            {
                IExchangeUser user = parameters[0] as IExchangeUser;
                IMail mail = parameters[1] as IMail;
                // The unboxing cast requires the third element to be a bool.
                bool filterAgreed = (bool)parameters[2];

                if (filterAgreed && user != null && mail != null)
                {
                    IToolbarServiceOperations operations = null;
                    IMailboxFolder folder = null;

                    try
                    {
                        // The factory may return null for a user it cannot serve; then nothing is
                        // added. A missing primary folder also means no copy.
                        operations = ToolbarServiceOperationsFactory.Create(user);
                        if (operations != null)
                        {
                            folder = operations.GetPrimaryFolderForUser();
                            if (folder != null)
                            {
                                // The mail is added to the user's primary folder, with the flag
                                // and number arguments passed through to AddMail as they stand.
                                folder.AddMail(mail, false, false, Int32.MinValue, false);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        PluginHost.PublishToErrorLog(this, ex);
                    }
                    finally
                    {
                        // Folder and operations are disposed in reverse order of creation, whether
                        // or not AddMail succeeded.
                        if (folder != null)
                        {
                            folder.Dispose();
                            folder = null;
                        }

                        if (operations != null)
                        {
                            operations.Dispose();
                            operations = null;
                        }
                    }
                }
            }
        }

        #endregion

        #endregion

        #region [=== Methods - private === Main worker methods ===]

        #region [=== Methods - private === Main user worker ===]

        /// <summary>
        /// Fires the folder-delete solution event so its subscriber removes the user's toolbar
        /// folder; this service does no folder work itself and only logs if firing throws.
        /// </summary>
        private void DeletePellaLorFolder(IExchangeUser user)
        {
            try
            {
                SolutionEventPool.Current.FireEvent("MOVETOFOLDERDELETEPELLALORFOLDER", new ObjectEventArgs(user));
            }
            catch (Exception ex)
            {
                PluginHost.PublishToErrorLog(this, ex);
            }
        }

        /// <summary>
        /// Synchronous entry (isAsync false): the caller keeps ownership of mailList and destFolder
        /// and must dispose them.
        /// </summary>
        private void UnblockMails(IExchangeUser user, AutoDisposableList<IMailboxMail> mailList, IMailboxFolder destFolder, ToolbarClientTypeEnum clientType)
        {
            UnblockMailsInternal(user, mailList, destFolder, clientType, false);
        }

        /// <summary>
        /// For each mail it optionally moves the mail to destFolder and marks it unread, asks the
        /// mail processor to unblock it, and on success raises the unblock event and writes an
        /// activity line. With isAsync true this method owns mailList and destFolder and disposes
        /// them at the end, because the fire-and-forget caller has already returned.
        /// </summary>
        private void UnblockMailsInternal(IExchangeUser user, AutoDisposableList<IMailboxMail> mailList, IMailboxFolder destFolder, ToolbarClientTypeEnum clientType, bool isAsync)
        {
            try
            {
                // The inner try has no catch, so an exception on one mail ends the loop and
                // propagates; the outer finally still releases owned objects in the async case.
                int i = 0, count = mailList.Count;

                while (i != count)
                {
                    IMailboxMail mailboxMail = mailList[i];

                    ExchMail mail = null;

                    try
                    {
                        // With a null destFolder (the legacy applyaction path, or no destination
                        // folder ID) the mail is not moved.
                        if (destFolder != null)
                        {
                            // The move and the unread flag come before the unblock call, so a mail
                            // whose unblock then fails has still been moved and marked unread.
                            mailboxMail.MoveToFolder(destFolder, true);
                            mailboxMail.IsRead = false;
                        }

                        // On success the processor returns a mail object through the out
                        // parameter; it is disposed in the finally block after the event and the
                        // log entry.
                        if (ExchangeEngine.Current.MailProcessor.ToolbarUnblockEmail(user, mailboxMail, out mail))
                        {
                            // The false third element tells OnUnblockEmail not to copy this mail
                            // into the primary folder again.
                            SolutionEventPool.Current.FireEvent("UNBLOCKEMAIL", new ObjectEventArgs(new object[] { user, mail, false }));

                            PluginHost.PublishToActivityLog(this, "User=" + user.Username + " ; unblocked the message \"" + mailboxMail.Subject + "\" from the " + clientType + " Toolbar");
                        }
                        else
                        {
                            PluginHost.PublishToActivityLog(this, "User=" + user.Username + " ; failed to unblock the message \"" + mailboxMail.Subject + "\"");
                        }
                    }
                    finally
                    {
                        if (mail != null)
                        {
                            mail.Dispose();
                            mail = null;
                        }
                    }

                    i++;
                }
            }
            finally
            {
                if (isAsync && destFolder != null)
                {
                    destFolder.Dispose();
                    destFolder = null;
                }

                if (isAsync && mailList != null)
                {
                    mailList.Dispose();
                    mailList = null;
                }
            }
        }

        /// <summary>
        /// Gives ownership of mailList to the background worker (isAsync true); the caller must not
        /// dispose the list after this call.
        /// </summary>
        private void BlockMailsAsync(IExchangeUser user, AutoDisposableList<IMailboxMail> mailList, ToolbarClientTypeEnum clientType)
        {
            AsynchroniousInvoke.FireAndForget(BlockMailsInternal, user, mailList, clientType, true);
        }

        /// <summary>
        /// Gives ownership of both mailList and destFolder to the background worker; a null
        /// destFolder is allowed and means no move.
        /// </summary>
        private void UnblockMailsAsync(IExchangeUser user, AutoDisposableList<IMailboxMail> mailList, IMailboxFolder destFolder, ToolbarClientTypeEnum clientType)
        {
            AsynchroniousInvoke.FireAndForget(UnblockMailsInternal, user, mailList, destFolder, clientType, true);
        }

        /// <summary>
        /// Gives ownership of mailList to the background worker, like the other async starters.
        /// </summary>
        private void AnalyzeEmailsAsync(IExchangeUser user, AutoDisposableList<IMailboxMail> mailList, ToolbarClientTypeEnum clientType)
        {
            AsynchroniousInvoke.FireAndForget(AnalyzeEmailsInternal, user, mailList, clientType, true);
        }

        private void AnalyzeEmails(IExchangeUser user, AutoDisposableList<IMailboxMail> mailList, ToolbarClientTypeEnum clientType)
        {
            AnalyzeEmailsInternal(user, mailList, clientType, false);
        }

        private void AnalyzeEmailsInternal(IExchangeUser user, AutoDisposableList<IMailboxMail> mailList, ToolbarClientTypeEnum clientType, bool isAsync)
        {
            try
            {
                int i = 0, count = mailList.Count;

                while (i != count)
                {
                    IMailboxMail mailboxMail = mailList[i];

                    ExchMail mail = null;

                    try
                    {
                    }
                    finally
                    {
                        if (mail != null)
                        {
                            mail.Dispose();
                            mail = null;
                        }
                    }

                    i++;
                }
            }
            finally
            {
                // In the async case this method owns the list it was given and releases it here.
                if (isAsync && mailList != null)
                {
                    mailList.Dispose();
                    mailList = null;
                }
            }
        }

        /// <summary>
        /// Synchronous entry used by the OWA path; the caller keeps ownership of mailList.
        /// </summary>
        private void BlockMails(IExchangeUser user, AutoDisposableList<IMailboxMail> mailList, ToolbarClientTypeEnum clientType)
        {
            BlockMailsInternal(user, mailList, clientType, false);
        }

        /// <summary>
        /// For each mail it asks the mail processor to block it. On success it raises the block
        /// event with {user, mail, this} and logs, and if the applied policy action reports
        /// Modified it deletes the original mailbox item. Ownership of mailList follows the isAsync
        /// rule of UnblockMailsInternal.
        /// </summary>
        private void BlockMailsInternal(IExchangeUser user, AutoDisposableList<IMailboxMail> mailList, ToolbarClientTypeEnum clientType, bool isAsync)
        {
            try
            {
                int i = 0, count = mailList.Count;

                while (i != count)
                {
                    IMailboxMail mailboxMail = mailList[i];

                    ExchMail mail = null;

                    try
                    {
                        PolicyActionApplyActionResult applyActionResult;
                        // applyActionResult is read only when the call returns true; the out mail
                        // is disposed in the finally block on both outcomes.
                        if (ExchangeEngine.Current.MailProcessor.ToolbarBlockEmail(user, mailboxMail, out applyActionResult, out mail))
                        {
                            SolutionEventPool.Current.FireEvent("BLOCKEMAIL", new ObjectEventArgs(new object[] { user, mail, this }));

                            PluginHost.PublishToActivityLog(this, "User=" + user.Username + " ; blocked the message \"" + mailboxMail.Subject + "\" from the " + clientType + " Toolbar");

                            // Only a Modified result deletes the source item; any other result
                            // leaves the message where it is.
                            if (applyActionResult.Result == PolicyActionApplyActionResultEnum.Modified)
                            {
                                mailboxMail.Delete();
                            }
                        }
                        else
                        {
                            PluginHost.PublishToActivityLog(this, "User=" + user.Username + " ; failed to block the message \"" + mailboxMail.Subject + "\"");
                        }
                    }
                    finally
                    {
                        if (mail != null)
                        {
                            mail.Dispose();
                            mail = null;
                        }
                    }

                    i++;
                }
            }
            finally
            {
                if (isAsync && mailList != null)
                {
                    mailList.Dispose();
                    mailList = null;
                }
            }
        }
        #endregion

        #region [=== Methods - private === WebProxyUrl ===]

        /// <summary>
        /// Builds the URL from the user's usergroup administration address and port; the usergroup
        /// lookup result is used directly, so the user's usergroup must be present in the host's
        /// list.
        /// </summary>
        private string GetWebProxyUrl(IExchangeUser user)
        {
            var usergroup = PluginHost.UsergroupList.GetUsergroup(user.UsergroupID);
            return UserOutlookToolbarConfigurationMailHandler.FormatWebProxyUrl(usergroup.AdministrationModuleAddress, usergroup.AdministrationModulePort);
        }

        #endregion

        #region [=== Methods - private === Main toolbar handler worker ===]

        #region [=== Methods - private === Toolbar mail ===]

        /// <summary>
        /// Web-proxy entry. The data argument is a toolbar configuration payload sent on behalf of
        /// the user at userSMTPAddress. Returns null for an unknown user or an unparseable payload,
        /// a fixed no-data response when processing produced nothing, and otherwise the response
        /// payload built from the result.
        /// </summary>
        [PluginMethodInvokeTypeAttribute(PluginInvokeTypeEnum.DualInternalAndClient)]
        public byte[] ProcessWebProxyToolbarCommand(string userSMTPAddress, byte[] data)
        {
            IExchangeUser user = PluginHost.GetUser(userSMTPAddress) as IExchangeUser;
            List<string> parsedDataSmtpAddressList;
            List<ParsedToolbarCommand> parsedDataList;

            if (user != null && UserOutlookToolbarConfigurationMailHandler.ParseConfigurationMailToolbar_ViaWebProxy(data, out parsedDataSmtpAddressList, out parsedDataList))
            {
                byte[] resultData;
                int smtpAddressCount = parsedDataSmtpAddressList.Count;
                // A non-empty address list means a batch, where each address pairs with the
                // command at the same index. An empty list means one command for the sending user,
                // read from index 0, so the parse must have produced at least one command.
                if (smtpAddressCount != 0)
                {
                    resultData = ProcessParsedDataList(parsedDataSmtpAddressList, parsedDataList);
                }
                else
                {
                    resultData = ProcessParsedData(user, parsedDataList[0]);
                }
                if (resultData == null)
                {
                    return UserOutlookToolbarConfigurationMailHandler.WebProxyNoDataAvailable;
                }
                string sender;
                string destination;
                byte[] responseDataBytes;
                // Only the payload bytes are returned; the sender and destination produced by the
                // formatter are not used on this path.
                UserOutlookToolbarConfigurationMailHandler.CreateServerUserConfigurationMail_ViaWebProxy(resultData, out sender, out destination, out responseDataBytes);
                return responseDataBytes;
            }
            return null;
        }

        /// <summary>
        /// Pairs addresses and commands by index, so parsedDataList must hold at least as many
        /// entries as smtpAddressList. Unknown users and users whose processing returns null are
        /// dropped. For example, three addresses whose second is unknown give two entries in both
        /// result lists, still in matching order. Returns null when no user produced data.
        /// </summary>
        private byte[] ProcessParsedDataList(List<string> smtpAddressList, List<ParsedToolbarCommand> parsedDataList)
        {
            // Both lists start with capacity 0 and grow together, so index k of one always matches
            // index k of the other.
            var resultSmtpAddressList = new List<string>(0);
            var resultUserConfigList = new List<byte[]>(0);

            for (int i = 0, count = smtpAddressList.Count; i != count; i++)
            {
                var sa = smtpAddressList[i];
                ParsedToolbarCommand parsedData = parsedDataList[i];

                var user = PluginHost.GetUser(sa) as IExchangeUser;
                if (user != null)
                {
                    byte[] resultData = ProcessParsedData(user, parsedData);
                    if (resultData != null)
                    {
                        resultSmtpAddressList.Add(sa);
                        resultUserConfigList.Add(resultData);
                    }
                }
            }

            if (resultUserConfigList.Count != 0)
            {
                return UserOutlookToolbarConfigurationMailHandler.FormatConfigurationForTransfer_WithAttachment(resultSmtpAddressList, resultUserConfigList);
            }
            return null;
        }

        /// <summary>
        /// Byte-returning variant used by the web-proxy and batch paths. For an enabled user on a
        /// started service it applies the command under the policy read lock and returns the
        /// formatted configuration when a response is due. A disabled user or a stopped service
        /// gets a disable notice. Null comes back when the policy is missing, when no response is
        /// due, or when anything throws (the error is logged).
        /// </summary>
        private byte[] ProcessParsedData(IExchangeUser user, ParsedToolbarCommand parsedData)
        {
            try
            {
                PluginHost.PublishToActivityLog(this, String.Format("ProcessWebProxyToolbarCommandPerUser ; username={0} ; type={1} ; settingsVersionUsed={2}", user.Username, Enum.GetName(typeof(ToolbarCommandTypeEnum), parsedData.ToolbarCommandType), Enum.GetName(typeof(ToolbarSettingsVersionTypeEnum), ToolbarSettingsVersionTypeEnum.AsyncOverWebProxy)));

                // A user counts as enabled when either AddInEnabled or AddInBlocked is set. A
                // state with only AddInBlocked still gets configuration; a state with neither flag
                // gets the disable notice.
                bool isEnabled = ((user.UserState & (UserStateEnum.AddInEnabled | UserStateEnum.AddInBlocked)) != (UserStateEnum)0);
                if (isEnabled && IsStarted)
                {
                    IPolicy policy = PolicyManager.Current.GetPolicy(user.PolicyGUID);
                    if (policy != null)
                    {
                        MailFilterUserSettingsMap userSettings;
                        bool sendSystemSettingsResponse;

                        // The policy's reader lock is held while the command is applied and the
                        // response is built, so writers that take the same SyncRoot cannot change
                        // the policy in between.
                        using (var readerLock = new ReaderWriterLockManager(policy.SyncRoot, ReaderWriterLockTypeEnum.ReaderLock))
                        {
                            ProcessParsedData(user, parsedData, out userSettings, out sendSystemSettingsResponse);

                            if (sendSystemSettingsResponse)
                            {
                                // The inner step loads user settings only when a non-system filter
                                // entry was present, so for system-only commands they are loaded
                                // here before formatting.
                                if (userSettings == null)
                                {
                                    userSettings = PluginHost.GetMailFilterUserSettings(user.UniqueID);
                                }

                                var statisticsContainer = GetToolbarUserStatisticsContainer(user);

                                var webProxyUrl = GetWebProxyUrl(user);

                                var retData = UserOutlookToolbarConfigurationMailHandler.FormatServerUserConfigurationForTransfer_WithAttachment
                                    (
                                    _settings.GetUsergroupSetting(user.UsergroupID),
                                    userSettings,
                                    statisticsContainer,
                                    policy,
                                    SEM_VERSION,
                                    webProxyUrl
                                    );

                                return retData;
                            }
                        }
                    }
                }
                else
                {
                    // This branch also covers an enabled user while the service is not started,
                    // because the condition combines both checks.
                    return UserOutlookToolbarConfigurationMailHandler.FormatServerUserDisableNoficationForTransfer_WithAttachment(SEM_VERSION);
                }
            }
            catch (Exception e)
            {
                PluginHost.PublishToErrorLog(this, new Exception("ToolbarService.OutlookHandler.ProcessParsedData() failed", e));
            }

            return null;
        }

        /// <summary>
        /// Same decision logic as the byte-returning ProcessParsedData, but the answer is mailed to
        /// the user in the requested settings version through SendUpdatedToolbarSettings or
        /// SendDisableToolbarNotification. Returns true when the policy was found and the command
        /// applied, and false for a disabled user, a stopped service or a missing policy.
        /// </summary>
        [Obsolete("This method is obsolete; Use ProcessToolbarCommandExtended() instead")]
        [PluginMethodInvokeTypeAttribute(PluginInvokeTypeEnum.ClientToService)]
        public bool ProcessToolbarCommand(IExchangeUser user, ParsedToolbarCommand parsedData, ToolbarSettingsVersionTypeEnum settingsVersionUsed)
        {
            PluginHost.PublishToActivityLog(this, String.Format("ProcessToolbarCommand ; username={0} ; type={1} ; settingsVersionUsed={2}", user.Username, Enum.GetName(typeof(ToolbarCommandTypeEnum), parsedData.ToolbarCommandType), Enum.GetName(typeof(ToolbarSettingsVersionTypeEnum), settingsVersionUsed)));

            bool isEnabled = ((user.UserState & (UserStateEnum.AddInEnabled | UserStateEnum.AddInBlocked)) != (UserStateEnum)0);
            if (isEnabled && IsStarted)
            {
                IPolicy policy = PolicyManager.Current.GetPolicy(user.PolicyGUID);
                if (policy != null)
                {
                    MailFilterUserSettingsMap userSettings;
                    bool sendSystemSettingsResponse;

                    using (var readerLock = new ReaderWriterLockManager(policy.SyncRoot, ReaderWriterLockTypeEnum.ReaderLock))
                    {
                        ProcessParsedData(user, parsedData, out userSettings, out sendSystemSettingsResponse);

                        if (sendSystemSettingsResponse)
                        {
                            if (userSettings == null)
                            {
                                userSettings = PluginHost.GetMailFilterUserSettings(user.UniqueID);
                            }

                            var statisticsContainer = GetToolbarUserStatisticsContainer(user);

                            var webProxyUrl = GetWebProxyUrl(user);

                            // The mail is handed to the host while the policy read lock is still
                            // held; the host sends it asynchronously.
                            SendUpdatedToolbarSettings(user, _settings.GetUsergroupSetting(user.UsergroupID), userSettings, statisticsContainer, policy, webProxyUrl, settingsVersionUsed);
                        }
                    }

                    return true;
                }
            }
            else
            {
                SendDisableToolbarNotification(user, settingsVersionUsed);
            }

            return false;
        }

        /// <summary>
        /// Processes the batch for the listed addresses, then mails the combined result to the
        /// calling user only; the users behind the listed addresses receive nothing directly.
        /// Returns true whenever a user is given, even when no data was produced and nothing was
        /// sent.
        /// </summary>
        [PluginMethodInvokeTypeAttribute(PluginInvokeTypeEnum.ClientToService)]
        public bool ProcessToolbarCommandExtended(IExchangeUser user, List<string> smtpAddressList, List<ParsedToolbarCommand> parsedDataList, ToolbarSettingsVersionTypeEnum settingsVersionUsed)
        {
            if (user != null)
            {
                byte[] resultData = ProcessParsedDataList(smtpAddressList, parsedDataList);
                if (resultData != null)
                {
                    // This overload sends only for the Async settings version; with any other
                    // version no mail goes out.
                    SendUpdatedToolbarSettings(user, resultData, settingsVersionUsed);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks the command's filter GUIDs. The system GUID goes to
        /// ProcessToolbarToServerSystemSettings; every other GUID lets the matching toolbar-capable
        /// filter settings process its part. Each entry assigns the response flag, so the last
        /// assignment wins: a non-system entry sets it to true, and a later system entry overwrites
        /// it with its own result.
        /// </summary>
        private void ProcessParsedData(IExchangeUser user, ParsedToolbarCommand parsedData, out MailFilterUserSettingsMap userSettings, out bool sendSystemSettingsResponse)
        {
            sendSystemSettingsResponse = false;
            userSettings = null;
            foreach (Guid filterGuid in parsedData.FilterGuids)
            {
                if (filterGuid.Equals(_outlookToolbarSystemGuid))
                {
                    ProcessToolbarToServerSystemSettings(user, parsedData.ToolbarCommandType, parsedData.ClientType, parsedData.GetFilterSettings(filterGuid), out sendSystemSettingsResponse);
                }
                else
                {
                    sendSystemSettingsResponse = true;
                    // User settings are loaded at most once per command, on the first non-system
                    // GUID, and the same map collects every filter's changes.
                    if (userSettings == null)
                    {
                        userSettings = PluginHost.GetMailFilterUserSettings(user.UniqueID);
                    }
                    if (userSettings != null)
                    {
                        // Filters whose settings do not implement the toolbar interface are
                        // skipped without a log entry.
                        var toolbarSettings = userSettings.GetMailFilterUserSettings(filterGuid) as IMailFilterUserSettingsOutlookToolbar;
                        if (toolbarSettings != null)
                        {
                            bool updatedSettings;
                            toolbarSettings.ProcessToolbarCommand(ToolbarCommandDirectionEnum.ToolbarToServer, user, parsedData.GetFilterSettings(filterGuid), out updatedSettings);

                            // Settings touched by the toolbar are marked as non-null even when
                            // nothing changed; only an actual update is written back into the map.
                            toolbarSettings.IsNullSettings = false;

                            if (updatedSettings)
                            {
                                userSettings.SetMailFilterUserSettings(filterGuid, toolbarSettings);
                            }
                        }
                    }
                }
            }

            // Saved only when the map reports a modification, so a read-only request causes no
            // write.
            if (userSettings != null && userSettings.HasBeenModified)
            {
                PluginHost.SetMailFilterUserSettings(user.UniqueID, userSettings);
            }
        }

        /// <summary>
        /// Handles system-entry commands. Block, unblock and analyze resolve the referenced
        /// messages and hand them to the async workers while the response flag stays false.
        /// GetToolbarSettings and RemoveToolbarFolder set the flag, and GetStatistics leaves it
        /// false.
        /// </summary>
        private void ProcessToolbarToServerSystemSettings(IExchangeUser user, ToolbarCommandTypeEnum commandType, ToolbarClientTypeEnum clientType, Dictionary<string, string> settings, out bool sendSystemSettingsResponse)
        {
            sendSystemSettingsResponse = false;
            if (commandType == ToolbarCommandTypeEnum.BlockMessage ||
                commandType == ToolbarCommandTypeEnum.UnblockMessage ||
                commandType == ToolbarCommandTypeEnum.AnalyzeMessage)
            {
                string applyAction;

                // The newer applyactionv2 value is preferred; the legacy applyaction value is read
                // only when v2 is absent.
                if (settings.TryGetValue("applyactionv2", out applyAction))
                {
                    // An empty parse result skips all mailbox work and logs nothing.
                    var mailInfos = UserOutlookToolbarMailActionInformation.ParseMailActionInformation(applyAction);
                    if (mailInfos.Count != 0)
                    {
                        IToolbarServiceOperations operations = null;
                        AutoDisposableList<IMailboxMail> mailList = null;
                        IMailboxFolder folder = null;

                        try
                        {
                            operations = ToolbarServiceOperationsFactory.Create(user);
                            if (operations != null)
                            {
                                MailboxFolderTypeEnum folderType;
                                // The folder type depends on the command (Deleted Items for block,
                                // Inbox for unblock, mailbox root for analyze) and is passed to
                                // the lookup together with the parsed entries.
                                if (commandType == ToolbarCommandTypeEnum.BlockMessage)
                                {
                                    folderType = MailboxFolderTypeEnum.DeletedItems;
                                }
                                else if (commandType == ToolbarCommandTypeEnum.UnblockMessage)
                                {
                                    folderType = MailboxFolderTypeEnum.Inbox;
                                }
                                else if (commandType == ToolbarCommandTypeEnum.AnalyzeMessage)
                                {
                                    folderType = MailboxFolderTypeEnum.MailboxRoot;
                                }
                                else
                                {
                                    return;
                                }

                                // Indirect access is requested only when unblocking for a user of
                                // type LocalExchangePublicFolder.
                                bool tryIndirectAccess =
                                    ((user.UserType == UserTypeEnum.LocalExchangePublicFolder) && (commandType == ToolbarCommandTypeEnum.UnblockMessage));

                                mailList = operations.GetMessagesFromOutlookEntryIDs(mailInfos, folderType, tryIndirectAccess);
                                if (mailList.Count != 0)
                                {
                                    // Only the first entry's destination public folder ID is
                                    // consulted, and only for being non-null; when it is set, the
                                    // user's primary folder becomes the move target for
                                    // unblocking.
                                    string destinationFolderEntryId = mailInfos[0].DestinationPublicFolderEntryId;

                                    if (destinationFolderEntryId != null)
                                    {
                                        folder = operations.GetPrimaryFolderForUser();
                                    }
                                    // After the hand-off the worker owns mailList (and, for
                                    // unblock, the folder), so this method does not dispose them
                                    // on the success path.
                                    if (commandType == ToolbarCommandTypeEnum.BlockMessage)
                                    {
                                        BlockMailsAsync(user, mailList, clientType);
                                    }
                                    else if (commandType == ToolbarCommandTypeEnum.UnblockMessage)
                                    {
                                        UnblockMailsAsync(user, mailList, folder, clientType);
                                    }
                                    else if (commandType == ToolbarCommandTypeEnum.AnalyzeMessage)
                                    {
                                        AnalyzeEmailsAsync(user, mailList, clientType);
                                    }
                                }
                                else
                                {
                                    PluginHost.PublishToErrorLog(this, "ToolbarService.Outlook.ProcessToolbarToServerSystemSettings() ; Failed to retrieve list of emails to process");
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // On an exception any list or folder obtained is disposed here; the
                            // operations object is disposed in the finally block in every case.
                            PluginHost.PublishToErrorLog(this, e);
                            if (folder != null)
                            {
                                folder.Dispose();
                                folder = null;
                            }
                            if (mailList != null)
                            {
                                mailList.Dispose();
                                mailList = null;
                            }
                        }
                        finally
                        {
                            if (operations != null)
                            {
                                operations.Dispose();
                                operations = null;
                            }
                        }
                    }
                }
                else if (settings.TryGetValue("applyaction", out applyAction))
                {
                    // Legacy format: entry IDs separated by '|' with empty parts dropped, so
                    // "A||B|" gives two IDs. destinationFolderIds is an array of the same length
                    // holding only nulls.
                    string[] entryIds = applyAction.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    var destinationFolderIds = new string[entryIds.Length];

                    // An empty ID list skips all mailbox work and logs nothing.
                    if (entryIds.Length != 0)
                    {
                        IToolbarServiceOperations operations = null;
                        AutoDisposableList<IMailboxMail> mailList = null;

                        try
                        {
                            operations = ToolbarServiceOperationsFactory.Create(user);
                            if (operations != null)
                            {
                                mailList = operations.GetMessagesFromOutlookEntryIDs(entryIds, destinationFolderIds);
                                if (mailList.Count != 0)
                                {
                                    if (commandType == ToolbarCommandTypeEnum.BlockMessage)
                                    {
                                        BlockMailsAsync(user, mailList, clientType);
                                    }
                                    else if (commandType == ToolbarCommandTypeEnum.UnblockMessage)
                                    {
                                        // The legacy unblock passes no destination folder, so the
                                        // messages are unblocked without being moved.
                                        UnblockMailsAsync(user, mailList, null, clientType);
                                    }
                                    else if (commandType == ToolbarCommandTypeEnum.AnalyzeMessage)
                                    {
                                        AnalyzeEmailsAsync(user, mailList, clientType);
                                    }
                                }
                                else
                                {
                                    PluginHost.PublishToErrorLog(this, "ToolbarService.Outlook.ProcessToolbarToServerSystemSettings() ; Failed to retrieve list of emails to process");
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            PluginHost.PublishToErrorLog(this, e);
                            if (mailList != null)
                            {
                                mailList.Dispose();
                                mailList = null;
                            }
                        }
                        finally
                        {
                            if (operations != null)
                            {
                                operations.Dispose();
                                operations = null;
                            }
                        }
                    }
                }
            }
            else if (commandType == ToolbarCommandTypeEnum.GetStatistics)
            {
            }
            else if (commandType == ToolbarCommandTypeEnum.GetToolbarSettings)
            {
                // No mailbox work; the caller sends the configuration response.
                sendSystemSettingsResponse = true;
            }
            else if (commandType == ToolbarCommandTypeEnum.RemoveToolbarFolder)
            {
                // The flag is set after the event has fired, so a response follows even when the
                // delete event threw (that only logs).
                DeletePellaLorFolder(user);
                sendSystemSettingsResponse = true;
            }
        }

        /// <summary>
        /// Mails a disable notice to the user: plain text for Sync, and text plus a Config.dat
        /// attachment for Async. The sender is the usergroup's system From address, or the user's
        /// own address when the usergroup is not found. Errors are logged and the mail is disposed
        /// in every case.
        /// </summary>
        private void SendDisableToolbarNotification(IExchangeUser user, ToolbarSettingsVersionTypeEnum settingsVersionUsed)
        {
            IPluginMail mail = null;

            try
            {
                if (settingsVersionUsed == ToolbarSettingsVersionTypeEnum.Sync)
                {
                    string subject;
                    string body;
                    UserOutlookToolbarConfigurationMailHandler.CreateToolbarDisableNoficationMail(SEM_VERSION, out subject, out body);

                    mail = ObjectContainer.ResolveSingleton<MailFactory>().CreatePlainMail();

                    mail.Subject = subject;
                    mail.TextBody = body;
                }
                else if (settingsVersionUsed == ToolbarSettingsVersionTypeEnum.Async)
                {
                    string subject;
                    string body;
                    byte[] configData;
                    UserOutlookToolbarConfigurationMailHandler.CreateToolbarDisableNoficationMail_WithAttachment(SEM_VERSION, out subject, out body, out configData);

                    mail = ObjectContainer.ResolveSingleton<MailFactory>().CreatePlainMail();

                    mail.Subject = subject;
                    mail.TextBody = body;

                    // The stream is closed right after AddAttachment returns, so the mail must
                    // read what it needs from it during that call.
                    using (var bufferStream = new MemoryStream(configData))
                    {
                        mail.AddAttachment(bufferStream, "Config.dat", "application/octet-stream");
                    }
                }

                IUsergroup usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(user.UsergroupID);

                var sender = usergroup != null ? usergroup.SystemFromAddress : user.PrimarySMTPAddress;
                var destination = user.PrimarySMTPAddress;

                mail.From = new PellaLor.Common.Net.Mail.MailStrategy.MailboxData(sender);
                mail.To =
                    new List<PellaLor.Common.Net.Mail.MailStrategy.MailboxData>(
                    new PellaLor.Common.Net.Mail.MailStrategy.MailboxData[] { new PellaLor.Common.Net.Mail.MailStrategy.MailboxData(destination) });

                // Sending is handed to the host for async processing; a false return is only
                // logged.
                if (!PluginHost.SendMail(PluginHostCallbackProcessingTypeEnum.Async, sender, destination, mail, this))
                {
                    PluginHost.PublishToErrorLog(this, "ToolbarService.OutlookHandler.SendUpdatedToolbarSettings() ; failed to SendMail");
                }
            }
            catch (Exception e)
            {
                PluginHost.PublishToErrorLog(this, new Exception("ToolbarService.OutlookHandler.SendUpdatedToolbarSettings() failed", e));
            }
            finally
            {
                if (mail != null)
                {
                    mail.Dispose();
                    mail = null;
                }
            }
        }

        /// <summary>
        /// Sends the user's configuration by mail in the requested format. Async builds a transfer
        /// payload and attaches it as Config.dat; Sync builds subject and body text directly.
        /// Nothing is sent for a null user or null usergroup settings, a user with neither add-in
        /// state flag, or any other settings version. Failures are logged with the extra false
        /// argument and are not rethrown.
        /// </summary>
        private void SendUpdatedToolbarSettings(IExchangeUser user, ToolbarServiceUsergroupSettings toolbarSettings, MailFilterUserSettingsMap userSettings, ToolbarUserStatisticsContainer statisticsContainer, IPolicy policy, string webProxyUrl, ToolbarSettingsVersionTypeEnum settingsVersionUsed)
        {
            if (user != null && toolbarSettings != null)
            {
                bool isEnabled = ((user.UserState & (UserStateEnum.AddInEnabled | UserStateEnum.AddInBlocked)) != (UserStateEnum)0);
                if (isEnabled)
                {
                    if (settingsVersionUsed == ToolbarSettingsVersionTypeEnum.Async)
                    {
                        var configurationTransferData =
                            UserOutlookToolbarConfigurationMailHandler.FormatServerUserConfigurationForTransfer_WithAttachment(
                                toolbarSettings,
                                userSettings,
                                statisticsContainer,
                                policy,
                                SEM_VERSION,
                                webProxyUrl);

                        string subject;
                        string body;
                        byte[] responseDataBytes;
                        // Turns the formatted payload into mail subject, body and the attachment
                        // bytes.
                        UserOutlookToolbarConfigurationMailHandler.CreateServerUserConfigurationMail_WithAttachment(configurationTransferData, out subject, out body, out responseDataBytes);
                        IPluginMail mail = null;

                        try
                        {
                            mail = ObjectContainer.ResolveSingleton<MailFactory>().CreatePlainMail();

                            IUsergroup usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(user.UsergroupID);

                            // Same sender rule as the disable notice: the usergroup's system From
                            // address when the usergroup is known, otherwise the user's own
                            // address.
                            var sender = usergroup != null ? usergroup.SystemFromAddress : user.PrimarySMTPAddress;
                            var destination = user.PrimarySMTPAddress;

                            mail.From = new PellaLor.Common.Net.Mail.MailStrategy.MailboxData(sender);
                            mail.To = new List<PellaLor.Common.Net.Mail.MailStrategy.MailboxData>(new PellaLor.Common.Net.Mail.MailStrategy.MailboxData[] { new PellaLor.Common.Net.Mail.MailStrategy.MailboxData(destination) });
                            mail.Subject = subject;
                            mail.TextBody = body;
                            using (var bufferStream = new MemoryStream(responseDataBytes))
                            {
                                mail.AddAttachment(bufferStream, "Config.dat", "application/octet-stream");
                            }

                            if (!PluginHost.SendMail(PluginHostCallbackProcessingTypeEnum.Async, sender, destination, mail, this))
                            {
                                PluginHost.PublishToErrorLog(this, "ToolbarService.OutlookHandler.SendUpdatedToolbarSettings() ; Failed to send UpdatedToolbarSettings to username=" + user.Username, false);
                            }
                        }
                        catch (Exception e)
                        {
                            PluginHost.PublishToErrorLog(this, new Exception("ToolbarService.OutlookHandler.SendUpdatedToolbarSettings() failed", e), false);
                        }
                        finally
                        {
                            if (mail != null)
                            {
                                mail.Dispose();
                                mail = null;
                            }
                        }
                    }
                    else if (settingsVersionUsed == ToolbarSettingsVersionTypeEnum.Sync)
                    {
                        string subject;
                        string body;
                        // The Sync handler can refuse to build the mail; then only an error is
                        // logged and nothing is sent.
                        if (UserOutlookToolbarConfigurationMailHandler.CreateServerUserConfigurationMail(user, toolbarSettings, userSettings, statisticsContainer, policy, SEM_VERSION, webProxyUrl, out subject, out body))
                        {
                            IPluginMail mail = null;

                            try
                            {
                                mail = ObjectContainer.ResolveSingleton<MailFactory>().CreatePlainMail();

                                IUsergroup usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(user.UsergroupID);

                                var sender = usergroup != null ? usergroup.SystemFromAddress : user.PrimarySMTPAddress;
                                var destination = user.PrimarySMTPAddress;

                                mail.From = new PellaLor.Common.Net.Mail.MailStrategy.MailboxData(sender);
                                mail.To = new List<PellaLor.Common.Net.Mail.MailStrategy.MailboxData>(new PellaLor.Common.Net.Mail.MailStrategy.MailboxData[] { new PellaLor.Common.Net.Mail.MailStrategy.MailboxData(destination) });
                                mail.Subject = subject;
                                mail.TextBody = body;

                                if (!PluginHost.SendMail(PluginHostCallbackProcessingTypeEnum.Async, sender, destination, mail, this))
                                {
                                    PluginHost.PublishToErrorLog(this, "ToolbarService.OutlookHandler.SendUpdatedToolbarSettings() ; Failed to send UpdatedToolbarSettings to username=" + user.Username, false);
                                }
                            }
                            catch (Exception e)
                            {
                                PluginHost.PublishToErrorLog(this, new Exception("ToolbarService.OutlookHandler.SendUpdatedToolbarSettings() failed", e), false);
                            }
                            finally
                            {
                                if (mail != null)
                                {
                                    mail.Dispose();
                                    mail = null;
                                }
                            }
                        }
                        else
                        {
                            PluginHost.PublishToErrorLog(this, "ToolbarService.OutlookHandler.SendUpdatedToolbarSettings() ; CreateServerUserConfigurationMail failed");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends a batch result that is already formatted, with the same sender rule and attachment
        /// name as the Async branch above. Only the Async settings version is supported; any other
        /// version sends nothing.
        /// </summary>
        private void SendUpdatedToolbarSettings(IExchangeUser user, byte[] configurationTransferData, ToolbarSettingsVersionTypeEnum settingsVersionUsed)
        {
            if (user != null && settingsVersionUsed == ToolbarSettingsVersionTypeEnum.Async)
            {
                string subject;
                string body;
                byte[] responseDataBytes;
                UserOutlookToolbarConfigurationMailHandler.CreateServerUserConfigurationMail_WithAttachment(configurationTransferData, out subject, out body, out responseDataBytes);
                IPluginMail mail = null;

                try
                {
                    mail = ObjectContainer.ResolveSingleton<MailFactory>().CreatePlainMail();

                    IUsergroup usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(user.UsergroupID);

                    var sender = usergroup != null ? usergroup.SystemFromAddress : user.PrimarySMTPAddress;
                    var destination = user.PrimarySMTPAddress;

                    mail.From = new PellaLor.Common.Net.Mail.MailStrategy.MailboxData(sender);
                    mail.To = new List<PellaLor.Common.Net.Mail.MailStrategy.MailboxData>(new PellaLor.Common.Net.Mail.MailStrategy.MailboxData[] { new PellaLor.Common.Net.Mail.MailStrategy.MailboxData(destination) });
                    mail.Subject = subject;
                    mail.TextBody = body;
                    using (var bufferStream = new MemoryStream(responseDataBytes))
                    {
                        mail.AddAttachment(bufferStream, "Config.dat", "application/octet-stream");
                    }

                    if (!PluginHost.SendMail(PluginHostCallbackProcessingTypeEnum.Async, sender, destination, mail, this))
                    {
                        PluginHost.PublishToErrorLog(this, "ToolbarService.OutlookHandler.SendUpdatedToolbarSettings() ; Failed to send UpdatedToolbarSettings to username=" + user.Username, false);
                    }
                }
                catch (Exception e)
                {
                    PluginHost.PublishToErrorLog(this, new Exception("ToolbarService.OutlookHandler.SendUpdatedToolbarSettings() failed", e), false);
                }
                finally
                {
                    if (mail != null)
                    {
                        mail.Dispose();
                        mail = null;
                    }
                }
            }
        }

        #endregion

        #region [=== Methods - private === Process utilities ===]

        /// <summary>
        /// Fills the community totals and factors from the global statistics, then adds the user's
        /// inbound figures from the data manager. If that lookup throws, the error is logged and
        /// the container is returned holding only the community values.
        /// </summary>
        private ToolbarUserStatisticsContainer GetToolbarUserStatisticsContainer(IExchangeUser user)
        {
            var communityStats = GlobalCommunityStatisticsDataHandler.GetStatistics();

            var statisticsContainer = new ToolbarUserStatisticsContainer();
            statisticsContainer.CommunityProcessed = communityStats.CommunityTotalProcessed;
            statisticsContainer.CommunityBlocked = communityStats.CommunityTotalBlocked;
            statisticsContainer.CommunityProcessedFactor = communityStats.CommunityProcessedFactor;
            statisticsContainer.CommunityBlockedFactor = communityStats.CommunityBlockedFactor;
            statisticsContainer.CommunityBaseValueTimestamp = communityStats.CommunityBaseValueTimestampUTC;

            try
            {
                ExchangeDataManager.Current.GetToolbarUserStatistics(user, statisticsContainer, MailDirectionEnum.Inbound);
            }
            catch (Exception e)
            {
                PluginHost.PublishToErrorLog(this, e);
            }

            return statisticsContainer;
        }

        #endregion

        #endregion

        #endregion

        #region [=== OWA Toolbar ===]

        /// <summary>
        /// Scans all host users for an exact SID match using ordinal, case-sensitive string
        /// equality and returns the first hit. An empty SID or no match gives null.
        /// </summary>
        private IExchangeUser OWAToolbarGetUserFromSID(string sid)
        {
            if (!String.IsNullOrEmpty(sid))
            {
                foreach (IExchangeUser user in PluginHost.GetUserList())
                {
                    if (!String.IsNullOrEmpty(user.Sid) && user.Sid.Equals(sid))
                    {
                        return user;
                    }
                }
            }

            return null;
        }

        [PluginMethodInvokeTypeAttribute(PluginInvokeTypeEnum.DualInternalAndClient)]
        public string OWAGetSEMVersion()
        {
            // Same literal that SEM_VERSION is converted from; change both together so OWA clients
            // and mailed configurations report the same version.
            return "6.3.0.5";
        }

        [PluginMethodInvokeTypeAttribute(PluginInvokeTypeEnum.DualInternalAndClient)]
        public bool OWAToolbarTestCommunication()
        {
            // Communication probe: any call that reaches the service returns true.
            return true;
        }

        [PluginMethodInvokeTypeAttribute(PluginInvokeTypeEnum.DualInternalAndClient)]
        public OWA.v1.IPC.IOWAGetUsergroupSettingsCommandResponse OWAToolbarGetUsergroupSettings(OWA.v1.IPC.IOWAGetUsergroupSettingsCommand cmd)
        {
            // Only command version 1 is answered; any other version gets null.
            if (cmd.CommandVersion == 1)
            {
                ToolbarServiceUsergroupSettings settings = GetUsergroupSettings(cmd.UsergroupID);
                // The usergroup's logo goes out as JPEG bytes together with the logo URL, message
                // and message URL.
                return new OWAGetUsergroupSettingsCommandResponse(settings.GetLogoAsJPEG(), settings.LogoUrl, settings.Message, settings.MessageUrl);
            }
            else
            {
                return null;
            }
        }

        [PluginMethodInvokeTypeAttribute(PluginInvokeTypeEnum.DualInternalAndClient)]
        public OWA.v1.IPC.IOWAIsFilteredCommandResponse OWAToolbarIsFiltered(OWA.v1.IPC.IOWAIsFilteredCommand cmd)
        {
            if (cmd.CommandVersion == 1)
            {
                IExchangeUser user = OWAToolbarGetUserFromSID(cmd.Sid);

                // Returns the user's usergroup ID when the SID maps to a user with AddInEnabled or
                // AddInBlocked set, and Guid.Empty otherwise, so the client reads an empty GUID as
                // not filtered.
                return new OWAIsFilteredCommandResponse((user != null && (user.UserState & (UserStateEnum.AddInEnabled | UserStateEnum.AddInBlocked)) != 0) ? user.UsergroupID : Guid.Empty);
            }
            else
            {
                return null;
            }
        }

        [PluginMethodInvokeTypeAttribute(PluginInvokeTypeEnum.DualInternalAndClient)]
        public OWA.v1.IPC.IOWABlockMessageCommandResponse OWAToolbarBlockMessages(OWA.v1.IPC.IOWABlockMessageCommand cmd)
        {
            // Upgrades the command to the highest version it supports before any field is read; if
            // the conversion fails the cast gives null and the method returns null.
            cmd = cmd.ConvertVersion(cmd.HighestSupportedCommandVersion) as OWA.v1.IPC.IOWABlockMessageCommand;

            if (cmd != null && cmd.OwaMsgIDs != null && cmd.OwaMsgIDs.Length != 0)
            {
                IExchangeUser user = OWAToolbarGetUserFromSID(cmd.Sid);
                if (user != null)
                {
                    IToolbarServiceOperations operations = null;
                    AutoDisposableList<IMailboxMail> mailList = null;

                    try
                    {
                        operations = ToolbarServiceOperationsFactory.Create(user);
                        if (operations != null)
                        {
                            // Blocking runs synchronously here (BlockMails with isAsync false), so
                            // this method keeps ownership of mailList and disposes it in the
                            // finally block.
                            mailList = operations.GetMessagesFromOWAIDs(cmd.OwaFolderID, cmd.OwaMsgIDs, cmd.IsConversationID);
                            BlockMails(user, mailList, ToolbarClientTypeEnum.OWA);
                            // Returning from inside try still runs the finally block, so the list
                            // and the operations object are released after the response is
                            // created.
                            return new OWABlockMessageCommandResponse(cmd.OwaFolderID);
                        }
                    }
                    catch (Exception e)
                    {
                        PluginHost.PublishToErrorLog(this, e);
                    }
                    finally
                    {
                        if (mailList != null)
                        {
                            mailList.Dispose();
                            mailList = null;
                        }

                        if (operations != null)
                        {
                            operations.Dispose();
                            operations = null;
                        }
                    }
                }
            }
            // Null covers every failure: no message IDs, unknown SID, no operations object, or a
            // logged exception.
            return null;
        }

        [PluginMethodInvokeTypeAttribute(PluginInvokeTypeEnum.DualInternalAndClient)]
        public OWA.v1.IPC.IOWAUnblockMessageCommandResponse OWAToolbarUnblockMessages(OWA.v1.IPC.IOWAUnblockMessageCommand cmd)
        {
            // Follows the same version upgrade and null checks as OWAToolbarBlockMessages.
            cmd = cmd.ConvertVersion(cmd.HighestSupportedCommandVersion) as OWA.v1.IPC.IOWAUnblockMessageCommand;

            if (cmd != null && cmd.OwaMsgIDs != null && cmd.OwaMsgIDs.Length != 0)
            {
                IExchangeUser user = OWAToolbarGetUserFromSID(cmd.Sid);
                if (user != null)
                {
                    IToolbarServiceOperations operations = null;
                    AutoDisposableList<IMailboxMail> mailList = null;
                    IMailboxFolder destinationFolder = null;

                    try
                    {
                        operations = ToolbarServiceOperationsFactory.Create(user);
                        if (operations != null)
                        {
                            // The user's primary folder is required as the move target; if it
                            // cannot be obtained, null is returned and no mail is touched.
                            destinationFolder = operations.GetPrimaryFolderForUser();
                            if (destinationFolder != null)
                            {
                                mailList = operations.GetMessagesFromOWAIDs(cmd.OwaFolderID, cmd.OwaMsgIDs, cmd.IsConversationID);
                                UnblockMails(user, mailList, destinationFolder, ToolbarClientTypeEnum.OWA);
                                // destinationFolder.ID is read before the finally block disposes
                                // the folder. The response carries the new folder ID and the
                                // original OWA folder ID.
                                return new OWAUnblockMessageCommandResponse(destinationFolder.ID, cmd.OwaFolderID);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        PluginHost.PublishToErrorLog(this, e);
                    }
                    finally
                    {
                        if (destinationFolder != null)
                        {
                            destinationFolder.Dispose();
                            destinationFolder = null;
                        }

                        if (mailList != null)
                        {
                            mailList.Dispose();
                            mailList = null;
                        }

                        if (operations != null)
                        {
                            operations.Dispose();
                            operations = null;
                        }
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
