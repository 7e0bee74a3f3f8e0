/*
 * Parses a time-stamp token on the client side. ParseCMS can first verify the signed CMS envelope
 * with an owned TElMessageVerifier, then decodes the signed content as a DER structure and fills
 * the inherited serial number, time, accuracy and TSA name, plus the message imprint and response
 * nonce. Certificates and GetSignerCertificate read state the verifier gathered, so they reflect
 * the most recent ParseCMS. IgnoreBadSignature must be set before ParseCMS to let a failed
 * signature check continue into decoding, and LastValidationResult records how the last parse
 * ended.
 */
namespace SBTSPClient {
    using System;
    using System.Runtime.InteropServices;
    using System.ComponentModel;
    using System.Reflection;
    using System.Security.Cryptography;
    using SBUtils;
    using SBASN1Tree;
    using SBTSPCommon;

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [ToolboxItem(false)]
    public class TElClientTSPInfo : SBTSPCommon.TElTSPInfo
    {
        /// <summary>
        /// When set, this is treated as a TElCustomTSPClient, and its IncludeCertificates setting
        /// decides which signature failures ParseCMS tolerates.
        /// </summary>
        protected internal object FOwner;
        /// <summary>
        /// Owned by this object: it is created in the constructor and freed in Dispose.
        /// </summary>
        protected internal object FVerifier;
        protected internal byte[] FMessageImprint;
        protected internal byte[] FResponseNonce;
        protected internal byte[] FCMS;
        protected internal bool FIgnoreBadSignature;
        protected internal int FLastValidationResult;
        protected internal SBCustomCertStorage.TElCustomCertStorage GetCertificates()
        {
            SBCustomCertStorage.TElCustomCertStorage result = null;
            result = (FVerifier as SBMessages.TElMessageVerifier).Certificates;
            return result;
        }
        
        /// <summary>
        /// Frees the owned verifier and TSA name only on explicit disposal, and always passes on to
        /// the base class, even if freeing throws.
        /// </summary>
        protected internal override void Dispose(bool Disposing)
        {
            if (FDisposed) return;
            try
            {
                if (Disposing)
                {
                    object tmp1 = FVerifier; SBUtils.__Global.FreeAndNil(ref tmp1); FVerifier = tmp1 as SBMessages.TElMessageVerifier;
                    object tmp2 = FTSAName; SBUtils.__Global.FreeAndNil(ref tmp2); FTSAName = tmp2 as SBX509Ext.TElGeneralName;
                }
            }
            finally
            {
                base.Dispose(Disposing);
            }
        }

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        new public class MetaClass : SBTSPCommon.TElTSPInfo.MetaClass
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
            
            internal static readonly MetaClass instance = new MetaClass();
            
            override public object @new()
            {
                return new TElClientTSPInfo();
            }
            
            public override System.Type ActualType
            {
            	get
            	{
            		return typeof(TElClientTSPInfo);
            	}
            	
            }
        }
        
        public TElClientTSPInfo() : base()
        {
            FVerifier = new SBMessages.TElMessageVerifier((Component)null);
            FIgnoreBadSignature = false;
            FLastValidationResult = 0;
        }

        public int ParseCMS(byte[] CMSData)
        {
            int Result;
            // Runs the full path, with signature verification enabled.
            Result = ParseCMS(CMSData, false);
            return Result;
        }
        
        public int ParseCMS(byte[] CMSData, bool NoOuterInfo)
        {
            int Result;
            byte[] Buf = null;
            Result = -1;
            int Size;
            SBASN1Tree.TElASN1ConstrainedTag Tag = default(SBASN1Tree.TElASN1ConstrainedTag);
            SBASN1Tree.TElASN1ConstrainedTag Tag1 = default(SBASN1Tree.TElASN1ConstrainedTag);
            SBASN1Tree.TElASN1ConstrainedTag Tag2 = default(SBASN1Tree.TElASN1ConstrainedTag);
            SBASN1Tree.TElASN1SimpleTag SimpleTag = default(SBASN1Tree.TElASN1SimpleTag);
            int i;
            int L;
            // The raw input is kept before any checking, so CMS returns it even when parsing
            // fails.
            FCMS = SBUtils.__Global.CloneBuffer(CMSData);
            FLastValidationResult = 0;
            if (!NoOuterInfo)
            {
                Size = 0;
                SBUtils.__Global.SetLength(ref Buf, 0);
                // Called first with an empty buffer to learn the content size. When it returns
                // 0x2004, Buf is resized to Size and Verify runs again to extract the signed
                // content. Any other first result is recorded and returned.
                Result = (FVerifier as SBMessages.TElMessageVerifier).Verify(CMSData, ref Buf, ref Size);
                if (Result == 0x2004)
                {
                    SBUtils.__Global.SetLength(ref Buf, Size);
                    Result = (FVerifier as SBMessages.TElMessageVerifier).Verify(CMSData, ref Buf, ref Size);
                    FLastValidationResult = Result;
                    if (!FIgnoreBadSignature)
                    {
                        if (Result != 0) {
                            // A failed check returns the verifier's code, except for one case:
                            // code 0x2002 when there is no owner or the owner does not include
                            // certificates. That case continues to decoding.
                            if (!(((FOwner != null)?!(FOwner as TElCustomTSPClient).IncludeCertificates:true) && (Result == 0x2002))) return Result;
                        }
                    }
                    // Trims Buf to the content length reported by the second Verify.
                    SBUtils.__Global.SetLength(ref Buf, Size);
                }
                else
                {
                    FLastValidationResult = Result;
                    return Result;
                }
            }
            else
            {
                // With NoOuterInfo, the input is taken as already-extracted content and no
                // signature check is done.
                Buf = CMSData;
            }
            Result = -1;
            // Set before decoding, so any structural failure below returns -1 and leaves 0x14001
            // in LastValidationResult. A thrown exception is caught and gives the same result.
            FLastValidationResult = 0x14001;
            try
            {
                Tag1 = new SBASN1Tree.TElASN1ConstrainedTag();
                if (!Tag1.LoadFromBuffer(Buf)) return Result;
                if (Tag1.Count == 0) return Result;
                // The content must be a SEQUENCE of at least five fields: INTEGER 1, an OBJECT
                // IDENTIFIER, a SEQUENCE, an INTEGER and a GeneralizedTime, in that order.
                if (!Tag1.GetField(0).CheckType(0x30, true)) return Result;
                Tag2 = Tag1.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
                if (Tag2.Count < 5) return Result;
                if (!Tag2.GetField(0).CheckType(0x02, false)) return Result;
                SimpleTag = Tag2.GetField(0) as SBASN1Tree.TElASN1SimpleTag;
                if (SBASN1Tree.__Global.ASN1ReadInteger(SimpleTag) != 1) return Result;
                if (!Tag2.GetField(1).CheckType(0x06, false)) return Result;
                if (!Tag2.GetField(2).CheckType(0x30, true)) return Result;
                Tag = Tag2.GetField(2) as SBASN1Tree.TElASN1ConstrainedTag;
                // The imprint SEQUENCE is re-encoded whole. The first SaveToBuffer, with Size 0,
                // reports the needed length; the buffer is sized to it, and the second call writes
                // the bytes.
                Size = 0;
                SBUtils.__Global.SetLength(ref FMessageImprint, Size);
                Tag.SaveToBuffer(ref FMessageImprint, ref Size);
                SBUtils.__Global.SetLength(ref FMessageImprint, Size);
                Tag.SaveToBuffer(ref FMessageImprint, ref Size);
                SBUtils.__Global.SetLength(ref FMessageImprint, Size);
                if (!Tag2.GetField(3).CheckType(0x02, false)) return Result;
                SimpleTag = Tag2.GetField(3) as SBASN1Tree.TElASN1SimpleTag;
                // The serial number is kept as the raw content bytes of the integer.
                FSerialNumber = SimpleTag.Content;
                if (!Tag2.GetField(4).CheckType(0x18, false)) return Result;
                SimpleTag = Tag2.GetField(4) as SBASN1Tree.TElASN1SimpleTag;
                FTime = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(SimpleTag.Content));
                // The remaining fields are optional and accepted only in this order, with i moving
                // past each one found. The nonce and accuracy fields are reset here, so absent
                // fields keep these defaults.
                i = 5;
                FResponseNonce = SBUtils.__Global.EmptyBuffer;
                FAccuracySet = false;
                FAccuracySec = 0;
                FAccuracyMilli = 0;
                FAccuracyMicro = 0;
                // Accuracy is a SEQUENCE of optional seconds INTEGER, milliseconds [0] and
                // microseconds [1], checked in that order. For example, a SEQUENCE holding only
                // [1] 500 leaves seconds and milliseconds at 0 and sets microseconds to 500.
                if ((i < Tag2.Count) && Tag2.GetField(i).CheckType(0x30, true))
                {
                    Tag = Tag2.GetField(i) as SBASN1Tree.TElASN1ConstrainedTag;
                    FAccuracySet = true;
                    L = 0;
                    if ((L < Tag.Count) && Tag.GetField(L).CheckType(0x02, false))
                    {
                        SimpleTag = Tag.GetField(L) as SBASN1Tree.TElASN1SimpleTag;
                        FAccuracySec = SBASN1Tree.__Global.ASN1ReadInteger(SimpleTag);
                        L++;
                    }
                    if ((L < Tag.Count) && Tag.GetField(L).CheckType(128, false)) {
                        SimpleTag = Tag.GetField(L) as SBASN1Tree.TElASN1SimpleTag;
                        FAccuracyMilli = SBASN1Tree.__Global.ASN1ReadInteger(SimpleTag);
                        L++;
                    }
                    if ((L < Tag.Count) && Tag.GetField(L).CheckType(129, false))
                    {
                        SimpleTag = Tag.GetField(L) as SBASN1Tree.TElASN1SimpleTag;
                        FAccuracyMicro = SBASN1Tree.__Global.ASN1ReadInteger(SimpleTag);
                    }
                    i++;
                }
                // A BOOLEAN in this position is skipped without storing its value.
                if ((i < Tag2.Count) && Tag2.GetField(i).CheckType(0x01, false))
                {
                    i++;
                }
                if ((i < Tag2.Count) && Tag2.GetField(i).CheckType(0x02, false))
                {
                    SimpleTag = Tag2.GetField(i) as SBASN1Tree.TElASN1SimpleTag;
                    FResponseNonce = SimpleTag.Content;
                    i++;
                }
                // A constructed [0] field holds the TSA name. Its first child is loaded into a new
                // TElGeneralName, after freeing any name kept from an earlier parse.
                if ((i < Tag2.Count) && Tag2.GetField(i).CheckType(0xA0, true))
                {
                    Tag = Tag2.GetField(i) as SBASN1Tree.TElASN1ConstrainedTag;
                    if (FTSAName != null) {
                        object tmp1 = FTSAName; SBUtils.__Global.FreeAndNil(ref tmp1); FTSAName = tmp1 as SBX509Ext.TElGeneralName;
                    }
                    FTSAName = new SBX509Ext.TElGeneralName();
                    FTSAName.LoadFromTag(Tag.GetField(0));
                    FTSANameSet = true;
                }
            }
            catch
            {
                return Result;
            }
            // Reached after a successful decode, even if a signature failure was tolerated, so
            // LastValidationResult ends at 0 in that case too.
            Result = 0;
            FLastValidationResult = 0;
            return Result;
        }
        
        /// <summary>
        /// Looks up the first signer's certificate in the verifier's store, matching by subject key
        /// identifier or else by issuer name and serial number. Returns null when the store or the
        /// signer list is empty, or when nothing matches.
        /// </summary>
        public SBX509.TElX509Certificate GetSignerCertificate()
        {
            SBX509.TElX509Certificate Result = null;
            SBMessages.TElMessageVerifier Verifier;
            SBPKCS7.TElPKCS7Issuer Issuer;
            SBCustomCertStorage.TElCertificateLookup Lookup;
            int IDX;
            Verifier = FVerifier as SBMessages.TElMessageVerifier;
            if ((Verifier.Certificates.Count == 0) || (Verifier.CertIDCount == 0)) {
                return Result;
            }
            Issuer = Verifier[0];
            Lookup = new SBCustomCertStorage.TElCertificateLookup();
            Lookup.Criteria = 0;
            Lookup.Options = 0;
            if (Issuer.IssuerType == SBPKCS7.TSBPKCS7IssuerType.itSubjectKeyIdentifier) {
                Lookup.SubjectKeyIdentifier = Issuer.SubjectKeyIdentifier;
                Lookup.Criteria = 128;
            } else {
                Lookup.IssuerRDN.Assign(Issuer.Issuer);
                Lookup.SerialNumber = Issuer.SerialNumber;
                Lookup.Criteria = 1025;
            }
            IDX = Verifier.Certificates.FindFirst(Lookup);
            if (IDX != -1) {
                Result = Verifier.Certificates[IDX];
            }
            return Result;
        }
        
        public override SBTSPCommon.TElTSPInfo.MetaClass GetMetaClass() {
        	return MetaClass.instance;
        }
        
        public override byte[] Nonce
        {
        	get
        	{
        		 return FNonce; 
        	}
        	
        	set
        	{
        		 FNonce = value; 
        	}
        	
        }
        
        public SBCustomCertStorage.TElCustomCertStorage Certificates
        {
        	get
        	{
        		return GetCertificates();
        	}
        	
        }
        
        /// <summary>
        /// Holds the full DER encoding of the imprint SEQUENCE, not just the hash bytes.
        /// </summary>
        public byte[] MessageImprint
        {
        	get
        	{
        		return FMessageImprint;
        	}
        	
        }
        
        public byte[] ResponseNonce
        {
        	get
        	{
        		return FResponseNonce;
        	}
        	
        }
        
        public byte[] CMS
        {
        	get
        	{
        		return FCMS;
        	}
        	
        }
        
        public bool IgnoreBadSignature
        {
        	get
        	{
        		return FIgnoreBadSignature;
        	}
        	
        	set
        	{
        		FIgnoreBadSignature = value;
        	}
        	
        }
        
        /// <summary>
        /// Holds 0 after a successful ParseCMS. Otherwise it holds the verifier's result code, or
        /// 0x14001 after a decoding failure.
        /// </summary>
        public int LastValidationResult
        {
        	get
        	{
        		return FLastValidationResult;
        	}
        	
        }
    }
} // namespace SBTSPClient
