namespace PellaLor.Common.Policy.PolicyAction.Quarantine
{
    using System;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using PellaLor.Common;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.IO.Compression;
    using PellaLor.Common.Net.Distributed.Messaging.Commands;
    using PellaLor.Common.Net.Mail;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Plugin.v1.Client.Filter;
    using PellaLor.Common.Plugin.v1.UserDirectory;
    using PellaLor.Common.Threading;

    /// <summary>
    /// Policy Action execution class, quarantining e-mail
    /// </summary>
    public sealed class QuarantinePolicyAction :
        PolicyAction
    {
        /// <summary>
        /// Plung-in GUID
        /// </summary>
        private const string SW_MODULE_GUID = "{724CF6BF-06F9-4398-A31F-493E39B0927F}";

        /// <summary>
        /// Plug-in guid
        /// </summary>
        internal static Guid _moduleGuid = new Guid(SW_MODULE_GUID);

        /// <summary>
        /// Fixed action order
        /// </summary>
        private const int _actionOrder = 5000;

        /// <summary>
        /// Value in headers and data for undisclosed sender
        /// </summary>
        private const string UNDISCLOSED_SENDER = "UNDISCLOSED";
        
        /// <summary>
        /// Value in headers and data for undisclosed
        /// </summary>
        private const string UNDISCLOSED_RECIPIENT = "UNDISCLOSED";

        /// <summary>
        /// Emtpy subject for quarantinedd
        /// </summary>
        private const string EMPTY_SUBJECT = "[EMPTY]";

        /// <summary>
        /// Empty text extract
        /// </summary>
        private const string EMPTY_EXTRACT = "[EMPTY]";
        
        /// <summary>
        /// Text extract length
        /// </summary>
        private const int EXTRACT_LENGTH = 100;

        /// <summary>
        /// Regex to strip html tags from html source
        /// </summary>
        private const string REGEX_STRIP_HTML_TAGS = "<head>.+?</head>|<[^>]+>";

        /// <summary>
        /// Store quarantined email event handler
        /// </summary>
        internal const string EVENTTAG_POLICY_ACTION_STORE_QUARANTINED_EMAIL =
            "QUARANTINEPOLICYACTIONSTOREEMAIL";

        /// <summary>
        /// Send quarantine message event handler
        /// </summary>
        internal const string EVENTTAG_POLICY_ACTION_SEND_QUARANTINE_MESSAGE =
            "QUARANTINEPOLICYACTIONSENDQUARANTINEMESSAGE";

        /// <summary>
        /// Load settings event handler
        /// </summary>
        internal const string EVENTTAG_POLICY_ACTION_LOAD_SETTINGS =
            "QUARANTINEPOLICYACTIONLOADSETTINGS";

        /// <summary>
        /// Reload settings event handler
        /// </summary>
       internal const string EVENTTAG_POLICY_ACTION_RELOAD_SETTINGS = 
            "QUARANTINEPOLICYACTIONRELOADSETTINGS";

        /// <summary>
        /// Character replacements for extract
        /// </summary>
        private static readonly IPair<string, string>[] EXTRACT_REPLACEMENTS = new IPair<string, string>[]
            {
                new Pair<string, string>("\n", string.Empty),
                new Pair<string, string>("\r", string.Empty),
                new Pair<string, string>("\t", " "),
                new Pair<string, string>("  ", " ")
            };


        /// <summary>
        /// Regex used to strip the HTML tags from body
        /// </summary>
        private static readonly Regex _regexStipHtml = new Regex(REGEX_STRIP_HTML_TAGS,
            RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Cached compressor
        /// </summary>
        private static readonly ICompressor _compressor =
            CompressorFactory.GetCompressor(CompressionTypeEnum.Deflate);

        /// <summary>
        /// The incode plug-in settings storage
        /// </summary>
        private QuarantinePolicyActionSettings _settings;

        /// <summary>
        /// Initializes a new instance of the QuarantinePolicyAction class
        /// </summary>
        public QuarantinePolicyAction()
            : base()
        {
            // The event tags this action sends commands with are published when an instance is
            // created.
            DistributedEventPool.Current.Publish(EVENTTAG_POLICY_ACTION_STORE_QUARANTINED_EMAIL);
            DistributedEventPool.Current.Publish(EVENTTAG_POLICY_ACTION_SEND_QUARANTINE_MESSAGE);
            DistributedEventPool.Current.Publish(EVENTTAG_POLICY_ACTION_LOAD_SETTINGS);

            // Defaults keep ApplyActionCallback usable before any settings are loaded.
            _settings = this.CreateDefaultSettings() as QuarantinePolicyActionSettings;
        }

        /// <summary>
        /// The policy action type specific data provider path
        /// </summary>
        /// <returns>The policy action type specific data provider path</returns>
        public override string GetPolicyActionDataProviderConfigurationKey()
        {
            // Without a range the base key is used. With a range the key still points at the empty
            // range, so all ranges of a policy share one quarantine configuration per Accept or
            // Block type.
            if (this.RangeGUID == Guid.Empty)
            {
                return base.GetPolicyActionDataProviderConfigurationKey();
            }

            return "Plugin\\" + this.PolicyGUID.ToString("D") + 
                    "\\Range\\" + Guid.Empty.ToString("D") + 
                    "\\PolicyAction\\" + _moduleGuid.ToString("D") + 
                    (this.PolicyActionType == PolicyActionTypeEnum.Accept ? "\\Accept" : "\\Block");
        }

        /// <summary>
        /// Subscribes to the settings reload event
        /// </summary>
        protected override void InitializePolicyActionCallback()
        {
            base.InitializePolicyActionCallback();

            if (DistributedEventPool.Current != null)
            {
                // Reload events re-read the settings through QuarantinePolicyActionReloadSettings;
                // the Unsubscribe in UninitializePolicyActionCallback must pass the same handler.
                DistributedEventPool.Current.Subscribe(
                    EVENTTAG_POLICY_ACTION_RELOAD_SETTINGS, 
                    this.QuarantinePolicyActionReloadSettings, 
                    false);
            }
        }

        /// <summary>
        /// Unsubscribes from the settings reload event
        /// </summary>
        protected override void UninitializePolicyActionCallback()
        {
            base.UninitializePolicyActionCallback();

            if (DistributedEventPool.Current != null)
            {
                DistributedEventPool.Current.Unsubscribe(
                    EVENTTAG_POLICY_ACTION_RELOAD_SETTINGS,
                    this.QuarantinePolicyActionReloadSettings);
            }
        }

        /// <summary>
        /// Loads the plug-in settings from stream
        /// </summary>
        /// <param name="settings">Plug-in settings instance</param>
        protected override void LoadSettingsCallback(ISettings settings)
        {
            this.LoadSettingsCallback(settings as QuarantinePolicyActionSettings);
        }

        /// <summary>
        /// Loads the plug-in settings from field
        /// </summary>
        /// <param name="settings">QuarantinePolicyAction settings instance</param>
        private void LoadSettingsCallback(QuarantinePolicyActionSettings settings)
        {
            // Null settings are ignored and not sent to the servers.
            if (settings != null)
            {
                if (DistributedEventPool.Current != null)
                {
                    // The servers receive the loaded settings together with the policy GUID and
                    // action type before the local copy is replaced.
                    DistributedEventPool.Current.DistributeCommand(new DistributedEventCommand(EVENTTAG_POLICY_ACTION_LOAD_SETTINGS,
                        new object[]
                        {
                            this.PolicyGUID.ToByteArray(),
                            this.PolicyActionType,
                            settings
                        },
                        CommandTypeEnum.adServerOnly));
                }

                _settings = settings;
            }
        }

        /// <summary>
        /// Update plug-in guid
        /// </summary>
        public override Guid UpdateModuleGUID
        {
            get { return PolicyActionCommonConfiguration.UPDATE_MODULE_GUID; }
        }

        /// <summary>
        /// Gets action execution order
        /// </summary>
        public override int ActionOrder
        {
            get { return _actionOrder; }
        }

        /// <summary>
        /// Gets if the QuarantinePolicyAction is enabled to run
        /// </summary>
        public override bool Enabled
        {
            get { return true; }
        }

        /// <summary>
        /// The applies the action
        /// </summary>
        /// <param name="user">Owner of the mail transaction</param>
        /// <param name="transaction">Mail transaction</param>
        /// <returns>Type of result, if the action did not work it should return an exceptional result</returns>
        protected override PolicyActionApplyActionResultEnum ApplyActionCallback(IPluginUser user, IMailTransaction transaction)
        {
            // Only mail the filter did not accept is quarantined; accepted mail returns Success
            // right away.
            if (transaction.FilterResult.Result != MailFilterResponseEnum.Accept)
            {
                Guid quarantinedItemGUID = Guid.NewGuid();

                IASCIIStringBuffer transactionWriteBuffer = null;
                Stream transactionWriteStream = null, compressorWriteStream = null;
                string body = string.Empty;

                try
                {
                    // The quarantine work runs at below-normal thread priority and the earlier
                    // priority returns when the block ends.
                    using (ThreadPriorityChanger threadLowPriority = new ThreadPriorityChanger(ThreadPriority.BelowNormal, false))
                    {
                        CompressionTypeEnum compressionType = _settings.CompressionType;
                        // A level of -1 is passed to the store as it stands; this method does not
                        // choose a level.
                        int compressionLevel = -1;

                        // convert mail to quarantined item bytes
                        if (compressionType == CompressionTypeEnum.Deflate)
                        {
                            // The buffer starts at 70% of the mail size, e.g. 10,000 bytes gives
                            // 7,000. With any compression type other than Deflate no buffer is
                            // made and null raw data is stored.
                            transactionWriteBuffer = new ASCIIStringBuffer(Convert.ToInt32(transaction.Mail.Length * 0.7));
                            transactionWriteStream = transactionWriteBuffer.GetStream();
                            compressorWriteStream = _compressor.CreateCompressMailStream(transactionWriteStream);
                            transaction.Mail.WriteToStream(compressorWriteStream);
                            // The compressor stream is closed before the buffer stream is released
                            // so the compressed output is complete before storing.
                            compressorWriteStream.Close();
                            compressorWriteStream.Dispose();
                            compressorWriteStream = null;
                            transactionWriteStream.Dispose();
                            transactionWriteStream = null;
                        }

                        // sender
                        string from = UNDISCLOSED_SENDER;
                        MailStrategy.MailboxData sender = transaction.Mail.From;

                        if (sender != MailStrategy.MailboxData.Empty)
                        {
                            from = sender.ToString(true);
                        }

                        // recipients
                        StringBuilder to = new StringBuilder(512);

                        foreach (MailStrategy.MailboxData receipient in transaction.Mail.To)
                        {
                            // Recipient addresses are joined with ';', e.g. "a@x;b@y"; no
                            // recipients gives "UNDISCLOSED".
                            if (to.Length != 0)
                            {
                                to.Append(';');
                            }

                            to.Append(receipient.EmailAddress);
                        }

                        if (to.Length == 0)
                        {
                            to.Append(UNDISCLOSED_RECIPIENT);
                        }

                        // subject
                        string subject = transaction.Mail.Subject;

                        if (string.IsNullOrEmpty(subject))
                        {
                            subject = EMPTY_SUBJECT;
                        }

                        // text extract
                        body = transaction.Mail.HtmlBody;

                        // The HTML body comes first; a null or whitespace-only HTML body falls
                        // back to the text body.
                        if (body == null || (body = body.Trim()).Length == 0)
                        {
                            body = transaction.Mail.TextBody;
                        }

                        // A missing body gives "[EMPTY]". Otherwise tags and the whole head
                        // section are removed, line breaks dropped, tabs turned into spaces and
                        // double spaces collapsed.
                        if (body == null || (body = body.Trim()).Length == 0)
                        {
                            body = EMPTY_EXTRACT;
                        }
                        else
                        {
                            // remove html and script tags
                            body = _regexStipHtml.Replace(body, string.Empty);

                            // remove newlines and indentations
                            body = Functions.Replace(body, EXTRACT_REPLACEMENTS).Trim();

                            if (body.Length != 0)
                            {
                                // The extract holds at most 100 characters; shorter text is kept
                                // whole. If stripping left nothing, "[EMPTY]" is used instead.
                                body = body.Substring(0, Math.Min(body.Length, EXTRACT_LENGTH));
                            }
                            else
                            {
                                body = EMPTY_EXTRACT;
                            }
                        }

                        // store quarantined item
                        DistributedEventPool.Current.DistributeCommand(new DistributedEventCommand(
                            EVENTTAG_POLICY_ACTION_STORE_QUARANTINED_EMAIL,
                            new QuarantinedEmail(user.UniqueID, quarantinedItemGUID, transactionWriteBuffer,
                                    subject, body, from, to.ToString(), DateTime.UtcNow, compressionType, compressionLevel),
                                    CommandTypeEnum.adServerOnly | CommandTypeEnum.adTransaction | CommandTypeEnum.adAggregatable));
                    }

                    // SuccessNoConfirm is returned only once the store command has been sent.
                    return PolicyActionApplyActionResultEnum.SuccessNoConfirm;
                }
                catch (Exception ex)
                {
                    // Errors are logged and not rethrown, so the method then reports Success
                    // without anything having been quarantined.
                    this.PluginHost.PublishToErrorLog(this, ex);
                }
                finally
                {
                    // Releases any streams and buffer still held if an exception interrupted the
                    // work above; on success the streams are already null.
                    if (transactionWriteStream != null)
                    {
                        transactionWriteStream.Dispose();
                        transactionWriteStream = null;
                    }

                    if (compressorWriteStream != null)
                    {
                        compressorWriteStream.Dispose();
                        compressorWriteStream = null;
                    }

                    if (transactionWriteBuffer != null)
                    {
                        ((IDisposable)transactionWriteBuffer).Dispose();
                        transactionWriteBuffer = null;
                    }
                }
            }

            return PolicyActionApplyActionResultEnum.Success;
        }

        /// <summary>
        /// Plugin administration user interface component
        /// </summary>
        public override Type PluginAdmin
        {
            get { return typeof(QuarantinePolicyActionAdministration); }
        }

        /// <summary>
        /// Get the short module description
        /// </summary>
        /// <param name="languageID">Language of the output</param>
        /// <returns>Module description</returns>
        public override string GetModuleDescription(int languageID)
        {
            return QuarantinePolicyActionTextResource.GetText(
                languageID,
                1);
        }

        /// <summary>
        /// Get the module full name
        /// </summary>
        /// <param name="languageID">Language of the output</param>
        /// <returns>Full module name</returns>
        public override string GetModuleFullName(int languageID)
        {
            return QuarantinePolicyActionTextResource.GetText(
                languageID, 0);
        }

        /// <summary>
        /// Gets a value indicating the GUID of the e-mail filter
        /// </summary>
        public override Guid ModuleGUID
        {
            get { return _moduleGuid; }
        }

        /// <summary>
        /// Create default settings for plug-in
        /// </summary>
        /// <returns>A default settings instance</returns>
        protected override ISettings CreateDefaultSettings()
        {
            return new QuarantinePolicyActionSettings();
        }

        /// <summary>
        /// Requests the servers to send the quarantine messages of this policy.
        /// </summary>
        public void SendQuarantineMessage()
        {
            // send individual tasks to each server
            DistributedEventPool.Current.DistributeCommand(new DistributedEventCommand(
                EVENTTAG_POLICY_ACTION_SEND_QUARANTINE_MESSAGE,
                this.PolicyGUID.ToByteArray(),
                CommandTypeEnum.adServerOnly));
        }

        /// <summary>
        /// Settings were modified
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Empty EventArgs</param>
        private void QuarantinePolicyActionReloadSettings(object sender, EventArgs e)
        {
            // Reloads through the common entry point, so the new settings are also sent to the
            // servers.
            this.LoadSettingsCallback(this.GetSettings());
        }
    }
}
