/*
 * Reads and writes an ASN.1 SEQUENCE that holds an AlgorithmIdentifier followed by an OCTET STRING
 * of encrypted data, keeping the algorithm OID, its parameters and the encrypted bytes in three
 * fields. Loading runs LoadFromStream to LoadFromBuffer to LoadFromTag, and saving runs
 * SaveToStream to SaveToBuffer to SaveToTag, so each outer method only frames or sizes data for
 * the inner one. Load methods return 0 on success, 8961 when the bytes cannot be decoded as ASN.1,
 * 8962 when the structure has the wrong shape, or the code from the algorithm identifier parser.
 * Save methods report success as a bool.
 */
using System;
using System.IO;
using SBUtils;
using SBB64;
using SBASN1Tree;

namespace SBPKCS8
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElPKCS8EncryptedPrivateKeyInfo
    {
        /// <summary>
        /// Filled by ProcessAlgorithmIdentifier when loading and written back by
        /// SaveAlgorithmIdentifier when saving, together with FEncryptionAlgorithmParams.
        /// </summary>
        protected internal byte[] FEncryptionAlgorithm;
        protected internal byte[] FEncryptionAlgorithmParams;
        protected internal byte[] FEncryptedData; // octetstring

        /// <summary>
        /// Returns 0, 8961 for undecodable bytes, 8962 for a wrong outer shape, or whatever
        /// LoadFromTag returns for the inner SEQUENCE.
        /// </summary>
        public int LoadFromBuffer(byte[] Buffer, int StartIndex, int Count)
        {
            SBUtils.__Global.CheckLicenseKey();

            TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();

            TElASN1ConstrainedTag Sequence;

            {
                if (!(Tag.LoadFromBuffer(Buffer, StartIndex, Count)))
                {
                    // unable to decode constrained tag
                    return 8961;
                }

                // The decoded range must hold exactly one element, and it must be a constructed
                // SEQUENCE (0x30); a second top-level element after it also yields 8962.
                if (Tag.Count != 1 || (Tag.GetField(0).IsConstrained == false || Tag.GetField(0).TagId != 0x30))
                {
                    // not a valid PKCS#8 structure
                    return 8962;
                }

                Sequence = Tag.GetField(0) as TElASN1ConstrainedTag;

                return LoadFromTag(Sequence);
            }
        }

		/// <summary>
		/// Uses a size query: when Count is smaller than the encoded length it returns false,
		/// writes nothing and sets Count to the length needed. For example, a 120-byte encoding
		/// with Count 100 returns false and sets Count to 120; a second call with Count 120 writes
		/// 120 bytes at StartIndex.
		/// </summary>
		public bool SaveToBuffer(byte[] Buffer,int StartIndex, ref int Count)
		{
            SBUtils.__Global.CheckLicenseKey();
            TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();

			SaveToTag(Tag);
			byte[] LBuffer = null;
			int I = 0;
			// This first encode is used only to learn the encoded length in I.
			Tag.SaveToBuffer(ref LBuffer, ref I);
        
			bool result;
			if (I > Count)
			  result = false;
			else
			{
			  SBUtils.__Global.SetLength(ref LBuffer, I);
			  Tag.SaveToBuffer(ref LBuffer, ref I);
			  SBUtils.__Global.Move(LBuffer, 0, Buffer, StartIndex, I);
			  result = true;
			}
			Count = I;
			return result;
		}
		
        /// <summary>
        /// A Count of 0 means the whole Stream.Length is read in one Read call from the current
        /// position; an empty stream gives 8962 without parsing.
        /// </summary>
        public int LoadFromStream(Stream Stream, int Count = 0)
		{
			if (Count == 0)
			  Count = (int) Stream.Length;
        
			int Result;
			byte[] LBuffer = null;
			SBUtils.__Global.SetLength(ref LBuffer, Count);
			if (Count > 0)
			{
			  Stream.Read(LBuffer, 0, Count);
			  Result = LoadFromBuffer(LBuffer, 0, Count);
			}
			else
			  Result = 8962;
			return Result;
		}

        /// <summary>
        /// The first SaveToBuffer call, with no buffer and Count 0, serves only to set Count to the
        /// encoded size; the second call then writes into a buffer of that size. Nothing is written
        /// to the stream when the second call returns false.
        /// </summary>
        public bool SaveToStream(Stream Stream)
		{
			byte[] Buffer = null;
			int Count = 0;
			SaveToBuffer(Buffer, 0, ref Count);
			SBUtils.__Global.SetLength(ref Buffer, Count);
			bool R = SaveToBuffer(Buffer, 0, ref Count);
			if (!R)
			  return R;
			Stream.Write(Buffer, 0, Count);
			return R;
		}

        /// <summary>
        /// Expects exactly two fields: a constructed SEQUENCE (0x30) for the algorithm identifier,
        /// then a primitive OCTET STRING (0x04). Any other shape gives 8962, and a non-zero result
        /// from the algorithm parser is returned before FEncryptedData is touched.
        /// </summary>
        public int LoadFromTag(TElASN1ConstrainedTag Tag)
        {
            int result = 8962;
            if (!(Tag.Count != 2 || Tag.GetField(0).IsConstrained == false || Tag.GetField(1).IsConstrained == true) && !(Tag.GetField(0).TagId != 0x30 || Tag.GetField(1).TagId != 0x04)) 
            {
                // lets get the encryption structure filled in
                result = SBPKCS7.__Global.ProcessAlgorithmIdentifier(Tag.GetField(0) as TElASN1ConstrainedTag, ref FEncryptionAlgorithm, 
                    ref FEncryptionAlgorithmParams, false);
                if (result != 0)
                    return result;

                // get encrypted content
                FEncryptedData = (Tag.GetField(1) as TElASN1SimpleTag).Content;
                return 0;
            }

            return result;
        }

		/// <summary>
		/// Sets Tag to a SEQUENCE and appends the algorithm identifier and the octet string after
		/// any fields it already has; it returns true in every case.
		/// </summary>
		public bool SaveToTag(TElASN1ConstrainedTag Tag)
		{
		  Tag.TagId = 0x30; // sequence tag constructed
		  TElASN1ConstrainedTag EncryptionStructure = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
		  SBPKCS7.__Global.SaveAlgorithmIdentifier(EncryptionStructure, FEncryptionAlgorithm, FEncryptionAlgorithmParams, 0, true);
		  TElASN1SimpleTag Octets = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
		  Octets.TagId = 0x04; // octet string
		  Octets.Content = FEncryptedData;
		  return true;
		}
        
        public byte[] EncryptionAlgorithm
        {
            get
            {
                return FEncryptionAlgorithm;
            }
            set
            {
                FEncryptionAlgorithm = value;
            }
        }

        public byte[] EncryptionAlgorithmParams
        {
            get
            {
                return FEncryptionAlgorithmParams;
            }
            set
            {
                FEncryptionAlgorithmParams = value;
            }
        }

        public byte[] EncryptedData
        {
            get
            {
                return FEncryptedData;
            }
            set
            {
                FEncryptedData = value;
            }
        }
    }
}
