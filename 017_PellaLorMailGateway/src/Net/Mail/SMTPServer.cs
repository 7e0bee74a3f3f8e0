/*
 * Listens for inbound SMTP connections and creates one SMTPServerClientHandler for each accepted
 * socket. Each handler receives the two transaction callbacks together with the current limits,
 * delays, greeting and certificate manager. The constructor sets the message size and the
 * greeting, and Initialize then reads the delay, error-count and XCLIENT settings from the
 * configuration file when that file exists. Both callbacks must be set through their setter-only
 * properties before BeginListening, which throws if either is missing and logs whether listening
 * started.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Sockets;
using PellaLor.MailGateway.Processing.Transaction;
using PellaLor.MailGateway.Security;

namespace PellaLor.MailGateway.Net.Mail
{
    sealed internal class SMTPServer : IOCPServer
    {
        private const Int32 DEFAULT_SMTP_PORT = 25;
        private const Int32 DEFAULT_TARPIT_MILLISECONDS_DELAY = 0;
        private const Boolean DEFAULT_SUPPORTS_XCLIENT = false;
        private const Int32 DEFAULT_INVALID_COMMAND_WAITTIME = 10000;
        internal const Int32 DEFAULT_MAX_ERROR_COMMAND_COUNT = 6;

        private Func<InboundTransactionData, String, AcceptRecipientResultEnum> _onTransactionOnRCPTToHandler;
        private Func<InboundTransactionData, TransactionCompleteResultEnum> _onTransactionCompleteHandler;
        private Int32 _tarpitMillisecondsDelay = DEFAULT_TARPIT_MILLISECONDS_DELAY;
        private Boolean _supportsXClient = DEFAULT_SUPPORTS_XCLIENT;
        private Int32 _invalidCommandMillisecondsDelay = DEFAULT_INVALID_COMMAND_WAITTIME;
        private Byte _maxErrorCommandCount = DEFAULT_MAX_ERROR_COMMAND_COUNT;
        private Int32 _maxMessageSize = WhitelabelConfiguration.DefaultMaxSMTPMessageSize;

        private SslCertificateManager _sslCertificateManager;

        /// <summary>
        /// The only constructor always replaces this value with a greeting built from its own
        /// argument.
        /// </summary>
        private readonly Byte[] _smtpGreetingPhrase = Encoding.ASCII.GetBytes("220 PellaLor ESMTP service ready\r\n");

        internal SMTPServer(IPAddress address, Int32 port, Int32 maxMessageSize, String smtpGreetingPhrase)
            : base(address, port)
        {
            _maxMessageSize = maxMessageSize;
            // Example: a phrase of "mail ready" becomes the ASCII bytes of "220 mail ready"
            // followed by CR LF. ASCII encoding turns any non-ASCII character into '?'.
            _smtpGreetingPhrase = Encoding.ASCII.GetBytes(String.Concat("220 ", smtpGreetingPhrase, "\r\n"));
            Initialize();
        }

        private void Initialize()
        {
            // The file name comes from the AppSettings key ConfigurationFile and is resolved
            // against ConfigurationPath. If the file is missing, the field defaults stay: no
            // tarpit delay, a 10000 ms invalid-command delay, at most 6 error commands and no
            // XCLIENT.
            String configFile = Path.Combine(Configuration.ConfigurationPath
                , Configuration.AppSettings["ConfigurationFile"]);

            if (FileHelper.FileExists(configFile))
            {
                //Reads SMTPServer\Inbound
                using (ConfigurationFileManager manager = new ConfigurationFileManager(configFile))
                {
                    // Only the first SMTPServer section and its first Inbound subsection are read.
                    // Each setting is read with its matching DEFAULT_ constant passed as the
                    // fallback, and the message size is not read here because it comes from the
                    // constructor.
                    ConfigurationFileManager.ConfigurationFileSection section
                        = manager.GetSection("SMTPServer")[0].GetSection("Inbound")[0];

                    _invalidCommandMillisecondsDelay = section.GetInt32("InvalidCommandMillisecondsDelay"
                        , DEFAULT_INVALID_COMMAND_WAITTIME);
                    _tarpitMillisecondsDelay = section.GetInt32("TarpitMillisecondsDelay"
                        , DEFAULT_TARPIT_MILLISECONDS_DELAY);
                    _maxErrorCommandCount = section.GetByte("MaxErrorCommandCount", DEFAULT_MAX_ERROR_COMMAND_COUNT);
                    _supportsXClient = section.GetBoolean("SupportsXClient", DEFAULT_SUPPORTS_XCLIENT);
                }
            }
        }

        #region properties

        public SslCertificateManager SslCertificateManager
        {
            get
            {
                return _sslCertificateManager;
            }

            set
            {
                _sslCertificateManager = value;
            }
        }

        public Int32 MaxMessageSize
        {
            get
            {
                return _maxMessageSize;
            }

            set
            {
                _maxMessageSize = value;
            }
        }

        public Byte MaxErrorCommandCount
        {
            get
            {
                return _maxErrorCommandCount;
            }

            set
            {
                _maxErrorCommandCount = value;
            }
        }

        public Int32 TarpitMillisecondsDelay
        {
            get
            {
                return _tarpitMillisecondsDelay;
            }
        }

        public Int32 InvalidCommandMillisecondsDelay
        {
            get
            {
                return _invalidCommandMillisecondsDelay;
            }
        }

        #endregion properties

        public Func<InboundTransactionData, TransactionCompleteResultEnum> OnTransactionComplete
        {
            set
            {
                _onTransactionCompleteHandler = value;
            }
        }

        public Func<InboundTransactionData, String, AcceptRecipientResultEnum> OnRCPTToEventHandler
        {
            set
            {
                _onTransactionOnRCPTToHandler = value;
            }
        }

        public override bool BeginListening()
        {
            // Both handlers are checked before the base starts listening, because
            // CreateClientHandler passes them to every new connection handler.
            if (_onTransactionCompleteHandler == null)
            {
                throw new Exception("No Transaction Complete handler given - please set a handler first");
            }

            if (_onTransactionOnRCPTToHandler == null)
            {
                throw new Exception("No RCPT TO handler given - please set a handler first");
            }

            Boolean started = base.BeginListening();
            if (started)
            {
                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Successful
                        , "SMTPServer listening on " + _tcpListener.LocalEndpoint.ToString());
                }
            }
            else
            {
                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Failed
                        , "SMTPServer failed to listening on " + _tcpListener.LocalEndpoint.ToString());
                }
            }

            return started;
        }

        public override void EndListening()
        {
            // IsListening is read before the base stops the listener, so the stop is logged only
            // when the server had been listening.
            Boolean isAlreadyListening = base.IsListening;
            base.EndListening();
            if (isAlreadyListening)
            {
                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Successful
                        , "SMTPServer stopped listening on " + _tcpListener.LocalEndpoint.ToString());
                }
            }
        }

        protected override IServerClientHandler CreateClientHandler(Socket sockToClient)
        {
            // Settings are read when each socket is accepted. Changing MaxMessageSize,
            // MaxErrorCommandCount or the certificate manager therefore affects only connections
            // accepted afterwards, while existing handlers keep the values they were given. The
            // send and receive timeouts and IPEndPoint come from the base server.
            return new SMTPServerClientHandler(sockToClient, _onTransactionOnRCPTToHandler
                , _onTransactionCompleteHandler, _sendTimeout, _receiveTimeout, TarpitMillisecondsDelay
                , InvalidCommandMillisecondsDelay, MaxErrorCommandCount, IPEndPoint, _supportsXClient
                , _maxMessageSize, _smtpGreetingPhrase, _sslCertificateManager);
        }
    }
}
