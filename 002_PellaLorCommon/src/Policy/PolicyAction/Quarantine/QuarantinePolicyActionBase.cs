using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Compression;
using static PellaLor.Common.Net.Mail.MailStrategy;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.PolicyAction.Quarantine.Service;
using PellaLor.Common.Policy;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Policy.PolicyAction.Quarantine
{
    /// <summary>
    /// Shared base for the inbound and internal/outbound quarantine actions. Subclasses supply only
    /// the mail direction and module GUID; capturing, storing and managing quarantined mail all
    /// happen here.
    /// </summary>
    public abstract class QuarantinePolicyActionBase : PolicyAction, IQuarantineManagerPolicyAction
    {
        /// <summary>
        /// Kept equal to QuarantinePolicyActionInformationProvider.DEFAULT_ACTION_ORDER, so the
        /// reported order and the default order agree.
        /// </summary>
        private const int _actionOrder = 5000;
        /// <summary>
        /// This event tag is used to distribute a quarantined email for storage.
        /// </summary>
        internal const string EVENTTAG_POLICY_ACTION_STORE_QUARANTINED_EMAIL = "QUARANTINEPOLICYACTIONSTOREEMAIL";
        /// <summary>
        /// This event tag is used to request sending of the quarantine message.
        /// </summary>
        internal const string EVENTTAG_POLICY_ACTION_SEND_QUARANTINE_MESSAGE = "QUARANTINEPOLICYACTIONSENDQUARANTINEMESSAGE";
        /// <summary>
        /// This event tag is used to distribute the reloaded settings of this policy action.
        /// </summary>
        internal const string EVENTTAG_POLICY_ACTION_LOAD_SETTINGS = "QUARANTINEPOLICYACTIONLOADSETTINGS";
        /// <summary>
        /// This event tag is used to receive notification of the reloaded settings of this policy action.
        /// </summary>
        internal const string EVENTTAG_POLICY_ACTION_RELOAD_SETTINGS = "QUARANTINEPOLICYACTIONRELOADSETTINGS";

        /// <summary>
        /// When no recipient was specified in the transaction, this
        /// string is used as the recipient for the quarantine message.
        /// </summary>
        private const string UNDISCLOSED_RECIPIENT = "UNDISCLOSED";
        /// <summary>
        /// When no subject was specified in the transaction, this
        /// string is used as the subject for the quarantine message.
        /// </summary>
        private const string EMPTY_SUBJECT = "[EMPTY]";
        /// <summary>
        /// When no extract was able to be determined from the email, this
        /// string is used as the extract for the quarantine message.
        /// </summary>
        private const string EMPTY_EXTRACT = "[EMPTY]";
        /// <summary>
        /// Limit on the length of the email extract.
        /// </summary>
        private const int EXTRACT_LENGTH = 100;
        /// <summary>
        /// This string is used as part of the regular expression that strips HTML from text content.
        /// </summary>        
        private const string REGEX_STRIP_HTML_TAGS = "<head>.+?</head>|<[^>]+>";

        /// <summary>
        /// This is the regular expression used to strip HTML tags from text content.
        /// </summary>
        private static readonly Regex _regexStipHtml = new Regex(REGEX_STRIP_HTML_TAGS, RegexOptions.Singleline | RegexOptions.Compiled);
        /// <summary>
        /// Both direction subclasses return this group GUID. Together with
        /// SharesSettingsAcrossPolicyPluginGroup returning true, they are treated as one plug-in
        /// group.
        /// </summary>
        private static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{72D4C1C7-5D0B-4C99-BAED-FA4F8735D79A}");

        /// <summary>
        /// These replacements strip duplicate whitespace and newline from text content.
        /// </summary>
        private static readonly IPair<string, string>[] EXTRACT_REPLACEMENTS = new IPair<string, string>[] { 
            new Pair<String, String>("\n", String.Empty), 
            new Pair<String, String>("\r", String.Empty), 
            new Pair<String, String>("\t", " "), 
            new Pair<String, String>("  ", " ") 
        };

        /// <summary>
        /// Replaced as a whole by LoadSettingsCallback and read once per message in
        /// ApplyActionCallback. It holds the provider defaults until settings are loaded.
        /// </summary>
        private QuarantinePolicyActionSettings _settings;
        /// <summary>
        /// Shared by all instances. ApplyActionCallback reuses it when the configured type is
        /// Deflate and asks the factory for any other type.
        /// </summary>
        private static readonly ICompressor _compressor = CompressorFactory.GetCompressor(CompressionTypeEnum.Deflate);

        /// <summary>
        /// Initializes a new instance of the <see cref="QuarantinePolicyActionBase"/> class.
        /// </summary>
        protected QuarantinePolicyActionBase(QuarantinePolicyActionInformationProvider informationProvider)
            : base(informationProvider)
        {
            // Trigger registration of commands
            DistributedEventPool.Current.Publish(EVENTTAG_POLICY_ACTION_STORE_QUARANTINED_EMAIL);
            DistributedEventPool.Current.Publish(EVENTTAG_POLICY_ACTION_SEND_QUARANTINE_MESSAGE);
            DistributedEventPool.Current.Publish(EVENTTAG_POLICY_ACTION_LOAD_SETTINGS);

            // The provider shown always returns QuarantinePolicyActionSettings, so this cast
            // yields a value and ApplyActionCallback has settings before any load. Block is used
            // because it is the only type the provider supports.
            _settings = informationProvider.CreateDefaultSettings(PolicyActionTypeEnum.Block) as QuarantinePolicyActionSettings;
        }

        /// <summary>
        /// The <see cref="Guid"/> uniquely identifying the policy plug-in group containing all
        /// related actions.
        /// </summary>
        public override Guid PolicyPluginGroupGuid
        {
            get
            {
                return POLICY_PLUGIN_GROUP_GUID;
            }
        }

        /// <summary>
        /// Returns the configuration key used when invoking the policy action's
        /// <see cref="IPluginHost.GetProviderConfiguration"/> method.
        /// </summary>
        /// <returns>The configuration key to be passed to <see cref="IPluginHost.GetProviderConfiguration"/>.</returns>
        public override string GetPolicyActionDataProviderConfigurationKey()
        {
            if (RangeGUID != Guid.Empty)
            {
                // When a range is set, the key uses Guid.Empty in place of the range, so every
                // range of the policy reads one shared configuration. Any type other than Accept
                // maps to "Block". Example:
                // Plugin\{policy}\Range\00000000-0000-0000-0000-000000000000\PolicyAction\{module}\Block.
                return Functions.StringJoin(@"\", "Plugin", PolicyGUID.ToString("D"), "Range", Guid.Empty.ToString("D"), "PolicyAction", ModuleGUID.ToString("D"), (PolicyActionType == PolicyActionTypeEnum.Accept ? "Accept" : "Block"));
            }
            return base.GetPolicyActionDataProviderConfigurationKey();
        }
        
        /// <summary>
        /// This method is overridden from <see cref="PolicyActionBase"/>, and is called from the 
        /// Finalize method after deserialization has occured.
        /// </summary>
        protected override void InitializePolicyActionCallback()
        {
            base.InitializePolicyActionCallback();
            // The event pool may not exist yet, so subscribing is skipped when it is null.
            if (DistributedEventPool.Current != null)
            {
                DistributedEventPool.Current.Subscribe(EVENTTAG_POLICY_ACTION_RELOAD_SETTINGS, this.QuarantinePolicyActionReloadSettings, false);
            }
        }

        /// <summary>
        /// This method is overridden from <see cref="PolicyAction"/>, and is called from the 
        /// Dispose method.  It should be used to clean up any local objects or remove locally
        /// subscribed events.
        /// </summary>
        protected override void UninitializePolicyActionCallback()
        {
            base.UninitializePolicyActionCallback();
            if (DistributedEventPool.Current != null)
            {
                // Must pass the same handler that was subscribed, or the reload subscription stays
                // attached after disposal.
                DistributedEventPool.Current.Unsubscribe(EVENTTAG_POLICY_ACTION_RELOAD_SETTINGS, this.QuarantinePolicyActionReloadSettings);
            }
        }

        /// <summary>
        /// This method is overridden from <see cref="PolicyActionBase"/>, and is called from the 
        /// <see cref="PolicyActionBase.LoadSettings"/> method.
        /// </summary>
        /// <param name="settings">The new settings.</param>
        protected override void LoadSettingsCallback(IPolicyActionSettings settings)
        {
            // The "as" cast turns settings of any other type into null, which the private overload
            // ignores and leaves the current settings in place.
            LoadSettingsCallback(settings as QuarantinePolicyActionSettings);
        }

        /// <summary>
        /// This method handles LoadSettingsCallback invocations for quarantine policy action
        /// settings.
        /// </summary>
        /// <param name="settings">The new settings.</param>
        private void LoadSettingsCallback(QuarantinePolicyActionSettings settings)
        {
            if (settings != null)
            {
                if (DistributedEventPool.Current != null)
                {
                    // The payload order is policy GUID bytes, action type, then settings.
                    // Receivers of this event tag read it in that order. The settings go out
                    // before they are applied locally.
                    DistributedEventPool.Current.DistributeCommand(new DistributedEventCommand(EVENTTAG_POLICY_ACTION_LOAD_SETTINGS, new object[3]
                                                                   {
                                                                       PolicyGUID.ToByteArray(),
                                                                       PolicyActionType,
                                                                       settings
                                                                   }, CommandTypeEnum.ServerOnly));
                }
                
                _settings = settings;
            }
        }


        /// <summary>
        /// The <see cref="Guid"/> uniquely identifying the module for the Update Manager.
        /// </summary>
        public override Guid UpdateModuleGUID
        {
            get { return PolicyActionCommonConfiguration.UPDATE_MODULE_GUID; }
        }

        /// <summary>
        /// The order of this action relative to the other actions in the policy action group.
        /// </summary>
        public override int ActionOrder
        {
            get { return _actionOrder; }
        }

        /// <summary>
        /// Indicates whether the implementing object is enabled or not.
        /// </summary>
        public override Boolean Enabled
        {
            get { return true; }
        }

        /// <summary>
        /// The "applyAction" method is the primary method that applies the actions.
        /// </summary>
        protected override PolicyActionApplyActionResult ApplyActionCallback(IPluginUser user, IMailTransaction transaction)
        {
            // Mail with a CompleteSilentSpam result is not quarantined. It falls through to
            // DEFAULT_VALUE_ACTION_APPLIED and is not deleted by this action.
            if (transaction.FilterResult.Result != MailFilterResponseEnum.CompleteSilentSpam)
            {
                // Each quarantined message gets a fresh ID, independent of the user.
                Guid uniqueMailID = Guid.NewGuid();
                IASCIIStringBuffer buffer = null;
                Stream bufferstream = null;
                Stream compressStream = null;
                string extract = String.Empty;
                try
                {
                    // Ensure this quarantine operation doesn't interfere with anything else
                    // currently happening.
                    using (new ThreadPriorityChanger(ThreadPriority.BelowNormal, false))
                    {
                        // When the configured compression type is supported, write the message
                        // into a compressed buffer that is stored with the quarantined email.
                        CompressionTypeEnum compressionType = _settings.CompressionType;
                        if ((compressionType == CompressionTypeEnum.None)
                            || (compressionType == CompressionTypeEnum.Deflate))
                        {
                            buffer = new ASCIIStringBuffer();
                            bufferstream = buffer.GetStream();
                            // The static Deflate compressor is reused when it matches; other
                            // supported types, such as None, come from the factory.
                            ICompressor compressor = ((_compressor.CompressionType == compressionType) ? _compressor : CompressorFactory.GetCompressor(compressionType));
                            compressStream = compressor.CreateCompressMailStream(bufferstream);
                            transaction.Mail.WriteToStream(compressStream);
                            // The compress stream is closed before the buffer stream so the
                            // compressor flushes its remaining output into the buffer. Each stream
                            // is nulled after disposal so the finally block does not dispose it
                            // again. The buffer itself stays open, because the stored record needs
                            // it.
                            compressStream.Close();
                            compressStream.Dispose();
                            compressStream = null;
                            bufferstream.Dispose();
                            bufferstream = null;
                        }

                        // Determine email sender.
                        String sender = UNDISCLOSED_RECIPIENT;
                        MailboxData from = transaction.Mail.From;
                        // MailboxData.Empty marks a missing sender. In that case the sender text
                        // is the same "UNDISCLOSED" marker used for recipients.
                        if (from != MailboxData.Empty)
                        {
                            sender = from.ToString(true);
                        }

                        // Determine email recipients.
                        StringBuilder sb = new StringBuilder(0x200);
                        foreach (MailboxData recipient in transaction.Mail.To)
                        {
                            if (sb.Length != 0) sb.Append(';');
                            sb.Append(recipient.EmailAddress);
                        }
                        if (sb.Length == 0) sb.Append(UNDISCLOSED_RECIPIENT);

                        // Determine email subject.
                        string subject = transaction.Mail.Subject;
                        if (string.IsNullOrEmpty(subject)) subject = EMPTY_SUBJECT;

                        // Determine email extract.
                        extract = transaction.Mail.HtmlBody;
                        // The HTML body is preferred. Trimming inside the condition makes a
                        // whitespace-only body count as empty and keeps the trimmed value when it
                        // is not.
                        if (extract == null || (extract = extract.Trim()).Length == 0)
                        {
                            extract = transaction.Mail.TextBody;
                        }
                        if (extract == null || (extract = extract.Trim()).Length == 0)
                        {
                            extract = EMPTY_EXTRACT;
                        }
                        else
                        {
                            // Removes whole <head> sections along with their content, plus every
                            // other tag. Singleline lets a head span lines, and the lazy match
                            // stops at the first </head>. Example: "<p>Hi <b>there</b></p>"
                            // becomes "Hi there". Plain text bodies pass through the same regex.
                            extract = _regexStipHtml.Replace(extract, String.Empty);
                            extract = Functions.Replace(extract, EXTRACT_REPLACEMENTS);
                            extract = extract.Trim();

                            // Stripping can leave nothing, for example a body that is all markup,
                            // so empty falls back to EMPTY_EXTRACT. Otherwise at most 100
                            // characters are kept: a 250-character text keeps its first 100.
                            extract = (extract.Length != 0) ? extract.Substring(0, Math.Min(extract.Length, EXTRACT_LENGTH)) : EMPTY_EXTRACT;
                        }

                        // The record is stamped with UTC time and sent as an aggregatable,
                        // server-only, transactional command for storage.
                        DistributedEventPool.Current.DistributeCommand(new DistributedEventCommand(EVENTTAG_POLICY_ACTION_STORE_QUARANTINED_EMAIL, new QuarantinedEmail(user.UniqueID, uniqueMailID, buffer, subject, extract, sender, sb.ToString(), DateTime.UtcNow, compressionType, -1), CommandTypeEnum.Aggregatable | CommandTypeEnum.ServerOnly | CommandTypeEnum.Transaction));
                                    
                        // The email is reported as deleted only after the record has been handed
                        // to the event pool.
                        return PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_DELETE_EMAIL;
                    }
                }
                catch (Exception exception)
                {
                    // Exceptions are logged and not rethrown. Control then reaches
                    // DEFAULT_VALUE_ACTION_APPLIED, so a message that failed to quarantine is not
                    // deleted.
                    PluginHost.PublishToErrorLog(this, exception);
                }
                finally
                {
                    // Runs on success and on failure. After a successful write only the buffer is
                    // still set; the stored record called AddReference on it in its constructor.
                    if (bufferstream != null)
                    {
                        bufferstream.Dispose();
                        bufferstream = null;
                    }
                    if (compressStream != null)
                    {
                        compressStream.Dispose();
                        compressStream = null;
                    }
                    if (buffer != null)
                    {
                        buffer.Dispose();
                        buffer = null;
                    }
                }
            }
            return PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_APPLIED;
        }
        
        #region Policy Action UI Description

        /// <summary>
        /// Indicates whether the implementing policy action runs initialization or 
        /// de-initialization procedures that require administrative access privileges.
        /// </summary>
        /// <remarks>This property must be overridden in the implementing class.</remarks>
        public override Boolean PluginAdmin
        {
            get { return true; }
        }

        /// <summary>
        /// This method returns the localized textual description of the action.
        /// </summary>
        /// <param name="languageID">The LCID (locale <see cref="Guid"/>) identifying the
        /// language for which to return the text resource.</param>
        /// <returns>The localized textual resource that describes the action.</returns>
        public override string GetModuleDescription(int languageID)
        {
            return QuarantinePolicyActionTextResource.GetText(languageID, QuarantinePolicyActionTextResource.ID.ModuleDescription);
        }

        /// <summary>
        /// This method returns the localized name of the action.
        /// </summary>
        /// <param name="languageID">The LCID (locale <see cref="Guid"/>) identifying the
        /// language for which to return the text resource.</param>
        /// <returns>The localized textual resource for the module's name.</returns>
        public override string GetModuleFullName(int languageID)
        {
            return QuarantinePolicyActionTextResource.GetText(languageID, QuarantinePolicyActionTextResource.ID.ModuleFullName);
        }

        #endregion

        #region Public Support for IQuarantineManagerPolicyAction

        public void SendQuarantineMessage()
        {
            // Asks the servers to send the quarantine message for this policy, identified by its
            // GUID bytes.
            DistributedEventPool.Current.DistributeCommand(new DistributedEventCommand(EVENTTAG_POLICY_ACTION_SEND_QUARANTINE_MESSAGE, PolicyGUID.ToByteArray(), CommandTypeEnum.ServerOnly));
        }

        /// <summary>
        /// Handles notification of reloaded settings for this policy action.
        /// </summary>
        /// <param name="sender">The object triggering notification.</param>
        /// <param name="e">Parameters to the notification event.</param>
        private void QuarantinePolicyActionReloadSettings(object sender, EventArgs e)
        {
            // Reloaded settings go through the same path as a normal load, so they are
            // redistributed to the servers and then applied locally.
            LoadSettingsCallback(GetSettings());
        }

        #endregion

        #region Supports IPluginSharesSettings

        /// <summary>
        /// See the <see cref="IPluginSharesSettings.SharesSettingsAcrossPolicyPluginGroup"/>
        /// documentation for details.
        /// </summary>
        public override Boolean SharesSettingsAcrossPolicyPluginGroup
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Supports IQuarantineManagerPolicyAction

        public IQuarantineManagerInteraction GetQuarantineManager()
        {
            // A new interaction object is returned on each call. It holds no state and forwards
            // every call to the quarantine service.
            return new QuarantinePolicyActionServiceInteraction();
        }


        #endregion
    }
} // namespace PellaLor.Common.Policy.PolicyAction.Quarantine
