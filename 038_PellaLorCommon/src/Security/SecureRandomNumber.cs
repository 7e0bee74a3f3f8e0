using System;
using System.Security.Cryptography;

namespace PellaLor.Common.Security
{
    /// <summary>
    /// A Random whose values come from the cryptographic random number generator, for salts,
    /// secrets and scattered buffers that must not be guessable.
    /// </summary>
    public sealed class SecureRandomNumber : Random
    {
        private readonly RandomNumberGenerator _generator = RandomNumberGenerator.Create();

        public SecureRandomNumber()
        {
        }

        /// <summary>
        /// A value from 0 up to, but not including, 1.
        /// </summary>
        protected override double Sample()
        {
            return NextUInt32() / (UInt32.MaxValue + 1.0);
        }

        public override int Next()
        {
            return (int)(Sample() * Int32.MaxValue);
        }

        /// <summary>
        /// A value from minValue up to, but not including, maxValue; the whole range of Int32 is
        /// allowed.
        /// </summary>
        public override int Next(int minValue, int maxValue)
        {
            if (minValue > maxValue)
            {
                throw new ArgumentOutOfRangeException("minValue");
            }

            long range = (long)maxValue - minValue;
            return (int)(minValue + (long)(Sample() * range));
        }

        public override void NextBytes(byte[] buffer)
        {
            _generator.GetBytes(buffer);
        }

        public UInt32 NextUInt32()
        {
            byte[] bytes = new byte[4];
            _generator.GetBytes(bytes);
            return BitConverter.ToUInt32(bytes, 0);
        }
    }
}
