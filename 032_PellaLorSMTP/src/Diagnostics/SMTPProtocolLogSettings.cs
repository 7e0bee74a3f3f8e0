/*
 * Holds separate log settings for the inbound and outbound protocol logs. Both constructors,
 * including the deserialization one, set each side to a new SMTPLogSettings, so neither field
 * starts out null.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Data;

namespace PellaLor.SMTP.Diagnostics
{
	[Serializable()]
	public sealed class SMTPProtocolLogSettings : PellaLor.Common.Data.Settings, IAutomateSerialization
	{
		public PellaLor.Common.Plugin.v1.ISettings InboundLogSettings;

		public PellaLor.Common.Plugin.v1.ISettings OutboundLogSettings;

		public SMTPProtocolLogSettings()
		{
			InboundLogSettings=new SMTPLogSettings();
			OutboundLogSettings=new SMTPLogSettings();
		}

		public SMTPProtocolLogSettings(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			InboundLogSettings=new SMTPLogSettings();
			OutboundLogSettings=new SMTPLogSettings();
		}
	}
}
