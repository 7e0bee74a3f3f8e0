using System.Text;

namespace PellaLor.Enterprise.Tools.IO
{
	/// <summary>
	/// dedicated class for handling obscurification
	/// </summary>
	public class Obscurificator
	{
		/// <summary>
		/// private constructor
		/// </summary>
		Obscurificator()
		{
		}

		/// <summary>
		/// removes obscurification from a range of the byte array
		/// </summary>
		/// <param name="b">an array of bytes to be deobscurified</param>
		/// <param name="count">the number of bytes to deobscurify</param>
		/// <param name="offset">the index of the first byte to deobscurify</param>
		public static void DeObscurificate(ref byte[] b, int count, int offset)
		{
			// count becomes the end index; the loop uses != so offset + count must lie within the
			// array or indexing throws.
			count += offset;
			for (int i = offset; i != count; i++) 
			{
				// Each byte is decremented, wrapping 0 to 255, undoing the increment applied by
				// Obscurificate.
				b[i]--; 
			} // end for
		}
		/// <summary>
		/// performs obscurification of the string passed in and gives an array of obscurified bytes
		/// </summary>
		/// <param name="s">the string to obscurified</param>
		/// <param name="b">the array of bytes that represent the obscurified string that has been passed in</param>
		public static void Obscurificate(string s, ref byte[] b)
		{
			// Non-ASCII characters are replaced during encoding, so they do not come back after
			// deobscurification.
			b = Encoding.ASCII.GetBytes(s);
			Obscurificate(ref b, b.Length);
		}

		/// <summary>
		/// obscurifies the array of bytes passed in
		/// </summary>
		/// <param name="b">the byte array to obscurified</param>
		public static void Obscurificate(ref byte[] b) 
		{
			Obscurificate(ref b, b.Length);
		}
		/// <summary>
		/// does the actual obscurification
		/// </summary>
		/// <param name="b">obscurifies the array of bytes passed in</param>
		/// <param name="length">the length of the array passed in to be obscurified</param>
		public static void Obscurificate(ref byte[] b, int length) 
		{
			for (int i = 0; i != length; i++) 
			{
				// Increment wraps 255 to 0; e.g. 0x41 becomes 0x42.
				b[i]++;
			} // end for
		}
	}
}
