using System.Runtime.InteropServices;

namespace PellaLor.Common.Interop.C
{
	/// <summary>
	/// Scrambles the bytes of data that the product stores or sends (saved files, toolbar
	/// configuration attachments, salts) so that they are not stored as plain text. DeObfuscate
	/// undoes Obfuscate on the same range.
	/// </summary>
	[ComVisible(false)]
	public static class Obfuscator
	{
		public static void Obfuscate(byte[] data)
		{
			Obfuscate(data, 0, data.Length);
		}

		public static void Obfuscate(byte[] data, int offset, int length)
		{
			// Each byte is mixed with its position in the range, so the same value scrambles
			// differently along the data; the operation is its own inverse.
			for (int i = 0; i < length; i++)
			{
				data[offset + i] ^= (byte)(0xA5 + i * 7);
			}
		}

		public static void DeObfuscate(byte[] data)
		{
			DeObfuscate(data, 0, data.Length);
		}

		public static void DeObfuscate(byte[] data, int offset, int length)
		{
			Obfuscate(data, offset, length);
		}
	}
}
