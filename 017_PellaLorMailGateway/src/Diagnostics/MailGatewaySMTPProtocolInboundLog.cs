/*
 * Writes the gateway's inbound SMTP conversation to its own log files through one static instance.
 * The LogSMTPEvent overloads turn text or a byte range into log items and queue them on that
 * instance, but only while its flags contain adFile. GetSettings and SetSettings read and write
 * those flags in the MailGatewayInboundLog entry of the configuration file. They also set the
 * Enabled state, which depends on the adDisabled flag alone.
 */
using System.IO;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Data;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.MailGateway.Diagnostics
{
	#region MailGatewaySMTPProtocolInboundLog

	public sealed class MailGatewaySMTPProtocolInboundLog: MailGatewaySMTPProtocolLog
	{
		#region Static fields

		/// <summary>
		/// Created when the type initializes; the base constructor loads settings, so the
		/// configuration is read at that point.
		/// </summary>
		private static readonly MailGatewaySMTPProtocolInboundLog _instance = new MailGatewaySMTPProtocolInboundLog();

		#endregion


		#region Fields

		private bool _enabled;

		#endregion


		#region Constructors

		private MailGatewaySMTPProtocolInboundLog() : base(SMTPLogTypeEnum.Inbound)
		{
		}

		#endregion


		#region Properties

		protected override SMTPLogTypeEnum SMTPLogType
		{
			get { return SMTPLogTypeEnum.Inbound; }
		}
		#endregion


		#region MailGatewaySMTPProtocolLog overrides

		public static void LogSMTPEvent(string message, long transactionID, CommunicationDirectoryEnum direction)
		{
			if ((_instance._logTypes & DiagnosticsLogTypeEnum.adFile) == DiagnosticsLogTypeEnum.adFile)
			{
				_instance.LogSMTPEventInternal(new SMTPLogItem(message, transactionID, direction));
			}
		}

		public static void LogSMTPEvent(byte[] buffer, int offset, int length, long transactionID, CommunicationDirectoryEnum direction)
		{
			if ((_instance._logTypes & DiagnosticsLogTypeEnum.adFile) == DiagnosticsLogTypeEnum.adFile)
			{
				// Drops a trailing CRLF: a 6-byte "QUIT\r\n" becomes the 4 bytes of "QUIT". A
				// buffer holding exactly "\r\n" has length 2 and is kept as it is.
				if (length > 2 && buffer[offset + length - 1] == 10 && buffer[offset + length - 2] == 13)
				{
					length -= 2;
				}

				_instance.LogSMTPEventInternal(new SMTPLogItem(System.Text.Encoding.UTF8.GetString(buffer, offset, length), transactionID, direction));
			}
		}
		
		/// <summary>
		/// Reflects only the adDisabled flag. The LogSMTPEvent overloads check adFile instead and
		/// do not read this value.
		/// </summary>
		public static bool Enabled
		{
			get { return _instance._enabled; }
		}


		public override ISettings GetSettings()
		{
			MailGatewaySMTPLogSettings settings = new MailGatewaySMTPLogSettings();
			// When the configured file is missing, the defaults stay in place and LogTypes remains
			// adUnspecified.
			string settingsPath = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
			if (FileHelper.FileExists(settingsPath))
			{
				using (ConfigurationFileManager configurationFile = new ConfigurationFileManager(settingsPath))
				{
					// The flags are stored as a uint under the key "Enabled", in the first
					// MailGatewayInboundLog child of the first LogSettings section.
					ConfigurationFileManager.ConfigurationFileSection logSection = configurationFile.GetSection("LogSettings")[0].GetSection("MailGatewayInboundLog")[0];
					settings.LogTypes = (DiagnosticsLogTypeEnum)logSection.GetUInt32("Enabled", (uint)settings.LogTypes);
				}
			}

			this._enabled = (settings.LogTypes & DiagnosticsLogTypeEnum.adDisabled) != DiagnosticsLogTypeEnum.adDisabled;

			return settings;
		}

		public override void SetSettings(ISettings settings)
		{
			MailGatewaySMTPLogSettings set = settings as MailGatewaySMTPLogSettings;
			// Settings of any other type are ignored. After the flags are written back,
			// LoadSettings applies them to the running log, updating _logTypes and the file
			// retention.
			if (set != null)
			{
				string settingsPath = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
				using (ConfigurationFileManager configurationFile = new ConfigurationFileManager(settingsPath))
				{
					ConfigurationFileManager.ConfigurationFileSection logSection = configurationFile.GetSection("LogSettings")[0].GetSection("MailGatewayInboundLog")[0];
					logSection.SetValue("Enabled", (uint)set.LogTypes);
				}

				this._enabled = (set.LogTypes & DiagnosticsLogTypeEnum.adDisabled) != DiagnosticsLogTypeEnum.adDisabled;
				LoadSettings(settings as MailGatewaySMTPLogSettings);
			}
		}
		#endregion


		#region Internal static members

		internal static MailGatewaySMTPProtocolInboundLog CreateLogger()
		{
			return MailGatewaySMTPProtocolInboundLog._instance;
		}
		#endregion
	}
	
	#endregion
}
