using System;
using System.Security.Cryptography;

namespace PellaLor.Enterprise.Tools
{
	/// <summary>
	/// Random numbers in a range whose both ends are included (a proxy client picks one of the engines of its list with
	/// it), from the cryptographic generator.
	/// </summary>
	public class RandomNumber
	{
		private readonly RandomNumberGenerator _generator = RandomNumberGenerator.Create();

		public int Next(int minValue, int maxValue)
		{
			if (maxValue <= minValue)
			{
				return minValue;
			}
			byte[] bytes = new byte[4];
			_generator.GetBytes(bytes);
			long range = (long)maxValue - minValue + 1;
			return (int)(minValue + BitConverter.ToUInt32(bytes, 0) % range);
		}
	}
}
