/*
 * Reads and writes a password-sealed key store in a big-endian binary layout and keeps its entries
 * in memory. Each entry is either a protected private key with a certificate chain or a single
 * trusted certificate, and each has an alias and a creation time. The stream and buffer loaders
 * and savers walk the same layout field by field, passing every byte through the ViaSha helpers,
 * which feed the shared SHA-1 context FSha. Each load or save seeds FSha with the password bytes
 * and a fixed phrase, and the trailing 20-byte digest seals or checks everything before it.
 * Private keys stay in protected form until Decryptkey or Encryptkey converts them with a
 * password-derived SHA-1 keystream.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.IO;
using SBUtils;
using SBPKCS8;
using SBX509;
using SBSHA;

namespace SBJKS
{

#pragma warning disable 219
#pragma warning disable 168
    /// <summary>
    /// Entries are indexed from zero and share one array and one record layout up to the key field.
    /// Whether an entry counts as a key entry or a trusted-certificate entry depends only on
    /// whether its EncodedKey is non-empty.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElJKS : IDisposable
    {
        /// <summary>
        /// Set once Dispose(bool) has run, so a second call does nothing.
        /// </summary>
        protected bool FDisposed;

        /// <summary>
        /// Entry storage, grown and shrunk one slot at a time through SetLength. The add, delete
        /// and load methods change its length and FEntries_Count together.
        /// </summary>
        private TEntry[] FEntries;

        /// <summary>
        /// Number of entries, used as the loop bound by the save and size methods and as the index
        /// limit in the getters. The add methods return its new value, which is one more than the
        /// new entry's index.
        /// </summary>
        private int FEntries_Count;

        /// <summary>
        /// Running SHA-1 state shared by every ViaSha helper. Each load or save reinitialises it at
        /// its start, so one instance must not run two loads or saves at once, and the order in
        /// which bytes pass through the helpers fixes the digest.
        /// </summary>
        private TSHA1Context FSha;

        /// <summary>
        /// When true, loads accept a store whose trailing digest differs from the computed one. The
        /// 20 digest bytes must still be present.
        /// </summary>
        private bool FIgnoreBadStorageSignature;

        /// <summary>
        /// Called with true, disposes every certificate in every chain and then empties the chain
        /// arrays and the entry array. Called with false, only the flag is set.
        /// </summary>
        protected internal virtual void Dispose(bool Disposing)
        {
            if (!FDisposed)
            {
                if (Disposing)
                {
                    // Lengths are taken null-safe, so a null array counts as empty and is skipped.
                    int EntriesLen = (FEntries != null) ? FEntries.Length : 0;
                    for (int i = 0; i < EntriesLen; i++)
                    {
                        int ChainLen = (FEntries[i].Certificate_Chain != null) ? FEntries[i].Certificate_Chain.Length : 0;
                        for (int j = 0; j < ChainLen; j++)
                        {
                            FEntries[i].Certificate_Chain[j].Dispose();
                        }
                        // SetLength takes an object by reference, so each array is put into an
                        // object temporary and cast back after resizing. The same pattern recurs
                        // throughout the class.
                        object TempChain = FEntries[i].Certificate_Chain;
                        SBUtils.__Global.SetLength(ref TempChain, 0);
                        FEntries[i].Certificate_Chain = TempChain as TElX509Certificate[];
                    }
                    object TempArray = FEntries;
                    SBUtils.__Global.SetLength(ref TempArray, 0);
                    FEntries = TempArray as TEntry[];
                }
                FDisposed = true;
            }
        }


        /// <summary>
        /// Starts with an empty entry array and with digest checking enabled.
        /// </summary>
        public TElJKS()
        {
            FEntries = new TEntry[0];
            FIgnoreBadStorageSignature = false;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Parses a store from the current stream position and appends its entries to those already
        /// held. Returns 0 on success, or: 1 for wrong leading bytes, 2 for too few bytes in a
        /// field, 4 for an unexpected format word, 5 for an unreadable key record, 6 for a
        /// certificate type other than X.509, and 8 for a digest mismatch. On error, the entries
        /// parsed so far stay in the store, including the partly filled current one.
        /// </summary>
        public int LoadFromStream(Stream Stream, string JKS_Pass)
        {
            byte[] Buffer = new byte[1024];
            // Seeds the integrity hash with the password bytes and then the fixed phrase. The
            // savers seed it the same way, so loading with a different password than the one used
            // to save yields a different digest and error 8.
            SBSHA.__Global.InitializeSHA1(ref FSha);
            byte[] PassBuffer = __Global.StringToUniBe(JKS_Pass);
            SBSHA.__Global.HashSHA1(ref FSha, PassBuffer, (uint)((PassBuffer != null) ? PassBuffer.Length : 0));
            string tmps = "Mighty Aphrodite";
            PassBuffer = SBUtils.__Global.BytesOfString(tmps);
            SBSHA.__Global.HashSHA1(ref FSha, PassBuffer, (uint)((PassBuffer != null) ? PassBuffer.Length : 0));
            int BufferSize;
            int BufferSize2;
            int EntriesCount;
            int PassLen;
            int CertCount;
            int k;
            int MilliSec;
            string tmpAlias;
            bool PrivateKeyPresent;
            TElPKCS8EncryptedPrivateKeyInfo PKCS8Info;
            TMessageDigest160 Digest1;
            long tmpLong;
            object TempVar = Buffer;
            // The first four bytes must be the fixed magic value. Like every field below, they go
            // through LoadFromStreamViaSha, so they count toward the digest.
            BufferSize = LoadFromStreamViaSha(Stream, ref TempVar, 4);
            Buffer = TempVar as byte[];
            if (BufferSize != 4)
            {
                return 2;
            }
            if (!(Buffer[0] == 0xfe && Buffer[1] == 0xed && Buffer[2] == 0xfe && Buffer[3] == 0xed))
            {
                return 1;
            }
            TempVar = Buffer;
            BufferSize = LoadFromStreamViaSha(Stream, ref TempVar, 4);
            Buffer = TempVar as byte[];
            if (BufferSize != 4)
            {
                return 2;
            }
            // Only the last byte of the second big-endian word is checked, so any word whose low
            // byte is 2 is accepted. The savers always write exactly 2.
            if (Buffer[3] != 2)
            {
                return 4;
            }
            TempVar = Buffer;
            BufferSize = LoadFromStreamViaSha(Stream, ref TempVar, 4);
            Buffer = TempVar as byte[];
            if (BufferSize != 4)
            {
                return 2;
            }
            // Entry count. Each iteration of the loop below reads one complete entry.
            EntriesCount = (int)__Global.BEData2Int(Buffer, 4);
            for (int i = 1; i <= EntriesCount; i++)
            {
                // A new entry is appended with empty defaults and the current UTC time before any
                // of its fields are read. A failure midway therefore leaves a placeholder entry in
                // the store.
                FEntries_Count++;
                TempVar = FEntries;
                SBUtils.__Global.SetLength(ref TempVar, FEntries_Count);
                FEntries = TempVar as TEntry[];
                FEntries[FEntries_Count - 1].Certificate_Chain = new TElX509Certificate[0];
                FEntries[FEntries_Count - 1].EncodedKey = new byte[0];
                FEntries[FEntries_Count - 1].Alias = "";
                FEntries[FEntries_Count - 1].CreationDate = DateTime.Now;
                FEntries[FEntries_Count - 1].CreationDate = FEntries[FEntries_Count - 1].CreationDate.ToUniversalTime();
                TempVar = Buffer;
                BufferSize = LoadFromStreamViaSha(Stream, ref TempVar, 4);
                Buffer = TempVar as byte[];
                if (BufferSize != 4)
                {
                    return 2;
                }
                // Tag word: 1 marks a key entry, and any other value is read as a
                // trusted-certificate entry.
                PrivateKeyPresent = __Global.BEData2Int(Buffer, 4) == 1;
                TempVar = Buffer;
                BufferSize = LoadFromStreamViaSha(Stream, ref TempVar, 2);
                Buffer = TempVar as byte[];
                if (BufferSize != 2)
                {
                    return 2;
                }
                // The alias is a two-byte big-endian length followed by that many bytes, decoded
                // as UTF-8.
                PassLen = (int)__Global.BEData2Int(Buffer, 2);
                SBUtils.__Global.SetLength(ref PassBuffer, PassLen);
                tmpAlias = "";
                TempVar = PassBuffer;
                BufferSize = LoadFromStreamViaSha(Stream, ref TempVar, PassLen);
                PassBuffer = TempVar as byte[];
                tmpAlias = SBUtils.__Global.UTF8ToStr(PassBuffer);
                if (BufferSize != PassLen)
                {
                    return 2;
                }
                FEntries[FEntries_Count - 1].Alias = tmpAlias;
                TempVar = Buffer;
                BufferSize = LoadFromStreamViaSha(Stream, ref TempVar, 4);
                Buffer = TempVar as byte[];
                if (BufferSize != 4)
                {
                    return 2;
                }
                // The creation time is a 64-bit count of milliseconds since 1970-01-01, stored as
                // two big-endian words with the high word first.
                tmpLong = (int)__Global.BEData2Int(Buffer, 4);
                TempVar = Buffer;
                BufferSize = LoadFromStreamViaSha(Stream, ref TempVar, 4);
                Buffer = TempVar as byte[];
                if (BufferSize != 4)
                {
                    return 2;
                }
                // Joins the two words, then splits the count into whole days and a remainder. For
                // example, 90061000 gives k = 1 and MilliSec = 3661000, so the date becomes
                // 1970-01-02 plus 3661000 ms, that is 01:01:01.
                tmpLong = (tmpLong << 32) + __Global.BEData2Int(Buffer, 4);
                k = (int)(tmpLong / 86400000L);
                MilliSec = (int)(tmpLong % 86400000L);
                FEntries[FEntries_Count - 1].CreationDate = __Global.IncDay(new DateTime(1970, 1, 1), k);
                FEntries[FEntries_Count - 1].CreationDate = __Global.IncMilliSecond(FEntries[FEntries_Count - 1].CreationDate, MilliSec);
                if (PrivateKeyPresent)
                {
                    TempVar = Buffer;
                    BufferSize = LoadFromStreamViaSha(Stream, ref TempVar, 4);
                    Buffer = TempVar as byte[];
                    if (BufferSize != 4)
                    {
                        return 2;
                    }
                    // Key record: a four-byte length followed by that many bytes, parsed as a
                    // PKCS#8 encrypted private key structure. A parse failure returns 5.
                    BufferSize = (int)__Global.BEData2Int(Buffer, 4);
                    SBUtils.__Global.SetLength(ref PassBuffer, BufferSize);
                    TempVar = PassBuffer;
                    BufferSize2 = LoadFromStreamViaSha(Stream, ref TempVar, BufferSize);
                    PassBuffer = TempVar as byte[];
                    if (BufferSize2 != BufferSize)
                    {
                        return 2;
                    }
                    PKCS8Info = new TElPKCS8EncryptedPrivateKeyInfo();
                    if (PKCS8Info.LoadFromBuffer(PassBuffer, 0, BufferSize) != 0)
                    {
                        return 5;
                    }
                    // Only the structure's EncryptedData is kept, as EncodedKey. The algorithm
                    // fields are dropped here and rebuilt with fixed values on save.
                    SBUtils.__Global.SetLength(ref FEntries[FEntries_Count - 1].EncodedKey, 0);
                    SBUtils.__Global.SetLength(ref FEntries[FEntries_Count - 1].EncodedKey, (PKCS8Info.EncryptedData != null) ? PKCS8Info.EncryptedData.Length : 0);
                    SBUtils.__Global.Move(PKCS8Info.EncryptedData, 0, FEntries[FEntries_Count - 1].EncodedKey, 0, (PKCS8Info.EncryptedData != null) ? PKCS8Info.EncryptedData.Length : 0);
                    TempVar = Buffer;
                    BufferSize = LoadFromStreamViaSha(Stream, ref TempVar, 4);
                    Buffer = TempVar as byte[];
                    if (BufferSize != 4)
                    {
                        return 2;
                    }
                    // Count of certificates in the key's chain, followed by that many certificate
                    // records in chain order.
                    CertCount = (int)__Global.BEData2Int(Buffer, 4);
                    for (int j = 1; j <= CertCount; j++)
                    {
                        // The chain grows by one slot per certificate, and a fresh certificate
                        // object goes into the slot before LoadCertFromStream fills it. Any
                        // nonzero code from that call ends the load and is returned as is.
                        BufferSize = ((FEntries[FEntries_Count - 1].Certificate_Chain != null) ? FEntries[FEntries_Count - 1].Certificate_Chain.Length : 0) + 1;
                        TempVar = FEntries[FEntries_Count - 1].Certificate_Chain;
                        SBUtils.__Global.SetLength(ref TempVar, BufferSize);
                        FEntries[FEntries_Count - 1].Certificate_Chain = TempVar as TElX509Certificate[];
                        FEntries[FEntries_Count - 1].Certificate_Chain[BufferSize - 1] = new TElX509Certificate((TSBComponentBase)null);
                        BufferSize2 = LoadCertFromStream(Stream, ref FEntries[FEntries_Count - 1].Certificate_Chain[BufferSize - 1]);
                        if (BufferSize2 != 0)
                        {
                            return BufferSize2;
                        }
                    }
                }
                else
                {
                    // A trusted entry carries exactly one certificate record and no count word.
                    TempVar = FEntries[FEntries_Count - 1].Certificate_Chain;
                    SBUtils.__Global.SetLength(ref TempVar, 1);
                    FEntries[FEntries_Count - 1].Certificate_Chain = TempVar as TElX509Certificate[];
                    FEntries[FEntries_Count - 1].Certificate_Chain[0] = new TElX509Certificate((TSBComponentBase)null);
                    BufferSize = LoadCertFromStream(Stream, ref FEntries[FEntries_Count - 1].Certificate_Chain[0]);
                    if (BufferSize != 0)
                    {
                        return BufferSize;
                    }
                }
            }
            // The digest is finalised before the stored 20 bytes are read, so those bytes are not
            // part of the computed value.
            Digest1 = SBSHA.__Global.FinalizeSHA1(ref FSha);
            PassBuffer = SBUtils.__Global.StructureToByteArray(Digest1);
            SBUtils.__Global.SetLength(ref Buffer, 20);
            TempVar = Buffer;
            BufferSize = LoadFromStreamViaSha(Stream, ref TempVar, 20);
            Buffer = TempVar as byte[];
            if (BufferSize != 20)
            {
                return 2;
            }
            // Compares the computed digest with the stored one unless IgnoreBadStorageSignature is
            // set. If the flag is set, any stored value passes.
            if (!FIgnoreBadStorageSignature && !SBUtils.__Global.CompareMem(PassBuffer, Buffer))
            {
                return 8;
            }
            return 0;
        }


        /// <summary>
        /// Same parse as LoadFromStream, but over Src_Buffer starting at BufferPos, which advances
        /// past each field read. BufferSize is the absolute end position in Src_Buffer, not a
        /// length counted from BufferPos. Error codes match LoadFromStream, and on error BufferPos
        /// stays just after the last field that was read in full.
        /// </summary>
        public int LoadFromBuffer(byte[] Src_Buffer, int BufferSize, ref int BufferPos, string JKS_Pass)
        {
            byte[] Buffer = new byte[1024];
            // Seeding must match LoadFromStream and the savers byte for byte, or the stored digest
            // will not verify.
            SBSHA.__Global.InitializeSHA1(ref FSha);
            byte[] PassBuffer = __Global.StringToUniBe(JKS_Pass);
            SBSHA.__Global.HashSHA1(ref FSha, PassBuffer, (uint)((PassBuffer != null) ? PassBuffer.Length : 0));
            string tmps = "Mighty Aphrodite";
            PassBuffer = SBUtils.__Global.BytesOfString(tmps);
            SBSHA.__Global.HashSHA1(ref FSha, PassBuffer, (uint)((PassBuffer != null) ? PassBuffer.Length : 0));
            int LocalPos;
            int BufferSize2;
            int EntriesCount;
            int PassLen;
            int CertCount;
            int k;
            int MilliSec;
            string tmpAlias;
            bool PrivateKeyPresent;
            TElPKCS8EncryptedPrivateKeyInfo PKCS8Info;
            TMessageDigest160 Digest1;
            long tmpLong;
            object TempVar = Buffer;
            // Each read returns Count only when BufferPos + Count fits within BufferSize.
            // Otherwise it returns 0 and leaves the position unchanged.
            LocalPos = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TempVar, 4);
            Buffer = TempVar as byte[];
            if (LocalPos != 4)
            {
                return 2;
            }
            if (!(Buffer[0] == 0xfe && Buffer[1] == 0xed && Buffer[2] == 0xfe && Buffer[3] == 0xed))
            {
                return 1;
            }
            TempVar = Buffer;
            LocalPos = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TempVar, 4);
            Buffer = TempVar as byte[];
            if (LocalPos != 4)
            {
                return 2;
            }
            if (Buffer[3] != 2)
            {
                return 4;
            }
            TempVar = Buffer;
            LocalPos = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TempVar, 4);
            Buffer = TempVar as byte[];
            if (LocalPos != 4)
            {
                return 2;
            }
            EntriesCount = (int)__Global.BEData2Int(Buffer, 4);
            for (int i = 1; i <= EntriesCount; i++)
            {
                FEntries_Count++;
                TempVar = FEntries;
                SBUtils.__Global.SetLength(ref TempVar, FEntries_Count);
                FEntries = TempVar as TEntry[];
                FEntries[FEntries_Count - 1].Certificate_Chain = new TElX509Certificate[0];
                FEntries[FEntries_Count - 1].EncodedKey = new byte[0];
                FEntries[FEntries_Count - 1].Alias = "";
                FEntries[FEntries_Count - 1].CreationDate = DateTime.Now;
                FEntries[FEntries_Count - 1].CreationDate = FEntries[FEntries_Count - 1].CreationDate.ToUniversalTime();
                TempVar = Buffer;
                LocalPos = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TempVar, 4);
                Buffer = TempVar as byte[];
                if (LocalPos != 4)
                {
                    return 2;
                }
                PrivateKeyPresent = __Global.BEData2Int(Buffer, 4) == 1;
                TempVar = Buffer;
                LocalPos = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TempVar, 2);
                Buffer = TempVar as byte[];
                if (LocalPos != 2)
                {
                    return 2;
                }
                PassLen = (int)__Global.BEData2Int(Buffer, 2);
                // A fresh array sized to the alias length is allocated for each entry's alias.
                PassBuffer = new byte[PassLen];
                tmpAlias = "";
                TempVar = PassBuffer;
                LocalPos = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TempVar, PassLen);
                PassBuffer = TempVar as byte[];
                tmpAlias = SBUtils.__Global.UTF8ToStr(PassBuffer);
                if (LocalPos != PassLen)
                {
                    return 2;
                }
                FEntries[FEntries_Count - 1].Alias = tmpAlias;
                TempVar = Buffer;
                LocalPos = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TempVar, 4);
                Buffer = TempVar as byte[];
                if (LocalPos != 4)
                {
                    return 2;
                }
                // Same two-word millisecond timestamp as in LoadFromStream, high word first.
                tmpLong = (int)__Global.BEData2Int(Buffer, 4);
                TempVar = Buffer;
                LocalPos = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TempVar, 4);
                Buffer = TempVar as byte[];
                if (LocalPos != 4)
                {
                    return 2;
                }
                tmpLong = (tmpLong << 32) + __Global.BEData2Int(Buffer, 4);
                k = (int)(tmpLong / 86400000L);
                MilliSec = (int)(tmpLong % 86400000L);
                FEntries[FEntries_Count - 1].CreationDate = __Global.IncDay(new DateTime(1970, 1, 1), k);
                FEntries[FEntries_Count - 1].CreationDate = __Global.IncMilliSecond(FEntries[FEntries_Count - 1].CreationDate, MilliSec);
                if (PrivateKeyPresent)
                {
                    TempVar = Buffer;
                    LocalPos = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TempVar, 4);
                    Buffer = TempVar as byte[];
                    if (LocalPos != 4)
                    {
                        return 2;
                    }
                    // The key record length goes into BufferSize2 because BufferSize here is the
                    // input limit and must not change.
                    BufferSize2 = (int)__Global.BEData2Int(Buffer, 4);
                    SBUtils.__Global.SetLength(ref PassBuffer, BufferSize2);
                    TempVar = PassBuffer;
                    LocalPos = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TempVar, BufferSize2);
                    PassBuffer = TempVar as byte[];
                    if (LocalPos != BufferSize2)
                    {
                        return 2;
                    }
                    PKCS8Info = new TElPKCS8EncryptedPrivateKeyInfo();
                    if (PKCS8Info.LoadFromBuffer(PassBuffer, 0, BufferSize2) != 0)
                    {
                        return 5;
                    }
                    SBUtils.__Global.SetLength(ref FEntries[FEntries_Count - 1].EncodedKey, 0);
                    SBUtils.__Global.SetLength(ref FEntries[FEntries_Count - 1].EncodedKey, (PKCS8Info.EncryptedData != null) ? PKCS8Info.EncryptedData.Length : 0);
                    SBUtils.__Global.Move(PKCS8Info.EncryptedData, 0, FEntries[FEntries_Count - 1].EncodedKey, 0, (PKCS8Info.EncryptedData != null) ? PKCS8Info.EncryptedData.Length : 0);
                    TempVar = Buffer;
                    LocalPos = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TempVar, 4);
                    Buffer = TempVar as byte[];
                    if (LocalPos != 4)
                    {
                        return 2;
                    }
                    CertCount = (int)__Global.BEData2Int(Buffer, 4);
                    for (int j = 1; j <= CertCount; j++)
                    {
                        // LocalPos is reused as the new chain length. Each new slot gets a new
                        // certificate object, which LoadCertFromBuffer fills from the current
                        // BufferPos.
                        LocalPos = ((FEntries[FEntries_Count - 1].Certificate_Chain != null) ? FEntries[FEntries_Count - 1].Certificate_Chain.Length : 0) + 1;
                        TempVar = FEntries[FEntries_Count - 1].Certificate_Chain;
                        SBUtils.__Global.SetLength(ref TempVar, LocalPos);
                        FEntries[FEntries_Count - 1].Certificate_Chain = TempVar as TElX509Certificate[];
                        FEntries[FEntries_Count - 1].Certificate_Chain[LocalPos - 1] = new TElX509Certificate((TSBComponentBase)null);
                        BufferSize2 = LoadCertFromBuffer(Src_Buffer, BufferSize, ref BufferPos, ref FEntries[FEntries_Count - 1].Certificate_Chain[LocalPos - 1]);
                        if (BufferSize2 != 0)
                        {
                            return BufferSize2;
                        }
                    }
                }
                else
                {
                    TempVar = FEntries[FEntries_Count - 1].Certificate_Chain;
                    SBUtils.__Global.SetLength(ref TempVar, 1);
                    FEntries[FEntries_Count - 1].Certificate_Chain = TempVar as TElX509Certificate[];
                    FEntries[FEntries_Count - 1].Certificate_Chain[0] = new TElX509Certificate((TSBComponentBase)null);
                    LocalPos = LoadCertFromBuffer(Src_Buffer, BufferSize, ref BufferPos, ref FEntries[FEntries_Count - 1].Certificate_Chain[0]);
                    if (LocalPos != 0)
                    {
                        return LocalPos;
                    }
                }
            }
            // Finalised before reading the stored digest, so the stored bytes are excluded from
            // the comparison value.
            Digest1 = SBSHA.__Global.FinalizeSHA1(ref FSha);
            PassBuffer = SBUtils.__Global.StructureToByteArray(Digest1);
            SBUtils.__Global.SetLength(ref Buffer, 20);
            TempVar = Buffer;
            LocalPos = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TempVar, 20);
            Buffer = TempVar as byte[];
            if (LocalPos != 20)
            {
                return 2;
            }
            if (!FIgnoreBadStorageSignature && !SBUtils.__Global.CompareMem(PassBuffer, Buffer))
            {
                return 8;
            }
            return 0;
        }


        /// <summary>
        /// Computes the byte count SaveToBuffer is expected to write by adding up the size of each
        /// field in the layout. SaveToBuffer compares this total with the space left before it
        /// writes anything.
        /// </summary>
        public int GetSaveBufferSize()
        {
            // Header: magic, format word and entry count, four bytes each.
            int tmpSize = 2 * 6;
            int TempInt2;
            byte[] Buffer = new byte[0];
            TElPKCS8EncryptedPrivateKeyInfo PKCS8Info;
            for (int i = 1; i <= FEntries_Count; i++)
            {
                string Alias = FEntries[i - 1].Alias;
                // An empty alias is priced as the default name the savers will assign: "alias"
                // plus the one-based position. For example, "alias3" counts six characters.
                if ((Alias != null ? Alias.Length : 0) == 0)
                {
                    tmpSize += ("alias" + SBUtils.__Global.IntToStr(i)).Length;
                }
                else
                {
                    tmpSize += Alias.Length;
                }
                // Two-byte alias length, four-byte tag and eight-byte timestamp.
                tmpSize += (2 + 4 + 8);
                int KeyLen = (FEntries[i - 1].EncodedKey != null) ? FEntries[i - 1].EncodedKey.Length : 0;
                if (KeyLen != 0)
                {
                    // Four-byte key record length and four-byte certificate count, written here as
                    // 2 + 4 + 2.
                    tmpSize += (2 + 4 + 2);
                    // The key record size is measured by building the same structure the savers
                    // write, with a capacity of twice the key length. The size left in TempInt2
                    // after SaveToBuffer is the amount added.
                    PKCS8Info = new TElPKCS8EncryptedPrivateKeyInfo();
                    PKCS8Info.EncryptionAlgorithm = SBUtils.__Global.BytesOfString("");
                    PKCS8Info.EncryptionAlgorithmParams = SBUtils.__Global.BytesOfString("\x05\x00");
                    PKCS8Info.EncryptedData = FEntries[i - 1].EncodedKey;
                    TempInt2 = KeyLen * 2;
                    SBUtils.__Global.SetLength(ref Buffer, TempInt2);
                    PKCS8Info.SaveToBuffer(Buffer, 0, ref TempInt2);
                    tmpSize += TempInt2;
                    int ChainLen = (FEntries[i - 1].Certificate_Chain != null) ? FEntries[i - 1].Certificate_Chain.Length : 0;
                    for (int k = 1; k <= ChainLen; k++)
                    {
                        // Each certificate record is the encoded certificate plus 11 bytes: a
                        // two-byte name length, the five bytes of "X.509" and a four-byte data
                        // length. For example, a lone trusted entry named "alias1" with an
                        // 800-byte certificate totals 12 + 6 + 14 + 811 + 20 = 863.
                        tmpSize = tmpSize + FEntries[i - 1].Certificate_Chain[k - 1].CertificateSize + (4 + 2 + 5);
                    }
                }
                else
                {
                    // A trusted entry is priced by its first certificate only, matching what the
                    // savers write.
                    tmpSize = tmpSize + FEntries[i - 1].Certificate_Chain[0].CertificateSize + (4 + 2 + 5);
                }
            }
            // Adds the trailing 20-byte digest.
            return tmpSize + 20;
        }


        /// <summary>
        /// Writes every entry in the layout LoadFromStream reads. Returns 0 on success, 3 when a
        /// field could not be written in full, or a nonzero code from SaveCertToStream. As a side
        /// effect, entries with an empty alias are given a default alias in memory.
        /// </summary>
        public int SaveToStream(Stream Stream, string JKS_Pass)
        {
            byte[] Buffer = new byte[1024];
            // Seeding must match the loaders exactly, or the stored digest will not verify with
            // the same password.
            SBSHA.__Global.InitializeSHA1(ref FSha);
            byte[] PassBuffer = __Global.StringToUniBe(JKS_Pass);
            SBSHA.__Global.HashSHA1(ref FSha, PassBuffer, (uint)((PassBuffer != null) ? PassBuffer.Length : 0));
            string tmps = "Mighty Aphrodite";
            PassBuffer = SBUtils.__Global.BytesOfString(tmps);
            SBSHA.__Global.HashSHA1(ref FSha, PassBuffer, (uint)((PassBuffer != null) ? PassBuffer.Length : 0));
            int BufferSize;
            int PassLen;
            uint CertCount;
            TElPKCS8EncryptedPrivateKeyInfo PKCS8Info;
            TMessageDigest160 Digest1;
            long Tmp;
            long Int1;
            long Int2;
            // Magic bytes, then format word 2, then the entry count, each as a four-byte
            // big-endian word.
            Buffer[0] = 0xfe;
            Buffer[1] = 0xed;
            Buffer[2] = 0xfe;
            Buffer[3] = 0xed;
            object TempVar = Buffer;
            BufferSize = SaveToStreamViaSha(Stream, ref TempVar, 4);
            Buffer = TempVar as byte[];
            if (BufferSize != 4)
            {
                return 3;
            }
            // Buffer is reused as scratch space for every fixed-size field written below.
            __Global.Int2BEData(2u, ref Buffer, 4);
            TempVar = Buffer;
            BufferSize = SaveToStreamViaSha(Stream, ref TempVar, 4);
            Buffer = TempVar as byte[];
            if (BufferSize != 4)
            {
                return 3;
            }
            __Global.Int2BEData((uint)FEntries_Count, ref Buffer, 4);
            TempVar = Buffer;
            BufferSize = SaveToStreamViaSha(Stream, ref TempVar, 4);
            Buffer = TempVar as byte[];
            if (BufferSize != 4)
            {
                return 3;
            }
            for (int m = 1; m <= FEntries_Count; m++)
            {
                // Tag 1 for entries with an encoded key and 2 for trusted certificates. The
                // loaders treat only 1 as a key entry.
                int KeyLen = (FEntries[m - 1].EncodedKey != null) ? FEntries[m - 1].EncodedKey.Length : 0;
                if (KeyLen != 0)
                {
                    __Global.Int2BEData(1u, ref Buffer, 4);
                }
                else
                {
                    __Global.Int2BEData(2u, ref Buffer, 4);
                }
                TempVar = Buffer;
                BufferSize = SaveToStreamViaSha(Stream, ref TempVar, 4);
                Buffer = TempVar as byte[];
                if (BufferSize != 4)
                {
                    return 3;
                }
                // The default alias is stored back into the entry, so it stays after saving. For
                // example, an unnamed third entry becomes "alias3".
                if ((FEntries[m - 1].Alias != null ? FEntries[m - 1].Alias.Length : 0) == 0)
                {
                    FEntries[m - 1].Alias = "alias" + SBUtils.__Global.IntToStr(m);
                }
                // The alias is written as a two-byte length followed by its bytes from
                // BytesOfString.
                PassBuffer = SBUtils.__Global.BytesOfString(FEntries[m - 1].Alias);
                PassLen = (PassBuffer != null) ? PassBuffer.Length : 0;
                __Global.Int2BEData((uint)PassLen, ref Buffer, 2);
                TempVar = Buffer;
                BufferSize = SaveToStreamViaSha(Stream, ref TempVar, 2);
                Buffer = TempVar as byte[];
                if (BufferSize != 2)
                {
                    return 3;
                }
                TempVar = PassBuffer;
                BufferSize = SaveToStreamViaSha(Stream, ref TempVar, PassLen);
                PassBuffer = TempVar as byte[];
                if (BufferSize != ((PassBuffer != null) ? PassBuffer.Length : 0))
                {
                    return 3;
                }
                // Timestamp: whole days since 1970-01-01 times 86400000, plus the millisecond of
                // the day. For example, 1970-01-02 01:01:01 gives 1 * 86400000 + 3661000 =
                // 90061000, written as high word 0 and low word 90061000.
                Int1 = __Global.DaysBetween(new DateTime(1970, 1, 1), FEntries[m - 1].CreationDate);
                Int2 = __Global.MilliSecondOfTheDay(FEntries[m - 1].CreationDate);
                Tmp = Int1 * 86400000L + Int2;
                __Global.Int2BEData((uint)(Tmp >> 32), ref Buffer, 4);
                TempVar = Buffer;
                BufferSize = SaveToStreamViaSha(Stream, ref TempVar, 4);
                Buffer = TempVar as byte[];
                if (BufferSize != 4)
                {
                    return 3;
                }
                __Global.Int2BEData((uint)(Tmp & 0xffffffffL), ref Buffer, 4);
                TempVar = Buffer;
                BufferSize = SaveToStreamViaSha(Stream, ref TempVar, 4);
                Buffer = TempVar as byte[];
                if (BufferSize != 4)
                {
                    return 3;
                }
                if (KeyLen != 0)
                {
                    // Wraps EncodedKey in a PKCS#8 encrypted key structure with fixed algorithm
                    // fields. Twice the key length is offered as capacity, and the value PassLen
                    // holds afterwards is written as the record length.
                    PKCS8Info = new TElPKCS8EncryptedPrivateKeyInfo();
                    PKCS8Info.EncryptionAlgorithm = SBUtils.__Global.BytesOfString("");
                    PKCS8Info.EncryptionAlgorithmParams = SBUtils.__Global.BytesOfString("\x05\x00");
                    PKCS8Info.EncryptedData = FEntries[m - 1].EncodedKey;
                    PassLen = KeyLen * 2;
                    SBUtils.__Global.SetLength(ref PassBuffer, PassLen);
                    PKCS8Info.SaveToBuffer(PassBuffer, 0, ref PassLen);
                    __Global.Int2BEData((uint)PassLen, ref Buffer, 4);
                    TempVar = Buffer;
                    BufferSize = SaveToStreamViaSha(Stream, ref TempVar, 4);
                    Buffer = TempVar as byte[];
                    if (BufferSize != 4)
                    {
                        return 3;
                    }
                    TempVar = PassBuffer;
                    BufferSize = SaveToStreamViaSha(Stream, ref TempVar, PassLen);
                    PassBuffer = TempVar as byte[];
                    if (BufferSize != PassLen)
                    {
                        return 3;
                    }
                    // Chain length, then each certificate record in chain order.
                    CertCount = (uint)((FEntries[m - 1].Certificate_Chain != null) ? FEntries[m - 1].Certificate_Chain.Length : 0);
                    __Global.Int2BEData(CertCount, ref Buffer, 4);
                    TempVar = Buffer;
                    BufferSize = SaveToStreamViaSha(Stream, ref TempVar, 4);
                    Buffer = TempVar as byte[];
                    if (BufferSize != 4)
                    {
                        return 3;
                    }
                    for (int j = 1; j <= (int)CertCount; j++)
                    {
                        BufferSize = SaveCertToStream(Stream, FEntries[m - 1].Certificate_Chain[j - 1]);
                        if (BufferSize != 0)
                        {
                            return BufferSize;
                        }
                    }
                }
                else
                {
                    // A trusted entry writes its first certificate only, with no count word,
                    // matching the loaders.
                    BufferSize = SaveCertToStream(Stream, FEntries[m - 1].Certificate_Chain[0]);
                    if (BufferSize != 0)
                    {
                        return BufferSize;
                    }
                }
            }
            // The final SHA-1 digest covers the seed and every byte written above, and is written
            // last as 20 bytes.
            Digest1 = SBSHA.__Global.FinalizeSHA1(ref FSha);
            PassBuffer = SBUtils.__Global.StructureToByteArray(Digest1);
            TempVar = PassBuffer;
            BufferSize = SaveToStreamViaSha(Stream, ref TempVar, 20);
            PassBuffer = TempVar as byte[];
            if (BufferSize != 20)
            {
                return 3;
            }
            return 0;
        }


        /// <summary>
        /// Writes the same layout into DstBuffer starting at BufferPos, which advances past each
        /// field. BufferSize is the absolute end of the usable space. Returns 9 without writing
        /// anything when GetSaveBufferSize exceeds the space from BufferPos to BufferSize; other
        /// codes match SaveToStream.
        /// </summary>
        public int SaveToBuffer(ref byte[] DstBuffer, int BufferSize, ref int BufferPos, string JKS_Pass)
        {
            byte[] Buffer, PassBuffer;
            int LocalBufferSize;
            int PassLen;
            uint CertCount;
            string tmpAlias;
            TElPKCS8EncryptedPrivateKeyInfo PKCS8Info;
            TMessageDigest160 Digest1;
            long Tmp;
            long Int1;
            long Int2;
            // SaveToBufferViaSha does not test the destination length, so this is the only room
            // check made before the writes.
            if ((BufferSize - BufferPos) < GetSaveBufferSize())
            {
                return 9;
            }
            Buffer = new byte[1024];
            SBSHA.__Global.InitializeSHA1(ref FSha);
            PassBuffer = __Global.StringToUniBe(JKS_Pass);
            SBSHA.__Global.HashSHA1(ref FSha, PassBuffer, (uint)((PassBuffer != null) ? PassBuffer.Length : 0));
            tmpAlias = "Mighty Aphrodite";
            PassBuffer = SBUtils.__Global.BytesOfString(tmpAlias);
            SBSHA.__Global.HashSHA1(ref FSha, PassBuffer, (uint)((PassBuffer != null) ? PassBuffer.Length : 0));
            Buffer[0] = 0xfe;
            Buffer[1] = 0xed;
            Buffer[2] = 0xfe;
            Buffer[3] = 0xed;
            LocalBufferSize = SaveToBufferViaSha(Buffer, ref DstBuffer, ref BufferPos, 4);
            if (LocalBufferSize != 4)
            {
                return 3;
            }
            __Global.Int2BEData(2u, ref Buffer, 4);
            LocalBufferSize = SaveToBufferViaSha(Buffer, ref DstBuffer, ref BufferPos, 4);
            if (LocalBufferSize != 4)
            {
                return 3;
            }
            __Global.Int2BEData((uint)FEntries_Count, ref Buffer, 4);
            LocalBufferSize = SaveToBufferViaSha(Buffer, ref DstBuffer, ref BufferPos, 4);
            if (LocalBufferSize != 4)
            {
                return 3;
            }
            for (int m = 1; m <= FEntries_Count; m++)
            {
                int KeyLen = (FEntries[m - 1].EncodedKey != null) ? FEntries[m - 1].EncodedKey.Length : 0;
                if (KeyLen != 0)
                {
                    __Global.Int2BEData(1u, ref Buffer, 4);
                }
                else
                {
                    __Global.Int2BEData(2u, ref Buffer, 4);
                }
                LocalBufferSize = SaveToBufferViaSha(Buffer, ref DstBuffer, ref BufferPos, 4);
                if (LocalBufferSize != 4)
                {
                    return 3;
                }
                // As in SaveToStream, an empty alias is replaced in the entry itself.
                if ((FEntries[m - 1].Alias != null ? FEntries[m - 1].Alias.Length : 0) == 0)
                {
                    FEntries[m - 1].Alias = "alias" + SBUtils.__Global.IntToStr(m);
                }
                PassBuffer = SBUtils.__Global.BytesOfString(FEntries[m - 1].Alias);
                PassLen = (PassBuffer != null) ? PassBuffer.Length : 0;
                __Global.Int2BEData((uint)PassLen, ref Buffer, 2);
                LocalBufferSize = SaveToBufferViaSha(Buffer, ref DstBuffer, ref BufferPos, 2);
                if (LocalBufferSize != 2)
                {
                    return 3;
                }
                LocalBufferSize = SaveToBufferViaSha(PassBuffer, ref DstBuffer, ref BufferPos, PassLen);
                if (LocalBufferSize != PassLen)
                {
                    return 3;
                }
                Int1 = __Global.DaysBetween(new DateTime(1970, 1, 1), FEntries[m - 1].CreationDate);
                Int2 = __Global.MilliSecondOfTheDay(FEntries[m - 1].CreationDate);
                Tmp = Int1 * 86400000L + Int2;
                __Global.Int2BEData((uint)(Tmp >> 32), ref Buffer, 4);
                LocalBufferSize = SaveToBufferViaSha(Buffer, ref DstBuffer, ref BufferPos, 4);
                if (LocalBufferSize != 4)
                {
                    return 3;
                }
                __Global.Int2BEData((uint)(Tmp & 0xffffffffL), ref Buffer, 4);
                LocalBufferSize = SaveToBufferViaSha(Buffer, ref DstBuffer, ref BufferPos, 4);
                if (LocalBufferSize != 4)
                {
                    return 3;
                }
                if (KeyLen != 0)
                {
                    PKCS8Info = new TElPKCS8EncryptedPrivateKeyInfo();
                    PKCS8Info.EncryptionAlgorithm = SBUtils.__Global.BytesOfString("");
                    PKCS8Info.EncryptionAlgorithmParams = SBUtils.__Global.BytesOfString("\x05\x00");
                    PKCS8Info.EncryptedData = FEntries[m - 1].EncodedKey;
                    PassLen = KeyLen * 2;
                    SBUtils.__Global.SetLength(ref PassBuffer, PassLen);
                    PKCS8Info.SaveToBuffer(PassBuffer, 0, ref PassLen);
                    __Global.Int2BEData((uint)PassLen, ref Buffer, 4);
                    LocalBufferSize = SaveToBufferViaSha(Buffer, ref DstBuffer, ref BufferPos, 4);
                    if (LocalBufferSize != 4)
                    {
                        return 3;
                    }
                    LocalBufferSize = SaveToBufferViaSha(PassBuffer, ref DstBuffer, ref BufferPos, PassLen);
                    if (LocalBufferSize != PassLen)
                    {
                        return 3;
                    }
                    CertCount = (uint)((FEntries[m - 1].Certificate_Chain != null) ? FEntries[m - 1].Certificate_Chain.Length : 0);
                    __Global.Int2BEData(CertCount, ref Buffer, 4);
                    LocalBufferSize = SaveToBufferViaSha(Buffer, ref DstBuffer, ref BufferPos, 4);
                    if (LocalBufferSize != 4)
                    {
                        return 3;
                    }
                    for (int j = 1; j <= (int)CertCount; j++)
                    {
                        // SaveCertToBuffer writes at BufferPos and advances it, keeping the shared
                        // position in step for the next record.
                        LocalBufferSize = SaveCertToBuffer(FEntries[m - 1].Certificate_Chain[j - 1], ref DstBuffer, BufferSize - BufferPos, ref BufferPos);
                        if (LocalBufferSize != 0)
                        {
                            return LocalBufferSize;
                        }
                    }
                }
                else
                {
                    LocalBufferSize = SaveCertToBuffer(FEntries[m - 1].Certificate_Chain[0], ref DstBuffer, BufferSize - BufferPos, ref BufferPos);
                    if (LocalBufferSize != 0)
                    {
                        return LocalBufferSize;
                    }
                }
            }
            // The digest goes last, after every entry, as in SaveToStream.
            Digest1 = SBSHA.__Global.FinalizeSHA1(ref FSha);
            PassBuffer = SBUtils.__Global.StructureToByteArray(Digest1);
            LocalBufferSize = SaveToBufferViaSha(PassBuffer, ref DstBuffer, ref BufferPos, 20);
            if (LocalBufferSize != 20)
            {
                return 3;
            }
            return 0;
        }


        /// <summary>
        /// Throws when Index is at or beyond the entry count; otherwise returns true when the
        /// entry's EncodedKey is non-empty. The key, certificate and delete accessors call it
        /// first, which also gives them its index check.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool GetIsPrivateKey(int Index)
        {
            if ((Index + 1) > FEntries_Count)
            {
                throw new ESecureBlackboxError("Index out of entries count!");
            }
            return !(((FEntries[Index].EncodedKey != null) ? FEntries[Index].EncodedKey.Length : 0) == 0);
        }


        /// <summary>
        /// Decrypts the entry's key with Pass and returns whether the check digest stored with it
        /// matched. Key is filled either way, so on false it holds whatever the keystream produced.
        /// </summary>
        public bool GetPrivateKey(int Index, string Pass, ref byte[] Key)
        {
            if (!GetIsPrivateKey(Index))
            {
                throw new ESecureBlackboxError("Entry is not a private key!");
            }
            byte[] _PasswordBuffer = __Global.StringToUniBe(Pass);
            return Decryptkey(FEntries[Index].EncodedKey, _PasswordBuffer, ref Key);
        }


        /// <summary>
        /// Replaces the entry's EncodedKey with Key protected under Pass, using a fresh random
        /// salt, and keeps the certificate chain. The entry must already be a key entry. Returns
        /// true, as Encryptkey always does.
        /// </summary>
        public bool SetPrivateKey(int Index, string Pass, byte[] Key)
        {
            if (!GetIsPrivateKey(Index))
            {
                throw new ESecureBlackboxError("Entry is not a private key!");
            }
            byte[] _PasswordBuffer = __Global.StringToUniBe(Pass);
            return Encryptkey(Key, _PasswordBuffer, ref FEntries[Index].EncodedKey);
        }


        /// <summary>
        /// Appends a key entry with an empty chain, an empty alias and the current UTC time, and
        /// returns the new count, so the new entry's index is the result minus one. A null or empty
        /// Key leaves EncodedKey empty, which makes GetIsPrivateKey report the entry as a
        /// trusted-certificate entry.
        /// </summary>
        public int AddPrivateKey(string Pass, byte[] Key)
        {
            byte[] _PasswordBuffer = __Global.StringToUniBe(Pass);
            FEntries_Count++;
            object TempArray = FEntries;
            SBUtils.__Global.SetLength(ref TempArray, FEntries_Count);
            FEntries = TempArray as TEntry[];
            FEntries[FEntries_Count - 1].Certificate_Chain = new TElX509Certificate[0];
            FEntries[FEntries_Count - 1].EncodedKey = new byte[((Key != null) ? Key.Length : 0) + 2 * 20];
            if (((Key != null) ? Key.Length : 0) == 0)
            {
                SBUtils.__Global.SetLength(ref FEntries[FEntries_Count - 1].EncodedKey, 0);
            }
            else
            {
                Encryptkey(Key, _PasswordBuffer, ref FEntries[FEntries_Count - 1].EncodedKey);
            }
            FEntries[FEntries_Count - 1].Alias = "";
            FEntries[FEntries_Count - 1].CreationDate = DateTime.Now;
            FEntries[FEntries_Count - 1].CreationDate = FEntries[FEntries_Count - 1].CreationDate.ToUniversalTime();
            return FEntries_Count;
        }


        /// <summary>
        /// Returns the stored certificate object itself, by reference. Changing or disposing it
        /// affects the store.
        /// </summary>
        public TElX509Certificate GetKeyCertificate(int Index, int Cert_Index)
        {
            if (!GetIsPrivateKey(Index))
            {
                throw new ESecureBlackboxError("Entry is not a private key!");
            }
            if ((Cert_Index + 1) > GetChainCount(Index))
            {
                throw new ESecureBlackboxError("Cert number out of index!");
            }
            return FEntries[Index].Certificate_Chain[Cert_Index];
        }


        /// <summary>
        /// Appends a new certificate object to the chain, filled by calling Cert.Clone with that
        /// object as target, and returns the new chain length. Cert itself is not placed in the
        /// array.
        /// </summary>
        public int AddKeyCertificate(int Index, TElX509Certificate Cert)
        {
            if (!GetIsPrivateKey(Index))
            {
                throw new ESecureBlackboxError("Entry is not a private key!");
            }
            object TempChain = FEntries[Index].Certificate_Chain;
            SBUtils.__Global.SetLength(ref TempChain, ((FEntries[Index].Certificate_Chain != null) ? FEntries[Index].Certificate_Chain.Length : 0) + 1);
            FEntries[Index].Certificate_Chain = TempChain as TElX509Certificate[];
            FEntries[Index].Certificate_Chain[((FEntries[Index].Certificate_Chain != null) ? FEntries[Index].Certificate_Chain.Length : 0) - 1] = new TElX509Certificate((TSBComponentBase)null);
            Cert.Clone(FEntries[Index].Certificate_Chain[((FEntries[Index].Certificate_Chain != null) ? FEntries[Index].Certificate_Chain.Length : 0) - 1], true);
            return (FEntries[Index].Certificate_Chain != null) ? FEntries[Index].Certificate_Chain.Length : 0;
        }


        /// <summary>
        /// Shifts later certificates one slot toward the front and shrinks the chain by one. For
        /// example, removing index 1 from a chain of 3 moves slot 2 into slot 1 and leaves length
        /// 2.
        /// </summary>
        public void DelKeyCertificate(int Index, int Cert_Index)
        {
            int tmp1;
            if (!GetIsPrivateKey(Index))
            {
                throw new ESecureBlackboxError("Entry is not a private key!");
            }
            if ((Cert_Index + 1) > GetChainCount(Index))
            {
                throw new ESecureBlackboxError("Cert number out of index!");
            }
            tmp1 = GetChainCount(Index);
            for (int i = Cert_Index + 1; i <= tmp1 - 1; i++)
            {
                FEntries[Index].Certificate_Chain[i - 1] = FEntries[Index].Certificate_Chain[i];
            }
            object TempChain = FEntries[Index].Certificate_Chain;
            SBUtils.__Global.SetLength(ref TempChain, tmp1 - 1);
            FEntries[Index].Certificate_Chain = TempChain as TElX509Certificate[];
        }


        /// <summary>
        /// Throws for an index at or beyond the entry count. A null chain counts as zero.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int GetChainCount(int Index)
        {
            if ((Index + 1) > FEntries_Count)
            {
                throw new ESecureBlackboxError("Index out of entries count!");
            }
            return (FEntries[Index].Certificate_Chain != null) ? FEntries[Index].Certificate_Chain.Length : 0;
        }


        /// <summary>
        /// Returns the first certificate object of a non-key entry, by reference. Throws for a key
        /// entry or an empty chain.
        /// </summary>
        public TElX509Certificate GetTrustedCertificate(int Index)
        {
            if (GetIsPrivateKey(Index))
            {
                throw new ESecureBlackboxError("Entry is not a trusted certificate!");
            }
            if (GetChainCount(Index) == 0)
            {
                throw new ESecureBlackboxError("Cert number out of index!");
            }
            return FEntries[Index].Certificate_Chain[0];
        }


        /// <summary>
        /// Appends an entry whose EncodedKey is empty, which is what marks it as a trusted
        /// certificate. The entry holds a new certificate object filled through Cert.Clone. Returns
        /// the new count.
        /// </summary>
        public int AddTrustedCertificate(TElX509Certificate Cert)
        {
            FEntries_Count++;
            object TempArray = FEntries;
            SBUtils.__Global.SetLength(ref TempArray, FEntries_Count);
            FEntries = TempArray as TEntry[];
            FEntries[FEntries_Count - 1].Certificate_Chain = new TElX509Certificate[1];
            FEntries[FEntries_Count - 1].EncodedKey = new byte[0];
            FEntries[FEntries_Count - 1].Certificate_Chain[0] = new TElX509Certificate((TSBComponentBase)null);
            Cert.Clone(FEntries[FEntries_Count - 1].Certificate_Chain[0], true);
            FEntries[FEntries_Count - 1].Alias = "";
            FEntries[FEntries_Count - 1].CreationDate = DateTime.Now;
            FEntries[FEntries_Count - 1].CreationDate = FEntries[FEntries_Count - 1].CreationDate.ToUniversalTime();
            return FEntries_Count;
        }


        /// <summary>
        /// Removes a non-key entry by shifting every later entry one slot down, so their indexes
        /// drop by one. For example, deleting index 0 of 3 entries moves 1 to 0 and 2 to 1.
        /// </summary>
        public void DelTrustedCertificate(int Index)
        {
            int tmp1;
            if (GetIsPrivateKey(Index))
            {
                throw new ESecureBlackboxError("Entry is not a trusted certificate!");
            }
            tmp1 = FEntries_Count - 1;
            for (int i = Index + 1; i <= tmp1; i++)
            {
                FEntries[i - 1] = FEntries[i];
            }
            object TempArray = FEntries;
            SBUtils.__Global.SetLength(ref TempArray, FEntries_Count - 1);
            FEntries = TempArray as TEntry[];
            FEntries_Count--;
        }


        /// <summary>
        /// Has no index check beyond the array's own. An empty alias stays empty until a save
        /// assigns the default name.
        /// </summary>
        public string GetAlias(int Index)
        {
            return FEntries[Index].Alias;
        }


        /// <summary>
        /// An empty or null alias is replaced by "alias" plus the one-based position at the next
        /// save.
        /// </summary>
        public void SetAlias(int Index, string Alias)
        {
            FEntries[Index].Alias = Alias;
        }


        /// <summary>
        /// Counts every entry, including a placeholder left by a load that stopped with an error.
        /// </summary>
        public int Entries_Count
        {
            get
            {
                return FEntries_Count;
            }
        }


        /// <summary>
        /// Exposes GetChainCount under the indexer name PrivateKeyCert_Count, so store[i] is the
        /// chain length of entry i, with the same index check.
        /// </summary>
        [IndexerName("PrivateKeyCert_Count")]
        public int this[int index]
        {
            get
            {
                return GetChainCount(index);
            }
        }


        /// <summary>
        /// Method form of GetIsPrivateKey with the same index check and result.
        /// </summary>
        public bool get_IsPrivateKey(int Index)
        {
            return GetIsPrivateKey(Index);
        }


        public bool IgnoreBadStorageSignature
        {
            get
            {
                return FIgnoreBadStorageSignature;
            }
            set
            {
                FIgnoreBadStorageSignature = value;
            }
        }


        /// <summary>
        /// Reads one certificate record: a two-byte name length, the name, a four-byte data length
        /// and, for the name "X.509" only, that many bytes loaded into Cert. Returns 0 on success,
        /// 2 for a short read, or 6 for any other name, in which case the certificate bytes are
        /// left unread.
        /// </summary>
        private int LoadCertFromStream(Stream Stream, ref TElX509Certificate Cert)
        {
            int bytes;
            int BufferSize, CertSize;
            string StringBuffer;
            byte[] Buffer = new byte[4];
            byte[] PKCS8Buffer;
            int TempInt = 2;
            object TempVar = Buffer;
            bytes = LoadFromStreamViaSha(Stream, ref TempVar, 2);
            Buffer = TempVar as byte[];
            if (bytes != 2)
            {
                return 2;
            }
            StringBuffer = "";
            BufferSize = (int)__Global.BEData2Int(Buffer, 2);
            SBUtils.__Global.SetLength(ref Buffer, TempInt + BufferSize);
            PKCS8Buffer = new byte[BufferSize];
            TempVar = PKCS8Buffer;
            bytes = LoadFromStreamViaSha(Stream, ref TempVar, BufferSize);
            PKCS8Buffer = TempVar as byte[];
            if (bytes != BufferSize)
            {
                return 2;
            }
            SBUtils.__Global.Move(PKCS8Buffer, 0, Buffer, TempInt, bytes);
            TempInt = TempInt + BufferSize;
            StringBuffer = SBUtils.__Global.StringOfBytes(PKCS8Buffer);
            SBUtils.__Global.SetLength(ref Buffer, TempInt + 4);
            SBUtils.__Global.SetLength(ref PKCS8Buffer, 4);
            TempVar = PKCS8Buffer;
            bytes = LoadFromStreamViaSha(Stream, ref TempVar, 4);
            PKCS8Buffer = TempVar as byte[];
            if (bytes != 4)
            {
                return 2;
            }
            SBUtils.__Global.Move(PKCS8Buffer, 0, Buffer, TempInt, bytes);
            TempInt = TempInt + 4;
            CertSize = (int)__Global.BEData2Int(PKCS8Buffer, 4);
            // The match is exact and case-sensitive against the name the savers write.
            if (StringBuffer == "X.509")
            {
                SBUtils.__Global.SetLength(ref Buffer, TempInt + CertSize);
                SBUtils.__Global.SetLength(ref PKCS8Buffer, CertSize);
                TempVar = PKCS8Buffer;
                bytes = LoadFromStreamViaSha(Stream, ref TempVar, CertSize);
                PKCS8Buffer = TempVar as byte[];
                SBUtils.__Global.Move(PKCS8Buffer, 0, Buffer, TempInt, bytes);
                TempInt = TempInt + CertSize;
                if (CertSize != bytes)
                {
                    return 2;
                }
                Cert.LoadFromBuffer(PKCS8Buffer, 0, CertSize);
                return 0;
            }
            return 6;
        }


        /// <summary>
        /// Buffer form of LoadCertFromStream, with the same record layout and return codes, reading
        /// from Src_Buffer at BufferPos and advancing it. CertSize first holds the name length,
        /// then the data length.
        /// </summary>
        private int LoadCertFromBuffer(byte[] Src_Buffer, int BufferSize, ref int BufferPos, ref TElX509Certificate Cert)
        {
            int LocalBufferSize, CertSize;
            string StringBuffer;
            byte[] Buffer = new byte[4];
            int TempInt2 = 0;
            object TempVar1 = Buffer;
            LocalBufferSize = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TempVar1, 2);
            Buffer = TempVar1 as byte[];
            if (LocalBufferSize != 2)
            {
                return 2;
            }
            StringBuffer = "";
            CertSize = (int)__Global.BEData2Int(Buffer, 2);
            SBUtils.__Global.SetLength(ref Buffer, CertSize);
            TempVar1 = Buffer;
            LocalBufferSize = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TempVar1, CertSize);
            Buffer = TempVar1 as byte[];
            if (LocalBufferSize != CertSize)
            {
                return 2;
            }
            StringBuffer = SBUtils.__Global.StringOfBytes(Buffer);
            SBUtils.__Global.SetLength(ref Buffer, 4);
            TempVar1 = Buffer;
            LocalBufferSize = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TempVar1, 4);
            Buffer = TempVar1 as byte[];
            if (LocalBufferSize != 4)
            {
                return 2;
            }
            CertSize = (int)__Global.BEData2Int(Buffer, 4);
            LocalBufferSize = CertSize;
            if (StringBuffer == "X.509")
            {
                SBUtils.__Global.SetLength(ref Buffer, CertSize);
                TempVar1 = Buffer;
                CertSize = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TempVar1, LocalBufferSize);
                Buffer = TempVar1 as byte[];
                if (LocalBufferSize != CertSize)
                {
                    return 2;
                }
                Cert.LoadFromBuffer(Buffer, 0, LocalBufferSize);
            }
            else
            {
                // For a name other than "X.509", returns 6 with BufferPos just past the data
                // length word.
                TempInt2 = 6;
            }
            return TempInt2;
        }


        /// <summary>
        /// Writes one certificate record: the two-byte length 5, the bytes of "X.509", a four-byte
        /// length and the encoded certificate. Cert.SaveToBuffer is given a 32000-byte buffer with
        /// that capacity in LocalBufferSize, and the value LocalBufferSize holds afterwards is
        /// written as the data length.
        /// </summary>
        private int SaveCertToStream(Stream Stream, TElX509Certificate Cert)
        {
            ushort tmpw;
            int LocalBufferSize;
            string StringBuffer;
            byte[] Buffer, PKCS8Buffer;
            int TempInt = 0;
            Buffer = new byte[4];
            StringBuffer = "X.509";
            __Global.Int2BEData((uint)(StringBuffer != null ? StringBuffer.Length : 0), ref Buffer, 2);
            object TempVar = Buffer;
            LocalBufferSize = SaveToStreamViaSha(Stream, ref TempVar, 2);
            Buffer = TempVar as byte[];
            if (LocalBufferSize != 2)
            {
                return 3;
            }
            PKCS8Buffer = SBUtils.__Global.BytesOfString(StringBuffer);
            TempVar = PKCS8Buffer;
            LocalBufferSize = SaveToStreamViaSha(Stream, ref TempVar, (PKCS8Buffer != null) ? PKCS8Buffer.Length : 0);
            PKCS8Buffer = TempVar as byte[];
            if (LocalBufferSize != (StringBuffer != null ? StringBuffer.Length : 0))
            {
                return 3;
            }
            SBUtils.__Global.SetLength(ref Buffer, 32000);
            LocalBufferSize = 32000;
            Cert.SaveToBuffer(ref Buffer, ref LocalBufferSize);
            SBUtils.__Global.SetLength(ref PKCS8Buffer, 4);
            __Global.Int2BEData((uint)LocalBufferSize, ref PKCS8Buffer, 4);
            TempVar = PKCS8Buffer;
            tmpw = (ushort)SaveToStreamViaSha(Stream, ref TempVar, 4);
            PKCS8Buffer = TempVar as byte[];
            if (tmpw != 4)
            {
                return 3;
            }
            TempVar = Buffer;
            tmpw = (ushort)SaveToStreamViaSha(Stream, ref TempVar, LocalBufferSize);
            Buffer = TempVar as byte[];
            if (LocalBufferSize != tmpw)
            {
                return 3;
            }
            return TempInt;
        }


        /// <summary>
        /// Writes the same record as SaveCertToStream into DstBuffer at BufferPos, advancing it
        /// past each field and hashing every byte.
        /// </summary>
        private int SaveCertToBuffer(TElX509Certificate Cert, ref byte[] DstBuffer, int BufferSize, ref int BufferPos)
        {
            ushort tmpw;
            int LocalBufferSize;
            string StringBuffer;
            byte[] tmpBuffer, PKCS8Buffer;
            int TempInt = 0;
            tmpBuffer = new byte[4];
            StringBuffer = "X.509";
            __Global.Int2BEData((uint)(StringBuffer != null ? StringBuffer.Length : 0), ref tmpBuffer, 2);
            LocalBufferSize = SaveToBufferViaSha(tmpBuffer, ref DstBuffer, ref BufferPos, 2);
            if (LocalBufferSize != 2)
            {
                return 3;
            }
            PKCS8Buffer = SBUtils.__Global.BytesOfString(StringBuffer);
            LocalBufferSize = SaveToBufferViaSha(PKCS8Buffer, ref DstBuffer, ref BufferPos, (PKCS8Buffer != null) ? PKCS8Buffer.Length : 0);
            if (LocalBufferSize != (StringBuffer != null ? StringBuffer.Length : 0))
            {
                return 3;
            }
            SBUtils.__Global.SetLength(ref tmpBuffer, 32000);
            LocalBufferSize = 32000;
            Cert.SaveToBuffer(ref tmpBuffer, ref LocalBufferSize);
            SBUtils.__Global.SetLength(ref PKCS8Buffer, 4);
            __Global.Int2BEData((uint)LocalBufferSize, ref PKCS8Buffer, 4);
            tmpw = (ushort)SaveToBufferViaSha(PKCS8Buffer, ref DstBuffer, ref BufferPos, 4);
            if (tmpw != 4)
            {
                return 3;
            }
            tmpw = (ushort)SaveToBufferViaSha(tmpBuffer, ref DstBuffer, ref BufferPos, LocalBufferSize);
            if (LocalBufferSize != tmpw)
            {
                return 3;
            }
            return TempInt;
        }


        /// <summary>
        /// Makes one Stream.Read call for Count bytes and passes the result to
        /// LoadFromBufferViaSha, with the number of bytes actually read as the limit. Fewer than
        /// Count bytes therefore gives 0 and nothing is hashed; otherwise the bytes are hashed and
        /// copied into Buffer.
        /// </summary>
        private int LoadFromStreamViaSha(Stream Stream, ref object Buffer, int Count)
        {
            byte[] tmpBuf = new byte[Count];
            int StreamBytes = Stream.Read(tmpBuf, 0, Count);
            int Unused = 0;
            int Result = LoadFromBufferViaSha(tmpBuf, StreamBytes, ref Unused, ref Buffer, Count);
            return Result;
        }


        /// <summary>
        /// Copies and hashes Count bytes from Buffer into an exactly sized array, then writes it. A
        /// write exception makes the result 0, though the bytes have already gone into FSha.
        /// </summary>
        private int SaveToStreamViaSha(Stream Stream, ref object Buffer, int Count)
        {
            byte[] tmpBuf = new byte[Count];
            int tmpPos = 0;
            int result = SaveToBufferViaSha(Buffer, ref tmpBuf, ref tmpPos, Count);
            try
            {
                Stream.Write(tmpBuf, 0, Count);
            }
            catch
            {
                result = 0;
            }
            return result;
        }


        /// <summary>
        /// Core read step. When BufferPos + Count fits within BufferSize, it copies Count bytes
        /// from Src_Buffer at BufferPos, hashes them into FSha, copies them into Buffer from offset
        /// 0 and advances BufferPos. Otherwise it returns 0 and changes nothing; for example,
        /// BufferPos 10, Count 4 and BufferSize 13 give 0. Buffer must be a byte array of at least
        /// Count bytes.
        /// </summary>
        private int LoadFromBufferViaSha(byte[] Src_Buffer, int BufferSize, ref int BufferPos, ref object Buffer, int Count)
        {
            byte[] tmpBuf;
            if ((BufferPos + Count) > BufferSize)
            {
                return 0;
            }
            tmpBuf = new byte[Count];
            SBUtils.__Global.Move(Src_Buffer, BufferPos, tmpBuf, 0, Count);
            SBSHA.__Global.HashSHA1(ref FSha, tmpBuf, (uint)Count);
            SBUtils.__Global.Move(tmpBuf, 0, Buffer as byte[], 0, Count);
            BufferPos = BufferPos + Count;
            return Count;
        }


        /// <summary>
        /// Core write step: hashes the first Count bytes of Buffer into FSha, copies them into
        /// DstBuffer at BufferPos and advances it. It makes no room check, so callers rely on
        /// SaveToBuffer's size test or on SaveToStreamViaSha's exactly sized array.
        /// </summary>
        private int SaveToBufferViaSha(object Buffer, ref byte[] DstBuffer, ref int BufferPos, int Count)
        {
            byte[] tmpBuf = new byte[Count];
            SBUtils.__Global.Move(Buffer as byte[], 0, tmpBuf, 0, Count);
            SBSHA.__Global.HashSHA1(ref FSha, tmpBuf, (uint)Count);
            SBUtils.__Global.Move(tmpBuf, 0, DstBuffer, BufferPos, Count);
            BufferPos = BufferPos + Count;
            return Count;
        }


        /// <summary>
        /// Reverses Encryptkey. Data is 20 salt bytes, then the masked key, then a 20-byte check
        /// digest. Each keystream block is SHA-1 of Pass followed by the previous block, starting
        /// from the salt, and is XORed over the next 20 key bytes. Returns true when SHA-1 of Pass
        /// followed by the recovered key equals the trailing 20 bytes. Data must be at least 40
        /// bytes long.
        /// </summary>
        private bool Decryptkey(byte[] Data, byte[] Pass, ref byte[] Key)
        {
            TSHA1Context SHAContext = default(TSHA1Context);
            TMessageDigest160 Digest;
            byte[] tmpByteArr = new byte[2 * 10];
            byte[] Salt = new byte[2 * 10];
            byte[] DigestByteArr = new byte[2 * 10];
            int tmpc;
            int tmpl;
            int DataLen = (Data != null) ? Data.Length : 0;
            // The key length is the data length minus the salt and the check digest. For example,
            // 85 bytes give a 45-byte key, produced in keystream blocks of 20, 20 and 5 bytes.
            Key = new byte[DataLen - 2 * 20];
            SBUtils.__Global.Move(Data, 0, tmpByteArr, 0, 20);
            // The array named Salt here receives the trailing check digest, not the leading salt.
            SBUtils.__Global.Move(Data, DataLen - 20, Salt, 0, 20);
            tmpl = 0;
            while (tmpl < ((Key != null) ? Key.Length : 0))
            {
                SBSHA.__Global.InitializeSHA1(ref SHAContext);
                SBSHA.__Global.HashSHA1(ref SHAContext, Pass, (uint)((Pass != null) ? Pass.Length : 0));
                SBSHA.__Global.HashSHA1(ref SHAContext, tmpByteArr, (uint)((tmpByteArr != null) ? tmpByteArr.Length : 0));
                Digest = SBSHA.__Global.FinalizeSHA1(ref SHAContext);
                DigestByteArr = SBUtils.__Global.StructureToByteArray(Digest);
                // The new digest overwrites tmpByteArr, so the next round chains from it.
                SBUtils.__Global.Move(DigestByteArr, 0, tmpByteArr, 0, 20);
                tmpc = 0;
                while ((tmpc < ((tmpByteArr != null) ? tmpByteArr.Length : 0)) && (tmpl < ((Key != null) ? Key.Length : 0)))
                {
                    // Masked bytes start after the 20-byte salt, hence the offset of 20.
                    Key[tmpl] = (byte)(tmpByteArr[tmpc] ^ Data[tmpl + 20]);
                    tmpl = tmpl + 1;
                    tmpc = tmpc + 1;
                }
            }
            SBSHA.__Global.InitializeSHA1(ref SHAContext);
            SBSHA.__Global.HashSHA1(ref SHAContext, Pass, (uint)((Pass != null) ? Pass.Length : 0));
            SBSHA.__Global.HashSHA1(ref SHAContext, Key, (uint)((Key != null) ? Key.Length : 0));
            Digest = SBSHA.__Global.FinalizeSHA1(ref SHAContext);
            DigestByteArr = SBUtils.__Global.StructureToByteArray(Digest);
            return SBUtils.__Global.CompareMem(Salt, DigestByteArr);
        }


        /// <summary>
        /// Produces salt, masked key and check digest. The salt is 20 random bytes, the key is
        /// XORed with a chained SHA-1 keystream of Pass and the previous block, and the digest is
        /// SHA-1 of Pass followed by the plain key. Always returns true. An empty key yields 40
        /// bytes: the salt and the digest of Pass alone.
        /// </summary>
        private bool Encryptkey(byte[] Key, byte[] Pass, ref byte[] Encrypted)
        {
            int KeyLen = (Key != null) ? Key.Length : 0;
            Encrypted = new byte[KeyLen + 2 * 20];
            TSHA1Context SHAContext = default(TSHA1Context);
            TMessageDigest160 Digest;
            byte[] tmpByteArr;
            byte[] Salt = new byte[2 * 10];
            int i;
            int j;
            using (System.Security.Cryptography.RandomNumberGenerator Rand = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                // A fresh salt on each call means the same key and password give different output
                // each time.
                Rand.GetBytes(Salt);
            }
            SBUtils.__Global.Move(Salt, 0, Encrypted, 0, 20);
            i = 0;
            while (i < KeyLen)
            {
                SBSHA.__Global.InitializeSHA1(ref SHAContext);
                SBSHA.__Global.HashSHA1(ref SHAContext, Pass, (uint)((Pass != null) ? Pass.Length : 0));
                // Salt is copied into the output first, then overwritten by each digest, so from
                // the second round on it holds the previous keystream block.
                SBSHA.__Global.HashSHA1(ref SHAContext, Salt, (uint)((Salt != null) ? Salt.Length : 0));
                Digest = SBSHA.__Global.FinalizeSHA1(ref SHAContext);
                tmpByteArr = SBUtils.__Global.StructureToByteArray(Digest);
                SBUtils.__Global.Move(tmpByteArr, 0, Salt, 0, 20);
                j = 0;
                while ((j < ((Salt != null) ? Salt.Length : 0)) && (i < KeyLen))
                {
                    Encrypted[i + 20] = (byte)(Salt[j] ^ Key[i]);
                    i = i + 1;
                    j = j + 1;
                }
            }
            SBSHA.__Global.InitializeSHA1(ref SHAContext);
            SBSHA.__Global.HashSHA1(ref SHAContext, Pass, (uint)((Pass != null) ? Pass.Length : 0));
            SBSHA.__Global.HashSHA1(ref SHAContext, Key, (uint)KeyLen);
            Digest = SBSHA.__Global.FinalizeSHA1(ref SHAContext);
            tmpByteArr = SBUtils.__Global.StructureToByteArray(Digest);
            // The check digest fills the last 20 bytes, after the masked key, where Decryptkey
            // reads it.
            SBUtils.__Global.Move(tmpByteArr, 0, Encrypted, ((Encrypted != null) ? Encrypted.Length : 0) - 20, 20);
            return true;
        }
    }
}
