/*
 * Writes the gateway's outbound SMTP conversation to its own log files through one static
 * instance. Its items carry a second, outbound transaction ID as an extra column after the first
 * one. As with the inbound log, events are queued only while the flags contain adFile. GetSettings
 * and SetSettings keep those flags in the MailGatewayOutboundLog entry of the configuration file
 * and set Enabled from the adDisabled flag.
 */
using System;
using System.IO;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.MailGateway.Diagnostics
{
	#region MailGatewaySMTPProtocolOutboundLog

	public sealed class MailGatewaySMTPProtocolOutboundLog: MailGatewaySMTPProtocolLog
	{
		#region SMTPOutboundLogItem
		private sealed class SMTPOutboundLogItem : SMTPLogItem
		{
			#region Fields
			private readonly long _outboundTransactionID;
			#endregion

			#region Constructors
			public SMTPOutboundLogItem(string message, long transactionID, long outboundTransactionID, CommunicationDirectoryEnum direction)
				: base(message, transactionID, direction)
			{
				this._outboundTransactionID = outboundTransactionID;
			}
			#endregion
			#region SMTPLogItem overrides

			public override string ToString()
			{
				// The columns are timestamp, transaction ID, outbound transaction ID, direction
				// and message. Continuation lines get six tabs, one more than the five of the base
				// item.
				return String.Join("\t",
								   Conversion.ToStringWithMilliseconds(DateTime.Now),
								   _transactionID.ToString(System.Globalization.CultureInfo.InvariantCulture),
								   _outboundTransactionID.ToString(System.Globalization.CultureInfo.InvariantCulture),
								   _direction == CommunicationDirectoryEnum.Inbound ? ">" : "<",
								   _message.Replace("\r\n", "\r\n\t\t\t\t\t\t"));
			}
			#endregion
		}
		#endregion


		#region Static fields

		/// <summary>
		/// Created when the type initializes; the base constructor loads settings at that point.
		/// </summary>
		private static readonly MailGatewaySMTPProtocolOutboundLog _instance = new MailGatewaySMTPProtocolOutboundLog();

		#endregion


		#region Fields

		private bool _enabled;
		#endregion


		#region Constructors

		private MailGatewaySMTPProtocolOutboundLog()
			: base(SMTPLogTypeEnum.Outbound)
		{
		}
		#endregion


        #region Properties

		protected override SMTPLogTypeEnum SMTPLogType
		{
			get { return SMTPLogTypeEnum.Outbound; }
        }
		#endregion


		#region MailGatewaySMTPProtocol overrides

		/// <summary>
		/// True unless adDisabled is set. The LogSMTPEvent overloads gate on adFile and do not read
		/// this value.
		/// </summary>
		public static bool Enabled
			{
				get { return _instance._enabled; }
			}
		public static void LogSMTPEvent(byte[] buffer, int offset, int length, long transactionID, long outboundTransactionID, CommunicationDirectoryEnum direction)
		{
			if ((_instance._logTypes & DiagnosticsLogTypeEnum.adFile) == DiagnosticsLogTypeEnum.adFile)
			{
				// A trailing CRLF is dropped: "250 OK\r\n" with length 8 is logged as the
				// 6-character "250 OK". Lengths of 2 or less are never trimmed.
				if (length > 2 && buffer[offset + length - 1] == 10 && buffer[offset + length - 2] == 13)
				{
					length -= 2;
				}

				_instance.LogSMTPEventInternal(new SMTPOutboundLogItem(System.Text.Encoding.UTF8.GetString(buffer, offset, length), transactionID, outboundTransactionID, direction));
			}
		}
		
		public static void LogSMTPEvent(string message, long transactionID, long outboundTransactionID, CommunicationDirectoryEnum direction)
		{
			if ((_instance._logTypes & DiagnosticsLogTypeEnum.adFile) == DiagnosticsLogTypeEnum.adFile)
			{
				_instance.LogSMTPEventInternal(new SMTPOutboundLogItem(message, transactionID, outboundTransactionID, direction));
			}
		}
		public override ISettings GetSettings()
		{
			MailGatewaySMTPLogSettings settings = new MailGatewaySMTPLogSettings();

			// If the configuration file is absent, the new settings keep their default flags.
			string settingsPath = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
			if (FileHelper.FileExists(settingsPath))
			{
				using (ConfigurationFileManager configurationFile = new ConfigurationFileManager(settingsPath))
				{
					// Reads the uint under "Enabled" in the first MailGatewayOutboundLog child of
					// the first LogSettings section, with the current flags as the fallback.
					ConfigurationFileManager.ConfigurationFileSection logSection = configurationFile.GetSection("LogSettings")[0].GetSection("MailGatewayOutboundLog")[0];
					settings.LogTypes = (DiagnosticsLogTypeEnum)logSection.GetUInt32("Enabled", (uint)settings.LogTypes);
				}
			}

			// Enabled is true whenever the adDisabled bit is clear.
			this._enabled = (settings.LogTypes & DiagnosticsLogTypeEnum.adDisabled) != DiagnosticsLogTypeEnum.adDisabled;

			return settings;
		}

		public override void SetSettings(ISettings settings)
		{
			// Anything other than a MailGatewaySMTPLogSettings is ignored, and nothing is written.
			if (settings != null && settings is MailGatewaySMTPLogSettings)
			{
				MailGatewaySMTPLogSettings set = settings as MailGatewaySMTPLogSettings;
				string settingsPath = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
				using (ConfigurationFileManager configurationFile = new ConfigurationFileManager(settingsPath))
				{
					ConfigurationFileManager.ConfigurationFileSection logSection = configurationFile.GetSection("LogSettings")[0].GetSection("MailGatewayOutboundLog")[0];
					logSection.SetValue("Enabled", (uint)set.LogTypes);
				}

				// Enabled, along with the running log's flags and retention, is updated only after
				// the value is stored.
				this._enabled = (set.LogTypes & DiagnosticsLogTypeEnum.adDisabled) != DiagnosticsLogTypeEnum.adDisabled;
				LoadSettings(settings as MailGatewaySMTPLogSettings);
			}
		}
		#endregion


		#region Internal static members

		internal static MailGatewaySMTPProtocolOutboundLog CreateLogger()
		{
			return MailGatewaySMTPProtocolOutboundLog._instance;
		}
		#endregion
	}
	
	#endregion
}
