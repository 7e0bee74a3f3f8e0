/*
 * Bit flags, combinable with bitwise OR, held in a 16-bit unsigned value.
 */
using System;

namespace PellaLor.Enterprise.Tools
{
	[Flags]
	public enum REG_CHANGE_NOTIFY_FILTER : ushort
	{
		Key = unchecked ( 0x1 ),
		Attribute = unchecked ( 0x2 ),
		Value = unchecked ( 0x4 ),
		Security = unchecked ( 0x8 )
	}

}
