/*
 * Runs an SMTP listener on top of IOCPServer and gives each accepted socket its own
 * SMTPServerClientHandler, passing in the server's current timeouts, delays, limits, greeting
 * bytes and three callbacks. The public constructor fixes the message size and greeting.
 * Initialize then lets an optional configuration file override the invalid-command delay, tarpit
 * delay, error-command limit and XClient setting. The completion and RCPT TO callbacks must be
 * assigned before BeginListening, which throws otherwise; the MAIL FROM callback is optional and
 * may reach handlers as null. Start and stop are recorded in ActivityLog when it is enabled.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Sockets;
using PellaLor.Common.Data;

namespace PellaLor.SMTP.Net.Mail
{
    internal sealed class SMTPServer : IOCPServer
    {
        #region Constants
        private const Int32 DEFAULT_SMTP_PORT = 25;
        /// <summary>
        /// Zero means no tarpit pause; no constructor sets _tarpitMillisecondsDelay, so it stays 0
        /// unless the configuration file supplies a value.
        /// </summary>
        private const Int32 DEFAULT_TARPIT_MILLISECONDS_DELAY = 0;
        private const Boolean DEFAULT_SUPPORTS_XCLIENT = false;
        /// <summary>
        /// 10000 ms, a 10 second wait after an invalid command.
        /// </summary>
        private const Int32 DEFAULT_INVALID_COMMAND_WAITTIME = 10000;
        internal const Int32 DEFAULT_MAX_ERROR_COMMAND_COUNT = 6;
        #endregion

        #region Private fields
        private TransactionOnCompleteEventHandler _onTransactionCompleteHandler;
        private TransactionOnRCPTToEventHandler _onTransactionOnRCPTToHandler;
        private TransactionOnMailFromEventHandler _onTransactionOnMailFromHandler;

        private Int32 _tarpitMillisecondsDelay;
        private Int32 _invalidCommandMillisecondsDelay;
        private Byte _maxErrorCommandCount;
        private Boolean _supportsXClient;
        private Int32 _maxMessageSize;
        /// <summary>
        /// Holds the full reply line, including the 220 code and trailing CRLF, as ASCII bytes;
        /// readonly, so only a constructor can assign it.
        /// </summary>
        private readonly Byte[] _smtpGreetingPhrase;
        #endregion

        #region CTOR
        /// <summary>
        /// Listens on every local address at port 25 with built-in defaults and never calls
        /// Initialize, so this path does not read the configuration file.
        /// </summary>
        private SMTPServer()
            : base(IPAddress.Any, DEFAULT_SMTP_PORT)
        {
            this._invalidCommandMillisecondsDelay = DEFAULT_INVALID_COMMAND_WAITTIME;
            this._maxErrorCommandCount = DEFAULT_MAX_ERROR_COMMAND_COUNT;
            // 209715200 bytes is 200 × 1024 × 1024, that is 200 MiB.
            this._maxMessageSize = 209715200;
            this._smtpGreetingPhrase = Encoding.ASCII.GetBytes("220 PellaLor ESMTP service ready\r\n");
        }
        internal SMTPServer(IPAddress address, Int32 port, Int32 maxMessageSize, string smtpGreetingPhrase)
            : base(address, port)
        {
            this._invalidCommandMillisecondsDelay = DEFAULT_INVALID_COMMAND_WAITTIME;
            this._maxErrorCommandCount = DEFAULT_MAX_ERROR_COMMAND_COUNT;
            this._maxMessageSize = 209715200;
            this._smtpGreetingPhrase = Encoding.ASCII.GetBytes("220 PellaLor ESMTP service ready\r\n");
            // These two lines overwrite the defaults set just above; for example a greeting of "mx
            // ready" becomes the bytes of "220 mx ready" followed by CR LF.
            this._maxMessageSize = maxMessageSize;
            this._smtpGreetingPhrase = Encoding.ASCII.GetBytes("220 " + smtpGreetingPhrase + "\r\n");
            // Called last so values from the configuration file replace the defaults assigned
            // above.
            this.Initialize();
        }
        #endregion

        #region Initialization
        private void Initialize()
        {
            // The file name is looked up in AppSettings under ConfigurationFile and joined to the
            // common configuration directory.
            String configurationFile = Path.Combine(PellaLor.Common.Configuration.ConfigurationPath, PellaLor.Common.Configuration.AppSettings["ConfigurationFile"]);

            // When the file is absent the constructor defaults stand, with tarpit 0 and XClient
            // off.
            if (FileHelper.FileExists(configurationFile))
            {
                using (ConfigurationFileManager configurationFileManager = new ConfigurationFileManager(configurationFile))
                {
                    // Only the first SMTPServer section and the first Inbound section inside it
                    // are read.
                    ConfigurationFileManager.ConfigurationFileSection sectionInbound = configurationFileManager.GetSection("SMTPServer")[0].GetSection("Inbound")[0];
                    // Each getter receives the matching DEFAULT_ constant as its second argument.
                    // The error-command limit is read as a Byte, so it lies in 0 to 255.
                    this._invalidCommandMillisecondsDelay = sectionInbound.GetInt32("InvalidCommandMillisecondsDelay", DEFAULT_INVALID_COMMAND_WAITTIME);
                    this._tarpitMillisecondsDelay = sectionInbound.GetInt32("TarpitMillisecondsDelay", DEFAULT_TARPIT_MILLISECONDS_DELAY);
                    this._maxErrorCommandCount = sectionInbound.GetByte("MaxErrorCommandCount", DEFAULT_MAX_ERROR_COMMAND_COUNT);
                    this._supportsXClient = sectionInbound.GetBoolean("SupportsXClient", DEFAULT_SUPPORTS_XCLIENT);
                }
            }
        }
        #endregion
        public Int32 MaxMessageSize
        {
            get { return this._maxMessageSize; }
            set { this._maxMessageSize = value; }
        }

        public Byte MaxErrorCommandCount
        {
            get { return this._maxErrorCommandCount; }
            set { this._maxErrorCommandCount = value; }
        }
        public Int32 TarpitMillisecondsDelay
        {
            get { return this._tarpitMillisecondsDelay; }
        }
        public Int32 InvalidCommandMillisecondsDelay
        {
            get { return this._invalidCommandMillisecondsDelay; }
        }
        public TransactionOnCompleteEventHandler OnTransactionComplete
        {
            set
            {
                this._onTransactionCompleteHandler = value;
            }
        }

        public TransactionOnRCPTToEventHandler OnRCPTToEventHandler
        {
            set
            {
                this._onTransactionOnRCPTToHandler = value;
            }
        }

        public TransactionOnMailFromEventHandler OnMailFromEventHandler
        {
            set
            {
                this._onTransactionOnMailFromHandler = value;
            }
        }

        #region Overriden IServer methods
        /// <summary>
        /// Only the completion and RCPT TO callbacks are checked. A missing one throws a plain
        /// Exception before the base class starts listening.
        /// </summary>
        public override bool BeginListening()
        {
            if (this._onTransactionCompleteHandler == null)
            {
                throw new Exception("No Transaction Complete handler given - please set a handler first");
            }
            if (this._onTransactionOnRCPTToHandler == null)
            {
                throw new Exception("No RCPT TO handler given - please set a handler first");
            }

            // The outcome is logged with the listener's local endpoint and returned unchanged to
            // the caller.
            Boolean result = base.BeginListening();
            if (result)
            {
                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Successful, "SMTPServer listening on " + this._tcpListener.LocalEndpoint.ToString());
                }
            }
            else
            {
                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Failed, "SMTPServer failed to listening on " + this._tcpListener.LocalEndpoint.ToString());
                }
            }
            return result;
        }

        public override void EndListening()
        {
            // Captured before stopping, so a shutdown is logged only if the server was actually
            // listening.
            Boolean listening = base.IsListening;

            base.EndListening();

            if (listening && ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Successful, "SMTPServer stopped listening on " + this._tcpListener.LocalEndpoint.ToString());
            }
        }
        #endregion

        #region IOCPServer methods
        /// <summary>
        /// Called by the base for each accepted socket. The second argument is always null. The
        /// current callbacks and settings are read at this moment, so later changes reach only new
        /// connections.
        /// </summary>
        protected override IServerClientHandler CreateClientHandler(System.Net.Sockets.Socket sockToClient)
        {
            return new SMTPServerClientHandler(sockToClient, null, this._onTransactionCompleteHandler, this._onTransactionOnMailFromHandler, 
                this._onTransactionOnRCPTToHandler, 
                this._sendTimeout, this._receiveTimeout, 
                this.TarpitMillisecondsDelay, this.InvalidCommandMillisecondsDelay, this.MaxErrorCommandCount, this.IPEndPoint, this._supportsXClient,
                this._maxMessageSize, this._smtpGreetingPhrase);
        }
        #endregion
    }
}
