/*
 * Builds time-stamp requests for a hash, either as a bare RFC 3161 TimeStampReq or wrapped in a
 * CMS signature, and decodes the server's reply into a status, failure bits and the token's CMS
 * bytes. Timestamp is left abstract, while the protected helpers CreateRequest, ProcessReply and
 * MatchTSPRequirements cover building, decoding and checking. These helpers share state through
 * TSPInfo: the nonce written into the request is later compared with the nonce parsed from the
 * reply. The same source also holds a message exception type, OCSP status and reason-flag
 * constants with their conversions, and a base class that keeps OCSP requestor and signing
 * settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBRDN;
using SBX509;
using SBX509Ext;
using SBCustomCertStorage;
using SBCMSCommon;
using SBMessages;
using SBPEM;
using SBTSPCommon;
using System.Collections;
using static SBUtils.__Global;
using static SBPEM.__Global;
using static SBASN1Tree.__Global;

namespace SBTSPClient{
/// <summary>
/// Options and RequestFormat are read at request time, so changes made between calls affect the
/// next request.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [ToolboxItem(false)]
  public abstract class TElCustomTSPClient : TElTSPClass
  {
  /// <summary>
  /// Created in the constructor and freed in Dispose; ParseCMS fills it from the reply, and it also
  /// carries the nonce that goes into the request.
  /// </summary>
  protected TElClientTSPInfo FTSPInfo;

  protected int FHashAlgorithm;
  protected bool FIncludeCertificates;
  protected byte[] FReqPolicy;
  /// <summary>
  /// Bit 1 writes the policy OID even when ReqPolicy is empty. Bit 2 ignores a bad token signature
  /// and skips the certificate callback. Bit 4 skips the nonce comparison in MatchTSPRequirements.
  /// </summary>
  protected int FOptions;
  /// <summary>
  /// A value of 1 sends the bare RFC 3161 request; any other value wraps it in a CMS signature.
  /// </summary>
  protected int FRequestFormat;

  protected TElCustomCertStorage FCertStorage;

  protected TSBTSPBeforeSignEvent FOnBeforeSign;
  protected TSBCertificateValidationEvent FOnCertificateValidate;

  public abstract int Timestamp(byte[] HashedData, out int ServerResult, out int FailureInfo, out byte[] ReplyCMS);

  /// <summary>
  /// DoContinue is reset to true before the handler runs, so without a handler ProcessReply keeps
  /// its result even when Validity is not cvOk.
  /// </summary>
  protected virtual void TriggerCertificateValidate(TElX509Certificate Certificate, TElCustomCertStorage AdditionalCertificates, ref TSBCertificateValidity Validity, ref int Reason, ref bool DoContinue)
  {
    DoContinue = true;
    if (FOnCertificateValidate != null)
       FOnCertificateValidate(this, Certificate, AdditionalCertificates, ref Validity, ref Reason, ref DoContinue);
  }

  protected int CreateRequest(byte[] HashedData, ref byte[] Request)
  {
    int result;
    if (FRequestFormat == 1)
      result = CreateRequestRFC3161(HashedData, ref Request);
    else
      result = CreateRequestCMS(HashedData, ref Request);
    return result;
  }

  /// <summary>
  /// The fields go into the SEQUENCE in TimeStampReq order: version, imprint, optional policy,
  /// optional nonce, then the certReq flag. The method always returns 0.
  /// </summary>
  protected int CreateRequestRFC3161(byte[] HashedData, ref byte[] Request)
  {
    byte[] TempBuffer;
    ArrayList buf = new ArrayList();

    buf.Add(SBASN1.__Global.WriteInteger(1, (byte)2));
    buf.Add(MessageImprint(HashedData));
    // Either a non-empty ReqPolicy or bit 1 of Options adds the policy OID.
    if ((ReqPolicy != null && ReqPolicy.Length > 0) || ((Options & 1) == 1))
      buf.Add(SBASN1.__Global.WriteOID(FReqPolicy));

    if (TSPInfo.Nonce != null && TSPInfo.Nonce.Length != 0)
    {
      // The nonce is cut to its first 8 bytes in TSPInfo itself, so the later comparison in
      // MatchTSPRequirements sees the same shortened value.
      if (TSPInfo.FNonce != null && TSPInfo.FNonce.Length > 8)
        SetLength(ref TSPInfo.FNonce, 8);
      // The nonce bytes are written as a raw INTEGER (tag 2) with no sign handling.
      buf.Add(SBASN1.__Global.WritePrimitive(2, FTSPInfo.FNonce));
    }

    // The certReq flag is always written, including when it is false.
    buf.Add(SBASN1.__Global.WriteBoolean(FIncludeCertificates));

    TempBuffer = SBASN1.__Global.WriteSequence(buf);
    Request = TempBuffer;

    return 0;
  }

  /// <summary>
  /// The bare request from CreateRequestRFC3161 is signed with the certificates in FCertStorage,
  /// and the signed bytes are returned as Request along with the signer's result code.
  /// </summary>
  protected int CreateRequestCMS(byte[] HashedData, ref byte[] Request)
  {
    byte[] Req = null;
    TElMessageSigner ElMessageSigner1 = null;
    try
    {
      CreateRequestRFC3161(HashedData, ref Req);
      ElMessageSigner1 = new TElMessageSigner();
      ElMessageSigner1.HashAlgorithm = 28929;
      ElMessageSigner1.CertStorage = FCertStorage;
      ElMessageSigner1.IncludeCertificates = true;
      ElMessageSigner1.UseUndefSize = false;
      // The handler receives the configured signer before signing, so it can change the hash
      // algorithm, the storage or other signer settings.
      if (FOnBeforeSign != null)
        FOnBeforeSign(this, ElMessageSigner1);
      // The first Sign call reports the needed size in Len; the buffer is then sized to it, and
      // the second call writes the data.
      int Len = 0;
      ElMessageSigner1.Sign(Req, ref Request, ref Len, false);
      SetLength(ref Request, Len);
      int Result = ElMessageSigner1.Sign(Req, ref Request, ref Len, false);
      SetLength(ref Request, Len);
      return Result;
    }
    finally
    {
      // The signer is freed even when signing throws.
      object TempObj;
      TempObj = ElMessageSigner1;
      FreeAndNil(ref TempObj);
      ElMessageSigner1 = (TElMessageSigner)TempObj;
    }
  }

  /// <summary>
  /// Builds MessageImprint as SEQUENCE { SEQUENCE { hash OID }, OCTET STRING hash }. The
  /// AlgorithmIdentifier contains only the OID, with no parameters field, and HashedData is written
  /// as given, with no check of its length.
  /// </summary>
  protected byte[] MessageImprint(byte[] HashedData)
  {
    ArrayList buf = new ArrayList();
    buf.Add(SBASN1.__Global.WriteOID(GetOIDByHashAlgorithm(FHashAlgorithm)));
    byte[] AlgId = SBASN1.__Global.WriteSequence(buf);

    buf = new ArrayList();
    buf.Add(AlgId);
    buf.Add(SBASN1.__Global.WriteOctetString(HashedData));

    return SBASN1.__Global.WriteSequence(buf);
  }

  /// <summary>
  /// Unwraps TimeStampResp: the first field of the outer sequence is PKIStatusInfo, which holds the
  /// status integer and, optionally, failure bits; the second field is the token. A reply whose
  /// structure does not match returns the preset code 83973. A reply with no token returns 0 and
  /// carries only the status. Any exception after decoding returns 0 with ServerResult 2 and
  /// FailureInfo 25.
  /// </summary>
  protected int ProcessReply(byte[] Reply, out int ServerResult, out int FailureInfo, out byte[] ReplyCMS)
	  {
	    int i;
	    TElASN1ConstrainedTag Tag = null;
	    TElASN1ConstrainedTag Tag2 = null;
	    TElASN1ConstrainedTag Tag3 = null;
	    TElASN1SimpleTag AuxTag = null;
	    int result;
	    TSBCertificateValidity Validity;
	    int Cnt;
	    int Reason;
	    bool DoContinue;
	    bool Loaded;
	    byte[] ResultBuffer = null;
	
	    // i starts at the input length and the decode calls overwrite it with the decoded length,
	    // which then trims ResultBuffer.
	    i = (Reply != null) ? Reply.Length : 0;

        // Base64 replies, Unicode or single-byte, are decoded first; any other input is parsed as
        // DER as it is.
        if (IsBase64UnicodeSequence(Reply))
        {
            SetLength(ref ResultBuffer, (Reply != null) ? Reply.Length : 0);
			Base64UnicodeDecode(Reply, ref ResultBuffer, ref i);
			SetLength(ref ResultBuffer, i);
		}
		else if (IsBase64Sequence(Reply))
		{
            SetLength(ref ResultBuffer, (Reply != null) ? Reply.Length : 0);
			Base64Decode(Reply, ref ResultBuffer, ref i);
			SetLength(ref ResultBuffer, i);
		}
		else
		  ResultBuffer = Reply;

		ReplyCMS = EmptyArray;
		ServerResult = 0;
		FailureInfo = 0;
		result = 83973;

		try
		{
		  Tag = new TElASN1ConstrainedTag();
		  try
		  {
            try
            {
              // A parse exception counts as a load failure, so bad input ends with the preset
              // result code instead of reaching the outer catch.
              Loaded = Tag.LoadFromBuffer(ResultBuffer);
            }
            catch
            {
              Loaded = false;
            }
            if (!Loaded || Tag.Count == 0)
              return result;
            Tag2 = Tag.GetField(0) as TElASN1ConstrainedTag;
            if (Tag2 == null || Tag2.IsConstrained == false || Tag2.Count < 1)
              return result;
            Tag3 = Tag2.GetField(0) as TElASN1ConstrainedTag;
            if (Tag3 == null || Tag3.IsConstrained == false)
              return result;
            AuxTag = Tag3.GetField(0) as TElASN1SimpleTag;
            if (AuxTag == null || AuxTag.IsConstrained || AuxTag.TagId != SB_ASN1_INTEGER)
              return result;
            ServerResult = ASN1ReadInteger(AuxTag);
            // The second field of PKIStatusInfo can be a constrained text sequence; when it is,
            // the failure-info bit string is looked for in the third field.
            AuxTag = Tag3.GetField(1) as TElASN1SimpleTag;
            if (AuxTag != null && AuxTag.IsConstrained)
                AuxTag = Tag3.GetField(2) as TElASN1SimpleTag;
		    if (AuxTag != null && AuxTag.IsConstrained == false && AuxTag.TagId == SB_ASN1_BITSTRING)
              FailureInfo = ASN1ReadInteger(AuxTag);
		    // The token is the second field of the response; a reply that has only a status, such
		    // as a rejection, skips this block.
		    Tag3 = Tag2.GetField(1) as TElASN1ConstrainedTag;
		    if (Tag3 != null && Tag3.IsConstrained)
            {
              // The same two-pass pattern as signing: the first SaveToBuffer reports the size in
              // Cnt, and the second fills the buffer.
              Cnt = 0;
              SetLength(ref ReplyCMS, Cnt);
              Tag3.SaveToBuffer(ref ReplyCMS, ref Cnt);
              SetLength(ref ReplyCMS, Cnt);
              Tag3.SaveToBuffer(ref ReplyCMS, ref Cnt);
              SetLength(ref ReplyCMS, Cnt);
              // The signature policy is set on TSPInfo before ParseCMS reads it.
              TSPInfo.IgnoreBadSignature = ((Options & 2) == 2);
              result = TSPInfo.ParseCMS(ReplyCMS);
              // The signer certificate is only offered for validation when certificates were
              // requested and the signature is being checked. The result becomes 8204 only when
              // the handler both marks it invalid and clears DoContinue.
              if ((result == 0) && IncludeCertificates && (!TSPInfo.IgnoreBadSignature))
              {
                Validity = TSBCertificateValidity.cvOk;
                Reason = 0;
                DoContinue = true;
                TriggerCertificateValidate(TSPInfo.GetSignerCertificate(), TSPInfo.Certificates, ref Validity, ref Reason, ref DoContinue);
                if ((Validity != TSBCertificateValidity.cvOk) && (!DoContinue))
                  result = 8204;
              }
              return result;
            }
		  }
		  finally
          {
          }
		}
		catch
		{
          ServerResult = 2;
          FailureInfo = 25;
        }
        return 0;
	  }
	
	  /// <summary>
	  /// Checks run in order and the first failure wins. With bit 4 of Options clear, the request
	  /// and response nonces are compared after TrimZeros. Then the stamped imprint is checked
	  /// against HashedData. Finally, a reply that carries certificates when none were asked for is
	  /// rejected. Each failure returns its own nonzero code; 0 means all checks passed.
	  /// </summary>
	  protected int MatchTSPRequirements(byte[] HashedData)
	  {
		  int result = 0;
          //* check that the nonce in the TST matches the requested one (if it should) [check nonce]
          if (((Options & 4) == 0) && (!CompareMem(TrimZeros(TSPInfo.Nonce), TrimZeros(TSPInfo.ResponseNonce))))
            result = 83975;
          //* compare imprints by value [check stamped hash]
          else 
        	  if (!ValidateImprint(FHashAlgorithm, HashedData, TSPInfo.FMessageImprint))
        		  result = 83974;
          else
        	  if ((!IncludeCertificates) && TSPInfo.Certificates.Count > 0)
        		  result = 83976;

          return result;
      }

	  /// <summary>
	  /// Only the reference is stored; the storage is not copied or owned, and Dispose does not
	  /// free it.
	  /// </summary>
	  protected void SetCertStorage(TElCustomCertStorage Value)
	  {
	    FCertStorage = Value;
	  }
	
	  /// <summary>
	  /// Only FTSPInfo is freed here, and only on an explicit dispose; the base class is always
	  /// disposed.
	  /// </summary>
	  protected override void Dispose(bool Disposing)
	  {
	    if (!FDisposed)
	    {
	      try
	      {
	        if (Disposing)
	        {
	          object TempObj;
	          TempObj = FTSPInfo;
	          FreeAndNil(ref TempObj);
	          FTSPInfo = (TElClientTSPInfo)TempObj;
	        }
	      }
	      finally
          {
		    base.Dispose(Disposing);
          }
	    }
	  }
	
	  /// <summary>
	  /// Owner is not passed on. The defaults are RFC 3161 format, certificates requested, and an
	  /// empty policy.
	  /// </summary>
	  public TElCustomTSPClient(TSBComponentBase Owner) : base()
	  {
	    FTSPInfo = new TElClientTSPInfo();
	    FTSPInfo.FOwner = this;
	    IncludeCertificates = true;
	    FHashAlgorithm = 28929;
	    FReqPolicy = EmptyBuffer;
	    FOptions = 0;
	    FRequestFormat = 1;
	  }
	  
	  public TElCustomTSPClient() : this(null)
	  {
	  }
	
	public TElClientTSPInfo TSPInfo
	{
	  get
	  {
	     return FTSPInfo;
	  }
	}

	public int HashAlgorithm
	{
	  get
	  {
	     return FHashAlgorithm;
	  }
	  set
	  {
		  FHashAlgorithm = value;
	  }
	}
	
	public bool IncludeCertificates
	{
	  get
	  {
	     return FIncludeCertificates;
	  }
	  set
	  {
        FIncludeCertificates = value;
	  }
	}
	
	public byte[] ReqPolicy
	{
	  get
	  {
	     return FReqPolicy;
	  }
	  set
	  {
        FReqPolicy = value;
	  }
	}
	
	public int Options
	{
	  get
	  {
	     return FOptions;
	  }
	  set
	  {
          FOptions = value;
	  }
	}
	
	public int RequestFormat
	{
	  get
	  {
	     return FRequestFormat;
	  }
	  set
	  {
         FRequestFormat = value;
	  }
	}
	
	public TElCustomCertStorage CertStorage
	{
	  get
	  {
	    return FCertStorage;
	  }
	  set
	  {
	    SetCertStorage(value);
	  }
	}

	public event TSBCertificateValidationEvent OnCertificateValidate
	{
          add
          {
      	    FOnCertificateValidate += value;
	  }
	  remove
	  {
      	    FOnCertificateValidate -= value;
	  }
	}
	
	public event TSBTSPBeforeSignEvent OnBeforeSign
	{
	  add
	  {
      	    FOnBeforeSign += value;
	  }
	  remove
	  {
      	    FOnBeforeSign -= value;
	  }
	}
  }
}
namespace SBMessages {
  #pragma warning disable 1591
 	/// <summary>
 	/// An exception type that passes its message and code straight to the base error class.
 	/// </summary>
 	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	    class EElMessageError : ESecureBlackboxError
	  {
        public EElMessageError(string Message) : base(Message)
        {
        }

        public EElMessageError(string Message, int Code, [DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake)
        {
        }

        public EElMessageError(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake)
        {
        }
	  }
}
namespace SBOCSPCommon
{
  #pragma warning disable 1591
/// <summary>
/// OCSP status, certificate-status and responder-ID constants, with helpers that convert CRL reason
/// flags and read DER integers.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	  {
	  public const short oseSuccessful = 0;
	  public const short oseMalformedRequest = 1;
	  public const short oseInternalError = 2;
	  public const short oseTryLater = 3;
	  public const short oseUnused1 = 4;
	  public const short oseSigRequired = 5;
	  public const short oseUnauthorized = 6;
	
	  public const short csGood = 0;
	  public const short csRevoked = 1;
	  public const short csUnknown = 2;
	  
	  public const short ritName = 0;
	  public const short ritKeyHash = 1;

		public static readonly TBufferTypeConst SB_OCSP_OID_BASIC_RESPONSE = "";
		public static readonly TBufferTypeConst SB_OCSP_OID_NONCE = "";
		public static readonly TBufferTypeConst SB_OCSP_OID_OCSP_RESPONSE = "";

		#pragma warning disable 1591
public const int ERROR_FACILITY_OCSP = 0x13000;
	#pragma warning disable 1591
	public const int ERROR_OCSP_PROTOCOL_ERROR_FLAG = 0x800;
	
	#pragma warning disable 1591
	/// <summary>
	/// Each error code is facility plus protocol flag plus index; for example, NO_CERTIFICATES is
	/// 0x13000 + 0x800 + 1 = 0x13801.
	/// </summary>
	public const int SB_OCSP_ERROR_NO_CERTIFICATES = ERROR_FACILITY_OCSP + ERROR_OCSP_PROTOCOL_ERROR_FLAG + 1;
	#pragma warning disable 1591
	public const int SB_OCSP_ERROR_NO_ISSUER_CERTIFICATES = ERROR_FACILITY_OCSP + ERROR_OCSP_PROTOCOL_ERROR_FLAG + 2;
	#pragma warning disable 1591
	public const int SB_OCSP_ERROR_WRONG_DATA = ERROR_FACILITY_OCSP + ERROR_OCSP_PROTOCOL_ERROR_FLAG + 3;
	#pragma warning disable 1591
	public const int SB_OCSP_ERROR_NO_EVENT_HANDLER = ERROR_FACILITY_OCSP + ERROR_OCSP_PROTOCOL_ERROR_FLAG + 4;
	#pragma warning disable 1591
    public const int SB_OCSP_ERROR_NO_PARAMETERS = ERROR_FACILITY_OCSP + ERROR_OCSP_PROTOCOL_ERROR_FLAG + 5;
	#pragma warning disable 1591
    public const int SB_OCSP_ERROR_NO_REPLY = ERROR_FACILITY_OCSP + ERROR_OCSP_PROTOCOL_ERROR_FLAG + 6;
	#pragma warning disable 1591
	public const int SB_OCSP_ERROR_WRONG_SIGNATURE = ERROR_FACILITY_OCSP + ERROR_OCSP_PROTOCOL_ERROR_FLAG + 7;
	#pragma warning disable 1591
	public const int SB_OCSP_ERROR_UNSUPPORTED_ALGORITHM = ERROR_FACILITY_OCSP + ERROR_OCSP_PROTOCOL_ERROR_FLAG + 8;
	#pragma warning disable 1591
	public const int SB_OCSP_ERROR_INVALID_RESPONSE = ERROR_FACILITY_OCSP + ERROR_OCSP_PROTOCOL_ERROR_FLAG + 9;
	
	  /// <summary>
	  /// Maps a single-bit reason flag to its index, for example 8 to 3 and 1024 to 10. Values with
	  /// no case, including combined bits, give 0.
	  /// </summary>
	  public static int ReasonFlagToEnum(int Value)
	  {
		int result;
	    switch (Value)
	    {
	      case 1:
		    result = 0;
		    break;
	      case 2:
		    result = 1;
		    break;
	      case 4:
          result = 2;
		    break;
	      case 8:
		    result = 3;
		    break;
	      case 16:
		    result = 4;
		    break;
	      case 32:
		    result = 5;
		    break;
	      case 64:
		    result = 6;
		    break;
	      case 128:
		    result = 0;
		    break;
	      case 256:
          result = 8;
		    break;
	      case 512:
		    result = 9;
		    break;
	      case 1024:
          result = 10;
		    break;
	      default:
            result = 0;
		    break;
        }
	    return result;
	  }
	
      /// <summary>
      /// The reverse of ReasonFlagToEnum, for example 3 to 8. An index with no case, such as 0,
      /// gives 1, so flag 1 and index 0 map onto each other.
      /// </summary>
      public static int EnumToReasonFlag(int Value)
      {
        int result;
 	    switch (Value)
	    {
	      case 1:
		    result = 2;
        	break;
	      case 2:
		    result = 4;
		    break;
	      case 3:
		    result = 8;
		    break;
	      case 4:
		    result = 16;
		    break;
	      case 5:
		    result = 32;
		    break;
	      case 6:
		    result = 64;
		    break;
	      case 8:
		    result = 256;
		    break;
	      case 9:
		    result = 512;
		    break;
	      case 10:
		    result = 1024;
		    break;
	      default:
		    result = 1;
		    break;
	    }
	    return result;
	  }

	  /// <summary>
	  /// Drops one leading zero byte, the DER sign padding, so [00 80] becomes [80]. Only the first
	  /// byte is checked, so [00 00 01] becomes [00 01]. Any other input is returned as a copy.
	  /// </summary>
	  public static byte[] ReadAsnInteger(byte[] IntBuf)
	  {
	    byte[] result = null;
		  if ((IntBuf != null) && (IntBuf.Length > 0) && (IntBuf[0] == 0))
		  {
			SetLength(ref result, ((IntBuf != null) ? IntBuf.Length : 0) - 1);
		    Move(IntBuf, 1, result, 0, (result != null) ? result.Length : 0);
		  }
		  else
		    result = CloneBuffer(IntBuf);
	      return result;
	  }
	}
}
namespace SBOCSPCommon {
/// <summary>
/// Base class for OCSP components that keeps the requestor name, the signing storage and a
/// certificate-needed event.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [ToolboxItem(false)]
  public class TElOCSPClass : TSBControlBase
  {
    protected bool FDisposed;
    protected bool FIncludeCertificates;
    protected TElGeneralName FRequestorName;
    protected TElCustomCertStorage FSigningCertStorage;
    protected TSBOCSPCertificateNeededEvent FOnCertificateNeeded;

    protected void SetSigningCertStorage(TElCustomCertStorage Value)
    {
      FSigningCertStorage = Value;
    }

    /// <summary>
    /// FDisposed is set inside the try block, so a second Dispose call does nothing; the requestor
    /// name is freed only on an explicit dispose.
    /// </summary>
    protected override void Dispose(bool Disposing)
    {
      if (!FDisposed)
      {
        try
        {
          if (Disposing)
          {
            object TempObj;
            TempObj = FRequestorName;
            FreeAndNil(ref TempObj);
            FRequestorName = (TElGeneralName)TempObj;
            GC.SuppressFinalize(this);
          }
          FDisposed = true;
        }
        finally
        {
          base.Dispose(Disposing);
        }
      }
    }

    public TElOCSPClass(TSBComponentBase Owner) : base()
    {
      // The requestor name is created here so that RequestorName is never null before Dispose, and
      // it has no setter.
      FRequestorName = new TElGeneralName();
    }

    public TElOCSPClass() : this(null)
    {
    }

    public TElGeneralName RequestorName
    {
      get
      {
        return FRequestorName;
      }
    }

    public bool IncludeCertificates
    {
      get
      {
        return FIncludeCertificates;
      }
      set
      {
        FIncludeCertificates = value;
      }
    }

    public TElCustomCertStorage SigningCertStorage
    {
      get
      {
        return FSigningCertStorage;
      }
      set
      {
        SetSigningCertStorage(value);
      }
    }

    public event TSBOCSPCertificateNeededEvent OnCertificateNeeded
    {
      add
      {
        // Combine and Remove keep a multicast list, so every subscribed handler is invoked and a
        // null list is handled.
        FOnCertificateNeeded = (TSBOCSPCertificateNeededEvent)Delegate.Combine(FOnCertificateNeeded, value);
      }
      remove
      {
        FOnCertificateNeeded = (TSBOCSPCertificateNeededEvent)Delegate.Remove(FOnCertificateNeeded, value);
      }
    }
  }
}
