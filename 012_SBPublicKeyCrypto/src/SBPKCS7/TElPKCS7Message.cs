/*
 * Parses and builds PKCS#7 messages held as an ASN.1 tag tree. LoadFromBuffer or LoadFromStream
 * decodes into FMessage, and ProcessMessage reads the outer ContentInfo. It picks the content type
 * from its OID, or from the preset ContentType when there is no outer wrapper, and hands the inner
 * element to one Process method, which fills the matching sub-object such as SignedData or
 * EnvelopedData. Process methods return 0 or one of the E_ codes and stop at the first failure,
 * keeping whatever they filled so far. Saving runs the other way: SaveMessage clears FMessage,
 * rebuilds it from ContentType and the sub-objects through the Save methods, and SaveToBuffer or
 * SaveToStream serializes the tree. Encodings are copied into byte arrays with two calls: one to
 * learn the size, one to write.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.ComponentModel;
using System.Text;
using SBUtils;
using SBASN1Tree;
using SBPKCS7Utils;
using SBX509;
using SBCustomCertStorage;
using SBCRL;
using SBCRLStorage;

namespace SBPKCS7
{
	/// <summary>
	/// Owns the tag tree and one sub-object per content type. A load only touches the sub-object
	/// for the type it finds, so the others keep whatever they held before. Dispose frees all of
	/// them.
	/// </summary>
	public class TElPKCS7Message : IDisposable
	{
		/// <summary>
		/// After a load, its first field is the outer ContentInfo, or the bare content when
		/// NoOuterContentInfo is set. SaveMessage instead turns this tag itself into the
		/// ContentInfo SEQUENCE.
		/// </summary>
		private TElASN1ConstrainedTag FMessage;
		/// <summary>
		/// Set by ProcessMessage on load and read by SaveMessage to pick the structure to write.
		/// With NoOuterContentInfo it must be set before loading, because it is then the only
		/// source of the type.
		/// </summary>
		private TSBPKCS7ContentType FContentType;
		/// <summary>
		/// For ctData this holds the OCTET STRING contents. For ctUnknown it holds the whole
		/// encoded inner element, header included.
		/// </summary>
		private byte[] FData;
		/// <summary>
		/// Read only by SaveSignedData, to choose between a primitive [0] and an OCTET STRING
		/// inside a constructed [0].
		/// </summary>
		private bool FUseImplicitContent;
		/// <summary>
		/// Selects indefinite-length encoding on save. ProcessSignedData overwrites it with the
		/// length form of the loaded SignedData.
		/// </summary>
		private bool FUseUndefSize;
		private TElPKCS7EnvelopedData FEnvelopedData;
		private TElPKCS7SignedData FSignedData;
		private TElPKCS7DigestedData FDigestedData;
		private TElPKCS7EncryptedData FEncryptedData;
		private TElPKCS7SignedAndEnvelopedData FSignedAndEnvelopedData;
		private TElPKCS7AuthenticatedData FAuthenticatedData;
		/// <summary>
		/// Affects loading only: the first decoded element is then taken as the content itself.
		/// </summary>
		private bool FNoOuterContentInfo;
		private bool FAllowUnknownContentTypes;
		/// <summary>
		/// OID bytes kept for ctUnknown so SaveMessage can write them back.
		/// </summary>
		private byte[] FCustomContentType;
		private bool FDisposed;

		/// <summary>
		/// Identifier bytes compared with TagId. 36 is a constructed OCTET STRING, 128 a primitive
		/// context tag [0], and 160 to 163 the constructed context tags [0] to [3].
		/// </summary>
		const byte SB_ASN1_INTEGER = 2;
		const byte SB_ASN1_OCTETSTRING = 4;
		const byte SB_ASN1_OBJECT = 6;
		const byte SB_ASN1_CONSTRUCTED_OCTETSTRING = 36;
		const byte SB_ASN1_SEQUENCE = 48;
		const byte SB_ASN1_SET = 49;
		const byte SB_ASN1_A0_PRIMITIVE = 128;
		const byte SB_ASN1_CONSTRAINED_TAG_0 = 160;
		const byte SB_ASN1_CONSTRAINED_TAG_1 = 161;
		const byte SB_ASN1_CONSTRAINED_TAG_2 = 162;
		const byte SB_ASN1_CONSTRAINED_TAG_3 = 163;
		
		/// <summary>
		/// Creates every sub-object up front, so the typed properties return objects rather than
		/// null until Dispose. Enveloped, signed and encrypted data get this message as their
		/// owner. The defaults are indefinite lengths on save, unknown content types accepted, and
		/// explicit [0] content in signed data.
		/// </summary>
		public TElPKCS7Message()
		{
		    this.FMessage = new TElASN1ConstrainedTag();
		    this.FEnvelopedData = new TElPKCS7EnvelopedData();
		    this.FEnvelopedData.FOwner = this;
		    this.FSignedData = new TElPKCS7SignedData();
		    this.FSignedData.FOwner = this;
		    this.FDigestedData = new TElPKCS7DigestedData();
		    this.FEncryptedData = new TElPKCS7EncryptedData();
		    this.FEncryptedData.FOwner = this;
		    this.FSignedAndEnvelopedData = new TElPKCS7SignedAndEnvelopedData();
		    this.FAuthenticatedData = new TElPKCS7AuthenticatedData();
		    this.FUseImplicitContent = false;
		    this.FUseUndefSize = true;
		    this.FNoOuterContentInfo = false;
		    this.FAllowUnknownContentTypes = true;
		    // Empty rather than null, so length tests on it see zero until an unknown type is
		    // loaded or a value is set.
		    this.FCustomContentType = SBUtils.__Global.EmptyBuffer;
		    this.FDisposed = false;
		}
		
		/// <summary>
		/// Frees the tree and all six sub-objects with FreeAndNil. That call takes an object
		/// reference, hence the round trip through TempObj for each field. FDisposed makes a second
		/// call do nothing.
		/// </summary>
		public virtual void  Dispose()
		{
			if(!FDisposed)
			{
				object TempObj;
				TempObj = FMessage;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				FMessage = TempObj as TElASN1ConstrainedTag;
				TempObj = FEnvelopedData;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				FEnvelopedData = TempObj as TElPKCS7EnvelopedData;
				TempObj = FSignedData;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				FSignedData = TempObj as TElPKCS7SignedData;
				TempObj = FDigestedData;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				FDigestedData = TempObj as TElPKCS7DigestedData;
				TempObj = FEncryptedData;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				FEncryptedData = TempObj as TElPKCS7EncryptedData;
				TempObj = FSignedAndEnvelopedData;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				FSignedAndEnvelopedData = TempObj as TElPKCS7SignedAndEnvelopedData;
				TempObj = FAuthenticatedData;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				FAuthenticatedData = TempObj as TElPKCS7AuthenticatedData;
				FDisposed = true;
			}
		}

    	/// <summary>
    	/// Result codes of the Process methods, where 0 means success. Each check returns the code
    	/// of the structure it was reading, so the code shows which layer was malformed.
    	/// </summary>
    	const int E_GENERIC_DECODE_ERROR = 7681;
    	const int E_INVALID_OUTER_CONTENT_INFO = 7682;
    	const int E_INVALID_CONTENT_INFO_STRUCTURE = 7683;
    	const int E_UNKNOWN_CONTENT_TYPE = 7684;
    	const int E_INVALID_DATA_CONTENT_INFO = 7685;
    	const int E_INVALID_ENVELOPED_DATA_STRUCTURE = 7686;
    	const int E_INVALID_ENVELOPED_DATA_VERSION = 7687;
    	const int E_INVALID_ENCRYPTED_CONTENT_INFO_STRUCTURE = 7688;
    	const int E_INVALID_RECIPIENT_INFOS_STRUCTURE = 7689;
    	const int E_INVALID_RECIPIENT_INFO_STRUCTURE = 7690;
    	const int E_INVALID_RECIPIENT_INFO_VESION = 7691;
    	const int E_INVALID_ENCRYPTED_KEY = 7692;
    	const int E_INVALID_SIGNED_DATA_STRUCTURE = 7695;
    	const int E_INVALID_SIGNED_DATA_VERSION = 7696;
    	const int E_INVALID_SIGNER_INFOS_STRUCTURE = 7697;
    	const int E_INVALID_CERTIFICATE = 7700;
    	const int E_INVALID_DIGESTED_DATA_STRUCTURE = 7702;
    	const int E_INVALID_DIGESTED_DATA_VERSION = 7703;
    	const int E_INVALID_ENCRYPTED_DATA_STRUCTURE = 7704;
    	const int E_INVALID_ENCRYPTED_DATA_VERSION = 7705;
    	const int E_INVALID_SIGNED_ENVELOPED_DATA_STRUCTURE = 7706;
    	const int E_INVALID_SIGNED_ENVELOPED_DATA_VERSION = 7707;
    	const int E_INVALID_AUTH_DATA_STRUCTURE = 7708;
    	const int E_INVALID_AUTH_DATA_VERSION = 7709;
    	
    	/// <summary>
    	/// Dispatches the loaded tree to one content parser. With an outer ContentInfo, field 0
    	/// must be a SEQUENCE whose first child is an OBJECT IDENTIFIER. An optional second child
    	/// must be a constructed, non-empty wrapper, and its first element is the content. A
    	/// ContentInfo holding only the OID yields null content: ProcessData and ProcessUnknownData
    	/// turn that into empty Data, and the other parsers reject it.
    	/// </summary>
    	protected internal int ProcessMessage()
    	{
    		int Result = 0;
			// An empty tree has no element to treat as a ContentInfo.
			if (FMessage.Count < 1)
			{
				Result = E_INVALID_OUTER_CONTENT_INFO;
				return Result;
			}

			TElASN1CustomTag Tag;
			if (!FNoOuterContentInfo)
			{
				Tag = FMessage.GetField(0);
				if (!Tag.CheckType(SB_ASN1_SEQUENCE, true))
				{
					Result = E_INVALID_CONTENT_INFO_STRUCTURE;
					return Result;
				}
				if (((TElASN1ConstrainedTag)Tag).Count < 1)
				{
					Result = E_INVALID_CONTENT_INFO_STRUCTURE;
					return Result;
				}
			}
			else
			{
				// Without an outer wrapper the first element is not checked here; the chosen
				// parser checks its shape.
				Tag = FMessage.GetField(0);
			}

			TElASN1CustomTag ContentTypeTag;
			byte[] ContentType;
			// With no OID available, ContentTypeTag stays null and each test below falls back to
			// the preset FContentType.
			if (FNoOuterContentInfo)
			{
			    ContentTypeTag = null;
			}
			else if (((TElASN1ConstrainedTag)Tag).GetField(0).CheckType(SB_ASN1_OBJECT, false))
			{
			    ContentTypeTag = ((TElASN1ConstrainedTag)Tag).GetField(0);
			}
			else
			{
			    Result = E_INVALID_CONTENT_INFO_STRUCTURE;
			    return Result;
			}
			
			if (ContentTypeTag != null)
			{
				// The OID is compared by its raw content bytes, without its tag and length.
				ContentType = ((TElASN1SimpleTag)ContentTypeTag).Content;
			}
			else
			{
				ContentType = SBUtils.__Global.EmptyBuffer;
			}

			TElASN1CustomTag Cont;
			if (!FNoOuterContentInfo)
			{
				// The content field is optional. When present, its wrapper must be constructed and
				// hold at least one element, and only that first element is passed on.
				if (((TElASN1ConstrainedTag)Tag).Count >= 2)
				{
					Cont = ((TElASN1ConstrainedTag)Tag).GetField(1);
					if (!Cont.IsConstrained)
					{
						Result = E_INVALID_CONTENT_INFO_STRUCTURE;
						return Result;
					}
					if (((TElASN1ConstrainedTag)Cont).Count < 1)
					{
						Result = E_INVALID_CONTENT_INFO_STRUCTURE;
						return Result;
					}
					Cont = ((TElASN1ConstrainedTag)Cont).GetField(0);
				}
				else
				{
					Cont = null;
				}
			}
			else
			{
				Cont = FMessage.GetField(0);
			}
			
			// Each test matches either the OID from the message or, when there is none, the preset
			// type. The first match sets FContentType and calls its parser. Example: with
			// NoOuterContentInfo and ContentType preset to ctDigestedData, every OID test fails on
			// the null tag, and the fifth test selects ProcessDigestData.
			if (!(((ContentTypeTag != null) && SBUtils.__Global.CompareContent(ContentType, __Global.SB_OID_PKCS7_DATA)) || (ContentTypeTag == null && FContentType == TSBPKCS7ContentType.ctData)))
			{
				if (!(((ContentTypeTag != null) && SBUtils.__Global.CompareContent(ContentType, __Global.SB_OID_PKCS7_SIGNED_DATA)) || (ContentTypeTag == null && FContentType == TSBPKCS7ContentType.ctSignedData)))
				{
					if (!(((ContentTypeTag != null) && SBUtils.__Global.CompareContent(ContentType, __Global.SB_OID_PKCS7_ENVELOPED_DATA)) || (ContentTypeTag == null && FContentType == TSBPKCS7ContentType.ctEnvelopedData)))
					{
						if (!(((ContentTypeTag != null) && SBUtils.__Global.CompareContent(ContentType, __Global.SB_OID_PKCS7_SIGNED_AND_ENVELOPED_DATA)) || (ContentTypeTag == null && FContentType == TSBPKCS7ContentType.ctSignedAndEnvelopedData)))
						{
							if (!(((ContentTypeTag != null) && SBUtils.__Global.CompareContent(ContentType, __Global.SB_OID_PKCS7_DIGESTED_DATA)) || (ContentTypeTag == null && FContentType == TSBPKCS7ContentType.ctDigestedData)))
							{
								if (!(((ContentTypeTag != null) && SBUtils.__Global.CompareContent(ContentType, __Global.SB_OID_PKCS7_ENCRYPTED_DATA)) || (ContentTypeTag == null && FContentType == TSBPKCS7ContentType.ctEncryptedData)))
								{
									if (!(((ContentTypeTag != null) && SBUtils.__Global.CompareContent(ContentType, __Global.SB_OID_PKCS7_AUTHENTICATED_DATA)) || (ContentTypeTag == null && FContentType == TSBPKCS7ContentType.ctAuthenticatedData)))
									{
										// When allowed, an unrecognized OID is kept rather than
										// rejected: the type becomes ctUnknown, the OID bytes are
										// stored for SaveMessage, and the raw content goes to
										// Data. Without an outer ContentInfo, CustomContentType
										// keeps its previous value.
										if (FAllowUnknownContentTypes)
										{
											FContentType = TSBPKCS7ContentType.ctUnknown;
											if (ContentTypeTag != null)
											{
												FCustomContentType = ContentType;
											}

											Result = ProcessUnknownData(Cont);
										}
										else
										{
											Result = E_UNKNOWN_CONTENT_TYPE;
										}
									}
									else
									{
							            FContentType = TSBPKCS7ContentType.ctAuthenticatedData;
							            Result = ProcessAuthenticatedData(Cont);
							        }
								}
								else
								{
							        FContentType = TSBPKCS7ContentType.ctEncryptedData;
							        Result = ProcessEncryptedData(Cont);
							    }
							}
							else
							{
						        FContentType = TSBPKCS7ContentType.ctDigestedData;
						        Result = ProcessDigestData(Cont);
						    }
						}
						else
						{
					        FContentType = TSBPKCS7ContentType.ctSignedAndEnvelopedData;
					        Result = ProcessSignedEnvelopedData(Cont);
					    }
					}
					else
					{
				        FContentType = TSBPKCS7ContentType.ctEnvelopedData;
				        Result = ProcessEnvelopedData(Cont);
				    }
				}
				else
				{
			        FContentType = TSBPKCS7ContentType.ctSignedData;
			        Result = ProcessSignedData(Cont);
			    }
			}
			else
			{
		        FContentType = TSBPKCS7ContentType.ctData;
		        Result = ProcessData(Cont);
		    }
			
			return Result;
    	}
    	
    	/// <summary>
    	/// Stores the payload of a Data content, and returns 0 with empty Data when there is no
    	/// content. The check reads TagNum, and the constructed branch follows it, so both
    	/// primitive and constructed OCTET STRINGs are accepted. The constructed form is flattened
    	/// into one buffer.
    	/// </summary>
    	protected internal virtual int ProcessData(TElASN1CustomTag Tag)
    	{
    		int Result, o;
			if (Tag == null)
			{
				SBUtils.__Global.SetLength(ref FData, 0);
			    Result = 0;
			    return Result;
			}

			if (Tag.TagNum != SB_ASN1_OCTETSTRING)
			{
				Result = E_INVALID_DATA_CONTENT_INFO;
				return Result;
			}

			if (Tag.IsConstrained)
			{
				// o goes in as the buffer size and comes back as the needed length. The call with
				// zero reports the size, SetLength grows FData, and the second call writes.
				// Example: for a 300-byte payload, o is 300 after the first call and FData ends
				// 300 bytes long.
				o = 0;
				((TElASN1ConstrainedTag)Tag).SaveContentToBuffer(ref FData, ref o);
				SBUtils.__Global.SetLength(ref FData, o);
				((TElASN1ConstrainedTag)Tag).SaveContentToBuffer(ref FData, ref o);
				SBUtils.__Global.SetLength(ref FData, o);
			}
			else
			{
			    // The primitive case takes the tag's content array as Data directly.
			    FData = ((TElASN1SimpleTag)Tag).Content;
			}

    		return 0;
    	}
    	
    	/// <summary>
    	/// Unlike ProcessData, keeps the whole encoding of the inner element, header included, so
    	/// SaveMessage can emit it unchanged with WriteHeader off. Both branches use the same
    	/// size-then-write pass, and null content gives empty Data.
    	/// </summary>
    	protected internal virtual int ProcessUnknownData(TElASN1CustomTag Tag)
    	{
    		if (Tag == null)
			{
			    SBUtils.__Global.SetLength(ref FData, 0);
			    int resultRef0;
			    return (resultRef0 = 0);
			}

			if (Tag.IsConstrained)
			{
				int o = 0;
				((TElASN1ConstrainedTag)Tag).SaveToBuffer(ref FData, ref o);
				SBUtils.__Global.SetLength(ref FData, o);
				((TElASN1ConstrainedTag)Tag).SaveToBuffer(ref FData, ref o);
				SBUtils.__Global.SetLength(ref FData, o);
			}
			else
			{
			    int o = 0;
			    Tag.SaveToBuffer(ref FData, ref o);
			    SBUtils.__Global.SetLength(ref FData, o);
			    Tag.SaveToBuffer(ref FData, ref o);
			    SBUtils.__Global.SetLength(ref FData, o);
			}

			return 0;
    	}
    	
    	/// <summary>
    	/// Parses SignedData: version INTEGER, digest-algorithm SET, encapsulated ContentInfo
    	/// SEQUENCE, optional [0] certificates, optional [1] CRLs and the SignerInfos SET. At least
    	/// four fields are required. The return value is that of ProcessSignerInfos, so 0 means
    	/// every signer parsed.
    	/// </summary>
    	protected internal virtual int ProcessSignedData(TElASN1CustomTag Tag)
    	{
			byte[] ContentType = null, EncodedContentPrefix, 
				EncodedContentPostfix;

			// Cleared before any check, so a failed or certificate-free parse never leaves
			// encodings from an earlier message.
			FSignedData.FEncodedCertificates = SBUtils.__Global.EmptyBuffer;
			FSignedData.FEncodedCRLs = SBUtils.__Global.EmptyBuffer;

			if (Tag == null)
			{
				return E_INVALID_SIGNED_DATA_STRUCTURE;
			}

			if (!(Tag.IsConstrained 
                && (Tag.TagId == SB_ASN1_SEQUENCE)))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_SIGNED_DATA_STRUCTURE);
            }


			if (((TElASN1ConstrainedTag)Tag).Count < 4)
			{
            	int resultRef0;
                return (resultRef0 = E_INVALID_SIGNED_DATA_STRUCTURE);
            }
            
            if (((TElASN1ConstrainedTag)Tag).GetField(0).IsConstrained
                || (((TElASN1ConstrainedTag)Tag).GetField(0).TagId != SB_ASN1_INTEGER))
            {
            	int resultRef0;
                return (resultRef0 = E_INVALID_SIGNED_DATA_STRUCTURE);
            }

			// The parsed length form becomes the message-wide setting, so re-saving a loaded
			// message uses the same definite or indefinite form wherever FUseUndefSize is read.
			FUseUndefSize = Tag.UndefSize;

			TElASN1SimpleTag VersionTag = ((TElASN1ConstrainedTag)Tag).GetField(0) as TElASN1SimpleTag;
			byte[] version = VersionTag.Content;
			
			// Only the last content byte is read as the version, and it must be 1 to 3. Example:
			// content 03 gives version 3; content 00 03 also gives 3; 04 is rejected.
			if ((version == null || version.Length < 1) || 
				((version[((version != null) ? version.Length : 0) - 1] < 1) || (version[((version != null) ? version.Length : 0) - 1] > 3)))
			{
			    int resultRef0;
                return (resultRef0 = E_INVALID_SIGNED_DATA_VERSION);
            }

			FSignedData.FVersion = version[((version != null) ? version.Length : 0) - 1];

			// Field 1 (digest algorithms) must be a constructed SET; its entries are not read
			// here.
			if (!(((TElASN1ConstrainedTag)Tag).GetField(1).IsConstrained
                && (((TElASN1ConstrainedTag)Tag).GetField(1).TagId == SB_ASN1_SET)))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_SIGNED_DATA_STRUCTURE);
            }
			
			// Field 2 must be the encapsulated ContentInfo SEQUENCE.
			if (!(((TElASN1ConstrainedTag)Tag).GetField(2).IsConstrained
                && (((TElASN1ConstrainedTag)Tag).GetField(2).TagId == SB_ASN1_SEQUENCE)))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_SIGNED_DATA_STRUCTURE);
            }

			// Content parts from a previous load are dropped before ProcessContentInfo fills them
			// and reports the inner content type.
			SignedData.ClearContentParts();

            if (!__Global.ProcessContentInfo(((TElASN1ConstrainedTag)Tag).GetField(2) as TElASN1ConstrainedTag, SignedData, ref ContentType))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_SIGNED_DATA_STRUCTURE);
            }

			SignedData.ContentType = ContentType;

			// Records the bytes that surround the content octets inside the encapsulated
			// ContentInfo, so the full encoding can be laid out around the content again.
			GetEncodedContentOffsets(((TElASN1ConstrainedTag)Tag).GetField(2) as TElASN1ConstrainedTag, out EncodedContentPrefix, out EncodedContentPostfix);
			FSignedData.FEnvelopedContentPrefix = EncodedContentPrefix;
			FSignedData.FEnvelopedContentPostfix = EncodedContentPostfix;

			int i;
			// Optional fields are told apart by tag, and the Count checks make sure a field
			// follows before it is read. [0] at field 3 means certificates; field 4 is then either
			// [1] CRLs or the signer SET. Example: version, algorithms, content, [0], [1] and SET
			// make six fields, and the signer SET is field 5.
			if (((TElASN1ConstrainedTag)Tag).GetField(3).IsConstrained 
				&& (((TElASN1ConstrainedTag)Tag).GetField(3).TagId == SB_ASN1_CONSTRAINED_TAG_0) 
				&& (((TElASN1ConstrainedTag)Tag).Count > 4))
			{
				try
				{
					// Any exception while loading certificates or saving their encoding becomes a
					// structure error. The saved copy includes the [0] header.
					this.ProcessCertificates(((TElASN1ConstrainedTag)Tag).GetField(3) as TElASN1ConstrainedTag, FSignedData.FCertStorage);
					
					int o = 0; 
					((TElASN1ConstrainedTag)Tag).GetField(3).SaveToBuffer(ref FSignedData.FEncodedCertificates, ref o);
					SBUtils.__Global.SetLength(ref FSignedData.FEncodedCertificates, o);
					((TElASN1ConstrainedTag)Tag).GetField(3).SaveToBuffer(ref FSignedData.FEncodedCertificates, ref o);
					SBUtils.__Global.SetLength(ref FSignedData.FEncodedCertificates, o);
				}
				catch
				{
                    int resultRef0;
                    return (resultRef0 = E_INVALID_SIGNED_DATA_STRUCTURE);
				}
				
				// CRLs follow the certificates only when a sixth field exists for the signer SET
				// after them.
				if (((TElASN1ConstrainedTag)Tag).GetField(4).IsConstrained 
					&& (((TElASN1ConstrainedTag)Tag).GetField(4).TagId == SB_ASN1_CONSTRAINED_TAG_1)
					&& ((TElASN1ConstrainedTag)Tag).Count > 5)
				{
					try
					{
						// Loads the CRLs and keeps their [1] encoding, using the same
						// size-then-write pass as the certificates.
						this.ProcessCRLs(((TElASN1ConstrainedTag)Tag).GetField(4) as TElASN1ConstrainedTag, FSignedData.FCRLStorage);
						
						int o = 0; 
						((TElASN1ConstrainedTag)Tag).GetField(4).SaveToBuffer(ref FSignedData.FEncodedCRLs, ref o);
						SBUtils.__Global.SetLength(ref FSignedData.FEncodedCRLs, o);
						((TElASN1ConstrainedTag)Tag).GetField(4).SaveToBuffer(ref FSignedData.FEncodedCRLs, ref o);
						SBUtils.__Global.SetLength(ref FSignedData.FEncodedCRLs, o);
					}
					catch
					{
                        int resultRef0;
                        return (resultRef0 = E_INVALID_SIGNED_DATA_STRUCTURE);
					}

					if (((TElASN1ConstrainedTag)Tag).GetField(5).IsConstrained
						&& (((TElASN1ConstrainedTag)Tag).GetField(5).TagId == SB_ASN1_SET))
					{
						i = ProcessSignerInfos(((TElASN1ConstrainedTag)Tag).GetField(5), SignedData.FSignerList);
					}
					else
					{
					    int resultRef0;
                        return (resultRef0 = E_INVALID_SIGNED_DATA_STRUCTURE);
					}
				}
				else
				{
					// Certificates without CRLs: field 4 must be the signer SET.
					if (((TElASN1ConstrainedTag)Tag).GetField(4).IsConstrained
						&& (((TElASN1ConstrainedTag)Tag).GetField(4).TagId == SB_ASN1_SET))
					{
						i = ProcessSignerInfos(((TElASN1ConstrainedTag)Tag).GetField(4), SignedData.FSignerList);
					}
					else
					{
					    int resultRef0;
                        return (resultRef0 = E_INVALID_SIGNED_DATA_STRUCTURE);
					}
				}
			}
			else
			{
				// With no certificates, a [1] at field 3 is stepped over and the signers are read
				// from field 4. This path does not load the CRLs.
				if (((TElASN1ConstrainedTag)Tag).GetField(3).IsConstrained 
					&& (((TElASN1ConstrainedTag)Tag).GetField(3).TagId == SB_ASN1_CONSTRAINED_TAG_1)
					&& (((TElASN1ConstrainedTag)Tag).Count > 4))
				{
					if (((TElASN1ConstrainedTag)Tag).GetField(4).IsConstrained
						&& (((TElASN1ConstrainedTag)Tag).GetField(4).TagId == SB_ASN1_SET))
					{
						i = ProcessSignerInfos(((TElASN1ConstrainedTag)Tag).GetField(4), SignedData.FSignerList);
					}
					else
					{
					    int resultRef0;
                        return (resultRef0 = E_INVALID_SIGNED_DATA_STRUCTURE);
					}
				}
				else
				{
					// Neither optional field is present, so the signer SET is field 3.
					if (((TElASN1ConstrainedTag)Tag).GetField(3).IsConstrained
						&& (((TElASN1ConstrainedTag)Tag).GetField(3).TagId == SB_ASN1_SET))
					{
						i = ProcessSignerInfos(((TElASN1ConstrainedTag)Tag).GetField(3), SignedData.FSignerList);
					}
					else
					{
					    int resultRef0;
                        return (resultRef0 = E_INVALID_SIGNED_DATA_STRUCTURE);
					}
				}
			}
			
            return i;
    	}

    	/// <summary>
    	/// Parses EnvelopedData: version, optional [0] originator info, recipient SET, encrypted
    	/// ContentInfo SEQUENCE and optional [1] unprotected attributes. j walks the fields past
    	/// the optional one, and at least three fields are required. Returns 0 when the attributes
    	/// are absent, otherwise the result of ProcessAttributes.
    	/// </summary>
    	protected internal virtual int ProcessEnvelopedData(TElASN1CustomTag Tag)
    	{
			int i;
			if (Tag == null || !(Tag.IsConstrained
                && (Tag.TagId == SB_ASN1_SEQUENCE)))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_ENVELOPED_DATA_STRUCTURE);
            }
            
			if (((TElASN1ConstrainedTag)Tag).Count < 3)
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_ENVELOPED_DATA_STRUCTURE);
            }

            if (((TElASN1ConstrainedTag)Tag).GetField(0).IsConstrained
                || (((TElASN1ConstrainedTag)Tag).GetField(0).TagId != SB_ASN1_INTEGER))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_ENVELOPED_DATA_STRUCTURE);
            }

			TElASN1SimpleTag VersionTag = ((TElASN1ConstrainedTag)Tag).GetField(0) as TElASN1SimpleTag;
			byte[] version = VersionTag.Content;
			// The version is taken from the last content byte and must be 0 or 2.
			if ((version == null || version.Length < 1) ||
				((version[((version != null) ? version.Length : 0) - 1] != 0) 
				&& (version[((version != null) ? version.Length : 0) - 1] != 2)))
			{
			    int resultRef0;
                return (resultRef0 = E_INVALID_ENVELOPED_DATA_VERSION);
			}

			int j;
			int numKeyInfos;
			TElASN1ConstrainedTag CertsSetTag;
			j = 1;
			// Inside originator info, [0] children load certificates and [1] children load CRLs;
			// any other child is ignored. j then moves on by one, so the recipient SET is read
			// from field 2.
			if (((TElASN1ConstrainedTag)Tag).GetField(j).CheckType(SB_ASN1_CONSTRAINED_TAG_0, true))
			{
				CertsSetTag = ((TElASN1ConstrainedTag)Tag).GetField(j) as TElASN1ConstrainedTag;
				numKeyInfos = CertsSetTag.Count-1;
				for (i = 0; i <= (int)numKeyInfos; i++)
				{
					if (CertsSetTag.GetField(i).CheckType(SB_ASN1_CONSTRAINED_TAG_0, true))
					{
						ProcessCertificates(CertsSetTag.GetField(i) as TElASN1ConstrainedTag, FEnvelopedData.FOriginatorCertificates);
					}
					else if (CertsSetTag.GetField(i).CheckType(SB_ASN1_CONSTRAINED_TAG_1, true))
					{
						ProcessCRLs(CertsSetTag.GetField(i) as TElASN1ConstrainedTag, FEnvelopedData.FOriginatorCRLs);
					}
				}

				j++;
			}

            // Recipient errors are returned unchanged.
            i = this.ProcessRecipientInfos(((TElASN1ConstrainedTag)Tag).GetField(j) as TElASN1ConstrainedTag, FEnvelopedData.FRecipientList);
            if (i != 0)
            {
                int resultRef0;
                return (resultRef0 = i);
            }

			j++;

            // The encrypted ContentInfo must follow the recipients, and j is checked against Count
            // because the optional field can use up the minimum of three. Example: version,
            // originator info and recipients give j = 3 with Count 3, which is rejected.
            if ((j >= ((TElASN1ConstrainedTag)Tag).Count) || !((TElASN1ConstrainedTag)Tag).GetField(j).IsConstrained
                || (((TElASN1ConstrainedTag)Tag).GetField(j).TagId != SB_ASN1_SEQUENCE))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_ENVELOPED_DATA_STRUCTURE);
            }

			// Fills the enveloped data's EncryptedContent; a non-zero result ends the parse.
			i = this.ProcessEncryptedContentInfo(((TElASN1ConstrainedTag)Tag).GetField(j) as TElASN1ConstrainedTag, FEnvelopedData.EncryptedContent);
			if (i != 0)
			{
				return i;
			}
            j++;
            // Nothing follows the encrypted ContentInfo. i is 0 at this point, so this returns
            // success.
            if (j >= ((TElASN1ConstrainedTag)Tag).Count)
            {
                int resultRef0;
                return (resultRef0 = i);
            }

            // Anything after the encrypted content must be the constructed [1]
            // unprotected-attributes field.
            if (!((TElASN1ConstrainedTag)Tag).GetField(j).CheckType(SB_ASN1_CONSTRAINED_TAG_1, true))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_ENVELOPED_DATA_STRUCTURE);
            }

            return __Global.ProcessAttributes(((TElASN1ConstrainedTag)Tag).GetField(j), FEnvelopedData.FUnprotectedAttributes);
    	}
    	
    	/// <summary>
    	/// Parses SignedAndEnvelopedData: version 1, recipient SET, a digest-algorithm field that
    	/// is not examined, encrypted ContentInfo, then optional [0] certificates, optional [1]
    	/// CRLs and the signer SET. At least five fields are required. CRLs are never loaded here;
    	/// a [1] field is only stepped over.
    	/// </summary>
    	protected internal virtual int ProcessSignedEnvelopedData(TElASN1CustomTag Tag)
    	{
    		int i;
    		if (Tag == null || !(Tag.IsConstrained
                && (Tag.TagId == SB_ASN1_SEQUENCE)))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_SIGNED_ENVELOPED_DATA_STRUCTURE);
            }
            
            if (((TElASN1ConstrainedTag)Tag).Count < 5)
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_SIGNED_ENVELOPED_DATA_STRUCTURE);
            }
            
            if (((TElASN1ConstrainedTag)Tag).GetField(0).IsConstrained
                || (((TElASN1ConstrainedTag)Tag).GetField(0).TagId != SB_ASN1_INTEGER))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_SIGNED_ENVELOPED_DATA_STRUCTURE);
            }

            // The version content is compared whole with a one-byte buffer holding 1, unlike the
            // last-byte test used for SignedData.
            if (!SBUtils.__Global.CompareContent(((TElASN1SimpleTag)((TElASN1ConstrainedTag)Tag).GetField(0)).Content, (TBufferTypeConst)'\u0001'))
			{
			    int resultRef0;
                return (resultRef0 = E_INVALID_SIGNED_ENVELOPED_DATA_VERSION);
            }
            
            if (!(((TElASN1ConstrainedTag)Tag).GetField(1).IsConstrained
                && (((TElASN1ConstrainedTag)Tag).GetField(1).TagId == SB_ASN1_SET)))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_SIGNED_ENVELOPED_DATA_STRUCTURE);
            }

            // Field 1 fills the recipient list; any error from it is returned as is.
            i = this.ProcessRecipientInfos(((TElASN1ConstrainedTag)Tag).GetField(1), FSignedAndEnvelopedData.FRecipientList);
            if (i != 0)
            {
                int resultRef0;
                return (resultRef0 = i);
            }
            
            // Field 3 is read as the encrypted ContentInfo, and ProcessEncryptedContentInfo checks
            // that it is a SEQUENCE.
            if (!((TElASN1ConstrainedTag)Tag).GetField(3).IsConstrained)
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_SIGNED_ENVELOPED_DATA_STRUCTURE);
            }

            i = this.ProcessEncryptedContentInfo(((TElASN1ConstrainedTag)Tag).GetField(3) as TElASN1ConstrainedTag, FSignedAndEnvelopedData.FEncryptedContent);
            if (i != 0)
            {
                int resultRef0;
                return (resultRef0 = i);
            }

			// Field 4 must be constructed whichever optional layout follows.
			if (!((TElASN1ConstrainedTag)Tag).GetField(4).IsConstrained)
			{
                int resultRef0;
                return (resultRef0 = E_INVALID_SIGNED_ENVELOPED_DATA_STRUCTURE);
			}
			
			// Field 4 decides the layout. [0] with more fields after it means certificates; field
			// 5 is then either [1] CRLs, with the signers at field 6, or the signer SET itself.
			if ((((TElASN1ConstrainedTag)Tag).GetField(4).TagId == SB_ASN1_CONSTRAINED_TAG_0)
				&& (((TElASN1ConstrainedTag)Tag).Count > 5))
			{
				// processing certificates tag
            	ProcessCertificates(((TElASN1ConstrainedTag)Tag).GetField(4) as TElASN1ConstrainedTag, FSignedAndEnvelopedData.FCertStorage);
            	// CRLs present
				if ((((TElASN1ConstrainedTag)Tag).GetField(5).TagId == SB_ASN1_CONSTRAINED_TAG_1)
					&& (((TElASN1ConstrainedTag)Tag).Count > 6))
				{
					i = this.ProcessSignerInfos(((TElASN1ConstrainedTag)Tag).GetField(6), FSignedAndEnvelopedData.FSignerList);
				}
				else
				{
					if (((TElASN1ConstrainedTag)Tag).GetField(5).TagId == SB_ASN1_SET)
					{
						i = this.ProcessSignerInfos(((TElASN1ConstrainedTag)Tag).GetField(5), FSignedAndEnvelopedData.FSignerList);
					}
					else
					{
					    int resultRef0;
                        return (resultRef0 = E_INVALID_SIGNED_ENVELOPED_DATA_STRUCTURE);
					}
				}
			}
			else
			{
				// CRLs is present
				if ((((TElASN1ConstrainedTag)Tag).GetField(4).TagId == SB_ASN1_CONSTRAINED_TAG_1)
					&& (((TElASN1ConstrainedTag)Tag).Count > 5))
				{
					// With CRLs but no certificates, the field after them must be a constructed
					// signer SET.
					if (!((TElASN1ConstrainedTag)Tag).GetField(5).IsConstrained
						|| (((TElASN1ConstrainedTag)Tag).GetField(5).TagId != SB_ASN1_SET))
					{
                        int resultRef0;
                        return (resultRef0 = E_INVALID_SIGNED_ENVELOPED_DATA_STRUCTURE);
					}
							
					i = this.ProcessSignerInfos(((TElASN1ConstrainedTag)Tag).GetField(5), FSignedAndEnvelopedData.FSignerList);
				}
				else
				{
					// Neither optional field is present, so field 4 must be the signer SET. Only
					// its tag id is compared here, and ProcessSignerInfos checks that it is
					// constructed.
					if (((TElASN1ConstrainedTag)Tag).GetField(4).TagId == SB_ASN1_SET)
					{
						i = this.ProcessSignerInfos(((TElASN1ConstrainedTag)Tag).GetField(4), FSignedAndEnvelopedData.FSignerList);
					}
					else
					{
						int resultRef0;
                        return (resultRef0 = E_INVALID_SIGNED_ENVELOPED_DATA_STRUCTURE);
					}
				}
    		}

			return i;
    	}
    	
    	/// <summary>
    	/// Parses DigestedData: exactly four fields, namely version 0, the digest
    	/// AlgorithmIdentifier, the encapsulated ContentInfo and the digest. The inner content
    	/// bytes reach DigestedData through a two-pass ProcessContentInfo call.
    	/// </summary>
    	protected internal virtual int ProcessDigestData(TElASN1CustomTag Tag)
    	{
    		int ResidBufSize;
			byte[] contentType = null, residBuf;
			if (Tag == null || !(Tag.IsConstrained
                && (Tag.TagId == SB_ASN1_SEQUENCE)))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_DIGESTED_DATA_STRUCTURE);
            }
            
            if (((TElASN1ConstrainedTag)Tag).Count != 4)
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_DIGESTED_DATA_STRUCTURE);
            }
            
			// Field 0 must be a primitive INTEGER before its content is compared.
			if (((TElASN1ConstrainedTag)Tag).GetField(0).TagId != SB_ASN1_INTEGER
				|| ((TElASN1ConstrainedTag)Tag).GetField(0).IsConstrained)
			{
                int resultRef0;
                return (resultRef0 = E_INVALID_DIGESTED_DATA_STRUCTURE);
			}

			// The version content must compare equal to a one-byte buffer holding 0.
			if (!SBUtils.__Global.CompareContent(((TElASN1SimpleTag)((TElASN1ConstrainedTag)Tag).GetField(0)).Content, (TBufferTypeConst)'\0'))
			{
                int resultRef0;
                return (resultRef0 = E_INVALID_DIGESTED_DATA_VERSION);
            }

			// Stores the digest algorithm OID and its parameters in DigestedData.
			__Global.ProcessAlgorithmIdentifier(((TElASN1ConstrainedTag)Tag).GetField(1), ref FDigestedData.FDigestAlgorithm, ref FDigestedData.FDigestAlgorithmParams, false);
			if (!((TElASN1ConstrainedTag)Tag).GetField(2).IsConstrained)
			{
                int resultRef0;
                return (resultRef0 = E_INVALID_DIGESTED_DATA_STRUCTURE);
			}

			// ResidBufSize starts at zero, so the first ProcessContentInfo reports the length. The
			// buffer is then sized and the second call fills it. Example: 20 content bytes leave
			// ResidBufSize at 20 after the first call, and residBuf ends 20 bytes long.
			ResidBufSize = 0;
			residBuf = null;
			SBUtils.__Global.SetLength(ref residBuf, ResidBufSize);
			__Global.ProcessContentInfo(((TElASN1ConstrainedTag)Tag).GetField(2) as TElASN1ConstrainedTag, ref residBuf, ref ResidBufSize, ref contentType);
			SBUtils.__Global.SetLength(ref residBuf, ResidBufSize);
			__Global.ProcessContentInfo(((TElASN1ConstrainedTag)Tag).GetField(2) as TElASN1ConstrainedTag, ref residBuf, ref ResidBufSize, ref contentType);

			FDigestedData.FContent = residBuf;

			// The final digest must be a primitive OCTET STRING; its value is stored as the
			// digest.
			if (((TElASN1ConstrainedTag)Tag).GetField(3).IsConstrained || 
				(((TElASN1ConstrainedTag)Tag).GetField(3).TagId != SB_ASN1_OCTETSTRING))
			{
                int resultRef0;
                return (resultRef0 = E_INVALID_DIGESTED_DATA_STRUCTURE);
			}

			FDigestedData.FDigest = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)Tag).GetField(3)).Content;

			return 0;
    	}
    	
    	/// <summary>
    	/// Parses EncryptedData: exactly two fields, a version INTEGER equal to 0 and a constructed
    	/// encrypted ContentInfo. The ContentInfo fills EncryptedData's content, and its result is
    	/// returned.
    	/// </summary>
    	protected internal virtual int ProcessEncryptedData(TElASN1CustomTag Tag)
    	{
    		if (Tag == null || !(Tag.IsConstrained
                && (Tag.TagId == SB_ASN1_SEQUENCE)))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_ENCRYPTED_DATA_STRUCTURE);
            }
            
            if (((TElASN1ConstrainedTag)Tag).Count != 2)
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_ENCRYPTED_DATA_STRUCTURE);
            }

			if (((TElASN1ConstrainedTag)Tag).GetField(0).IsConstrained
                || (((TElASN1ConstrainedTag)Tag).GetField(0).TagId != SB_ASN1_INTEGER))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_ENCRYPTED_DATA_STRUCTURE);
            }
                
            // As in DigestedData, the version must compare equal to a one-byte buffer holding 0.
            if (!SBUtils.__Global.CompareContent(((TElASN1SimpleTag)((TElASN1ConstrainedTag)Tag).GetField(0)).Content, (TBufferTypeConst)'\0'))
			{
                int resultRef0;
                return (resultRef0 = E_INVALID_ENCRYPTED_DATA_VERSION);
            }
                
			if (!((TElASN1ConstrainedTag)Tag).GetField(1).IsConstrained)
			{
                int resultRef0;
                return (resultRef0 = E_INVALID_ENCRYPTED_DATA_STRUCTURE);
			}
			
			return this.ProcessEncryptedContentInfo(((TElASN1ConstrainedTag)Tag).GetField(1) as TElASN1ConstrainedTag, FEncryptedData.FEncryptedContent);
    	}
    	
    	/// <summary>
    	/// Parses AuthenticatedData with a running index i over: version 0, optional [0] originator
    	/// info, recipient SET, MAC AlgorithmIdentifier, optional [1] digest AlgorithmIdentifier,
    	/// encapsulated ContentInfo, optional [2] authenticated attributes, the MAC OCTET STRING
    	/// and optional [3] unauthenticated attributes. Every step checks i against Count before
    	/// reading.
    	/// </summary>
    	protected internal virtual int ProcessAuthenticatedData(TElASN1CustomTag Tag)
    	{
    		if (Tag == null || !(Tag.IsConstrained
                && (Tag.TagId == SB_ASN1_SEQUENCE)))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_ENCRYPTED_DATA_STRUCTURE);
            }
            
            int i = 0;
			if (i >= ((TElASN1ConstrainedTag)Tag).Count
                || ((TElASN1ConstrainedTag)Tag).GetField(i).IsConstrained
                || (((TElASN1ConstrainedTag)Tag).GetField(i).TagId != SB_ASN1_INTEGER))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_AUTH_DATA_STRUCTURE);
            }

			TElASN1SimpleTag VersionTag = ((TElASN1ConstrainedTag)Tag).GetField(i) as TElASN1SimpleTag;
			byte[] version = VersionTag.Content;
			if (!SBUtils.__Global.CompareContent(version, (TBufferTypeConst)'\0'))
			{
				int resultRef0;
                return (resultRef0 = E_INVALID_AUTH_DATA_VERSION);
			}
			
			i++;
            if (i >= ((TElASN1ConstrainedTag)Tag).Count)
            {
            	int resultRef0;
                return (resultRef0 = E_INVALID_AUTH_DATA_STRUCTURE);
            }
            
			// Originator info is not parsed, only stepped over.
			if (((TElASN1ConstrainedTag)Tag).GetField(i).TagId == SB_ASN1_CONSTRAINED_TAG_0)
			{
				i++;
			}

			if (i >= ((TElASN1ConstrainedTag)Tag).Count)
            {
            	int resultRef0;
                return (resultRef0 = E_INVALID_AUTH_DATA_STRUCTURE);
            }
            
            // resultRef1 carries the last sub-result, and any non-zero value is returned at once.
            int resultRef1;
			if ((resultRef1 = ProcessRecipientInfos(((TElASN1ConstrainedTag)Tag).GetField(i), FAuthenticatedData.FRecipientList)) != 0)
			{
			    return resultRef1;
			}
			
			i++;
            if (i >= ((TElASN1ConstrainedTag)Tag).Count)
            {
            	int resultRef0;
                return (resultRef0 = E_INVALID_AUTH_DATA_STRUCTURE);
            }
            
			// The MAC algorithm is required right after the recipients.
			if ((resultRef1 = __Global.ProcessAlgorithmIdentifier(((TElASN1ConstrainedTag)Tag).GetField(i), ref FAuthenticatedData.FMacAlgorithm, ref FAuthenticatedData.FMacAlgorithmParams, false)) != 0)
			{
			    return resultRef1;
			}
			
			i++;
            if (i >= ((TElASN1ConstrainedTag)Tag).Count)
            {
            	int resultRef0;
                return (resultRef0 = E_INVALID_AUTH_DATA_STRUCTURE);
            }

			// A [1] field here holds the digest algorithm, and only this call passes true as the
			// last argument.
			if (((TElASN1ConstrainedTag)Tag).GetField(i).TagId == SB_ASN1_CONSTRAINED_TAG_1)
			{
				if ((resultRef1 = __Global.ProcessAlgorithmIdentifier(((TElASN1ConstrainedTag)Tag).GetField(i), ref FAuthenticatedData.FDigestAlgorithm, ref FAuthenticatedData.FDigestAlgorithmParams, true)) != 0)
				{
				    return resultRef1;
				}
				
				i++;
			}

			// The encapsulated ContentInfo must be present and constructed.
			if ((i >= ((TElASN1ConstrainedTag)Tag).Count)
				|| !((TElASN1ConstrainedTag)Tag).GetField(i).IsConstrained)
			{
				int resultRef0;
                return (resultRef0 = E_INVALID_AUTH_DATA_STRUCTURE);
			}	
			
			// Earlier content parts are cleared, then ProcessContentInfo fills the parts and
			// FContentType directly.
			FAuthenticatedData.ClearContentParts();
			if (!__Global.ProcessContentInfo(((TElASN1ConstrainedTag)Tag).GetField(i) as TElASN1ConstrainedTag, FAuthenticatedData, ref FAuthenticatedData.FContentType))
			{
			    int resultRef0;
                return (resultRef0 = E_INVALID_AUTH_DATA_STRUCTURE);
			}
			
			i++;
            if (i >= ((TElASN1ConstrainedTag)Tag).Count)
            {
            	int resultRef0;
                return (resultRef0 = E_INVALID_AUTH_DATA_STRUCTURE);
            }
            
			// Authenticated attributes are taken only from a constructed [2].
			if ((((TElASN1ConstrainedTag)Tag).GetField(i).TagId == SB_ASN1_CONSTRAINED_TAG_2)
				&& (((TElASN1ConstrainedTag)Tag).GetField(i).IsConstrained))
			{
				if ((resultRef1 = __Global.ProcessAttributes(((TElASN1ConstrainedTag)Tag).GetField(i), FAuthenticatedData.FAuthenticatedAttributes)) != 0)
				{
				    return resultRef1;
				}

				i++;
			}

			// The MAC must be a primitive OCTET STRING at the current index, and its bytes become
			// the MAC.
			if ((i >= ((TElASN1ConstrainedTag)Tag).Count
				|| ((TElASN1ConstrainedTag)Tag).GetField(i).TagId != SB_ASN1_OCTETSTRING)
				|| ((TElASN1ConstrainedTag)Tag).GetField(i).IsConstrained)
			{
                int resultRef0;
                return (resultRef0 = E_INVALID_AUTH_DATA_STRUCTURE);
			}

			FAuthenticatedData.FMac = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)Tag).GetField(i)).Content;

			// Anything left after the MAC must be [3] unauthenticated attributes.
			i++;
			if (i < ((TElASN1ConstrainedTag)Tag).Count)
            {
                if (!((TElASN1ConstrainedTag)Tag).GetField(i).IsConstrained
                    || (((TElASN1ConstrainedTag)Tag).GetField(i).TagId != SB_ASN1_CONSTRAINED_TAG_3))
                {
                    int resultRef0;
                    return (resultRef0 = E_INVALID_AUTH_DATA_STRUCTURE);
                }

                resultRef1 = __Global.ProcessAttributes(((TElASN1ConstrainedTag)Tag).GetField(i), FAuthenticatedData.FUnauthenticatedAttributes);
            }

			// When no [3] field follows, resultRef1 still holds 0 from the last successful step.
			// Example: version, recipients, MAC algorithm, content and MAC use indices 0 to 4, i
			// ends at 5 equal to Count, and 0 is returned.
			return resultRef1;
    	}

		/// <summary>
		/// Rebuilds RecipientList from a SET. The list is cleared, and each child gets a new
		/// recipient that is added before parsing. After an error the list therefore holds entries
		/// up to and including the failing one. An empty SET gives an empty list and 0.
		/// </summary>
		protected internal int ProcessRecipientInfos(TElASN1CustomTag Tag, ArrayList RecipientList)
        {
			if (!Tag.IsConstrained
                || (Tag.TagId != SB_ASN1_SET))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_RECIPIENT_INFOS_STRUCTURE);
            }

			RecipientList.Clear();
			int recipMax = ((TElASN1ConstrainedTag)Tag).Count - 1;
			
			TElPKCS7Recipient Recipient;
			int i;
			for (i = 0; i <= (int)recipMax; i++)
			{
				Recipient = new TElPKCS7Recipient();
				RecipientList.Add(Recipient);
			    int resultRef0;
			    if ((resultRef0 = ProcessRecipientInfo(((TElASN1ConstrainedTag)Tag).GetField(i), Recipient)) != 0)
			    {
			        return resultRef0;
			    }
			}

			return 0;
        }
        
        /// <summary>
        /// Reads a RecipientInfo: at least four fields, a version INTEGER whose last byte is 0,
        /// issuer and serial number, the key-encryption AlgorithmIdentifier and the encrypted key
        /// as a primitive OCTET STRING.
        /// </summary>
        protected internal virtual int ProcessRecipientInfo(TElASN1CustomTag Tag, TElPKCS7Recipient Recipient)
        {
        	if (!Tag.IsConstrained
                || (Tag.TagId != SB_ASN1_SEQUENCE))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_RECIPIENT_INFO_STRUCTURE);
            }

            if (((TElASN1ConstrainedTag)Tag).Count < 4)
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_RECIPIENT_INFO_STRUCTURE);
            }
            
			if (((TElASN1ConstrainedTag)Tag).GetField(0).IsConstrained
                || (((TElASN1ConstrainedTag)Tag).GetField(0).TagId != SB_ASN1_INTEGER))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_RECIPIENT_INFO_STRUCTURE);
            }

    		TElASN1SimpleTag VersionTag = ((TElASN1ConstrainedTag)Tag).GetField(0) as TElASN1SimpleTag;
			byte[] version = VersionTag.Content;
			// As elsewhere, only the last version byte is tested; here it must be 0.
			if ((version == null || version.Length < 1) || 
				(version[((version != null) ? version.Length : 0) - 1] != 0))
			{
                int resultRef0;
                return (resultRef0 = E_INVALID_RECIPIENT_INFO_VESION);
            }

			int resultRef1;
    		// Issuer and serial number go into the recipient's Issuer object, and errors pass
    		// straight up.
    		if ((resultRef1 = __Global.ProcessIssuerAndSerialNumber(((TElASN1ConstrainedTag)Tag).GetField(1), Recipient.Issuer)) != 0)
    		{
    		    return resultRef1;
    		}
			
			if ((resultRef1 = __Global.ProcessAlgorithmIdentifier(((TElASN1ConstrainedTag)Tag).GetField(2), ref Recipient.FKeyEncryptionAlgorithm, ref Recipient.FKeyEncryptionAlgorithmParams, false)) != 0)
			{
			    return resultRef1;
			}
			
			if (((TElASN1ConstrainedTag)Tag).GetField(3).IsConstrained
				|| (((TElASN1ConstrainedTag)Tag).GetField(3).TagId != SB_ASN1_OCTETSTRING))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_ENCRYPTED_KEY);
            }

			// The encrypted key is the tag's content array as it stands.
			Recipient.FEncryptedKey = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)Tag).GetField(3)).Content;
			return 0;
        }
        
        /// <summary>
        /// Reads the content type OID, the content-encryption AlgorithmIdentifier and the encrypted
        /// content. The content may be a constructed [0] of primitive OCTET STRINGs or a primitive
        /// [0] (128). Each piece is added in order as one content part through its DataSource.
        /// </summary>
        protected internal int ProcessEncryptedContentInfo(TElASN1ConstrainedTag Tag, TElPKCS7EncryptedContent EncryptedContent)
        {
			if (!Tag.IsConstrained
                || (Tag.TagId != SB_ASN1_SEQUENCE))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_ENCRYPTED_CONTENT_INFO_STRUCTURE);
            }

			if (Tag.Count < 3)
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_ENCRYPTED_CONTENT_INFO_STRUCTURE);
            }

            if (Tag.GetField(0).IsConstrained
                || (Tag.GetField(0).TagId != SB_ASN1_OBJECT))
            {
                int resultRef0;
                return (resultRef0 = E_INVALID_ENCRYPTED_CONTENT_INFO_STRUCTURE);
            }
            
			EncryptedContent.FContentType = ((TElASN1SimpleTag)((TElASN1CustomTag)Tag.GetField(0))).Content;
			int resultRef1;
			if ((resultRef1 = __Global.ProcessAlgorithmIdentifier(Tag.GetField(1), ref EncryptedContent.FContentEncryptionAlgorithm, ref EncryptedContent.FContentEncryptionAlgorithmParams, false)) != 0)
			{
			    return resultRef1;
			}
			
			// Parts are cleared only after the OID and algorithm were read, just before new parts
			// are added.
			EncryptedContent.ClearContentParts();

			TElASN1CustomTag EncryptedContentTag;
			EncryptedContentTag = Tag.GetField(2);
			if (!((EncryptedContentTag.IsConstrained
				&& (EncryptedContentTag.TagId == SB_ASN1_CONSTRAINED_TAG_0))
				|| (!EncryptedContentTag.IsConstrained
				&& (EncryptedContentTag.TagId == SB_ASN1_A0_PRIMITIVE))))
			{
                int resultRef0;
                return (resultRef0 = E_INVALID_ENCRYPTED_CONTENT_INFO_STRUCTURE);
			}

			int i;
			// Example: a [0] holding three OCTET STRINGs yields three parts, and an empty
			// constructed [0] yields none yet still returns 0. Any child that is not a primitive
			// OCTET STRING fails the whole ContentInfo.
			if (EncryptedContentTag.IsConstrained)
			{
				int partMax = ((TElASN1ConstrainedTag)EncryptedContentTag).Count-1;
				for (i = 0; i <= (int)partMax; i++)
				{
					if (((TElASN1ConstrainedTag)EncryptedContentTag).GetField(i).IsConstrained
						|| (((TElASN1ConstrainedTag)EncryptedContentTag).GetField(i).TagId != SB_ASN1_OCTETSTRING))
					{
                        int resultRef0;
                        return (resultRef0 = E_INVALID_ENCRYPTED_CONTENT_INFO_STRUCTURE);
					}

					EncryptedContent.AddContentPart(((TElASN1SimpleTag)((TElASN1CustomTag)((TElASN1ConstrainedTag)EncryptedContentTag).GetField(i))).DataSource);
				}
			}
			else
			{
				EncryptedContent.AddContentPart(((TElASN1SimpleTag)EncryptedContentTag).DataSource);
			}

			return 0;
        }
        
        /// <summary>
        /// Replaces the storage contents with certificates built from Tag's children. Each child is
        /// re-encoded with its header, loaded into one reused certificate object and added to
        /// Storage.
        /// </summary>
        protected internal void ProcessCertificates(TElASN1ConstrainedTag Tag, TElCustomCertStorage Storage)
        {
        	// Removal runs from the last index down, so each Remove leaves the lower indices still
        	// to be removed unchanged.
        	int numCerts = Storage.Count-1;
			for (int j = numCerts; j >= 0; j--)
				Storage.Remove(j);

			int i;
			byte[] buffer = null;
			TElX509Certificate Cert = new TElX509Certificate((TSBComponentBase)null);
			int certMax = Tag.Count-1;
			for (i = 0; i <= (int)certMax; i++)
			{
				int o = 0;
				try
				{
					SBUtils.__Global.SetLength(ref buffer, o);
					Tag.GetField(i).SaveToBuffer(ref buffer, ref o);
					SBUtils.__Global.SetLength(ref buffer, o);
					Tag.GetField(i).SaveToBuffer(ref buffer, ref o);
					// A child that fails to load throws here and the empty catch skips it, so
					// Storage can end with fewer entries than Tag has children.
					Cert.LoadFromBuffer(buffer);
					Storage.Add(Cert, true);
				}
				catch
				{
				}
			}
			
			// The single working certificate is freed once every child has been handled.
			object TempObj;
			TempObj = Cert;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			Cert = TempObj as TElX509Certificate;
        }
        
        /// <summary>
        /// Same scheme as ProcessCertificates, for CRLs. The storage is cleared, each child is
        /// loaded into one reused CRL object, and any that fail are skipped. The finally block
        /// frees the CRL object even if the loop itself throws.
        /// </summary>
        protected internal void ProcessCRLs(TElASN1ConstrainedTag Tag, TElMemoryCRLStorage Storage)
        {
        	Storage.Clear();

			TElCertificateRevocationList CRL;
			CRL = new TElCertificateRevocationList((Component)null);

			int i;
			int o;
			byte[] sCRL = null;
			try
			{
				int crlMax = Tag.Count-1;
				for (i = 0; i <= (int)crlMax; i++)
				{
					o = 0;
					try
					{
						SBUtils.__Global.SetLength(ref sCRL, o);
						Tag.GetField(i).SaveToBuffer(ref sCRL, ref o);
						SBUtils.__Global.SetLength(ref sCRL, o);
						Tag.GetField(i).SaveToBuffer(ref sCRL, ref o);
						CRL.LoadFromBuffer(sCRL);
						Storage.Add(CRL);
					}
					catch
					{
					}
				}
			}
			finally
			{
				object TempObj;
				TempObj = CRL;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				CRL = TempObj as TElCertificateRevocationList;
			}
        }
        
        /// <summary>
        /// Rebuilds SignerList from a constructed tag, parsing each child with ProcessSignerInfo.
        /// Each signer is added before it is parsed, and the loop stops at the first non-zero
        /// result, which is returned. An empty set returns 0.
        /// </summary>
        protected internal int ProcessSignerInfos(TElASN1CustomTag Tag, ArrayList SignerList)
        {
        	if (!Tag.IsConstrained)
			{
                int resultRef0;
                return (resultRef0 = E_INVALID_SIGNER_INFOS_STRUCTURE);
			}

			// A null list is rejected with E_INVALID_CERTIFICATE before anything is cleared.
			if (SignerList == null)
			{
                int resultRef0;
                return (resultRef0 = E_INVALID_CERTIFICATE);
			}

			int Result = 0;
			SignerList.Clear();
			int signerMax = ((TElASN1ConstrainedTag)Tag).Count-1;
			TElPKCS7Signer Signer;
			int i;
			for (i = 0; i <= (int)signerMax; i++)
			{
				Signer = new TElPKCS7Signer();
				SignerList.Add(Signer);
				Result = __Global.ProcessSignerInfo(((TElASN1ConstrainedTag)Tag).GetField(i), Signer);
				if (Result != 0)
                    break;
			}
			
			return Result;
        }

    	/// <summary>
    	/// Resets only Data and CustomContentType; the tree, ContentType and sub-objects are left
    	/// as they are.
    	/// </summary>
    	protected internal void Clear()
    	{
    		SBUtils.__Global.SetLength(ref FData, 0);
            FCustomContentType = SBUtils.__Global.EmptyBuffer;
    	}
    	
    	/// <summary>
    	/// Appends an EnvelopedData SEQUENCE under Tag in the field order ProcessEnvelopedData
    	/// reads: version, optional [0] originator info, recipient SET, encrypted ContentInfo and
    	/// optional [1] unprotected attributes. Optional fields are written only when their lists
    	/// are not empty.
    	/// </summary>
    	protected internal void SaveEnvelopedData(TElASN1ConstrainedTag Tag)
    	{
    		TElASN1SimpleTag STag;
			TElASN1ConstrainedTag CTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			CTag.TagId = SB_ASN1_SEQUENCE;
			CTag.UndefSize = FUseUndefSize;
			STag = CTag.GetField(CTag.AddField(false)) as TElASN1SimpleTag;
			STag.TagId = SB_ASN1_INTEGER;
			// The version is written as one byte from Version. On reading back,
			// ProcessEnvelopedData accepts only 0 or 2.
			STag.Content = SBUtils.__Global.GetByteArrayFromByte((byte)FEnvelopedData.Version);

			// Originator info holds a [0] child for certificates and a [1] child for CRLs, the
			// child tags ProcessEnvelopedData looks for.
			if (FEnvelopedData.FOriginatorCertificates.Count > 0 || FEnvelopedData.FOriginatorCRLs.Count > 0)
			{
				TElASN1ConstrainedTag OriginatorTag = CTag.GetField(CTag.AddField(true)) as TElASN1ConstrainedTag;
				OriginatorTag.TagId = SB_ASN1_CONSTRAINED_TAG_0;
				if (FEnvelopedData.FOriginatorCertificates.Count > 0)
				{
					TElASN1ConstrainedTag _CTag = OriginatorTag.GetField(OriginatorTag.AddField(true)) as TElASN1ConstrainedTag;
					_CTag.TagId = SB_ASN1_CONSTRAINED_TAG_0;
					int o;
					byte[] cert = null;
					int certMax = FEnvelopedData.FOriginatorCertificates.Count-1;
					for (int i = 0; i <= (int)certMax; i++)
					{
						// Each certificate is encoded with the size-then-write pass and put in a
						// simple tag with WriteHeader off, so its complete encoding appears
						// unchanged inside the [0].
						o = 0;
						FEnvelopedData.FOriginatorCertificates[i].SaveToBuffer(ref cert, ref o);
						SBUtils.__Global.SetLength(ref cert, o);
						FEnvelopedData.FOriginatorCertificates[i].SaveToBuffer(ref cert, ref o);
						SBUtils.__Global.SetLength(ref cert, o);
						STag = _CTag.GetField(_CTag.AddField(false)) as TElASN1SimpleTag;
						STag.WriteHeader = false;
						STag.Content = cert;
					}
				}

				if (FEnvelopedData.FOriginatorCRLs.Count > 0)
				{
					TElASN1ConstrainedTag _CTag = OriginatorTag.GetField(OriginatorTag.AddField(true)) as TElASN1ConstrainedTag;
					_CTag.TagId = SB_ASN1_CONSTRAINED_TAG_1;
					int o;
					byte[] crl = null;
					int crlMax = FEnvelopedData.FOriginatorCRLs.Count-1;
					for (int i = 0; i <= (int)crlMax; i++)
					{
						o = 0;
						FEnvelopedData.FOriginatorCRLs[i].SaveToBuffer(ref crl, ref o);
						SBUtils.__Global.SetLength(ref crl, o);
						FEnvelopedData.FOriginatorCRLs[i].SaveToBuffer(ref crl, ref o);
						SBUtils.__Global.SetLength(ref crl, o);
						STag = _CTag.GetField(_CTag.AddField(false)) as TElASN1SimpleTag;
						STag.WriteHeader = false;
						STag.Content = crl;
					}
				}
			}

			// The recipient SET and the encrypted ContentInfo are always written, even when the
			// recipient list is empty.
			SaveRecipientInfos(CTag.GetField(CTag.AddField(true)) as TElASN1ConstrainedTag, FEnvelopedData.FRecipientList);
			SaveEncryptedContentInfo(CTag.GetField(CTag.AddField(true)) as TElASN1ConstrainedTag, 
					FEnvelopedData.EncryptedContent);
			if (FEnvelopedData.FUnprotectedAttributes.Count > 0)
			{
				TElASN1ConstrainedTag AttrTag = CTag.GetField(CTag.AddField(true)) as TElASN1ConstrainedTag;
				// SaveAttributes is given the SET tag, and the tag id is changed to [1] after it
				// runs, so the field comes out as the constructed [1] the parser checks for.
				SBPKCS7Utils.__Global.SaveAttributes(AttrTag, FEnvelopedData.FUnprotectedAttributes, SB_ASN1_SET);
				AttrTag.TagId = SB_ASN1_CONSTRAINED_TAG_1;
			}
    	}
    	
    	/// <summary>
    	/// Writes a SET with one RecipientInfo SEQUENCE per list entry, in list order. An empty
    	/// list gives an empty SET.
    	/// </summary>
    	protected internal void SaveRecipientInfos(TElASN1ConstrainedTag Tag, ArrayList RecipientList)
    	{
    		int i;
    		TElASN1ConstrainedTag _Tag;
    		Tag.TagId = SB_ASN1_SET;
			int reciplistMax = RecipientList.Count-1;
			for (i = 0; i <= (int)reciplistMax; i++)
			{
				_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				SaveRecipientInfo(_Tag, RecipientList[i] as TElPKCS7Recipient);
			}
    	}
    	
    	/// <summary>
    	/// Writes version 0, the only version ProcessRecipientInfo accepts, then the issuer and
    	/// serial number, the key-encryption algorithm and a cloned copy of the encrypted key.
    	/// </summary>
    	protected internal void SaveRecipientInfo(TElASN1ConstrainedTag Tag, TElPKCS7Recipient Recipient)
    	{
    		Tag.TagId = SB_ASN1_SEQUENCE;
			TElASN1ConstrainedTag _Tag;
			TElASN1SimpleTag STag = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
    		STag.TagId = SB_ASN1_INTEGER;
    		STag.Content = SBUtils.__Global.GetByteArrayFromByte(0);

			_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			__Global.SaveIssuerAndSerialNumber(_Tag, Recipient.FIssuer);
			
			_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			__Global.SaveAlgorithmIdentifier(_Tag, Recipient.FKeyEncryptionAlgorithm, Recipient.FKeyEncryptionAlgorithmParams, 0, true);
			
			STag = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			STag.TagId = SB_ASN1_OCTETSTRING;
			STag.Content = SBUtils.__Global.CloneBuffer(Recipient.FEncryptedKey);
    	}

    	/// <summary>
    	/// Writes the content type, the content-encryption algorithm and the encrypted content,
    	/// with FUseUndefSize applied to the SEQUENCE.
    	/// </summary>
    	protected internal void SaveEncryptedContentInfo(TElASN1ConstrainedTag Tag, TElPKCS7EncryptedContent EncryptedContent)
    	{
    		TElASN1ConstrainedTag _Tag;
    		TElASN1SimpleTag STag;
			Tag.TagId = SB_ASN1_SEQUENCE;
			Tag.UndefSize = FUseUndefSize;
			
			STag = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			STag.TagId = SB_ASN1_OBJECT;
			STag.Content = SBUtils.__Global.CloneBuffer(EncryptedContent.FContentType);

			_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			_Tag.TagId = SB_ASN1_SEQUENCE;
			__Global.SaveAlgorithmIdentifier(_Tag, EncryptedContent.FContentEncryptionAlgorithm, EncryptedContent.FContentEncryptionAlgorithmParams, 
				0, true);

			// When FUseImplicitContentEncoding is false, the content goes in an OCTET STRING
			// inside a constructed [0]; when it is true, it goes directly in a primitive [0].
			// ProcessEncryptedContentInfo reads both forms.
			if (!EncryptedContent.FUseImplicitContentEncoding)
			{
				_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				_Tag.TagId = SB_ASN1_CONSTRAINED_TAG_0;
				_Tag.UndefSize = FUseUndefSize;
				STag = _Tag.GetField(_Tag.AddField(false)) as TElASN1SimpleTag;
				STag.TagId = SB_ASN1_OCTETSTRING;
			}
			else
			{
				STag = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
				STag.TagId = SB_ASN1_A0_PRIMITIVE;
			}

			// A set DataSource is preferred over the EncryptedContent bytes, and it is cloned into
			// the new tag's own data source.
			if (EncryptedContent.DataSource == null)
				STag.Content = SBUtils.__Global.CloneBuffer(EncryptedContent.EncryptedContent);
			else
				EncryptedContent.DataSource.Clone(STag.DataSource);
    	}
    	
    	/// <summary>
    	/// Appends a SignedData SEQUENCE: version, SET of distinct digest algorithms, encapsulated
    	/// ContentInfo, optional [0] certificates, optional [1] CRLs and the SignerInfos SET.
    	/// </summary>
    	protected internal void SaveSignedData(TElASN1ConstrainedTag Tag)
    	{
    		TElASN1ConstrainedTag _Tag;
    		TElASN1SimpleTag STag;

    		ArrayList DigestAlgorithmArray = new ArrayList(); // of byte[]
			bool DigestAlgAlreadyIn;
			byte[] empty = null;

			// Tag is rebound to the new SEQUENCE, so every later AddField appends to SignedData
			// rather than to the [0] wrapper.
			Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			Tag.TagId = SB_ASN1_SEQUENCE;
			Tag.UndefSize = FUseUndefSize;
			STag = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			STag.TagId = SB_ASN1_INTEGER;
			STag.Content = SBUtils.__Global.GetByteArrayFromByte((byte)FSignedData.Version);
			
			_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			_Tag.TagId = SB_ASN1_SET;

			int i;
			int j;
			int oidListMax = FSignedData.SignerCount - 1;
			// Collects each signer's digest algorithm once, in first-seen order. Example: three
			// signers using SHA-256, SHA-1 and SHA-256 give two entries, SHA-256 then SHA-1.
			for(i = 0; i <= (int)oidListMax; i++)
			{
                DigestAlgAlreadyIn = false;
				int digListMax = DigestAlgorithmArray.Count-1;
                for (j = 0; j <= (int)digListMax; j++)
                {
                    if (SBUtils.__Global.CompareMem(DigestAlgorithmArray[j] as byte[], FSignedData[i].FDigestAlgorithm))
                    {
                        DigestAlgAlreadyIn = true;
                        break;
                    }
                }

				if (!DigestAlgAlreadyIn)
					DigestAlgorithmArray.Add(FSignedData[i].FDigestAlgorithm);
			}


			int oidDataMax = DigestAlgorithmArray.Count-1;
			for (i = 0; i <= (int)oidDataMax; i++)
			{
				TElASN1ConstrainedTag AlgTag = _Tag.GetField(_Tag.AddField(true)) as TElASN1ConstrainedTag;
				// Every listed algorithm is written with empty parameters.
				SBUtils.__Global.SetLength(ref empty, 0);
				__Global.SaveAlgorithmIdentifier(AlgTag, DigestAlgorithmArray[i] as byte[], empty, 0, true);
			}

			_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			_Tag.TagId = SB_ASN1_SEQUENCE;
			STag = _Tag.GetField(_Tag.AddField(false)) as TElASN1SimpleTag;
			STag.TagId = SB_ASN1_OBJECT;
			// A null or empty content type falls back to the Data OID.
			if (FSignedData.FContentType != null
				&& ((FSignedData.FContentType != null) ? FSignedData.FContentType.Length : 0) > 0)
			{
				STag.Content = SBUtils.__Global.CloneBuffer(FSignedData.FContentType);
			}
			else
			{
				STag.Content = (byte[])__Global.SB_OID_PKCS7_DATA;
			}

			// Content is embedded only when the data source is not empty; otherwise the
			// ContentInfo carries just the OID. With UseImplicitContent the bytes go straight into
			// a primitive [0]. Without it they go into an OCTET STRING inside a constructed [0].
			if (FSignedData.DataSource.Size > 0)
			{
				if (FUseImplicitContent)
				{
					STag = _Tag.GetField(_Tag.AddField(false)) as TElASN1SimpleTag;
					STag.TagId = SB_ASN1_CONSTRAINED_TAG_0;
					FSignedData.DataSource.Clone(STag.DataSource);
				}
				else
				{
					TElASN1ConstrainedTag _Tag1 = _Tag.GetField(_Tag.AddField(true)) as TElASN1ConstrainedTag;
					_Tag1.TagId = SB_ASN1_CONSTRAINED_TAG_0;
					_Tag1.UndefSize = FUseUndefSize;
					STag = _Tag1.GetField(_Tag1.AddField(false)) as TElASN1SimpleTag;
					STag.TagId = SB_ASN1_OCTETSTRING;
					FSignedData.DataSource.Clone(STag.DataSource);
				}
				
				_Tag.UndefSize = FUseUndefSize;
			}
			else
			{
				_Tag.UndefSize = FUseUndefSize;
			}

			// Certificates and CRLs are written only when their storages are not empty.
			if (FSignedData.FCertStorage.Count > 0)
			{
				_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				SaveCertificates(FSignedData.FCertStorage, _Tag);
				_Tag.TagId = SB_ASN1_CONSTRAINED_TAG_0;
			}

			if (FSignedData.FCRLStorage.Count > 0)
			{
				_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				// Each CRL is emitted as its full encoding in a header-less simple tag, using the
				// size-then-write pass.
				_Tag.TagId = SB_ASN1_CONSTRAINED_TAG_1;
				int crlMax = FSignedData.FCRLStorage.Count - 1;
				for (i = 0; i <= (int)crlMax; i++)
				{
					int o = 0;
					byte[] crl = null;
					FSignedData.FCRLStorage[i].SaveToBuffer(ref crl, ref o);
					SBUtils.__Global.SetLength(ref crl, o);
					FSignedData.FCRLStorage[i].SaveToBuffer(ref crl, ref o);
					SBUtils.__Global.SetLength(ref crl, o);
					STag = _Tag.GetField(_Tag.AddField(false)) as TElASN1SimpleTag;
					STag.WriteHeader = false;
					STag.Content = crl;
				}
			}

			_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			// The SignerInfos SET is always the last field, even with no signers.
			SaveSignerInfos(_Tag, FSignedData.FSignerList);
    	}
    	
    	/// <summary>
    	/// Adds one header-less simple tag per certificate, holding CertificateSize bytes copied
    	/// from the certificate's binary, so the stored encoding is written unchanged. The caller
    	/// sets the tag id of the wrapper.
    	/// </summary>
    	protected internal void SaveCertificates(TElCustomCertStorage Storage, TElASN1ConstrainedTag Tag)
    	{
    		TElASN1SimpleTag STag;
			byte[] CertBinaryString = null;
			int certMax = Storage.Count-1;
			for (int i = 0; i <= (int)certMax; i++)
			{
				STag = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
				STag.WriteHeader = false;

				// SetLength sizes the buffer to CertificateSize, and exactly that many bytes are
				// copied.
				SBUtils.__Global.SetLength(ref CertBinaryString, Storage[i].CertificateSize);
				Array.Copy((Array)Storage[i].CertificateBinary, 0, (Array)CertBinaryString, 0, ((CertBinaryString != null) ? CertBinaryString.Length : 0));
				STag.Content = CertBinaryString;
			}
    	}
    	
    	/// <summary>
    	/// Turns Tag into a SET and writes one SignerInfo per list entry, in order, through
    	/// SaveSignerInfo.
    	/// </summary>
    	protected internal void SaveSignerInfos(TElASN1ConstrainedTag Tag, ArrayList SignerList)
    	{
    		Tag.TagId = SB_ASN1_SET;
			int signerlistMax = SignerList.Count-1;
			for (int i = 0; i <= (int)signerlistMax; i++)
			{
				__Global.SaveSignerInfo(Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag, SignerList[i] as TElPKCS7Signer);
			}
    	}
    	
    	/// <summary>
    	/// Appends the four-field DigestedData SEQUENCE that ProcessDigestData requires: version,
    	/// digest algorithm, a ContentInfo and the digest as an OCTET STRING. The ContentInfo is
    	/// always typed as Data, and its [0] holds an OCTET STRING copy of Content.
    	/// </summary>
    	protected internal void SaveDigestedData(TElASN1ConstrainedTag Tag)
    	{
    		TElASN1ConstrainedTag _Tag;
    		TElASN1SimpleTag STag;

    		// As in SaveSignedData, Tag is rebound to the new SEQUENCE before fields are added.
    		Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
    		Tag.TagId = SB_ASN1_SEQUENCE;
			Tag.UndefSize = FUseUndefSize;
			STag = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			STag.TagId = SB_ASN1_INTEGER;
			STag.Content = SBUtils.__Global.GetByteArrayFromByte((byte)FDigestedData.FVersion);

			_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			__Global.SaveAlgorithmIdentifier(_Tag, FDigestedData.FDigestAlgorithm, FDigestedData.FDigestAlgorithmParams, (byte)0, true);
			
			_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			_Tag.TagId = SB_ASN1_SEQUENCE;
			STag = _Tag.GetField(_Tag.AddField(false)) as TElASN1SimpleTag;
			STag.TagId = SB_ASN1_OBJECT;
			STag.Content = (byte[])__Global.SB_OID_PKCS7_DATA;
			_Tag = _Tag.GetField(_Tag.AddField(true)) as TElASN1ConstrainedTag;
			_Tag.TagId = SB_ASN1_CONSTRAINED_TAG_0;
			STag = _Tag.GetField(_Tag.AddField(false)) as TElASN1SimpleTag;
			STag.TagId = SB_ASN1_OCTETSTRING;
			STag.Content = SBUtils.__Global.CloneBuffer(FDigestedData.FContent);

			STag = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			STag.TagId = SB_ASN1_OCTETSTRING;
			STag.Content = SBUtils.__Global.CloneBuffer(FDigestedData.FDigest);
    	}
    	
    	/// <summary>
    	/// Appends the two-field EncryptedData SEQUENCE that ProcessEncryptedData expects: the
    	/// version, then the encrypted ContentInfo.
    	/// </summary>
    	protected internal void SaveEncryptedData(TElASN1ConstrainedTag Tag)
    	{
    		TElASN1SimpleTag STag;

    		Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
    		Tag.TagId = SB_ASN1_SEQUENCE;
			Tag.UndefSize = FUseUndefSize;
			STag = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			STag.TagId = SB_ASN1_INTEGER;
			STag.Content = SBUtils.__Global.GetByteArrayFromByte((byte)FEncryptedData.FVersion);

			SaveEncryptedContentInfo(Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag, FEncryptedData.FEncryptedContent);
    	}
    	
    	/// <summary>
    	/// Appends SignedAndEnvelopedData: version, recipient SET, SET of distinct digest
    	/// algorithms, encrypted ContentInfo, optional [0] certificates and the SignerInfos SET. No
    	/// CRL field is written.
    	/// </summary>
    	protected internal void SaveSignedAndEnvelopedData(TElASN1ConstrainedTag Tag)
    	{
    		TElASN1ConstrainedTag _Tag;
    		TElASN1SimpleTag STag;
    		ArrayList DigestAlgorithmArray = new ArrayList(); // of byte[]
			bool DigestAlgAlreadyIn;

			Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			Tag.TagId = SB_ASN1_SEQUENCE;
			Tag.UndefSize = FUseUndefSize;
			STag = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			STag.TagId = SB_ASN1_INTEGER;
			STag.Content = SBUtils.__Global.GetByteArrayFromByte((byte)FSignedAndEnvelopedData.FVersion);
			
			_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			SaveRecipientInfos(_Tag, FSignedAndEnvelopedData.FRecipientList);

			_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			_Tag.TagId = SB_ASN1_SET;

			int i;
			int j;
			int oidListMax = FSignedAndEnvelopedData.SignerCount - 1;
			for(i = 0; i <= (int)oidListMax; i++)
			{
				DigestAlgAlreadyIn = false;
				// The same first-seen deduplication as in SaveSignedData, except that parameters
				// are passed as null.
				int algListMax = DigestAlgorithmArray.Count-1;
				for (j = 0; j <= (int)algListMax; j++)
				{
					if (SBUtils.__Global.CompareMem(DigestAlgorithmArray[j] as byte[], FSignedAndEnvelopedData.get_Signers(i).FDigestAlgorithm))
					{
						DigestAlgAlreadyIn = true;
						break;
					}
				}
				if (!DigestAlgAlreadyIn)
					DigestAlgorithmArray.Add(FSignedAndEnvelopedData.get_Signers(i).FDigestAlgorithm);
			}

			int oidDataMax = DigestAlgorithmArray.Count-1;
			for (i = 0; i <= (int)oidDataMax; i++)			
			{
				TElASN1ConstrainedTag AlgTag = _Tag.GetField(_Tag.AddField(true)) as TElASN1ConstrainedTag;
				__Global.SaveAlgorithmIdentifier(AlgTag, DigestAlgorithmArray[i] as byte[], null, (byte)0, true);
			}

			_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			SaveEncryptedContentInfo(_Tag, FSignedAndEnvelopedData.FEncryptedContent);

			if (FSignedAndEnvelopedData.FCertStorage.Count > 0)
			{
				_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				_Tag.TagId = SB_ASN1_CONSTRAINED_TAG_0;
				SaveCertificates(FSignedAndEnvelopedData.FCertStorage, _Tag);
			}

			_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			SaveSignerInfos(_Tag, FSignedAndEnvelopedData.FSignerList);
    	}
    	
    	/// <summary>
    	/// Appends AuthenticatedData in the order ProcessAuthenticatedData reads it; no originator
    	/// info is written.
    	/// </summary>
    	protected internal void SaveAuthenticatedData(TElASN1ConstrainedTag Tag)
    	{
    		TElASN1ConstrainedTag _Tag;
    		TElASN1SimpleTag STag;

			Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			Tag.TagId = SB_ASN1_SEQUENCE;
			Tag.UndefSize = FUseUndefSize;
			STag = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			STag.TagId = SB_ASN1_INTEGER;
			// Authenticated data is always written as version 0, the only version the parser
			// accepts.
			STag.Content = SBUtils.__Global.GetByteArrayFromByte(0);
			
			_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			SaveRecipientInfos(_Tag, FAuthenticatedData.FRecipientList);

			_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			__Global.SaveAlgorithmIdentifier(_Tag, FAuthenticatedData.FMacAlgorithm, null, (byte)0, true);

			// The [1] digest algorithm is written only when authenticated attributes exist. The
			// same condition controls the [2] attributes below, so both appear together or not at
			// all.
			if (FAuthenticatedData.FAuthenticatedAttributes.Count > 0)
			{
				_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				__Global.SaveAlgorithmIdentifier(_Tag, FAuthenticatedData.FDigestAlgorithm, null, SB_ASN1_CONSTRAINED_TAG_1, true);
			}

			_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			_Tag.TagId = SB_ASN1_SEQUENCE;
			STag = _Tag.GetField(_Tag.AddField(false)) as TElASN1SimpleTag;
			STag.TagId = SB_ASN1_OBJECT;
			STag.Content = FAuthenticatedData.FContentType;

			_Tag = _Tag.GetField(_Tag.AddField(true)) as TElASN1ConstrainedTag;
			_Tag.TagId = SB_ASN1_CONSTRAINED_TAG_0;
			// Zero or one part goes into a single OCTET STRING. Several parts go into a
			// constructed OCTET STRING with one primitive OCTET STRING per part. Example: three
			// parts give a tag 36 with three children under the [0].
			if (FAuthenticatedData.ContentPartCount <= 1)
			{
				STag = _Tag.GetField(_Tag.AddField(false)) as TElASN1SimpleTag;
				STag.TagId = SB_ASN1_OCTETSTRING;
				FAuthenticatedData.DataSource.Clone(STag.DataSource);
			}
			else
			{
				TElASN1ConstrainedTag _Tag1 = _Tag.GetField(_Tag.AddField(true)) as TElASN1ConstrainedTag;
				_Tag1.TagId = SB_ASN1_CONSTRUCTED_OCTETSTRING;
				int contPartMax = FAuthenticatedData.ContentPartCount - 1;
				for (int i = 0; i <= (int)contPartMax; i++)
				{
					STag = _Tag1.GetField(_Tag1.AddField(false)) as TElASN1SimpleTag;
					STag.TagId = SB_ASN1_OCTETSTRING;
					FAuthenticatedData.get_ContentParts(i).Clone(STag.DataSource);
				}
			}

			// As in SaveEnvelopedData, the attribute SET is retagged after SaveAttributes runs:
			// here as [2], and below as [3].
			if (FAuthenticatedData.FAuthenticatedAttributes.Count > 0)
			{
				_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				SBPKCS7Utils.__Global.SaveAttributes(_Tag, FAuthenticatedData.FAuthenticatedAttributes, SB_ASN1_SET);
				_Tag.TagId = SB_ASN1_CONSTRAINED_TAG_2;
			}

			STag = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			STag.TagId = SB_ASN1_OCTETSTRING;
			STag.Content = FAuthenticatedData.FMac;

			if (FAuthenticatedData.FUnauthenticatedAttributes.Count > 0)
			{
				_Tag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				SBPKCS7Utils.__Global.SaveAttributes(_Tag, FAuthenticatedData.FUnauthenticatedAttributes, SB_ASN1_SET);
				_Tag.TagId = SB_ASN1_CONSTRAINED_TAG_3;
			}
    	}
    	
    	/// <summary>
    	/// Rebuilds the whole tree as SEQUENCE { OID, [0] { content } }, following ContentType. The
    	/// outer ContentInfo is written whatever NoOuterContentInfo holds. Each Save method appends
    	/// its structure under the [0] wrapper.
    	/// </summary>
    	protected internal void SaveMessage()
    	{
    		// Clearing first means a repeated save does not append a second set of fields.
    		FMessage.Clear();
    		FMessage.TagId = SB_ASN1_SEQUENCE;
    		FMessage.UndefSize = FUseUndefSize;
    		TElASN1SimpleTag STag = FMessage.GetField(FMessage.AddField(false)) as TElASN1SimpleTag;
			STag.TagId = SB_ASN1_OBJECT;
    		TElASN1ConstrainedTag CTag = FMessage.GetField(FMessage.AddField(true)) as TElASN1ConstrainedTag;
    		CTag.TagId = SB_ASN1_CONSTRAINED_TAG_0;
    		CTag.UndefSize = FUseUndefSize;

			if (FContentType == TSBPKCS7ContentType.ctEnvelopedData)
			{
				STag.Content = (byte[])__Global.SB_OID_PKCS7_ENVELOPED_DATA;
				this.SaveEnvelopedData(CTag);
			}
			else if (FContentType == TSBPKCS7ContentType.ctSignedData)
			{
				STag.Content = (byte[])__Global.SB_OID_PKCS7_SIGNED_DATA;
				this.SaveSignedData(CTag);
			}
			else if (FContentType == TSBPKCS7ContentType.ctDigestedData)
			{
				STag.Content = (byte[])__Global.SB_OID_PKCS7_DIGESTED_DATA;
				this.SaveDigestedData(CTag);
			}
			else if (FContentType == TSBPKCS7ContentType.ctEncryptedData)
			{
				STag.Content = (byte[])__Global.SB_OID_PKCS7_ENCRYPTED_DATA;
				this.SaveEncryptedData(CTag);
			}
			else if (FContentType == TSBPKCS7ContentType.ctData)
			{
				STag.Content = (byte[])__Global.SB_OID_PKCS7_DATA;

				// Data content is a copy of FData in one primitive OCTET STRING.
				STag = CTag.GetField(CTag.AddField(false)) as TElASN1SimpleTag;
				STag.TagId = SB_ASN1_OCTETSTRING;
				STag.Content = SBUtils.__Global.CloneBuffer(FData);
			}
			else if (FContentType == TSBPKCS7ContentType.ctSignedAndEnvelopedData)
			{
				STag.Content = (byte[])__Global.SB_OID_PKCS7_SIGNED_AND_ENVELOPED_DATA;
				this.SaveSignedAndEnvelopedData(CTag);
			}
			else if (FContentType == TSBPKCS7ContentType.ctAuthenticatedData)
			{
				STag.Content = (byte[])__Global.SB_OID_PKCS7_AUTHENTICATED_DATA;
				this.SaveAuthenticatedData(CTag);
			}
			else if ((FContentType == TSBPKCS7ContentType.ctUnknown) && (FCustomContentType != null && (FCustomContentType != null) ? FCustomContentType.Length : 0) > 0)
			{
				STag.Content = FCustomContentType;
				STag = CTag.GetField(CTag.AddField(false)) as TElASN1SimpleTag;
				STag.TagId = SB_ASN1_OCTETSTRING;
				STag.WriteHeader = false;
				STag.Content = SBUtils.__Global.CloneBuffer(FData);
			}
    	}

    	/// <summary>
    	/// Drops Data, CustomContentType and the tree; ContentType and the sub-objects keep their
    	/// values.
    	/// </summary>
    	public void Reset()
		{
			Clear();
			FMessage.Clear();
		}
		
		/// <summary>
		/// Returns 0 on success, E_GENERIC_DECODE_ERROR when the buffer does not decode as a single
		/// element, or a code from ProcessMessage. The license check runs first, and the old tree
		/// and data are cleared before decoding.
		/// </summary>
		public int LoadFromBuffer(byte[] Buffer)
		{
			SBUtils.__Global.CheckLicenseKey();

			FMessage.Clear();
			Clear();

			// On decode failure the partly built tree is cleared as well, so no half-decoded
			// elements remain.
			if (FMessage.LoadFromBufferSingle(Buffer) == -1)
			{	
				int Result;
				Result = E_GENERIC_DECODE_ERROR;
				FMessage.Clear();
				return Result;
			}
			
			return this.ProcessMessage();
		}
		
		/// <summary>
		/// Rebuilds the tree on every call, then serializes it. Buffer and Size follow the tree's
		/// SaveToBuffer sizing convention, and its result is returned as is.
		/// </summary>
		public bool SaveToBuffer(ref byte[] Buffer, ref int Size)
		{
			this.SaveMessage();
			return FMessage.SaveToBuffer(ref Buffer, ref Size);
		}
		
		/// <summary>
		/// Same flow as LoadFromBuffer, reading one element from Stream, with Count passed through
		/// to the tree unchanged. MaxSimpleTagLength is set on the tree before the read, so it is
		/// in force for this load.
		/// </summary>
		public int LoadFromStream(Stream Stream, int Count = 0)
		{
			SBUtils.__Global.CheckLicenseKey();

			FMessage.Clear();
			Clear();

			FMessage.MaxSimpleTagLength = 8192;
			if (!FMessage.LoadFromStreamSingle(Stream, Count))
			{	
				int Result;
				Result = E_GENERIC_DECODE_ERROR;
				FMessage.Clear();
				return Result;
			}
			
			return this.ProcessMessage();
		}
		
		/// <summary>
		/// Rebuilds the tree from the current properties before writing it, as SaveToBuffer does.
		/// </summary>
		public void SaveToStream(Stream Stream)
		{
			this.SaveMessage();
			FMessage.SaveToStream(Stream);
		}


		/// <summary>
		/// Set it before saving to choose the structure, and before loading when NoOuterContentInfo
		/// is on.
		/// </summary>
		public TSBPKCS7ContentType ContentType
		{
			get
			{
				return FContentType;
			}
			set
			{
				FContentType = value;
			}
		}
		
		/// <summary>
		/// Payload for ctData, or the raw inner encoding for ctUnknown.
		/// </summary>
		public byte[] Data
		{
			get
			{
				return FData;
			}
			set
			{
				FData = value;
			}
		}
		
		
		public TElPKCS7EnvelopedData EnvelopedData
		{
			get
			{
				return FEnvelopedData;
			}
		}
		
		public TElPKCS7SignedData SignedData
		{
			get
			{
				return FSignedData;
			}
		}
		
		public TElPKCS7DigestedData DigestedData
		{
			get
			{
				return FDigestedData;
			}
		}
		
		public TElPKCS7EncryptedData EncryptedData
		{
			get
			{
				return FEncryptedData;
			}
		}
		
		public TElPKCS7SignedAndEnvelopedData SignedAndEnvelopedData
		{
			get
			{
				return FSignedAndEnvelopedData;
			}
		}
		
		public TElPKCS7AuthenticatedData AuthenticatedData
		{
			get
			{
				return FAuthenticatedData;
			}
		}
	    
	    public bool UseImplicitContent
	    {
	    	get
	    	{
	    		return FUseImplicitContent;
	    	}
	    	set
	    	{
	    		FUseImplicitContent = value;
	    	}
	    }

	    /// <summary>
	    /// Loading a SignedData message overwrites this value.
	    /// </summary>
	    public bool UseUndefSize
	    {
	    	get
	    	{
	    		return FUseUndefSize;
	    	}
	    	set
	    	{
	    		FUseUndefSize = value;
	    	}
	    }
	    
	    public bool NoOuterContentInfo
	    {
	    	get
	    	{
	    		return FNoOuterContentInfo;
	    	}
	    	set
	    	{
	    		FNoOuterContentInfo = value;
	    	}
	    }
	    
	    /// <summary>
	    /// When false, an unrecognized OID makes loading return E_UNKNOWN_CONTENT_TYPE.
	    /// </summary>
	    public bool AllowUnknownContentTypes
	    {
	    	get
	    	{
	    		return FAllowUnknownContentTypes;
	    	}
	    	set
	    	{
	    		FAllowUnknownContentTypes = value;
	    	}
	    }
	    
	    /// <summary>
	    /// OID for ctUnknown. SaveMessage writes the unknown branch only when it is not empty.
	    /// </summary>
	    public byte[] CustomContentType
	    {
	    	get
	    	{
	    		return FCustomContentType;
	    	}
	    	set
	    	{
	    		FCustomContentType = value;
	    	}
	    }

		/// <summary>
		/// Returns a new array with First followed by Second, treating null as empty. Example: 2
		/// bytes and 3 bytes give a 5-byte array.
		/// </summary>
		static byte[] ConcatBuffers(byte[] First, byte[] Second)
		{
			int firstLen = (First != null) ? First.Length : 0;
			int secondLen = (Second != null) ? Second.Length : 0;
			byte[] Result = new byte[firstLen + secondLen];
			if (firstLen > 0)
				Array.Copy(First, 0, Result, 0, firstLen);
			if (secondLen > 0)
				Array.Copy(Second, 0, Result, firstLen, secondLen);
			return Result;
		}
		
		/// <summary>
		/// Builds the header bytes before the content octets inside an encapsulated ContentInfo,
		/// and the end-of-contents bytes after them. Prefix, then the inner element's content
		/// octets, then Postfix lays out the whole ContentInfo. Both are left empty unless the
		/// ContentInfo has an OID and a constructed [0] holding at least one element.
		/// </summary>
		void GetEncodedContentOffsets(TElASN1ConstrainedTag EnvDataTag, out byte[] Prefix, out byte[] Postfix)
		{
			Postfix = SBUtils.__Global.EmptyBuffer;
			Prefix = SBUtils.__Global.EmptyBuffer;
			if (!(EnvDataTag.Count >= 2
				&& EnvDataTag.GetField(0).CheckType(SB_ASN1_OBJECT, false)
				&& EnvDataTag.GetField(1).CheckType(SB_ASN1_CONSTRAINED_TAG_0, true)
				&& ((TElASN1ConstrainedTag)EnvDataTag.GetField(1)).Count >= 1))
				return;

			// Indefinite length: the header is the tag byte followed by 0x80, and two zero bytes
			// are owed at the end as the end-of-contents marker.
			if (EnvDataTag.UndefSize)
			{
				Prefix = new byte[] { (byte)EnvDataTag.TagId, 0x80 };
				Postfix = System.Text.Encoding.Default.GetBytes("\0\0");
			}
			else
			{
				// Definite length: the header is rebuilt from the tag id and the content size.
				Prefix = SBASN1Tree.__Global.ASN1WriteTagAndLength(EnvDataTag.TagId, EnvDataTag.TagContentSize);
			}

			// The OID is appended with its full encoding, header included.
			int o = 0;
			byte[] contentTypeBuf = null;
			EnvDataTag.GetField(0).SaveToBuffer(ref contentTypeBuf, ref o);
			SBUtils.__Global.SetLength(ref contentTypeBuf, o);
			EnvDataTag.GetField(0).SaveToBuffer(ref contentTypeBuf, ref o);
			SBUtils.__Global.SetLength(ref contentTypeBuf, o);
			Prefix = ConcatBuffers(Prefix, contentTypeBuf);

			// Each indefinite level adds its own two zero bytes to Postfix. Example: outer
			// SEQUENCE and [0] indefinite, inner OCTET STRING of 5 bytes definite. Prefix is then
			// 30 80, the OID, A0 80, 04 05, and Postfix is four zero bytes.
			if (EnvDataTag.GetField(1).UndefSize)
			{
				Prefix = ConcatBuffers(Prefix, new byte[] { (byte)EnvDataTag.GetField(1).TagId, 0x80 });
				Postfix = ConcatBuffers(System.Text.Encoding.Default.GetBytes("\0\0"), Postfix);
			}
			else
			{
				Prefix = ConcatBuffers(Prefix, SBASN1Tree.__Global.ASN1WriteTagAndLength(EnvDataTag.GetField(1).TagId, EnvDataTag.GetField(1).TagContentSize));
			}

			// Only the first element inside the [0] is described; its own header is the last part
			// of Prefix.
			TElASN1CustomTag insideTag = ((TElASN1ConstrainedTag)EnvDataTag.GetField(1)).GetField(0);
			if (insideTag.UndefSize)
			{
				Prefix = ConcatBuffers(Prefix, new byte[] { (byte)insideTag.TagId, 0x80 });
				Postfix = ConcatBuffers(System.Text.Encoding.Default.GetBytes("\0\0"), Postfix);
			}
			else
			{
				// For a definite-length inner tag the header length comes from its content size
				// when constructed, or from the size of its data source when simple.
				Prefix = ConcatBuffers(Prefix, SBASN1Tree.__Global.ASN1WriteTagAndLength(insideTag.TagId, insideTag.IsConstrained ? insideTag.TagContentSize : ((TElASN1SimpleTag)insideTag).DataSource.Size));
			}
		}
	}
}
