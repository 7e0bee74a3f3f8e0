using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

using SBUtils;
using SBX509;
using System.Collections;
using SBStringList;
using SBRDN;
using SBHashFunction;

namespace SBCustomCertStorage {


/// <summary> Performs searching of certificates in storages.
/// </summary>
/// <remarks>
/// <para>This component is used to specify the criteria the certificates must fit to in the specified storages.</para>
/// </remarks>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ToolboxItem(true)]
public class TElCertificateLookup : TSBControlBase
{
	/// <summary>
	/// Changing the criteria restarts the search; other lookup properties do not reset FLastIndex,
	/// so changing them mid-scan applies only to certificates not yet visited.
	/// </summary>
	protected internal void  SetCriteria(int Value)
	{
		FCriteria = Value;
		FLastIndex = -1;
	}
	
	public TElCertificateLookup(System.ComponentModel.Component AOwner):base()
	{
		FLastIndex = -1;
		FIssuerRDN = new TElRelativeDistinguishedName();
		FSubjectRDN = new TElRelativeDistinguishedName();
		FEmailAddresses = new TElStringList();
		FPublicKeyHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
        FDisposed = false;
    }
	
	public TElCertificateLookup() : this(null)
	{
	}
	
	/// <summary> 
	/// Specifies the criteria certificates should fit to when searching in the storage.
	/// </summary>
	/// <remarks>
	/// <para>This property specifies the criteria <see cref="FindNext">FindNext</see> method uses to search certificates in storages.</para>
	/// </remarks>
	public int Criteria
	{
		
		get
		{
			return FCriteria;
		}
		
		set
		{
			SetCriteria(value);
		}
		
	}

	/// <summary>
	/// Specifies the options certificate search uses.
	/// </summary>
	/// <remarks>
	/// <para>This property specifies how the defined criteria are applied to certificates.</para>
	/// </remarks>
	public short Options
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
	
	/// <summary>
	/// Specifies the Issuer RDN certificate should have.
	/// </summary>
	public TElRelativeDistinguishedName IssuerRDN
	{
		
		get
		{
			return FIssuerRDN;
		}
		
	}
	
	/// <summary>
	/// Specifies the Subject RDN certificate should have.
	/// </summary>
	public TElRelativeDistinguishedName SubjectRDN
	{
		
		get
		{
			return FSubjectRDN;
		}
		
	}
	
	/// <summary>
	/// Specifies the datetime certificate's validity should include.
	/// </summary>
	/// <remarks>
	/// <para>Either just datetime when searching for certificates valid at this particular time or a period when searching for certificates valid within the timeframe.</para>
	/// </remarks>
	public System.DateTime ValidFrom
	{
		
		get
		{
			return FValidFrom;
		}
		
		set
		{
			FValidFrom = value;
		}
		
	}
	
	/// <summary>
	/// Specifies the end of the datetime range certificate's validity should include.
	/// </summary>
	public System.DateTime ValidTo
	{
		
		get
		{
			return FValidTo;
		}
		
		set
		{
			FValidTo = value;
		}
		
	}
	
	/// <summary>
	/// Specifies the public key algorithm certificate should use.
	/// </summary>
	public int PublicKeyAlgorithm
	{
		
		get
		{
			return FPublicKeyAlgorithm;
		}
		
		set
		{
			FPublicKeyAlgorithm = value;
		}
		
	}
	
	/// <summary>
	/// Specifies the signature algorithm certificate should use.
	/// </summary>
	public int SignatureAlgorithm
	{
		
		get
		{
			return FSignatureAlgorithm;
		}
		
		set
		{
			FSignatureAlgorithm = value;
		}
		
	}
	
	/// <summary>
	/// Specifies the minimal bit size of the certificate's public key.
	/// </summary>
	public int PublicKeySizeMin
	{
		
		get
		{
			return FPublicKeySizeMin;
		}
		
		set
		{
			FPublicKeySizeMin = value;
		}
		
	}
	
	/// <summary>
	/// Specifies the maximal bit size of the certificate's public key.
	/// </summary>
	public int PublicKeySizeMax
	{
		
		get
		{
			return FPublicKeySizeMax;
		}
		
		set
		{
			FPublicKeySizeMax = value;
		}
		
	}

	/// <summary>
	/// Specifies the authority key identifier certificate should have.
	/// </summary>
	public byte[] AuthorityKeyIdentifier
	{
		
		get
		{
			return FAuthorityKeyIdentifier;
		}
		
		set
		{
			FAuthorityKeyIdentifier = value;
		}
		
	}

	/// <summary>
	/// Specifies the subject key identifier certificate should have.
	/// </summary>
	public byte[] SubjectKeyIdentifier
	{
		
		get
		{
			return FSubjectKeyIdentifier;
		}
		
		set
		{
			FSubjectKeyIdentifier = value;
		}
		
	}
	
	/// <summary>
	/// Specifies the key usage flags certificate should have.
	/// </summary>
	public int KeyUsage
	{
		
		get
		{
			return FKeyUsage;
		}
		
		set
		{
			FKeyUsage = value;
		}
		
	}
	
	/// <summary>
	/// Specifies the email addresses one of which certificate should have.
	/// </summary>
	public TElStringList EmailAddresses
	{
		get { return FEmailAddresses; }
	}
	
	/// <summary>
	/// Specifies the serial number certificate should have.
	/// </summary>
	public byte[] SerialNumber
	{
		
		get
		{
			return FSerialNumber;
		}
		
		set
		{
			FSerialNumber = value;
		}
		
	}
	
	/// <summary>
	/// Specifies the hash of the certificate's public key certificate should have.
	/// </summary>
	public byte[] PublicKeyHash
	{
		
		get
		{
			return FPublicKeyHash;
		}
		
		set
		{
			FPublicKeyHash = value;
		}
		
	}
	
	/// <summary>
	/// Specifies the hash algorithm certificate public key hash should be calculated with.
	/// </summary>
	public int PublicKeyHashAlgorithm
	{
		
		get
		{
			return FPublicKeyHashAlgorithm;
		}
		
		set
		{
			FPublicKeyHashAlgorithm = value;
		}
		
	}
	
	/// <summary>
	/// Specifies the hash of the certificate certificate should have.
	/// </summary>
	public byte[] CertificateHash
	{
		
		get
		{
			return FCertificateHash;
		}
		
		set
		{
			FCertificateHash = value;
		}
		
	}
	
	/// <summary>
	/// Specifies the hash algorithm certificate hash should be calculated with.
	/// </summary>
	public int CertificateHashAlgorithm
	{
		
		get
		{
			return FCertificateHashAlgorithm;
		}
		
		set
		{
			FCertificateHashAlgorithm = value;
		}
		
	}
	
	/// <summary>
	/// Specifies how certificate's validity and the value of the <see cref="ValidFrom">ValidFrom</see> and <see cref="ValidTo">ValidTo</see> properties are related.
	/// </summary>
	public short DateLookupOptions
	{
		
		get
		{
			return FDateLookupOptions;
		}
		
		set
		{
			FDateLookupOptions = value;
		}
		
	}
	
	/// <summary>
	/// Specifies how public key size should be interpreted: as a minimal or as an exact value.
	/// </summary>
	/// <remarks>
	/// <para>Use ksloBetween to treat public key size within FPublicKeySizeMin and FPublicKeySizeMax as suitable.</para>
	/// <para>Use ksloGreater to treat only public key size not smaller than FPublicKeySizeMax as suitable.</para>
	/// <para>Use ksloSmaller to treat only public key size not greater than FPublicKeySizeMin as suitable.</para>
	/// </remarks>
	public TSBKeySizeLookupOption KeySizeLookupOption
	{
		
		get
		{
			return FKeySizeLookupOption;
		}
		
		set
		{
			FKeySizeLookupOption = value;
		}
		
	}
	
	/// <summary>
	/// Specifies how the value of the <see cref="KeyUsage">KeyUsage</see> property should be treated: as a set of usages certificate must have exactly or as a set of usages certificate must have any of.
	/// </summary>
	public short KeyUsageLookupOptions
	{
		
		get
		{
			return FKeyUsageLookupOptions;
		}
		
		set
		{
			FKeyUsageLookupOptions = value;
		}
		
	}
	
	protected internal int FLastIndex;
	private int FCriteria;
	private short FOptions;
	private TElRelativeDistinguishedName FIssuerRDN;
	private TElRelativeDistinguishedName FSubjectRDN;
	private System.DateTime FValidFrom;
	private System.DateTime FValidTo;
	private int FPublicKeyAlgorithm;
	private int FSignatureAlgorithm;
	private int FPublicKeySizeMin;
	private int FPublicKeySizeMax;
	private byte[] FAuthorityKeyIdentifier;
	private byte[] FSubjectKeyIdentifier;
	private int FKeyUsage;
	private TElStringList FEmailAddresses;
	private byte[] FSerialNumber;
	private byte[] FPublicKeyHash;
	private int FPublicKeyHashAlgorithm;
	private byte[] FCertificateHash;
	private int FCertificateHashAlgorithm;
	private short FDateLookupOptions;
	private TSBKeySizeLookupOption FKeySizeLookupOption;
	private short FKeyUsageLookupOptions;
	
	protected internal virtual int FindNext(TElCustomCertStorage Storage)
	{
        SBUtils.__Global.CheckLicenseKey();

        // The scan resumes one past the last examined index, so repeated calls walk the storage
        // once; setting Criteria resets FLastIndex to -1 and restarts from the first certificate.
        int I = FLastIndex + 1;

		while (I < Storage.Count)
		{
			// FLastIndex is updated before any test, so a certificate rejected by a continue is
			// still skipped on the next call.
			FLastIndex = I;
			
			TElX509Certificate Certificate = Storage[I];
			bool Match = false, Done = false;
            I += 1;
			
			//Checking issuer RDN
			if ((1 & FCriteria) == 1)
			{
				// Options bit 1 selects strict RDN comparison; otherwise the non-strict comparison
				// is used.
				if ((1 & FOptions) == 1)
					Done = SBRDN.__Global.CompareRDN(FIssuerRDN, Certificate.IssuerRDN);
				else
					Done = SBRDN.__Global.NonstrictCompareRDN(FIssuerRDN, Certificate.IssuerRDN);
				
				// Options bit 2 makes every selected criterion mandatory: one failure rejects the
				// certificate at once. Without it the criteria are OR-ed, so any single hit is
				// enough.
				if ((!Done) && ((2 & FOptions) == 2))
					continue;
					
				Match = Match || Done;
			}
			
			//Checking subject RDN
			if ((2 & FCriteria) == 2)
			{
				if ((1 & FOptions) == 1)
					Done = SBRDN.__Global.CompareRDN(FSubjectRDN, Certificate.SubjectRDN);
				else
					Done = SBRDN.__Global.NonstrictCompareRDN(FSubjectRDN, Certificate.SubjectRDN);
				
				if ((!Done) && ((2 & FOptions) == 2))
					continue;
					
				Match = Match || Done;
			}
			
			//Checking date
			if ((4 & FCriteria) == 4)
			{
				// Option 1 tests both certificate bounds against FValidFrom only, and options 2, 5
				// and the fallback ignore one of the two lookup dates. An unlisted value makes the
				// date criterion always pass.
				if (FDateLookupOptions == 1)
				{
					Done = (Certificate.ValidFrom <= FValidFrom) && (Certificate.ValidTo <= FValidFrom);
				}
				else if (FDateLookupOptions == 5)
				{
					Done = (Certificate.ValidFrom <= FValidFrom) && (Certificate.ValidTo >= FValidFrom);
				}
				else if (FDateLookupOptions == 7)
				{
					Done = ((Certificate.ValidFrom <= FValidFrom) && (Certificate.ValidTo >= FValidTo));
				}
				else if (FDateLookupOptions == 6)
				{
					Done = (Certificate.ValidFrom >= FValidFrom) && (Certificate.ValidTo >= FValidTo);
				}
				else if (FDateLookupOptions == 4)
				{
					Done = (Certificate.ValidFrom >= FValidFrom) && (Certificate.ValidTo <= FValidTo);
				}
				else if (FDateLookupOptions == 3)
				{
					Done = ((Certificate.ValidTo <= FValidFrom) || (Certificate.ValidFrom >= FValidTo));
				}
				else if (FDateLookupOptions == 2)
				{
					Done = ((Certificate.ValidFrom >= FValidTo) && (Certificate.ValidTo >= FValidTo));
				}
				else
				{
					Done = true;
				}
				
				if ((!Done) && ((2 & FOptions) == 2))
					continue;
					
				Match = Match || Done;
			}
			
			//Checking public key algorithm
			if ((8 & FCriteria) == 8)
			{
				Done = Certificate.PublicKeyAlgorithm == FPublicKeyAlgorithm;
				
				if ((!Done) && ((2 & FOptions) == 2))
					continue;
					
				Match = Match || Done;
			}
			
			//Checking signature algorithm
			if ((16 & FCriteria) == 16)
			{
				Done = Certificate.SignatureAlgorithm == FSignatureAlgorithm;
				
				if ((!Done) && ((2 & FOptions) == 2))
					continue;
					
				Match = Match || Done;
			}
			
			//Checking public key size
			if ((32 & FCriteria) == 32)
			{
				// An unlisted key size option makes this criterion always fail. ksloSmaller
				// compares only with FPublicKeySizeMin and ksloGreater only with
				// FPublicKeySizeMax.
				if (FKeySizeLookupOption == TSBKeySizeLookupOption.ksloSmaller)
				{
					Done = Certificate.GetPublicKeySize() <= FPublicKeySizeMin;
				}
				else if (FKeySizeLookupOption == TSBKeySizeLookupOption.ksloGreater)
				{
					Done = Certificate.GetPublicKeySize() >= FPublicKeySizeMax;
				}
				else if (FKeySizeLookupOption == TSBKeySizeLookupOption.ksloBetween)
				{
					Done = (Certificate.GetPublicKeySize() <= FPublicKeySizeMax) && (Certificate.GetPublicKeySize() >= FPublicKeySizeMin);
				}
				else
				{
					Done = false;
				}
				
				if ((!Done) && ((2 & FOptions) == 2))
					continue;
					
				Match = Match || Done;
			}
			
			//Checking authority key identifier
			if ((64 & FCriteria) == 64)
			{
                // The identifier is compared only when Included bit 1 is set, so a certificate
                // without the extension fails instead of reading an absent identifier.
                Done = ((1 & Certificate.Extensions.Included) == 1) && (SBUtils.__Global.CompareBufferType(FAuthorityKeyIdentifier, Certificate.Extensions.AuthorityKeyIdentifier.KeyIdentifier));
				
				if ((!Done) && ((2 & FOptions) == 2))
					continue;
				
				Match = Match || Done;
			}
			
			//Checking subject key identifier
			if ((128 & FCriteria) == 128)
			{
                Done = ((2 & Certificate.Extensions.Included) == 2) && (SBUtils.__Global.CompareBufferType(FSubjectKeyIdentifier, Certificate.Extensions.SubjectKeyIdentifier.KeyIdentifier));
				
				if ((!Done) && ((2 & FOptions) == 2))
					continue;
				
				Match = Match || Done;
			}
			
			//Checking key usage flags
			if ((256 & FCriteria) == 256)
			{
				// Bit 1 of KeyUsageLookupOptions requires every requested usage. Otherwise any one
				// requested usage suffices, so a zero FKeyUsage matches nothing in this branch but
				// everything in the other, given the extension is present.
				if ((1 & FKeyUsageLookupOptions) == 1)
				{
					Done = ((4 & Certificate.Extensions.Included) == 4) 
						&& (((1 & FKeyUsage) == 0) || (Certificate.Extensions.KeyUsage.DigitalSignature == true))
						&& (((2 & FKeyUsage) == 0) || (Certificate.Extensions.KeyUsage.NonRepudiation == true))
						&& (((4 & FKeyUsage) == 0) || (Certificate.Extensions.KeyUsage.KeyEncipherment == true))
						&& (((8 & FKeyUsage) == 0) || (Certificate.Extensions.KeyUsage.DataEncipherment == true))
						&& (((16 & FKeyUsage) == 0) || (Certificate.Extensions.KeyUsage.KeyAgreement == true))
						&& (((32 & FKeyUsage) == 0) || (Certificate.Extensions.KeyUsage.KeyCertSign == true))
						&& (((64 & FKeyUsage) == 0) || (Certificate.Extensions.KeyUsage.CRLSign == true))
						&& (((128 & FKeyUsage) == 0) || (Certificate.Extensions.KeyUsage.EncipherOnly == true))
						&& (((256 & FKeyUsage) == 0) || (Certificate.Extensions.KeyUsage.DecipherOnly == true))
						;
				}
				else
				{
					Done = ((4 & Certificate.Extensions.Included) == 4) && (
						(((1 & FKeyUsage) == 1) && (Certificate.Extensions.KeyUsage.DigitalSignature == true))
						|| (((2 & FKeyUsage) == 2) && (Certificate.Extensions.KeyUsage.NonRepudiation == true))
						|| (((4 & FKeyUsage) == 4) && (Certificate.Extensions.KeyUsage.KeyEncipherment == true))
						|| (((8 & FKeyUsage) == 8) && (Certificate.Extensions.KeyUsage.DataEncipherment == true))
						|| (((16 & FKeyUsage) == 16) && (Certificate.Extensions.KeyUsage.KeyAgreement == true))
						|| (((32 & FKeyUsage) == 32) && (Certificate.Extensions.KeyUsage.KeyCertSign == true))
						|| (((64 & FKeyUsage) == 64) && (Certificate.Extensions.KeyUsage.CRLSign == true))
						|| (((128 & FKeyUsage) == 128) && (Certificate.Extensions.KeyUsage.EncipherOnly == true))
						|| (((256 & FKeyUsage) == 256) && (Certificate.Extensions.KeyUsage.DecipherOnly == true))
						);
				}

				
				if ((!Done) && ((2 & FOptions) == 2))
					continue;
				
				Match = Match || Done;
			}
			
			//Checking email addresses
			if ((512 & FCriteria) == 512)
			{
				Done = false;
				
				//Checking email RDN
                var EmailList = new ArrayList();
				// E-mail values in the subject RDN are raw bytes, so each wanted address is
				// converted to bytes before the byte comparison.
				Certificate.SubjectRDN.GetValuesByOID(SBUtils.__Global.SB_CERT_OID_EMAIL.Data, EmailList);

                for (int i1 = 0; i1 < EmailList.Count; i1++)
				{
					for (int i2 = 0; i2 < FEmailAddresses.Count; i2++)
					{
						if (SBUtils.__Global.CompareMem(SBUtils.__Global.BytesOfString(FEmailAddresses[i2]), EmailList[i1] as System.Byte[]))
						{
							Done = true;
							
							// This break leaves only the inner loop; the outer loop keeps running
							// but cannot clear Done.
							break;
						}
					}
					
				}

				// Checking SAN extension
				if (!Done && ((64 & Certificate.Extensions.Included) == 64))
				{
                                        for (int i1 = 0; i1 < Certificate.Extensions.SubjectAlternativeName.Content.Count; i1++)
					{
						if (Certificate.Extensions.SubjectAlternativeName.Content[i1].RFC822Name?.Length > 0)
						{
                                                        for (int i2 = 0; i2 < FEmailAddresses.Count; i2++)
							{
								if (SBUtils.__Global.CompareStr(Certificate.Extensions.SubjectAlternativeName.Content[i1].RFC822Name, FEmailAddresses[i2]) == 0)
								{
									Done = true;
									
									break;
								}
							}
							
							if (Done)
							{
								break;
							}
						}
					}
				}

				
				if ((!Done) && ((2 & FOptions) == 2))
					continue;
				
				Match = Match || Done;
			}
			
			//Checking serial number
			if ((1024 & FCriteria) == 1024)
			{
				Done = SBX509.__Global.SerialNumberCorresponds(Certificate, FSerialNumber);
				
				if ((!Done) && ((2 & FOptions) == 2))
					continue;
				
				Match = Match || Done;
			}
			
			//Checking public key hash
			if ((2048 & FCriteria) == 2048)
			{
				byte[] PKHash = SBUtils.__Global.EmptyBuffer;
				try
				{
					int KeySize = 0;
					
					var HashFunction = new TElHashFunction(FPublicKeyHashAlgorithm);
					try
					{
						// The first call only reports the required size in KeySize; the buffer is
						// then sized and the blob read again.
						Certificate.GetPublicKeyBlob(ref PKHash, ref KeySize);
					    SBUtils.__Global.SetLength(ref PKHash, KeySize);
						Certificate.GetPublicKeyBlob(ref PKHash, ref KeySize);
						
						HashFunction.Update(PKHash, 0, KeySize);
						
						PKHash = HashFunction.Finish();
					}
					finally
					{
						object TempObj = HashFunction;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						HashFunction = TempObj as TElHashFunction;
					}
				}
				catch {}
				
				Done = SBUtils.__Global.CompareContent(PKHash, FPublicKeyHash);
				
				if ((!Done) && ((2 & FOptions) == 2))
					continue;
				
				Match = Match || Done;
			}
			
			//Checking certificate hash
			if ((4096 & FCriteria) == 4096)
			{
				byte[] CertHash = SBUtils.__Global.EmptyBuffer;
				try
				{
					int EncodedSize = 0;
					
					var HashFunction = new TElHashFunction(FCertificateHashAlgorithm);
					try
					{
						// Same two-pass pattern as the public key: read the encoded size, size the
						// buffer, then encode into it.
						Certificate.SaveToBuffer(ref CertHash, ref EncodedSize);
					    SBUtils.__Global.SetLength(ref CertHash, EncodedSize);
						Certificate.SaveToBuffer(ref CertHash, ref EncodedSize);
						
						HashFunction.Update(CertHash, 0, EncodedSize);
						
						CertHash = HashFunction.Finish();
					}
					finally
					{
						object TempObj = HashFunction;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						HashFunction = TempObj as TElHashFunction;
					}
				}
				catch {}
				
				Done = SBUtils.__Global.CompareContent(CertHash, FCertificateHash);
				
				if ((!Done) && ((2 & FOptions) == 2))
					continue;
				
				Match = Match || Done;
			}
			
			if (Match)
			{
                return I - 1;
			}
		}
				
		// -1 means no further certificate matched; FLastIndex is left at Count - 1, so later calls
		// also return -1 until Criteria is set again.
		return -1;
	}
	
	protected override void  Dispose(bool Disposing)
	{
		if (!FDisposed)
		{
			try
			{
				// Owned RDN and string list objects are freed only on explicit disposal; FDisposed
				// makes repeated calls a no-op, and base disposal runs even if freeing throws.
				if (Disposing)
				{
					{
                        object TempObj = FIssuerRDN;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						FIssuerRDN = TempObj as TElRelativeDistinguishedName;
					}
					{
                        object TempObj = FSubjectRDN;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						FSubjectRDN = TempObj as TElRelativeDistinguishedName;
					}
					{
                        object TempObj = FEmailAddresses;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						FEmailAddresses = TempObj as TElStringList;
					}
					System.GC.SuppressFinalize(this);
				}

				FDisposed = true;
			}
			finally
			{
                base.Dispose(Disposing);
            }
		}
	}

	private bool FDisposed = false;
}
}
