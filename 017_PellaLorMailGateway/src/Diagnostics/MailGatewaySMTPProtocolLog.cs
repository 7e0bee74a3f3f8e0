/*
 * Base for the two SMTP protocol logs. Each line is built from a transaction ID, a direction and
 * the message, queued, and written from the queue to a file logger under the log path. Subclasses
 * choose inbound or outbound, which selects the log name, the file folder and the file prefix.
 * They also supply the settings that set the flag mask and the retention.
 */
using System;
using System.Globalization;
using System.IO;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.MailGateway.Diagnostics
{
	#region MailGatewaySMTPProtocolLog

	public abstract class MailGatewaySMTPProtocolLog : DiagnosticLog<MailGatewaySMTPProtocolLog.SMTPLogItem>
	{
		#region SMTPLogTypeEnum

		protected enum SMTPLogTypeEnum : byte
		{
			Inbound = 0,
			Outbound = 1
		}

		#endregion


		#region CommunicationDirectoryEnum

		public enum CommunicationDirectoryEnum : byte
		{
			Inbound = 0,
			Outbound = 1,

			// The names the SMTP server's client handler and the outbound client use: what the
			// gateway reads is inbound (">"), what it writes is outbound ("<").
			ClientToServer = Inbound,
			ServerToClient = Outbound,
			Incoming = Inbound,
			Outgoing = Outbound
		}

		#endregion


		#region SMTPLogItem

		public class SMTPLogItem : DiagnosticsLogItem
		{
			#region Fields

			protected string _message;
			protected long _transactionID;
			protected CommunicationDirectoryEnum _direction;

			#endregion


			#region Constructors

			public SMTPLogItem(string message, long transactionID, CommunicationDirectoryEnum direction)
				: base()
			{
				_message = message;
				_transactionID = transactionID;
				_direction = direction;
			}

			#endregion
			#region DiagnosticsLogItem overrides

			/// <summary>
			/// The timestamp is taken when the item is formatted, which happens when the queue
			/// writes it, not when the event was logged. Each line break in the message is followed
			/// by five tabs, so continuation lines are indented.
			/// </summary>
			public override string ToString()
			{
				return String.Join("\t", new string[] {
							Conversion.ToStringWithMilliseconds(DateTime.Now),
							this._transactionID.ToString(CultureInfo.InvariantCulture), (this._direction == CommunicationDirectoryEnum.Inbound ? ">" : "<"), this._message.Replace("\r\n", "\r\n\t\t\t\t\t")}
					);
			}
			#endregion
		}

		#endregion
		#region Fields

		protected DiagnosticsLogTypeEnum _logTypes;

		#endregion


		#region Constructors

		protected MailGatewaySMTPProtocolLog(SMTPLogTypeEnum type) : base(type == SMTPLogTypeEnum.Inbound ? "SMTPInboundLog" : "SMTPOutboundLog")
		{
			// LoadSettings calls the subclass's GetSettings override from here, before the
			// subclass constructor body runs.
			SingletonDisposer.Current.Register(this, true);
			LoadSettings();
		}
		#endregion


		#region Properties

		protected abstract SMTPLogTypeEnum SMTPLogType
		{
			get;
		}

		#endregion


		#region DiagnosticLog<SMTPLogItem> members

		protected override ILogger InitializeDataLogger()
		{
			// Inbound files go to LogPath/SMTPInbound with names starting "SMTPInbound_". Outbound
			// files use SMTPOutbound in the same way.
			string prefix = (this.SMTPLogType == SMTPLogTypeEnum.Inbound ? "SMTPInbound" : "SMTPOutbound");
			ILogger logger = new FileLogger(Path.Combine(Configuration.LogPath, prefix));
			(logger as FileLogger).FilePrefix = prefix + "_";

			return logger;
		}

		#endregion
		#region Internal methods
    	
		private void LoadSettings()
		{
			LoadSettings(this.GetSettings() as MailGatewaySMTPLogSettings);
		}

		protected virtual void LoadSettings(MailGatewaySMTPLogSettings settings)
		{
			if (settings != null)
			{
				// With adAutoDelete set, files are kept for 10 days; otherwise retention is set to
				// int.MinValue.
				this._logTypes = settings.LogTypes;
				(this.DataLogger as FileLogger).RetentionDays = ((this._logTypes & DiagnosticsLogTypeEnum.adAutoDelete) == DiagnosticsLogTypeEnum.adAutoDelete ? 10 : int.MinValue);
			}
		}

		protected void LogSMTPEventInternal(SMTPLogItem item)
		{
			base.Enqueue(item);
		}

		/// <summary>
		/// Clearing the reference drops the item once its line has been written.
		/// </summary>
		protected override void ProcessQueueObject(ref SMTPLogItem item)
		{
			base.PublishToFile(item.ToString());
			item = null;
		}
		#endregion
	}

	#endregion
}
