using System.Runtime.InteropServices;
using SBASN1Tree;
using SBUtils;


namespace SBAlgorithmIdentifier
{
	[global::System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class Unit : __Global
	{
	}

	[global::System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class __Global
	{
		internal const string SInvalidAlgorithmIdentifer = "Invalid algorithm identifier";
		internal const string SUnknownAlgorithmIdentifier = "Unknown algorithm identifier";
		internal const string SInvalidAlgorithmParameters = "Invalid algorithm identifier parameters";
		internal const string SUnsupportedAlgorithmParameters = "Unsupported algorithm parameters";
		internal const string SInvalidParameter = "Invalid parameter";

		/// <summary>
		/// Services routine used to obtain integers and octet strings from simple ASN.1 tags that represent ASN.1 INTEGER and OCTET STRING values.<para>
		/// 
		/// This procedure provides common way of reading the value of a simple tag.</para>
		/// </summary>
		/// <param name="Tag">
		/// A simple ASN1 tag whose value is to be read.</param>
		/// <returns>
		/// The tag value.</returns>
		internal static byte[] ReadASN1TagData(TElASN1SimpleTag Tag)
		{
			byte[] Result = null;
			if (Tag.Content == null || Tag.Content.Length == 0)
			{
				Result = SBUtils.__Global.EmptyArray;
				return Result;
			}

			// A leading zero in an INTEGER only keeps the value positive, so it is dropped and the
			// caller gets the plain magnitude bytes. Example: 00 80 reads back as 80.
			if (Tag.TagId == 2 && Tag.Content[0] == 0) // INTEGER
			{
				SBUtils.__Global.SetLength(ref Result, Tag.Content.Length - 1);
				// A single zero byte leaves an empty result, and Move is skipped for it.
				if (Result.Length > 0)
				{
					SBUtils.__Global.Move(Tag.Content, 1, Result, 0, Result.Length);
				}
			}
			else
			{
				// Other tags, and INTEGERs without a leading zero, are returned as a copy, so
				// changing the result leaves the tag untouched.
				Result = SBUtils.__Global.CloneArray(Tag.Content);
			}
			return Result;

		}


		/// <summary>
		/// Services routine used to write integers and octet strings to simple ASN.1 tags that represent ASN.1 INTEGER and OCTET STRING values.<para>
		/// 
		/// This procedure provides common way of writing the value of a simple tag.</para>
		/// </summary>
		/// <param name="Tag">
		/// A simple ASN1 tag whose value is to be set.</param>
		/// <param name="Value">
		/// The tag value to encode.</param>
		internal static void WriteASN1TagData(TElASN1SimpleTag Tag, byte[] Value)
		{
			byte[] FValue = null;
			// Empty or null input gives empty content; no zero byte is added.
			if (Value == null || Value.Length == 0)
			{
				Tag.Content = SBUtils.__Global.EmptyBuffer;
				return;
			}

			// A first byte of 0x80 or more would read as negative, so a zero byte is put in front.
			// This mirrors the stripping in ReadASN1TagData. Example: 80 is stored as 00 80.
			if (Tag.TagId == 2 && Value[0] >= 128) // INTEGER
			{
				SBUtils.__Global.SetLength(ref FValue, Value.Length + 1);
				FValue[0] = 0;
				SBUtils.__Global.Move(Value, 0, FValue, 1, Value.Length);
				Tag.Content = FValue;
			}
			else
			{
				Tag.Content = SBUtils.__Global.CloneArray(Value);
			}
		}

	}
}
