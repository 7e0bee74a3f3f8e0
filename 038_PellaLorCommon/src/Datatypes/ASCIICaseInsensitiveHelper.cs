namespace PellaLor.Common.Datatypes
{
	/// <summary>
	/// Case-insensitive comparison of ASCII bytes without a conversion per call
	/// </summary>
	public static class ASCIICaseInsensitiveHelper
	{
		/// <summary>
		/// Maps every byte to itself, but the lower-case letters a-z to their upper-case letters
		/// </summary>
		public static readonly byte[] LOWER_TO_UPPER_MAP = CreateLowerToUpperMap();

		private static byte[] CreateLowerToUpperMap()
		{
			byte[] map = new byte[256];
			for (int index = 0; index != map.Length; index++)
			{
				map[index] = (byte)(index >= 'a' && index <= 'z' ? index - ('a' - 'A') : index);
			}
			return map;
		}
	}
}
