/*
 * Adds S/MIME authenticated attributes to PKCS#7 signing and checks them again when verifying.
 * TElSMIMEMessageSigner.Sign hashes the input itself. It builds four attributes: content type,
 * signing time, message digest and an S/MIME capabilities list. It then passes them to a fresh
 * inner TElMessageSigner, which produces the signed output. TElSMIMEMessageVerifier first lets the
 * base verifier check the signature. It then rehashes the recovered content, or the detached
 * buffer, with HashAlgorithm and compares the result with the message-digest attribute, reading
 * the signing-time attribute along the way. Both sides write the digest as a DER OCTET STRING (tag
 * 4, one length byte, digest bytes), so the comparison depends on that exact layout.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using SBUtils;
using SBMessages;
using SBCustomCertStorage;
using SBPKCS7;
using SBPKCS7Utils;
using SBAlgorithmIdentifier;
using SBConstants;
using SBASN1Tree;
using SBASN1;
using SBHashFunction;
using SBRDN;
using SBPublicKeyCrypto;
using SBMath;
using TypConv = System.Convert;

namespace SBSMIMESignatures
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElSMIMEMessageSigner : TElMessageSigner
    {
        /// <summary>
        /// Time written into the signing-time attribute. If it is never set it keeps the DateTime
        /// default (year 1), which is before 1950, so Sign encodes it as GeneralizedTime.
        /// </summary>
        private DateTime FSigningTime;

        /// <summary>
        /// Returns 8200 when the hash function yields no bytes. Otherwise it returns whatever the
        /// inner signer's Sign returns; OutBuffer, OutSize and Detached pass straight through to
        /// it.
        /// </summary>
        public override int Sign(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, bool Detached = false)
        {
            byte[] DigestValue = null;
            int Result;

            TElMessageSigner Signer;

            byte[] SigningTimeContent;

            // The inner signer does the actual signing, so only its HashAlgorithm, CertStorage and
            // AuthenticatedAttributes are set here. It is freed in the finally block even when an
            // early return or an exception leaves the method.
            Signer = new TElMessageSigner();
            try
            {
                Signer.HashAlgorithm = HashAlgorithm;
                Signer.CertStorage = CertStorage;

                TElHashFunction HF = new TElHashFunction(HashAlgorithm);

                // A null input is hashed as zero bytes, so it still produces a digest rather than
                // throwing here.
                HF.Update(InBuffer, 0, InBuffer != null ? InBuffer.Length : 0);
                byte[] digival = HF.Finish();

                if (digival != null && digival.Length > 0)
                {
                    // Wraps the raw digest as a DER OCTET STRING with a one-byte length. For
                    // example, a 20-byte SHA-1 digest becomes 22 bytes: 04 14 followed by the
                    // digest. The verifier checks for exactly this shape.
                    SBUtils.__Global.SetLength(ref DigestValue, digival.Length + 2);
                    DigestValue[0] = 4;
                    DigestValue[1] = (byte)(digival.Length);
                    SBUtils.__Global.Move(digival, 0, DigestValue, 2, digival.Length);
                }
                else
                {
                    Result = 8200;
                    return Result;
                }

                // The count must be set to 4 before slots 0 to 3 are filled by index below.
                Signer.AuthenticatedAttributes.Count = 4;
                TElPKCS7Attributes Atts = Signer.AuthenticatedAttributes;
                Atts[0] = __Global.OID_CONTENT_TYPE;
                byte[] PKCS7Data = SBConstants.__Global.SB_OID_PKCS7_DATA;
                byte[] buf = new byte[2 + PKCS7Data.Length];
                // Content type value: a DER OBJECT IDENTIFIER (tag 6) holding the PKCS#7 data OID,
                // with a single length byte.
                buf[0] = 6;
                buf[1] = (byte)PKCS7Data.Length;
                SBUtils.__Global.Move(PKCS7Data, 0, buf, 2, PKCS7Data.Length);
                Atts.get_Values(0).Add(buf);

                Atts[1] = __Global.OID_SIGNING_TIME;
                // UTCTime has only a two-digit year, so dates outside 1950 to 2049 use
                // GeneralizedTime (tag 24) and the rest use UTCTime (tag 23). For example,
                // 2060-01-01 takes the first branch.
                if (FSigningTime >= new DateTime(2050, 1, 1) || FSigningTime < new DateTime(1950, 1, 1))
                {
                    SigningTimeContent = SBUtils.__Global.BytesOfString(SBUtils.__Global.DateTimeToGeneralizedTime(FSigningTime));
                    SigningTimeContent = SBASN1Tree.__Global.FormatAttributeValue(24, SigningTimeContent);
                }
                else
                {
                    SigningTimeContent = SBUtils.__Global.BytesOfString(SBUtils.__Global.DateTimeToUTCTime(FSigningTime, false));
                    SigningTimeContent = SBASN1Tree.__Global.FormatAttributeValue(23, SigningTimeContent);
                }
                Atts.get_Values(1).Add(SigningTimeContent);

                Atts[2] = __Global.OID_MESSAGE_DIGEST;
                Atts.get_Values(2).Add(DigestValue);

                // Value is a DER SEQUENCE OF SEQUENCE; each inner SEQUENCE holds an algorithm OID
                // and, for RC2, an INTEGER parameter.
                Atts[3] = __Global.OID_SMIME_CAPABILITIES;
                //SEQUENCE OF SEQUENCE {
                //    algorithm            OBJECT IDENTIFIER,
                //    parameters           ANY DEFINED BY algorithm OPTIONAL }
                TElASN1ConstrainedTag Capabilities = new TElASN1ConstrainedTag();
                Capabilities.TagId = 0x30;

                TElASN1ConstrainedTag MethodTag;
                TElASN1SimpleTag TempTag;

                //DES-EDE3-CBC
                MethodTag = Capabilities.GetField(Capabilities.AddField(true)) as TElASN1ConstrainedTag;
                MethodTag.TagId = 0x30;
                TempTag = MethodTag.GetField(MethodTag.AddField(false)) as TElASN1SimpleTag;
                TempTag.TagId = 6;
                TempTag.Content = __Global.OID_DES_EDE3_CBC;
                MethodTag = Capabilities.GetField(Capabilities.AddField(true)) as TElASN1ConstrainedTag;
                MethodTag.TagId = 0x30;
                TempTag = MethodTag.GetField(MethodTag.AddField(false)) as TElASN1SimpleTag;
                TempTag.TagId = 6;
                TempTag.Content = __Global.OID_RC2_CBC;
                TempTag = MethodTag.GetField(MethodTag.AddField(false)) as TElASN1SimpleTag;
                TempTag.TagId = 2;
                // INTEGER 128 (0x0080): the leading zero byte keeps DER from reading 0x80 as a
                // negative number.
                TempTag.Content = new byte[] { 0x00, 0x80 };
                MethodTag = Capabilities.GetField(Capabilities.AddField(true)) as TElASN1ConstrainedTag;
                MethodTag.TagId = 0x30;
                TempTag = MethodTag.GetField(MethodTag.AddField(false)) as TElASN1SimpleTag;
                TempTag.TagId = 6;
                TempTag.Content = SBConstants.__Global.SB_OID_AES128_CBC;
                MethodTag = Capabilities.GetField(Capabilities.AddField(true)) as TElASN1ConstrainedTag;
                MethodTag.TagId = 0x30;
                TempTag = MethodTag.GetField(MethodTag.AddField(false)) as TElASN1SimpleTag;
                TempTag.TagId = 6;
                TempTag.Content = SBConstants.__Global.SB_OID_AES192_CBC;
                MethodTag = Capabilities.GetField(Capabilities.AddField(true)) as TElASN1ConstrainedTag;
                MethodTag.TagId = 0x30;
                TempTag = MethodTag.GetField(MethodTag.AddField(false)) as TElASN1SimpleTag;
                TempTag.TagId = 6;
                TempTag.Content = SBConstants.__Global.SB_OID_AES256_CBC;

                //RC-2 CBC 64 bit
                MethodTag = Capabilities.GetField(Capabilities.AddField(true)) as TElASN1ConstrainedTag;
                MethodTag.TagId = 0x30;
                TempTag = MethodTag.GetField(MethodTag.AddField(false)) as TElASN1SimpleTag;
                TempTag.TagId = 6;
                TempTag.Content = __Global.OID_RC2_CBC;
                TempTag = MethodTag.GetField(MethodTag.AddField(false)) as TElASN1SimpleTag;
                TempTag.TagId = 2;
                // INTEGER 64 fits in one byte without sign padding, unlike the 128 above.
                TempTag.Content = new byte[] { 0x40 };

                //DES-CBC
                MethodTag = Capabilities.GetField(Capabilities.AddField(true)) as TElASN1ConstrainedTag;
                MethodTag.TagId = 0x30;
                TempTag = MethodTag.GetField(MethodTag.AddField(false)) as TElASN1SimpleTag;
                TempTag.TagId = 6;
                TempTag.Content = __Global.OID_DES_CBC;

                //SHA1+RSA
                MethodTag = Capabilities.GetField(Capabilities.AddField(true)) as TElASN1ConstrainedTag;
                MethodTag.TagId = 0x30;
                TempTag = MethodTag.GetField(MethodTag.AddField(false)) as TElASN1SimpleTag;
                TempTag.TagId = 6;
                TempTag.Content = SBConstants.__Global.SB_OID_SHA1_RSA;

                int OutLen = 0;
                byte[] Count = null;
                // The first call is made with a null buffer only to learn the needed size in
                // OutLen. The buffer is then sized, and the second call writes the encoded
                // capabilities into it.
                Capabilities.SaveToBuffer(ref Count, ref OutLen);
                SBUtils.__Global.SetLength(ref Count, OutLen);
                Capabilities.SaveToBuffer(ref Count, ref OutLen);
                SBUtils.__Global.SetLength(ref Count, OutLen);

                Atts.get_Values(3).Add(Count);

                // The original InBuffer is signed, not the digest; the message-digest attribute
                // computed above must match it for the verifier to accept it.
                Result = Signer.Sign(InBuffer, ref OutBuffer, ref OutSize, Detached);
            }
            finally
            {
                // FreeAndNil takes a ref object, hence the local copy of the signer.
                object SignerObj = Signer;
                SBUtils.__Global.FreeAndNil(ref SignerObj);
            }

            return Result;
        }

        public TElSMIMEMessageSigner(Component AOwner) : base(AOwner)
        {
        }

        public TElSMIMEMessageSigner() : base()
        {
        }

        public DateTime SigningTime
        {
            get
            {
                return FSigningTime;
            }
            set
            {
                FSigningTime = value;
            }
        }
    }

} // namespace SBSMIMESignatures
namespace SBSMIMESignatures
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElSMIMEMessageVerifier : TElMessageVerifier
    {
        /// <summary>
        /// Filled by Verify or VerifyDetached from the signing-time attribute. It stays at
        /// DateTime(0) when that attribute has no value or an unknown time type.
        /// </summary>
        private DateTime FSigningTime;

        /// <summary>
        /// Expects a DER time value: tag byte, one short-form length byte, then ASCII time text.
        /// The first two bytes are dropped and the tag selects the parser: 23 for UTCTime, 24 for
        /// GeneralizedTime. Null, empty or any other tag gives DateTime(0).
        /// </summary>
        private DateTime ProcessTime(byte[] Time)
        {
            if (Time == null || Time.Length == 0)
            {
                return new DateTime(0);
            }
            byte TimeType = Time[0];
            byte[] tempBuf = null;
            SBUtils.__Global.SetLength(ref tempBuf, Time.Length - 2);
            SBUtils.__Global.Move(Time, 2, tempBuf, 0, tempBuf != null ? tempBuf.Length : 0);
            if (TimeType == 23)
            {
                return SBUtils.__Global.UTCTimeToDateTime(SBUtils.__Global.StringOfBytes(tempBuf), false);
            }
            else if (TimeType == 24)
            {
                return SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(tempBuf));
            }

            return new DateTime(0);
        }

        /// <summary>
        /// Returns 8196 and the required size in OutSize when the caller's buffer is too small.
        /// Otherwise it returns any nonzero base result unchanged, 8273 when there are no
        /// attributes or no message-digest value, 8200 when the hash yields nothing, 8272 on a
        /// digest mismatch, and 0 when the digests match.
        /// </summary>
        public override int Verify(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize)
        {
            byte[] TempOut = null;
            int TempOutSize = 0;
            // The first pass has a null buffer and serves only to learn how large the decoded
            // content is.
            base.Verify(InBuffer, ref TempOut, ref TempOutSize);
            // OutSize is read as the capacity of the caller's OutBuffer; on 8196 it is overwritten
            // with the size needed.
            if (TempOutSize > OutSize)
            {
                OutSize = TempOutSize;
                return 8196;
            }
            // The second pass verifies again into a buffer of exactly the reported size, and its
            // result is the one that counts.
            SBUtils.__Global.SetLength(ref TempOut, TempOutSize);
            int Result = base.Verify(InBuffer, ref TempOut, ref TempOutSize);
            if (Result != 0)
            {
                return Result;
            }

            // detecting whether the content is a constructed value and splitting it to several parts if so
            TElASN1ConstrainedTag OctetString = new TElASN1ConstrainedTag();
            // Content that parses as ASN.1 with a constructed first element is treated as a
            // segmented OCTET STRING. Its pieces are joined without their headers; anything else
            // is copied as is.
            if (OctetString.LoadFromBuffer(TempOut))
            {
                if (OctetString.Count > 0 && OctetString.GetField(0).IsConstrained)
                {
                    // in such a case there is a constructed tag inside => splitting
                    int j;
                    byte[] TempTag = new byte[TempOutSize];
                    int SrcPos = 0, DestPos = 0;
                    TempOutSize = OutSize;
                    for (j = 0; j < ((TElASN1ConstrainedTag)OctetString.GetField(0)).Count; j++)
                    {
                        // Each child is written without its tag and length, so only its content
                        // bytes are joined. For example, children with 3 and 5 content bytes give
                        // OutSize 8.
                        TempOutSize = OutSize - DestPos;
                        ((TElASN1ConstrainedTag)OctetString.GetField(0)).GetField(j).WriteHeader = false;
                        ((TElASN1ConstrainedTag)OctetString.GetField(0)).GetField(j).SaveToBuffer(ref TempTag, ref TempOutSize);
                        DestPos += TempOutSize;
                        Array.Copy(TempTag, 0, OutBuffer, SrcPos, TempOutSize);
                        SrcPos += TempOutSize;
                    }
                    OutSize = DestPos;
                }
                else
                {
                    Array.Copy(TempOut, 0, OutBuffer, 0, TempOutSize);
                    OutSize = TempOutSize;
                }
            }
            else
            {
                Array.Copy(TempOut, 0, OutBuffer, 0, TempOutSize);
                OutSize = TempOutSize;
            }

            int j2;
            byte[] idigest = new byte[0];

            // Walks every attribute. When the same OID appears more than once, the later value
            // wins; a message-digest value that is not a byte array becomes null and leads to
            // 8273.
            if (Attributes.Count > 0)
            {
                for (j2 = 0; j2 < Attributes.Count; j2++)
                {
                    if (SBUtils.__Global.CompareContent(Attributes[j2], __Global.OID_MESSAGE_DIGEST))
                        idigest = Attributes.get_Values(j2)[0] as byte[];
                    else if (SBUtils.__Global.CompareContent(Attributes[j2], __Global.OID_SIGNING_TIME))
                    {
                        if (Attributes.get_Values(j2).Count > 0)
                        {
                            FSigningTime = ProcessTime(Attributes.get_Values(j2)[0] as byte[]);
                        }
                        else
                        {
                            FSigningTime = new DateTime(0);
                        }
                    }
                }
            }

            // The digest is taken over OutBuffer as returned to the caller, so for segmented
            // content it covers the joined piece contents.
            if (Attributes.Count == 0 || idigest == null || idigest.Length == 0)
            {
                Result = 8273;
            }
            else
            {
                TElHashFunction HF = new TElHashFunction(HashAlgorithm);
                HF.Update(OutBuffer, 0, OutSize);
                byte[] digival = HF.Finish();

                if (digival != null && digival.Length > 0)
                {
                    Result = 8272;
                    // The stored value must be exactly tag 4, a length byte equal to the fresh
                    // digest's length, and then the same bytes. Any difference leaves 8272.
                    if (idigest.Length == (digival.Length + 2) && idigest[0] == (byte)4 && idigest[1] == digival.Length)
                    {
                        if (SBUtils.__Global.CompareMem(idigest, 2, digival, 0, digival.Length))
                            Result = 0;
                    }
                }
                else
                {
                    Result = 8200;
                }
            }

            return Result;
        }

        /// <summary>
        /// Same digest check as Verify, but it hashes the caller's detached Buffer. A nonzero base
        /// result is returned at once, and with no attributes the base result 0 is returned without
        /// a digest check.
        /// </summary>
        public override int VerifyDetached(byte[] Buffer, byte[] Signature)
        {
            int j;
            byte[] idigest = null;

            int Result = base.VerifyDetached(Buffer, Signature);
            if (Result != 0)
            {
                return Result;
            }

            if (Attributes.Count > 0)
            {
                for (j = 0; j < Attributes.Count; j++)
                {
                    if (SBUtils.__Global.CompareContent(Attributes[j], __Global.OID_MESSAGE_DIGEST))
                        idigest = Attributes.get_Values(j)[0] as byte[];
                    else if (SBUtils.__Global.CompareContent(Attributes[j], __Global.OID_SIGNING_TIME))
                    {
                        if (Attributes.get_Values(j).Count > 0)
                        {
                            FSigningTime = ProcessTime(Attributes.get_Values(j)[0] as byte[]);
                        }
                        else
                        {
                            FSigningTime = new DateTime(0);
                        }

                    }
                }
            }

            if (Attributes.Count > 0)
            {
                TElHashFunction HF = new TElHashFunction(HashAlgorithm);
                HF.Update(Buffer, 0, Buffer != null ? Buffer.Length : 0);
                byte[] digival = HF.Finish();

                if (digival != null && digival.Length > 0)
                {
                    Result = 8272;
                    // Unlike Verify, a missing message-digest attribute here gives 8272 rather
                    // than 8273, because idigest stays null and fails this test.
                    if (idigest != null && idigest.Length == (digival.Length + 2) && idigest[0] == (byte)4 && idigest[1] == digival.Length)
                    {
                        if (SBUtils.__Global.CompareMem(idigest, 2, digival, 0, digival.Length))
                            Result = 0;
                    }
                }
                else
                {
                    Result = 8200;
                }
            }
            return Result;
        }

        public TElSMIMEMessageVerifier(Component AOwner) : base(AOwner)
        {
        }

        public TElSMIMEMessageVerifier() : base()
        {
        }

        /// <summary>
        /// Read-only; it holds the value from the most recent verification call on this instance.
        /// </summary>
        public DateTime SigningTime
        {
            get
            {
                return FSigningTime;
            }
        }
    }
}
