/*
 * Declares two empty classes, Unit deriving from __Global, each with only a no-argument
 * constructor.
 */
using System.Runtime.InteropServices;

namespace SBCMSUtils
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		public __Global()
		{
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
		public Unit()
		{
		}
	}
}
