/*
 * Models SMTP protocol log levels as a flag-style enumeration on top of UIntEnum, with three named
 * static instances. The bitwise operators and the uint conversion all go through ResolveType.
 * ResolveType maps known numbers back to the shared instances and wraps any other number in a new
 * one.
 */
using System;

namespace PellaLor.SMTP.Diagnostics
{	
	/// <summary>
	/// Log levels of the SMTP protocol log.
	/// </summary>
	public sealed class SMTPProtocolLogLevelEnum : PellaLor.Common.UIntEnum
	{
		public static readonly SMTPProtocolLogLevelEnum adUnspecified = new SMTPProtocolLogLevelEnum(0u,"adUnspecified");
		public static readonly SMTPProtocolLogLevelEnum adSMTPInbound = new SMTPProtocolLogLevelEnum(1u,"adSMTPInbound");
		public static readonly SMTPProtocolLogLevelEnum adSMTPOutbound = new SMTPProtocolLogLevelEnum(2u,"adSMTPOutbound");

		private SMTPProtocolLogLevelEnum( uint value,string description ) : base(value, description)
		{}
		
		/// <summary>
		/// Combines the raw values, so adSMTPInbound | adSMTPOutbound gives 3; 3 has no named
		/// instance, so the result is a new object described as "Resolved:3".
		/// </summary>
		public static SMTPProtocolLogLevelEnum operator |(SMTPProtocolLogLevelEnum a, SMTPProtocolLogLevelEnum b)
		{
			return ResolveType( a.Value | b.Value );
		}
		
		public static SMTPProtocolLogLevelEnum operator &(SMTPProtocolLogLevelEnum a, SMTPProtocolLogLevelEnum b)
		{
			return ResolveType( a.Value & b.Value );
		}

		public static implicit operator uint(SMTPProtocolLogLevelEnum a)
		{
			return a.Value;
		}
		
		public static implicit operator SMTPProtocolLogLevelEnum(uint a)
		{
			return ResolveType(a);
		}
		
		/// <summary>
		/// Values 0, 1 and 2 always return the same static instances, while any other value creates
		/// a new instance on every call, so two equal combined values are different objects.
		/// </summary>
		private static SMTPProtocolLogLevelEnum ResolveType(uint a)
		{
			switch( a )
			{
				case 0u:
					return adUnspecified;
				case 1u:
					return adSMTPInbound;
				case 2u:
					return adSMTPOutbound;
				default:
					return new SMTPProtocolLogLevelEnum(a,System.Convert.ToString("Resolved:"+a));
			}			
		}
		
		private static SMTPProtocolLogLevelEnum ResolveType(SMTPProtocolLogLevelEnum a)
		{
			return ResolveType( a.Value );
		}
	}
}
