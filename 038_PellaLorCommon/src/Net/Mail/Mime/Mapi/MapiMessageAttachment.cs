using System;

namespace PellaLor.Common.Net.Mail.Mime.Mapi
{
	/// <summary>
	/// Property value type codes. Every multivalued type is its single-valued code with 0x1000
	/// added, for example PtypInteger32 0x0003 becomes PtypMultipleInteger32 0x1003 and PtypBinary
	/// 0x0102 becomes 0x1102. Members are not listed in numeric order, so code must not rely on
	/// declaration order.
	/// </summary>
	public enum MapiDataTypeEnum
	{
		/// <summary>
		/// Indicates 16-bit signed integer value.
		/// </summary>
		PtypInteger16 = 0x0002,
		
		/// <summary>
		/// Indicates 32-bit signed integer value.
		/// </summary>
		PtypInteger32 = 0x0003,
		
		/// <summary>
		/// Indicates 32-bit IEEE floating-point value.
		/// </summary>
		PtypFloating32 = 0x0004,
		
		/// <summary>
		/// Indicates 64-bit IEEE floating point value.
		/// </summary>
		PtypFloating64 = 0x0005,
		
		/// <summary>
		/// Indicates 64-bit signed integer scaled by 10,000.
		/// </summary>
		PtypCurrency = 0x0006,
		
		/// <summary>
		/// Indicates 64-bit floating point value representing number of days since 1899/12/30 (UTC).
		/// </summary>
		PtypFloatingTime = 0x0007,
		
		/// <summary>
		/// Indicates 32-bit error value; the ulValue member of the PropValue structure can take any value.
		/// </summary>
		PtypErrorCode = 0x000A,
		
		/// <summary>
		/// Specifies integer value of 0 for FALSE, and 1 for TRUE.
		/// </summary>
		PtypBoolean = 0x000B,
		
		/// <summary>
		/// Indicates A 64-bit signed integer.
		/// </summary>
		PtypInteger64 = 0x0014,
		
		/// <summary>
		/// Indicates string of Unicode characters terminated by a Unicode null character.
		/// </summary>
		PtypString = 0x001F,
		
		/// <summary>
		/// Indicates string of multibyte characters in a code page specified by PR_INTERNET_CPID.
		/// </summary>
		PtypString8 = 0x001E,
		
		/// <summary>
		/// Indicates 64-bit integer.
		/// </summary>
		PtypTime = 0x0040,
		
		/// <summary>
		/// Indicates 16-byte MAPI globally unique identifier. Also called GUID.
		/// </summary>
		PtypGuid = 0x0048,
		
		/// <summary>
		/// Indicates Binary Array. Value points at structure which contains binary array lenght and byte array pointer.
		/// Such structures must be allocated and deallocated with MAPI memory allocation function.
		/// </summary>
		PtypBinary = 0x0102,

		/// <summary>
		/// Specifies uninterpreted (counted byte array). 
		/// </summary>
		PtypUnspecified = 0x0000,

		/// <summary>
		/// Specifies a NULL property value.
		/// </summary>
		PtypNull = 0x0001,
		
		/// <summary>
		/// Specifies an embedded message PT_OBJECT data object.
		/// </summary>
		PtypObject = 0x000D,

		/// <summary>
		/// Specifies a 16-bit integer server ID type.
		/// </summary>
		PtypServerId = 0x00FB,
		
		/// <summary>
		/// Specifies a restriction data object.
		/// </summary>
		PtypRestriction	= 0x00FD,
		
		/// <summary>
		/// Specifies a rule action data object.
		/// </summary>
		PtypRuleAction = 0x00FE,
				
		/// <summary>
		/// Multivalued 16 bit integer
		/// </summary>
		PtypMultipleInteger16 = 0x1002,
		
		/// <summary>
		/// Multivalued PtypInteger32, 0x0003 plus 0x1000.
		/// </summary>
		PtypMultipleInteger32 = 0x1003,
		
		/// <summary>
		/// Multivalued PtypFloating32.
		/// </summary>
		PtypMultipleFloating32 = 0x1004,
		
		/// <summary>
		/// Multivalued PtypFloating64.
		/// </summary>
		PtypMultipleFloating64 = 0x1005,
		
		/// <summary>
		/// Multivalued PtypCurrency.
		/// </summary>
		PtypMultipleCurrency = 0x1006,
		
		/// <summary>
		/// Multivalued PtypFloatingTime.
		/// </summary>
		PtypMultipleFloatingTime = 0x1007,
		
		/// <summary>
		/// Indicates A multivalued 64-bit integer
		/// </summary>
		PtypMultipleInteger64 = 0x1014,
		
		/// <summary>
		/// Multivalued PtypString, 0x001F plus 0x1000.
		/// </summary>
		PtypMultipleString = 0x101F,
		
		/// <summary>
		/// Multivalued PtypString8, 0x001E plus 0x1000.
		/// </summary>
		PtypMultipleString8 = 0x101E,
		
		/// <summary>
		/// Multivalued PtypTime.
		/// </summary>
		PtypMultipleTime = 0x1040,
		
		/// <summary>
		/// Multivalued PtypGuid.
		/// </summary>
		PtypMultipleGuid = 0x1048,

		/// <summary>
		/// Multivalued PtypBinary, 0x0102 plus 0x1000.
		/// </summary>
		PtypMultipleBinary = 0x1102,

		/// <summary>
		/// The names the Exchange edition gives the single-byte string and the binary types (PT_STRING8, PT_BINARY)
		/// </summary>
		PT_STRING8 = PtypString8,
		PT_BINARY = PtypBinary
	}

	/// <summary>
	/// Which body format a message holds natively. The values are consecutive from zero and are set
	/// explicitly, so stored numbers keep their meaning if members are reordered.
	/// </summary>
	public enum MapiNativeBodyValueEnum
	{
		/// <summary>
		/// Zero, the default of an unset field, meaning no body format is known.
		/// </summary>
		UndefinedBody = 0x00000000,
		PlainTextBody = 0x00000001,
		RtfCompressedBody = 0x00000002,
		HtmlBody = 0x00000003,
		/// <summary>
		/// Signed with multipart, then headers are base64 encoded, body remains plain text.
		/// </summary>
		ClearSignedBody = 0x00000004
	}
}
