/*
 * Holds working state for a three-key block cipher: three expanded key schedules in two layouts,
 * plus an 8-byte vector and an 8-byte tail with its length.
 */
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Runtime.InteropServices;

using SBUtils;

namespace SB3DES
{
	public struct T3DESContext
	{

		public byte[][,] ExpandedKey; // array[0..2, 0..15, 0..47] of byte;
		public uint[][] ExpandedKeyEx; // array[0..2, 0..191] of integer;
		public byte[] Vector;
		public byte[] Tail;
		public uint TailLen;
		public int BytesLeft;

		/// <summary>
		/// Call Initialize before use, because a default struct leaves every array field null.
		/// </summary>
		public void Initialize()
		{
			int i;
			ExpandedKey = new byte[3][,];
			for (i = 0; i <= 2; i++)
			{
				ExpandedKey[i] = new byte[16,48];
			}
			ExpandedKeyEx = new uint[3][];
			for (i = 0; i <= 2; i++)
			{
				ExpandedKeyEx[i] = new uint[192];
			}
			Vector = new byte[8];
			Tail = new byte[8];
		}

	}

	[global::System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
