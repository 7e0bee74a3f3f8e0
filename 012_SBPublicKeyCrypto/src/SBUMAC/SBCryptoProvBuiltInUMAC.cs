/*
 * Computes a MAC tag of 4, 8, 12 or 16 bytes. Up to the first 16 key bytes are expanded as an
 * AES-128 key, and that expanded key seeds both the nonce pad generator and the hash keys: NH key,
 * poly keys, inner-product keys and translation. A message is hashed in one call with Calculate,
 * or in pieces with Update followed by Final. Both paths run NH over 1024-byte blocks; messages up
 * to 1024 bytes finish through IP_Short, and longer ones go through Poly_Hash and IP_Long. The
 * result is then XORed with a pad derived from the nonce. Every per-stream array is sized by
 * fStreams, which is the tag length divided by 4.
 */
using System;
using System.Runtime.InteropServices;

using SBConstants;
using SBMath;
using SBUtils;

namespace SBUMAC
{
  // The NH hash function context
  public struct TNH_Context
  {
    /// <summary>
    /// Filled by NH_Init. Init_Members sizes it at 1024 bytes plus 16 more for each stream after
    /// the first.
    /// </summary>
    public byte[] NH_Key;
    public byte[] Data;
    public int Next_Data_Empty;
    /// <summary>
    /// Reset by Init_Members and NH_Reset.
    /// </summary>
    public int Bytes_Hashed;
    public ulong[] State;           // NH state, one value per stream
  }

  // The UMAC_HASH
  public struct TUHASHContext
  {
    public TNH_Context Hash;
    /// <summary>
    /// Total bytes fed since the last reset. Update uses it to locate block boundaries, and Final
    /// uses it to choose between the short path (1024 bytes or fewer) and the long path.
    /// </summary>
    public uint Msg_Len;
    public ulong[] Poly_Key_8;    // Used in Poly layer, one key per stream
    public ulong[] Poly_Accum;    // Poly hash result, one value per stream

    public ulong[] IP_Keys;     // Inner-Product keys
    public byte[] IP_Trans;     // Inner-Product translation
  }

  // Universal Hash function and pseudo-random function context
  public struct TPDFContext
  {
    public uint[] PRF_Key;                 // PRF key for AES
    public byte[] Cache;                // Cache for ready-to-go PRF block
    public byte[] Nonce;                // Current Nonce
  }

  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class TElUMAC
  {
    /// <summary>
    /// All hashing state lives here. Init_Members replaces it with freshly allocated arrays.
    /// </summary>
    protected internal TUHASHContext fHash;
    protected internal TPDFContext fPDF;
    /// <summary>
    /// Tag length in bytes: 4, 8, 12 or 16.
    /// </summary>
    protected internal int fOutputLen;
    /// <summary>
    /// Number of parallel hash streams. For example, a 12-byte tag gives 3.
    /// </summary>
    protected internal int fStreams;

    /// <summary>
    /// fStreams must be set before Init_Members runs, because every array size depends on it.
    /// </summary>
    protected internal void Initialize_UMAC(byte[] Key, int TagLen)
    {
      // Declaring variables
      int i1;

      byte[] LocalKey = new byte[16];
      uint[] ExpandedKey;

      i1 = 0;

      // An invalid tag length throws before any state is allocated or changed.
      if (!((TagLen == 4) || (TagLen == 8) || (TagLen == 12) || (TagLen == 16)))
      {
        throw new ESecureBlackboxError("Invalid UMAC tag size");
      }
      else
      {
        fOutputLen = TagLen;
        fStreams = fOutputLen / 4;
      }

      Init_Members();

      // Copies at most the first 16 key bytes into a zeroed buffer. A longer key is truncated and
      // a shorter or null key is padded.
      for (i1 = 0; i1 <= LocalKey.Length - 1; i1++)
        LocalKey[i1] = 0;

      for (i1 = 0; i1 <= Math.Min(16, Key == null ? 0 : Key.Length) - 1; i1++)
        LocalKey[i1] = Key[i1];

      // The same expanded key drives both the PDF setup and all the UHASH key derivation.
      SBAES.__Global.ExpandKeyForEncryption128(LocalKey, out ExpandedKey);

      __Global.PDF_Init(ref fPDF, ExpandedKey);

      UHASH_Init(ExpandedKey);
    }

    protected internal void UHASH_Init(uint[] PRF_Key)
    {
      // Declaring variables
      byte[] Key = new byte[0];


      // One scratch buffer of (8 * fStreams + 4) * 8 bytes, for example 160 bytes with 2 streams.
      // It is reused for the KDF outputs with indices 2 and 3.
      SBUtils.__Global.SetLength(ref Key, (8 * fStreams + 4) * 8);

      __Global.NH_Init(ref fHash.Hash, PRF_Key);  // Fill NH context

      __Global.KDF(ref Key, PRF_Key, 2, Key.Length);

      // Fill Poly mult words
      for (int i1 = 0; i1 <= fStreams - 1; i1++)
      {
        // The poly key for stream i1 is read at position i1 * 3 of the index-2 KDF output. It is
        // then byte-swapped on little-endian machines and masked.
        fHash.Poly_Key_8[i1] = __Global.Get_UINT64(Key, i1 * 3);

        // Poly needs  keys in LE order
        __Global.Endian_Convert_if_LE_8(ref fHash.Poly_Key_8, i1, 1);

        // Mask the poly key
        fHash.Poly_Key_8[i1] = fHash.Poly_Key_8[i1] & 0x01FFFFFF01FFFFFFUL;

        // Each accumulator starts at 1, the same value Reset restores.
        fHash.Poly_Accum[i1] = 1;
      }

      // Fill IP key words
      __Global.KDF(ref Key, PRF_Key, 3, Key.Length);

      // The four inner-product keys for stream i1 are read at positions i1 * 8 + 4 through i1 * 8
      // + 7 of the index-3 KDF output.
      for (int i1 = 0; i1 <= fStreams - 1; i1++)
        for (int i2 = 0; i2 <= 3; i2++)
          fHash.IP_Keys[(i1 * 4) + i2] = __Global.Get_UINT64(Key, (i1 * 8) + 4 + i2);

      __Global.Endian_Convert_if_LE_8(ref fHash.IP_Keys, 0, fHash.IP_Keys.Length);

      // Each inner-product key is reduced with Calc_MOD against 0xFFFFFFFFB.
      for (int i1 = 0; i1 <= (fStreams * 4) - 1; i1++)
        fHash.IP_Keys[i1] = __Global.Calc_MOD(fHash.IP_Keys[i1], 0xFFFFFFFFBUL);

      // Setup Inner-Product translation
      __Global.KDF(ref fHash.IP_Trans, PRF_Key, 4, ((int)fStreams * 4));

      // Converts one 4-byte translation word per stream.
      __Global.Endian_Convert_if_LE_4(ref fHash.IP_Trans, 0, (int)fStreams);
    }

    /// <summary>
    /// Discards both contexts, including PRF_Key, and allocates new arrays from the current
    /// fStreams. Callers must set the keys again afterwards.
    /// </summary>
    protected internal void Init_Members()
    {
      fHash = new TUHASHContext();
      fPDF = new TPDFContext();

      fHash.Poly_Key_8 = new ulong[fStreams];
      fHash.Poly_Accum = new ulong[fStreams];
      fHash.IP_Keys = new ulong[fStreams * 4];
      fHash.IP_Trans = new byte[fStreams * 4];

      // For example, 4 streams give 1024 + 48 = 1072 bytes.
      fHash.Hash.NH_Key = new byte[1024 + (16 * (fStreams - 1))];
      fHash.Hash.Data = new byte[64];

      fHash.Hash.State = new ulong[fStreams];

      fPDF.Cache = new byte[16];

      fPDF.Nonce = new byte[16];

      fHash.Msg_Len = 0;

      fHash.Hash.Next_Data_Empty = 0;
      fHash.Hash.Bytes_Hashed = 0;
    }

    /// <summary>
    /// Leaves the object without keys. It is used by Clone, which fills in the state itself.
    /// </summary>
    protected internal TElUMAC()
      : base()
    {
    }

    public TElUMAC(byte[] Key, int TagLen)
      : base()
    {
      Initialize_UMAC(Key, TagLen);
    }

    /// <summary>
    /// Each of the first 16 characters is cast to a byte, so only the low 8 bits of each character
    /// are kept.
    /// </summary>
    public TElUMAC(string Key, int TagLen)
      : base()
    {
      byte[] LocalKey = default(byte[]);
      int I = 0;

      SBUtils.__Global.SetLength(ref LocalKey, Math.Min(16, Key == null ? 0 : Key.Length));
      __Global.Clear_Array(ref LocalKey);

      for (I = 0; I <= Math.Min(16, Key == null ? 0 : Key.Length) - 1; I++)
        LocalKey[I] = (byte)Key[I];

      Initialize_UMAC(LocalKey, TagLen);
    }

    /// <summary>
    /// Builds an independent copy that includes any partially hashed message. The copy can
    /// therefore finish a tag separately from the original.
    /// </summary>
    public TElUMAC Clone()
    {
      TElUMAC Result = new TElUMAC();
      int I = 0;

      Result.Init_Members();
      Result.fOutputLen = fOutputLen;
      Result.fStreams = fStreams;

      for (I = 0; I <= fPDF.Cache.Length - 1; I++)
        Result.fPDF.Cache[I] = fPDF.Cache[I];

      for (I = 0; I <= fPDF.Nonce.Length - 1; I++)
        Result.fPDF.Nonce[I] = fPDF.Nonce[I];

      // A null source key produces an empty array.
      Result.fPDF.PRF_Key = new uint[fPDF.PRF_Key == null ? 0 : fPDF.PRF_Key.Length];

      for (I = 0; I <= Result.fPDF.PRF_Key.Length - 1; I++)
        Result.fPDF.PRF_Key[I] = fPDF.PRF_Key[I];

      Result.fHash.Msg_Len = fHash.Msg_Len;
      Result.fHash.Hash.Next_Data_Empty = fHash.Hash.Next_Data_Empty;
      Result.fHash.Hash.Bytes_Hashed = fHash.Hash.Bytes_Hashed;

      __Global.Copy_Array(ref Result.fHash.Hash.NH_Key, fHash.Hash.NH_Key);
      __Global.Copy_Array(ref Result.fHash.Hash.Data, fHash.Hash.Data);
      __Global.Copy_Array(ref Result.fHash.Hash.State, fHash.Hash.State);

      __Global.Copy_Array(ref Result.fHash.Poly_Key_8, fHash.Poly_Key_8);
      __Global.Copy_Array(ref Result.fHash.Poly_Accum, fHash.Poly_Accum);

      __Global.Copy_Array(ref Result.fHash.IP_Keys, fHash.IP_Keys);
      __Global.Copy_Array(ref Result.fHash.IP_Trans, fHash.IP_Trans);

      return Result;
    }

    /// <summary>
    /// Clears the per-message state but keeps all derived keys, so the next message needs no new
    /// key derivation.
    /// </summary>
    public void Reset()
    {
      __Global.NH_Reset(ref fHash.Hash);
      fHash.Msg_Len = 0;

      for (int i1 = 0; i1 <= fHash.Poly_Accum.Length - 1; i1++)
        fHash.Poly_Accum[i1] = 1;
    }


    // This routine performs NH on message data of full-block size and loads new
    // partial block of message data.
    public void Update(byte[] In_Buf, uint StartIndex, uint Len)
    {
      // Declaring variables
      uint Offset = 0;

      uint FullBlock;
      uint Remainder;
      byte[] LocalTag = new byte[0];

      // NH writes 8 bytes per stream into this buffer before Poly_Hash consumes it.
      SBUtils.__Global.SetLength(ref LocalTag, fStreams * 8);

      // While the running total stays within 1024 bytes, all data is only buffered in NH. Final
      // later chooses the short path for it.
      if (fHash.Msg_Len + Len <= 1024)
        nh(0, Len, In_Buf, StartIndex);
      else
      {
        // FullBlock is the number of bytes already in the current block, for example 476 when
        // Msg_Len is 1500. Exactly 1024 gives 0 under the modulo, so it is set back to 1024 to
        // mark the first block as full.
        FullBlock = fHash.Msg_Len % 1024;
        if (fHash.Msg_Len == 1024) FullBlock = 1024;

        if (FullBlock + Len >= 1024)
        {
          // Example: Msg_Len 1500 and Len 600 give Remainder 548, which fills the block up to
          // 2048. That block is finalized and poly-hashed, and the last 52 bytes go to nh at
          // offset 548.
          if (FullBlock > 0)
          {
            Remainder = 1024 - FullBlock;
            nh(0, Remainder, In_Buf, StartIndex);
            __Global.NH_Final(ref fHash.Hash, ref LocalTag, fOutputLen);
            __Global.Poly_Hash(ref fHash, ref LocalTag, fStreams);
            Len = Len - Remainder;
            Offset = Offset + Remainder;
          }
          // Whole blocks are hashed straight from the input. Msg_Len is advanced here because nh
          // is bypassed.
          while (Len >= 1024)
          {
            __Global.NH(ref fHash.Hash, In_Buf, StartIndex + Offset, 1024, 1024, ref LocalTag, fOutputLen);
            __Global.Poly_Hash(ref fHash, ref LocalTag, fStreams);
            Len = Len - 1024;
            Offset = Offset + 1024;
            fHash.Msg_Len = fHash.Msg_Len + 1024;
          }
        }
        // Leftover bytes are buffered in NH until the next Update or Final.
        if (Len > 0)
          nh(Offset, Len, In_Buf, StartIndex);
      }
    }

    public void Final(byte[] Nonce, out byte[] Tag)
    {
      // Declaring variables
      Tag = null;

      SBUtils.__Global.SetLength(ref Tag, fOutputLen);

      byte[] tag_buf = new byte[0];

      // Holds the 8-byte NH result of each stream.
      SBUtils.__Global.SetLength(ref tag_buf, fStreams * 8);


      // Finalize UMAC

      if (fHash.Msg_Len > 1024)
      {
        // A length that is an exact multiple of 1024, such as 2048, was already fully poly-hashed
        // in Update. Only a partial last block still needs to be flushed.
        if ((fHash.Msg_Len % 1024) != 0)
        {
          // If there is partial block, hash the remaining pad-zeroed NH buffer
          __Global.NH_Final(ref fHash.Hash, ref tag_buf, fOutputLen);
          __Global.Poly_Hash(ref fHash, ref tag_buf, fStreams);
        }
        __Global.IP_Long(ref fHash, ref Tag, fStreams);
      }
      else
      {
        // Short messages skip the poly layer, and IP_Short works directly on the NH output.
        __Global.NH_Final(ref fHash.Hash, ref tag_buf, fOutputLen);
        __Global.IP_Short(ref fHash, tag_buf, ref Tag, fOutputLen);
      }

      // Combine the tag with the pad generated from the nonce
      __Global.PDF_gen_XOR(ref fPDF, Nonce, ref Tag, fOutputLen);

      // Resets so the same object can take the next message. The nonce is not kept.
      Reset();
    }

    /// <summary>
    /// One-shot computation. The leading Reset discards anything previously passed to Update.
    /// </summary>
    public void Calculate(byte[] In_Buf, uint StartIndex, uint Len, byte[] Nonce, out byte[] Tag)
    {
      // Declaring variables
      byte[] LocalBuffer = new byte[0];
      byte[] tag_buf = new byte[0];
      uint nhlen;
      int npadding;
      uint offset;
      Reset();

      Tag = null;
      SBUtils.__Global.SetLength(ref Tag, fOutputLen);
      SBUtils.__Global.SetLength(ref LocalBuffer, 1024);
      SBUtils.__Global.SetLength(ref tag_buf, fStreams * 8);

      if (Len <= 1024)
      {
        // The NH length is rounded up to a multiple of 32, with a minimum of 32. For example, 0
        // gives 32 and 33 gives 64. It therefore never exceeds the 1024-byte LocalBuffer.
        if (Len == 0)
          nhlen = 32;
        else
          nhlen = (uint)((Len + 31) & ((0xffffffffffffffff - ((uint)31))));

        // The padding bytes after the message are zeroed so that NH reads defined data.
        npadding = (int)(nhlen - Len);
        __Global.Copy_Array(ref LocalBuffer, 0, In_Buf, (int)StartIndex, (int)Len);
        __Global.Clear_Array(ref LocalBuffer, (int)Len, npadding);

        // NH receives both the padded length nhlen and the true length Len.
        __Global.NH(ref fHash.Hash, LocalBuffer, 0, nhlen, Len, ref tag_buf, fOutputLen);
        __Global.IP_Short(ref fHash, tag_buf, ref Tag, fOutputLen);
      }
      else
      {
        offset = 0;

        // Full blocks are read directly from In_Buf without copying.
        while (Len >= 1024)
        {
          __Global.NH(ref fHash.Hash, In_Buf, StartIndex + offset, 1024, 1024, ref tag_buf, fOutputLen);
          __Global.Poly_Hash(ref fHash, ref tag_buf, fStreams);
          Len = Len - 1024;
          offset = offset + 1024;
        }
        // The tail is padded the same way as a short message. For example, 2100 bytes give two
        // blocks and a 52-byte tail padded to 64.
        if (Len > 0)
        {
          nhlen = (uint)((Len + 31) & ((0xffffffffffffffff - ((uint)31))));
          npadding = (int)(nhlen - Len);
          __Global.Copy_Array(ref LocalBuffer, 0, In_Buf, (int)StartIndex + (int)offset, (int)Len);
          __Global.Clear_Array(ref LocalBuffer, (int)Len, npadding);

          __Global.NH(ref fHash.Hash, LocalBuffer, 0, nhlen, Len, ref tag_buf, fOutputLen);
          __Global.Poly_Hash(ref fHash, ref tag_buf, fStreams);
        }
        __Global.IP_Long(ref fHash, ref Tag, fStreams);
      }
      // Applies the same nonce-pad step as Final, but leaves the hash state unreset until the next
      // Calculate.
      __Global.PDF_gen_XOR(ref fPDF, Nonce, ref Tag, fOutputLen);
    }


    // Feeds data to the NH context and adds its length to the message length
    private void nh(uint Offset, uint Len, byte[] In_Buf, uint StartIndex)
    {

      __Global.NH_Update(ref fHash.Hash, In_Buf, StartIndex + Offset, Len, (uint)fOutputLen);
      // Every byte buffered through this helper is counted here. The full-block loop in Update
      // counts its own bytes.
      fHash.Msg_Len = fHash.Msg_Len + Len;
    }
 
  }
}
