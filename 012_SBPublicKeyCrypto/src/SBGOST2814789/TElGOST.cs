using System;
using System.Runtime.InteropServices;

namespace SBGOST2814789
{
    /// <summary>
    /// Block cipher with a 64-bit block and 32-byte key that runs in ECB, CFB, OFB or CBC mode and
    /// computes an imitation MAC; fIV holds the caller's IV while fWork_IV is the running chain
    /// state that Reset reloads from it.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElGOST : SBGOSTCommon.TElGOSTBase
    {
        protected internal int fMode;

        protected internal byte[] fIV;

        protected internal byte[] fWork_IV;

        protected internal byte[] fGamma;

        protected internal byte[] fMAC;

        /// <summary>
        /// fN3 and fN4 are the two 32-bit counter halves of the OFB gamma generator, seeded in
        /// Reset by encrypting the IV.
        /// </summary>
        protected internal uint fN3;

        protected internal uint fN4;


        /// <summary>
        /// Sets an initialization vector.
        /// V - initialization vector.
        /// </summary>
        protected internal void SetIV(byte[] V)
        {
            // Copies 8 bytes into fIV; the new IV takes effect only after the next Reset, since
            // the chain state is fWork_IV.
            GetMetaClass().Copy_BA(V, ref fIV, 8);
        }

        /// <summary>
        /// Returns an initialization vector.
        /// </summary>
        protected internal byte[] GetIV()
        {
            return fIV;
        }

        protected internal void ECB_Block(byte[] InBuf, int In_StartIdx, ref byte[] OutBuf, int Out_StartIdx, bool IsEncrypt)
        {
			if (IsEncrypt)
				int_Encrypt(InBuf, In_StartIdx, ref OutBuf, Out_StartIdx);
			else
				int_Decrypt(InBuf, In_StartIdx, ref OutBuf, Out_StartIdx);
        }

        /// <summary>
        /// CFB: the keystream is the encryption of the previous ciphertext block, so fWork_IV must
        /// receive ciphertext on both paths, which is why decryption saves the input byte before
        /// XORing it.
        /// </summary>
        protected internal void CFB_Block(byte[] InBuf, int In_StartIdx, ref byte[] OutBuf, int Out_StartIdx, bool IsEncrypt)
        {
            int i;
            byte B;

            // Reads fWork_IV before the loop overwrites it, so the gamma comes from the previous
            // block.
            int_Encrypt(fWork_IV, 0, ref fGamma, 0);
            for (i = 0; i <= 7; i++)
            {
                if (IsEncrypt)
                {
                    B = (byte)(InBuf[In_StartIdx + i] ^ fGamma[i]);
                    fWork_IV[i] = B;
                    OutBuf[Out_StartIdx + i] = B;
                }
                else
                {
                    B = InBuf[In_StartIdx + i];
                    fWork_IV[i] = B;
                    OutBuf[Out_StartIdx + i] = (byte)(B ^ fGamma[i]);
                }
            }
        }

        /// <summary>
        /// Counter-style OFB: IsEncrypt is ignored because encryption and decryption are the same
        /// XOR with the gamma.
        /// </summary>
        protected internal void OFB_Block(byte[] InBuf, int In_StartIdx, ref byte[] OutBuf, int Out_StartIdx, bool IsEncrypt)
        {
            int i;

            // The counters advance by fixed constants modulo 2^32 in wrapping unsigned arithmetic;
            // the extra increment on fN3 applies only when the sum wrapped, giving an end-around
            // carry, for example 0xFFFFFFFF + 0x1010104 wraps to 0x1010103, which is below the
            // constant, so it becomes 0x1010104.
            fN3 += 0x1010104U;
            fN4 += 0x1010101U;
            if (fN3 < 0x1010104U)
                fN3++;
            GetMetaClass().UInt_To_Buf(fN3, ref fWork_IV, 0);
            GetMetaClass().UInt_To_Buf(fN4, ref fWork_IV, 4);
            // Encrypts the updated counters into fGamma; fWork_IV now holds the counters, not
            // ciphertext.
            int_Encrypt(fWork_IV, 0, ref fGamma, 0);
            for (i = 0; i <= 7; i++)
                OutBuf[Out_StartIdx + i] = (byte)(fGamma[i] ^ InBuf[In_StartIdx + i]);
        }

        protected internal void CBC_Block(byte[] InBuf, int In_StartIdx, ref byte[] OutBuf, int Out_StartIdx, bool IsEncrypt)
        {
            int i;

            if (IsEncrypt)
            {
                for (i = 0; i <= 7; i++)
                    fGamma[i] = (byte)(fWork_IV[i] ^ InBuf[In_StartIdx + i]);
                // The encrypted block becomes the new chain value and is also the output.
                int_Encrypt(fGamma, 0, ref fWork_IV, 0);
                for (i = 0; i <= 7; i++)
                    OutBuf[Out_StartIdx + i] = fWork_IV[i];
            }
            else
            {
                // Decrypts into fGamma first so the ciphertext can be saved into fWork_IV only
                // after it has been XORed with the previous chain value.
                int_Decrypt(InBuf, In_StartIdx, ref fGamma, 0);
                for (i = 0; i <= 7; i++)
                {
                    OutBuf[Out_StartIdx + i] = (byte)(fGamma[i] ^ fWork_IV[i]);
                    fWork_IV[i] = InBuf[In_StartIdx + i];
                }
            }
        }

        /// <summary>
        /// Returns null for any mode value not listed, so an unknown Mode reaches Convert_Data as a
        /// null convertor.
        /// </summary>
        protected internal SBGOSTCommon.TElBlockConvert_proc Get_Block_Convertor(int Mode)
        {
            SBGOSTCommon.TElBlockConvert_proc ret = null;
            switch (Mode)
            {
                case ((int)SBGOST2814789.GostModes.gm_ECB):
                    ret = new SBGOSTCommon.TElBlockConvert_proc(ECB_Block);
                    break;
                case ((int)SBGOST2814789.GostModes.gm_OFB):
                    ret = new SBGOSTCommon.TElBlockConvert_proc(OFB_Block);
                    break;
                case ((int)SBGOST2814789.GostModes.gm_CFB):
                    ret = new SBGOSTCommon.TElBlockConvert_proc(CFB_Block);
                    break;
                case ((int)SBGOST2814789.GostModes.gm_CBC):
                    ret = new SBGOSTCommon.TElBlockConvert_proc(CBC_Block);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// MAC step: XORs the block into the running state and runs only 16 rounds (key words 0 to
        /// 7 twice), not a full block encryption; the state stays in fWork_IV.
        /// </summary>
        protected internal void MAC_Block_proc(byte[] InBuf, int In_StartIdx)
        {
            int i;
            uint N1, N2;

            for (i = 0; i <= 7; i++)
                fWork_IV[i] = (byte)(fWork_IV[i] ^ InBuf[In_StartIdx + i]);
            N1 = GetMetaClass().Buf_to_UInt(fWork_IV, 0);
            N2 = GetMetaClass().Buf_to_UInt(fWork_IV, 4);
            ns(0, ref N2, N1); nr(1, ref N1, N2);
            ns(2, ref N2, N1); nr(3, ref N1, N2);
            ns(4, ref N2, N1); nr(5, ref N1, N2);
            ns(6, ref N2, N1); nr(7, ref N1, N2);
            ns(0, ref N2, N1); nr(1, ref N1, N2);
            ns(2, ref N2, N1); nr(3, ref N1, N2);
            ns(4, ref N2, N1); nr(5, ref N1, N2);
            ns(6, ref N2, N1); nr(7, ref N1, N2);
            GetMetaClass().UInt_To_Buf(N1, ref fWork_IV, 0);
            GetMetaClass().UInt_To_Buf(N2, ref fWork_IV, 4);
        }

        private static int ReadFull(System.IO.Stream Source, byte[] Buf, int Count)
        {
            int done = 0, n;
            while (done < Count && (n = Source.Read(Buf, done, Count - done)) > 0)
                done += n;
            return done;
        }

        /// <summary>
        /// Reset runs first, so every stream starts from the IV; a Count of 0 means the whole
        /// Source length, cast to uint.
        /// </summary>
        protected internal void ConvertStream(System.IO.Stream Source, uint Count, System.IO.Stream Dest, bool IsEncrypt)
        {
            Reset();
            if (Count == 0)
                Count = (uint)Source.Length;
            int i;
            int blockSize = 0x4000;
            byte[] inBuf = null, outBuf = null;
            // Buffers are sized once to min(Count, 16 KB); later chunks reuse them with a smaller
            // blockSize.
            if (Count > 0x4000)
                blockSize = 0x4000;
            else
                blockSize = (int)Count;
            GetMetaClass().SetLength_BA(ref inBuf, blockSize);
            GetMetaClass().SetLength_BA(ref outBuf, blockSize);
            uint j = 0;
            while (j < Count)
            {
                // Reads until blockSize bytes have arrived or the stream ends.
                ReadFull(Source, inBuf, blockSize);
                int outSize;
                if (IsEncrypt)
                    Encrypt_Block(inBuf, 0, blockSize, ref outBuf, out outSize, 0);
                else
                    Decrypt_Block(inBuf, 0, blockSize, ref outBuf, out outSize, 0);
                Dest.Write(outBuf, 0, outSize);
                j += (uint)blockSize;
                // Shrinks the last chunk to the remainder, for example Count 40000 gives chunks of
                // 16384, 16384 and 7232.
                if ((j + 0x4000) > Count)
                    blockSize = (int)(Count - j);
            }
            // Both finalize methods currently return a length of 0, so this writes nothing.
            if (IsEncrypt)
                Encrypt_Finalize(ref outBuf, out i, 0);
            else
                Decrypt_Finalize(ref outBuf, out i, 0);
            Dest.Write(outBuf, 0, i);
        }

        /// <summary>
        /// Constructs a new TElGOST using a standard substitution block.
        /// </summary>
        public TElGOST()
        {
        }

        /// <summary>
        /// Constructs a new TElGOST using a standard substitution block.
        /// Sets an additional substitution block.
        /// </summary>
        /// <param name="SubstBlock">Substitution Block.</param>
        public TElGOST(byte[,] SubstBlock) : base(SubstBlock)
        {
            fMode = (int)SBGOST2814789.GostModes.gm_ECB;
            GetMetaClass().SetLength_BA(ref fMAC, 8);
        }

        /// <summary>
        /// Resets this cryptographic primitive.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            GetMetaClass().SetLength_BA(ref fGamma, 8);
            // Restores the chain state from the IV so each operation after a Reset starts fresh.
            GetMetaClass().Copy_BA(IV, ref fWork_IV, 8);
            switch (Mode)
            {
                case (int)(GostModes.gm_ECB):
                    break;
                case (int)(GostModes.gm_OFB):
                    // OFB seeds its counters from the encrypted IV rather than the IV itself.
                    int_Encrypt(fIV, 0, ref fWork_IV, 0);
                    fN3 = GetMetaClass().Buf_to_UInt(fWork_IV, 0);
                    fN4 = GetMetaClass().Buf_to_UInt(fWork_IV, 4);
                    break;
                case (int)(GostModes.gm_CFB):
                    break;
                case (int)(GostModes.gm_CBC):
                    break;
            }
        }

        public override void Clone(SBGOSTCommon.TElGOSTBase Source)
        {
            base.Clone(Source);
            // A plain TElGOSTBase source copies only base state and leaves the mode fields
            // unchanged.
            if (!(Source is TElGOST))
                return;
            TElGOST src = Source as TElGOST;
            fMode = src.fMode;
            // Arrays are cloned so the two instances do not share chain state.
            fIV = SBUtils.__Global.CloneArray(src.fIV);
            fWork_IV = SBUtils.__Global.CloneArray(src.fWork_IV);
            fGamma = SBUtils.__Global.CloneArray(src.fGamma);
            fMAC = SBUtils.__Global.CloneArray(src.fMAC);
            fN3 = src.fN3;
            fN4 = src.fN4;
        }

        /// <summary>
        /// Encrypts the specified buffer by using the GOST cipher algorithm.
        /// InBuf - input buffer. 
        /// Start - index of the first input buffer's byte to be encrypted. 
        /// Len - quantity of bytes in the input buffer. 
        /// OutBuf - output buffer. 
        /// Result - quantity of the encrypted bytes, written in the output buffer.
        /// </summary>
        public void Encrypt_Block(byte[] InBuf, int In_StartIdx, int In_Len, ref byte[] OutBuf, out int Out_Len, int Out_StartIdx)
        {
            Convert_Data(InBuf, In_StartIdx, In_Len, ref OutBuf, out Out_Len, Out_StartIdx, true, Get_Block_Convertor(Mode));
        }

        /// <summary>
        /// Decrypts the specified buffer by using the GOST cipher algorithm.
        /// InBuf - input buffer. 
        /// Start - index of the first input buffer's byte to be decrypted. 
        /// Len - quantity of bytes in the input buffer. 
        /// OutBuf - output buffer. 
        /// Result - quantity of the decrypted bytes, written in the output buffer.
        /// </summary>
        public void Decrypt_Block(byte[] InBuf, int In_StartIdx, int In_Len, ref byte[] OutBuf, out int Out_Len, int Out_StartIdx)
        {
            Convert_Data(InBuf, In_StartIdx, In_Len, ref OutBuf, out Out_Len, Out_StartIdx, false, Get_Block_Convertor(Mode));
        }

        /// <summary>
        /// After encryption it is necessary to call this method to complete the process.
        /// OutBuf - buffer, where the encrypted data placed. 
        /// Start - index of the first outbuffer's byte, which to be encrypted. 
        /// Result - quantity of the encrypted bytes, written into the outbuffer.
        /// </summary>
        public void Encrypt_Finalize(ref byte[] OutBuf, out int Out_Len, int Out_StartIdx)
        {
            Out_Len = 0;
        }

        /// <summary>
        /// After decryption it is necessary to call this method to complete the process.
        /// OutBuf - buffer, where the decrypted data placed. 
        /// Start - index of the first outbuffer's byte, which to be decrypted. 
        /// Result - quantity of the decrypted bytes, written into the outbuffer.
        /// </summary>
        public void Decrypt_Finalize(ref byte[] OutBuf, out int Out_Len, int Out_StartIdx)
        {
            Out_Len = 0;
        }

        /// <summary>
        /// Out_Len is the block output length plus the finalize output length.
        /// </summary>
        public void EncryptBuf(byte[] InBuf, int In_StartIdx, int In_Len, ref byte[] OutBuf, out int Out_Len, int Out_StartIdx)
        {
            Reset();
            Encrypt_Block(InBuf, In_StartIdx, In_Len, ref OutBuf, out Out_Len, Out_StartIdx);
            int tailLen;
            Encrypt_Finalize(ref OutBuf, out tailLen, Out_StartIdx + Out_Len);
            Out_Len += tailLen;
        }

        /// <summary>
        /// Encrypts the specified buffer by using the GOST cipher algorithm.
        /// InBuf - input buffer. 
        /// OutBuf - output buffer.
        /// </summary>
        public void EncryptBuf(byte[] InBuf, ref byte[] OutBuf)
        {
            int tempVar;
            EncryptBuf(InBuf, 0, (InBuf != null ? InBuf.Length : 0), ref OutBuf, out tempVar, 0);
        }

        /// <summary>
        /// Out_Len is likewise the block output length plus the finalize output length.
        /// </summary>
        public void DecryptBuf(byte[] InBuf, int In_StartIdx, int In_Len, ref byte[] OutBuf, out int Out_Len, int Out_StartIdx)
        {
            Reset();
            Decrypt_Block(InBuf, In_StartIdx, In_Len, ref OutBuf, out Out_Len, Out_StartIdx);
            int tailLen;
            Decrypt_Finalize(ref OutBuf, out tailLen, Out_StartIdx + Out_Len);
            Out_Len += tailLen;
        }

        public void DecryptBuf(byte[] InBuf, ref byte[] OutBuf)
        {
            int tempVar;
            DecryptBuf(InBuf, 0, (InBuf != null ? InBuf.Length : 0), ref OutBuf, out tempVar, 0);
        }

        /// <summary>
        /// Encrypts a stream by using the GOST cipher algorithm.
        /// Source - source stream of data. 
        /// Count - quantity of bytes in stream. 
        /// Dest - destination stream of data.
        /// </summary>
        public void EncryptStream(System.IO.Stream Source, uint Count, System.IO.Stream Dest)
        {
            ConvertStream(Source, Count, Dest, true);
        }

        /// <summary>
        /// Decrypts a stream by using the GOST cipher algorithm.
        /// Source - source stream of data. 
        /// Count - quantity of bytes in stream. 
        /// Dest - destination stream of data.
        /// </summary>
        public void DecryptStream(System.IO.Stream Source, uint Count, System.IO.Stream Dest)
        {
            ConvertStream(Source, Count, Dest, false);
        }

        /// <summary>
        /// Computes MAC of the specified buffer by using the GOST cipher algorithm.
        /// Source - source buffer. 
        /// Start - index of the first source buffer's byte to be MAC. 
        /// Count - quantity of bytes in the source buffer.
        /// </summary>
        public void MAC_Block(byte[] InBuf, int In_StartIdx, int In_Len)
        {
            Process_Data(InBuf, In_StartIdx, In_Len, new SBGOSTCommon.TElBlockProcess_proc(MAC_Block_proc));
        }

        /// <summary>
        /// After computithg MAC it is necessary to call this method to complete the process.
        /// Q_Bits - the size of the output in bits digits.
        /// MAC - calculated MAC depending on the parameter Size. 
        /// Size - the length of the calculated MAC in bits.
        /// </summary>
        public void MAC_Finalize(int Qnt_Bits, out byte[] MAC)
        {
            // Pads a partial tail with zeros to a full block and then truncates the MAC to
            // Qnt_Bits, capped at 64 bits.
            int i, Size, k;

            MAC = null;
            if (fTailLen > 0)
            {
                for (i = fTailLen; i <= 7; i++)
                    fTail[i] = 0;
                // Passes only the zero bytes after the tail, so this call completes the buffered
                // block through Process_Data.
                MAC_Block(fTail, fTailLen, 8 - fTailLen);
            }
            Size = (Qnt_Bits + 7) >> 3;
            if (Qnt_Bits >= 64)
            {
                Size = 8;
                k = 0;
            }
            else
                k = Qnt_Bits & 7;
            GetMetaClass().SetLength_BA(ref MAC, Size);
            int tempVar = Size - 1;
            for (i = 0; i <= tempVar; i++)
                MAC[i] = fWork_IV[i];
            if (k > 0)
            {
                k = 8 - k;
                // Clears the low (8 - k) bits of the last byte.
                MAC[Size - 1] = (byte)((uint)(MAC[Size - 1] >> k) << k);
            }
        }

        /// <summary>
        /// Computes MAC of a stream by using the GOST cipher algorithm.
        /// Source - source stream of data. 
        /// Count - quantity of bytes in stream. 
        /// Qnt_Bits - quantity of the calculated MAC's bits.
        /// MAC - calculated MAC.
        /// </summary>
        public void MAC_Stream(System.IO.Stream Source, uint Count, int Qnt_Bits, out byte[] MAC)
        {
            // Chunks the stream the same way ConvertStream does, and a Count of 0 again means the
            // whole Source length.
            Reset();
            if (Count == 0)
                Count = (uint)Source.Length;
            byte[] inBuf = null;
            uint blockSize = 0x4000;
            if (Count > 0x4000)
                blockSize = 0x4000;
            else
                blockSize = Count;
            GetMetaClass().SetLength_BA(ref inBuf, (int)blockSize);
            uint i = 0;
            while (i < Count)
            {
                ReadFull(Source, inBuf, (int)blockSize);
                MAC_Block(inBuf, 0, (int)blockSize);
                i += blockSize;
                if ((i + 0x4000) > Count)
                    blockSize = Count - i;
            }
            MAC_Finalize(Qnt_Bits, out MAC);
        }

        [StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        new public class MetaClass : SBGOSTCommon.TElGOSTBase.MetaClass
        {
            protected internal MetaClass()
            {
            }

            public static MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            internal static readonly SBGOST2814789.TElGOST.MetaClass instance = new SBGOST2814789.TElGOST.MetaClass();

            public override System.Type ActualType
            {
                get
                {
                    return typeof(TElGOST);
                }
            }

            public object @new(byte[,] SubstBlock)
            {
                return new TElGOST(SubstBlock);
            }

            public object @new()
            {
                return new TElGOST();
            }

            public int KeySize()
            {
                return 0x20;
            }

            public int BlockSize()
            {
                return 8;
            }

            protected internal override uint GetBlockSize()
            {
                return 8;
            }
        }

        public override SBGOSTCommon.TElGOSTBase.MetaClass GetMetaClass()
        {
            return MetaClass.instance;
        }

        public static int KeySize()
        {
            return MetaClass.instance.KeySize();
        }

        public static int BlockSize()
        {
            return MetaClass.instance.BlockSize();
        }

        protected internal static uint GetBlockSize()
        {
            return MetaClass.instance.GetBlockSize();
        }

        public byte[] Key
        {
            get
            {
                return GetKey();
            }
            set
            {
                SetKey(value);
            }
        }

        public byte[] IV
        {
            get
            {
                return GetIV();
            }
            set
            {
                SetIV(value);
            }
        }

        public int Mode
        {
            get
            {
                return fMode;
            }
            set
            {
                fMode = value;
            }
        }
        /// <summary>
        /// Round halves: XORs F of the other half plus the round key word at Idx into the target
        /// half, with wrapping uint addition.
        /// </summary>
        private void nr(int Idx, ref uint N1, uint N2)
        {
            N1 = N1 ^ F(N2 + fKey[Idx]);
        }

        private void ns(int Idx, ref uint N2, uint N1)
        {
            N2 = N2 ^ F(N1 + fKey[Idx]);
        }
    }
}
