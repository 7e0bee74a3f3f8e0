/*
 * Holds the transport's switches, read from a settings file that is loaded into a name/value
 * collection. The static constructor first calls EnsureBootstrapperRun, which can fill that
 * collection and start the logger, and then reads two flags from the Exchange configuration once.
 * Each boolean switch parses its key from the loaded file and falls back to a fixed default when
 * nothing is loaded or the value does not parse. Logging goes through an optional queued file
 * logger, and the engine and greylisting checks combine a verifier result with the extended check.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common.IO;
using System.Xml;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Platform.IIS.SMTP;

namespace PellaLor.Exchange.Platform.Exchange.Transport
{
    static class TransportRegistrationConfiguration
    {
        // Note: default MUST be false. 
        private const bool DEFAULT_ASYNC = false;

        /// <summary>
        /// Null means no file was loaded or the load failed.
        /// </summary>
        private static NameValueCollection _appSettings;
        private static FileLoggerQueue _fileLogger;
        /// <summary>
        /// Read once at type initialization, so later changes to the source setting are not seen.
        /// </summary>
        private static readonly bool UseExtendedEngineRunningCheck;
        internal static readonly bool PerformExtendedFilteringOfForwardToExternalContacts;

        static TransportRegistrationConfiguration()
        {
            TransportRegistrationBootstrapper.EnsureBootstrapperRun();
            UseExtendedEngineRunningCheck = PellaLor.Exchange.ExchangeConfiguration.EventSinkServiceRunningCheck;
            PerformExtendedFilteringOfForwardToExternalContacts = PellaLor.Exchange.ExchangeConfiguration.PerformExtendedFilteringOfForwardToExternalContacts;
        }

        internal static void InitializeLog()
        {
            if (_appSettings != null)
            {
                String enableLog = _appSettings["EnableLog"];
                // Convert.ToBoolean gives false for a missing key and accepts "true" in any case;
                // any other text throws FormatException, which escapes to the caller.
                if (Convert.ToBoolean(enableLog))
                {
                    String logPath = _appSettings["LogPath"];
                    if (!String.IsNullOrEmpty(logPath))
                    {
                        _fileLogger = new FileLoggerQueue(logPath);
                        _fileLogger.FilePrefix = "Transport_";
                        // The logger exists only when settings are loaded, EnableLog is true and
                        // LogPath is non-empty.
                        _fileLogger.InitializeQueue();
                    }
                }
            }
        }

        public static NameValueCollection AppSettings
        {
            get
            {
                // Without a loaded file this falls back to the application's own appSettings,
                // though the switches below never use this fallback.
                return (_appSettings == null) ? System.Configuration.ConfigurationManager.AppSettings : _appSettings;
            }
        }

        /// <summary>
        /// Any load or parse failure leaves the settings null so every switch uses its default; an
        /// add element without a key or value attribute is passed over.
        /// </summary>
        public static void SetAppSettingsFile(String fullPath)
        {
            _appSettings = new NameValueCollection();

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external entities and DTDs in the file are not fetched.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(fullPath);

                foreach (XmlNode node in xmlDoc.SelectNodes("/configuration/appSettings/add[@key and @value]"))
                {
                    // Add appends to an existing key, so two add entries for RoutingAsync give
                    // "true,false", which Convert.ToBoolean rejects and the default applies.
                    _appSettings.Add(node.Attributes["key"].Value, node.Attributes["value"].Value);
                }
            }
            catch (Exception)
            {
                _appSettings = null;
            }
        }

        public static Boolean RoutingAsync
        {
            get
            {
                try
                {
                    if (_appSettings != null)
                    {
                        // A key absent from a loaded file gives false, because Convert.ToBoolean
                        // of null is false.
                        return Convert.ToBoolean(_appSettings["RoutingAsync"]);
                    }
                }
                catch (Exception)
                {
                    // fallback to DEFAULT_ASYNC by returning false at the bottom of the code
                }

                return DEFAULT_ASYNC;
            }
        }

        public static Boolean RoutingOnResolvedMessage
        {
            get
            {
                try
                {
                    if (_appSettings != null)
                    {
                        // With a loaded file, a missing key gives false; true comes only from the
                        // fallback paths.
                        return Convert.ToBoolean(_appSettings["RoutingOnResolvedMessage"]);
                    }
                }
                catch (Exception)
                {
                    // fallback to RoutingOnResolvedMessage by returning true at the bottom of the code
                }

                return true;
            }
        }

        public static Boolean RoutingOnCategorizedMessage
        {
            get
            {
                try
                {
                    if (_appSettings != null)
                    {
                        // As above, a missing key in a loaded file gives false, not the true
                        // default.
                        return Convert.ToBoolean(_appSettings["RoutingOnCategorizedMessage"]);
                    }
                }
                catch (Exception)
                {
                    // fallback to RoutingOnCategorizedMessage by returning true at the bottom of the code
                }

                return true;
            }
        }

        public static Boolean SMTPOnEndOfHeaders
        {
            get
            {
                try
                {
                    if (_appSettings != null)
                    {
                        // Same rule: a missing key in a loaded file gives false.
                        return Convert.ToBoolean(_appSettings["SMTPOnEndOfHeaders"]);
                    }
                }
                catch (Exception)
                {
                    // fallback to SMTPOnEndOfHeaders by returning true at the bottom of the code
                }

                return true;
            }
        }

        public static Boolean SMTPOnEndOfData
        {
            get
            {
                try
                {
                    if (_appSettings != null)
                    {
                        // Same rule: a missing key in a loaded file gives false.
                        return Convert.ToBoolean(_appSettings["SMTPOnEndOfData"]);
                    }
                }
                catch (Exception)
                {
                    // fallback to SMTPOnEndOfData by returning true at the bottom of the code
                }

                return true;
            }
        }

        public static Boolean SMTPOnRcptCommand
        {
            get
            {
                try
                {
                    if (_appSettings != null)
                    {
                        // Same rule: a missing key in a loaded file gives false.
                        return Convert.ToBoolean(_appSettings["SMTPOnRcptCommand"]);
                    }
                }
                catch (Exception)
                {
                    // fallback to SMTPOnRcptCommand by returning true at the bottom of the code
                }

                return true;
            }
        }

        internal static void LogData(String line)
        {
            // Lines are dropped without error when logging is off.
            if (_fileLogger != null)
            {
                _fileLogger.Enqueue(line);
            }
        }

        internal static Boolean LogEnabled
        {
            get
            {
                return _fileLogger != null;
            }
        }

        internal static Boolean IsRemoteEngineRunning
        {
            get
            {
                // The configuration check runs only when the extended check is enabled, because ||
                // and && short-circuit.
                return EngineStateVerificator.IsRemoteEngineRunning || (UseExtendedEngineRunningCheck && ExchangeConfiguration.EventSinkServiceRunning);
            }
        }

        internal static Boolean GreylistingEnabled
        {
            get
            {
                // Same short-circuit: the greylisting setting is consulted only when the extended
                // check is on and the verifier reports false.
                return EngineStateVerificator.IsGreylistingEnabled || (UseExtendedEngineRunningCheck && EnterpriseConfiguration.EventSinkGreylistingCheckEnabled);
            }
        }
    }
}
