using System.Runtime.InteropServices;
using System.Text;

namespace PellaLor.Common.Resources.Win32
{
	/// <summary>
	/// Holds kernel32 declarations only; GetLocaleInfoW returns the count of characters written,
	/// including the terminating null, and 0 on failure.
	/// </summary>
	internal sealed class NativeFunctions
	{
		/// <devdoc>
		///		ISO abbreviated country name.
		/// </devdoc>
		internal const uint LOCALE_SISO3166CTRYNAME = 0x0000005A;

		/// <devdoc>
		///		Retrieves information about a locale specified by identifier.
		/// </devdoc>
		[DllImportAttribute("kernel32.dll", EntryPoint="GetLocaleInfoW")]
		internal static extern int GetLocaleInfoW(
			uint 										Locale,
			uint 										LCType, 
			[OutAttribute()] [MarshalAs(UnmanagedType.LPWStr)] 
			StringBuilder 								lpLCData,
			int 										cchData);
	}
}
