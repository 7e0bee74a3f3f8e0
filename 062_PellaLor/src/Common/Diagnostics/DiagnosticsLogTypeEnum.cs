using System;
using System.Runtime.InteropServices;

using PellaLor.Common.IO.Serialization.JSON;


namespace PellaLor.Common.Diagnostics
{
	/// <summary>
	/// Bit flags for log targets, combined with | and tested with &amp;; compare results by value,
	/// not by reference.
	/// </summary>
	[ComVisible(false)]
	public class DiagnosticsLogTypeEnum : UIntEnum
	{
		protected DiagnosticsLogTypeEnum(uint value, string description)
			: base(value, description)
		{
		}

		public static readonly DiagnosticsLogTypeEnum adUnspecified					= new DiagnosticsLogTypeEnum(0x0000, "adUnspecified");
		public static readonly DiagnosticsLogTypeEnum adDisabled					= new DiagnosticsLogTypeEnum(0x0002, "adDisabled");
		public static readonly DiagnosticsLogTypeEnum adWebSend						= new DiagnosticsLogTypeEnum(0x0004, "adWebSend");
		public static readonly DiagnosticsLogTypeEnum adFile						= new DiagnosticsLogTypeEnum(0x0008, "adFile");
		public static readonly DiagnosticsLogTypeEnum adEventLog					= new DiagnosticsLogTypeEnum(0x0010, "adEventLog");
		public static readonly DiagnosticsLogTypeEnum adAutoDelete					= new DiagnosticsLogTypeEnum(0x0020, "adAutoDelete");


		/// <summary>
		/// Implicitly converts Value to a uint. So you can
		///		uint value = DiagnosticsLogTypeEnum.adFile;
		/// without an explicit cast!
		/// </summary>
		public static implicit operator uint(DiagnosticsLogTypeEnum a)
		{
			// Throws on a null operand, since Value is read directly.
			return a.Value;
		}

		/// <summary>
		/// Implicitly convert a uint to a DiagnosticsLogType
		/// </summary>
		public static implicit operator DiagnosticsLogTypeEnum(uint a)
		{
			// Any uint is accepted; unnamed values become new instances rather than failing.
			return ResolveType(a);
		}

		/// <summary>
		/// Bitwise OR two log types
		/// </summary>
		public static DiagnosticsLogTypeEnum operator |(DiagnosticsLogTypeEnum a, DiagnosticsLogTypeEnum b)
		{
			// A combination with no named field yields a new instance, e.g. adFile | adEventLog is
			// 0x18 and is described as "Resolved:24".
			return ResolveType(a.Value | b.Value);
		}

		/// <summary>
		/// Bitwise AND two log types
		/// </summary>
		public static DiagnosticsLogTypeEnum operator &(DiagnosticsLogTypeEnum a, DiagnosticsLogTypeEnum b)
		{
			return ResolveType(a.Value & b.Value);
		}

		/// <summary>
		/// Removes the flags of b from a
		/// </summary>
		public static DiagnosticsLogTypeEnum operator -(DiagnosticsLogTypeEnum a, DiagnosticsLogTypeEnum b)
		{
			return ResolveType(a.Value & ~b.Value);
		}

		/// <summary>
		/// Resolves the correct type from the underlying value
		/// </summary>
		protected static DiagnosticsLogTypeEnum ResolveType(uint a)
		{
			switch (a)
			{
				case 0x0000:
					return adUnspecified;
				case 0x0002:
					return adDisabled;
				case 0x0004:
					return adWebSend;
				case 0x0008:
					return adFile;
				case 0x0010:
					return adEventLog;
				case 0x0400:
					return adAutoDelete;
                default:
                    return new DiagnosticsLogTypeEnum(a, Convert.ToString("Resolved:" + a));
			}
		}
    }
}
