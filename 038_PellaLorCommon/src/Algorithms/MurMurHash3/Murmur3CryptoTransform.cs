using System;
using System.Security.Cryptography;

namespace PellaLor.Common.Algorithms.MurMurHash3
{
    /// <summary>
    /// MurmurHash3 (x64, 128 bit, seed 0) as a crypto transform: data goes in through
    /// TransformBlock, TransformFinalBlock closes it and Hash holds the 16 bytes (h1 then h2,
    /// little-endian). Blocks may be split anywhere; a tail shorter than 16 bytes is kept for the
    /// next call.
    /// </summary>
    public sealed class Murmur3CryptoTransform : ICryptoTransform
    {
        private const ulong C1 = 0x87c37b91114253d5UL;
        private const ulong C2 = 0x4cf5ad432745937fUL;

        private ulong _h1;
        private ulong _h2;
        private ulong _length;
        private readonly byte[] _tail = new byte[16];
        private int _tailLength;
        private byte[] _hash;

        public byte[] Hash
        {
            get { return _hash; }
        }

        #region ICryptoTransform Members

        public bool CanReuseTransform
        {
            get { return false; }
        }

        public bool CanTransformMultipleBlocks
        {
            get { return true; }
        }

        public int InputBlockSize
        {
            get { return 16; }
        }

        public int OutputBlockSize
        {
            get { return 16; }
        }

        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            Add(inputBuffer, inputOffset, inputCount);
            if (outputBuffer != null && !object.ReferenceEquals(inputBuffer, outputBuffer))
            {
                Buffer.BlockCopy(inputBuffer, inputOffset, outputBuffer, outputOffset, inputCount);
            }
            return inputCount;
        }

        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            Add(inputBuffer, inputOffset, inputCount);

            ulong k1 = 0, k2 = 0;
            for (int i = _tailLength - 1; i >= 8; i--)
            {
                k2 = (k2 << 8) | _tail[i];
            }
            for (int i = Math.Min(_tailLength, 8) - 1; i >= 0; i--)
            {
                k1 = (k1 << 8) | _tail[i];
            }
            if (_tailLength > 8)
            {
                k2 *= C2; k2 = Rotl(k2, 33); k2 *= C1; _h2 ^= k2;
            }
            if (_tailLength > 0)
            {
                k1 *= C1; k1 = Rotl(k1, 31); k1 *= C2; _h1 ^= k1;
            }

            _h1 ^= _length;
            _h2 ^= _length;
            _h1 += _h2;
            _h2 += _h1;
            _h1 = Mix(_h1);
            _h2 = Mix(_h2);
            _h1 += _h2;
            _h2 += _h1;

            _hash = new byte[16];
            Buffer.BlockCopy(BitConverter.GetBytes(_h1), 0, _hash, 0, 8);
            Buffer.BlockCopy(BitConverter.GetBytes(_h2), 0, _hash, 8, 8);

            byte[] result = new byte[inputCount];
            Buffer.BlockCopy(inputBuffer, inputOffset, result, 0, inputCount);
            return result;
        }

        #endregion

        private void Add(byte[] buffer, int offset, int count)
        {
            _length += (ulong)count;
            while (count != 0)
            {
                int n = Math.Min(16 - _tailLength, count);
                Buffer.BlockCopy(buffer, offset, _tail, _tailLength, n);
                _tailLength += n;
                offset += n;
                count -= n;
                if (_tailLength == 16)
                {
                    ulong k1 = BitConverter.ToUInt64(_tail, 0);
                    ulong k2 = BitConverter.ToUInt64(_tail, 8);

                    k1 *= C1; k1 = Rotl(k1, 31); k1 *= C2; _h1 ^= k1;
                    _h1 = Rotl(_h1, 27); _h1 += _h2; _h1 = _h1 * 5 + 0x52dce729;
                    k2 *= C2; k2 = Rotl(k2, 33); k2 *= C1; _h2 ^= k2;
                    _h2 = Rotl(_h2, 31); _h2 += _h1; _h2 = _h2 * 5 + 0x38495ab5;

                    _tailLength = 0;
                }
            }
        }

        private static ulong Rotl(ulong x, int r)
        {
            return (x << r) | (x >> (64 - r));
        }

        private static ulong Mix(ulong k)
        {
            k ^= k >> 33;
            k *= 0xff51afd7ed558ccdUL;
            k ^= k >> 33;
            k *= 0xc4ceb9fe1a85ec53UL;
            k ^= k >> 33;
            return k;
        }

        public void Dispose()
        {
        }
    }
}
