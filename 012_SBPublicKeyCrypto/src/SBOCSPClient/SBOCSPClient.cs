/*
 * Parses a single OCSP response entry out of an already-decoded ASN.1 tree and matches it against
 * certificates or PKCS#7 signers. It also models X.509 certificate extensions, including the
 * authority information access list. TElOCSPSingleResponse.LoadFromTag fills read-only fields from
 * a SEQUENCE tag. CertMatches or SignerMatches then recompute the issuer name and key hashes with
 * the stored hash algorithm and compare them with the loaded values. TElCertificateExtensions
 * creates one object per known extension, plus a list of other extensions, in its constructor and
 * frees them in Dispose, while TElAuthorityInformationAccessExtension decodes its DER value into
 * TElAccessDescription items, each owning a general name.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using SBUtils;
using SBASN1Tree;
using SBX509;
using SBX509Ext;
using SBPKCS7;
using SBOCSPCommon;
using static SBUtils.__Global;
using static SBASN1Tree.__Global;
using static SBX509.__Global;
using static SBX509Ext.__Global;
using static SBPKCS7.__Global;
using static SBOCSPClient.__Global;

namespace SBOCSPClient
{
	/// <summary>
	/// Holds one response entry whose fields are set only by LoadFromTag, so a fresh instance
	/// reports zero, null and default values until that call succeeds.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElOCSPSingleResponse
	{
		/// <summary>
		/// Hash algorithm code obtained from the certificate ID's algorithm identifier; CertMatches
		/// and SignerMatches hash with it so their results are comparable with the stored hashes.
		/// </summary>
		private int FHashAlgorithm;
		private byte[] FIssuerNameHash;
		private byte[] FIssuerKeyHash;
		private byte[] FSerialNumber;
		/// <summary>
		/// 0 when the status field is a primitive context tag [0], 1 when it is a constructed [1],
		/// and 2 for any other tag in that position.
		/// </summary>
		private short FCertStatus;
		private DateTime FThisUpdate;
		/// <summary>
		/// Left at DateTime.FromOADate(0) when the entry carries no usable next-update value.
		/// </summary>
		private DateTime FNextUpdate;
		private DateTime FRevocationTime;
		/// <summary>
		/// Bit set translated from the revocation reason bit string; 0 when no reason is read.
		/// </summary>
		private int FRevocationReasons;

		public int HashAlgorithm { get { return FHashAlgorithm; } }

		public byte[] IssuerNameHash { get { return FIssuerNameHash; } }

		public byte[] IssuerKeyHash { get { return FIssuerKeyHash; } }

		public byte[] SerialNumber { get { return FSerialNumber; } }

		public short CertStatus { get { return FCertStatus; } }

		public DateTime ThisUpdate { get { return FThisUpdate; } }

		public DateTime NextUpdate { get { return FNextUpdate; } }

		public DateTime RevocationTime { get { return FRevocationTime; } }

		public int RevocationReasons { get { return FRevocationReasons; } }

		/// <summary>
		/// Validates the structure step by step and throws EElOCSPError on the first mismatch, so a
		/// failure part way through can leave earlier fields already assigned. Required layout: a
		/// SEQUENCE with at least three fields, where field 0 is the certificate ID, field 1 the
		/// status and field 2 the this-update time; an optional [0] wrapper in field 3 holds the
		/// next-update time.
		/// </summary>
		public void LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			TElASN1ConstrainedTag _Tag;
			byte[] aid = null, Value = null;
			if (Tag.TagId != SB_ASN1_SEQUENCE)
				throw new EElOCSPError("Invalid single OCSP response");
			// Checks the outer shape before any cast, so the constrained-tag cast of field 0 below
			// cannot yield null.
			if ((Tag.Count < 3) || !Tag.GetField(0).CheckType(SB_ASN1_SEQUENCE, true) || !Tag.GetField(2).CheckType(SB_ASN1_GENERALIZEDTIME, false))
				throw new EElOCSPError("Invalid single OCSP response");
			_Tag = Tag.GetField(0) as TElASN1ConstrainedTag;
			// The certificate ID must have exactly four parts: algorithm identifier, issuer name
			// hash, issuer key hash and serial number, each type-checked next.
			if (_Tag.Count != 4)
				throw new EElOCSPError("Invalid single OCSP response");
			if (!_Tag.GetField(0).CheckType(SB_ASN1_SEQUENCE, true) || !_Tag.GetField(1).CheckType(SB_ASN1_OCTETSTRING, false) || !_Tag.GetField(2).CheckType(SB_ASN1_OCTETSTRING, false) || !_Tag.GetField(3).CheckType(SB_ASN1_INTEGER, false))
				throw new EElOCSPError("Invalid single OCSP response");
			// A non-zero result from the algorithm parser counts as a malformed entry.
			if (ProcessAlgorithmIdentifier(_Tag.GetField(0), ref aid, ref Value, false) != 0)
				throw new EElOCSPError("Invalid single OCSP response");
			FHashAlgorithm = GetHashAlgorithmByOID(aid);
			FIssuerNameHash = (_Tag.GetField(1) as TElASN1SimpleTag).Content;
			FIssuerKeyHash = (_Tag.GetField(2) as TElASN1SimpleTag).Content;
			// The serial number is kept as the raw INTEGER content bytes, which the matching
			// methods compare against.
			FSerialNumber = (_Tag.GetField(3) as TElASN1SimpleTag).Content;
			// Default status when field 1 is neither of the two recognised tags; no exception is
			// raised in that case.
			FCertStatus = 2;
			if (Tag.GetField(1).CheckType(0x80, false))
				FCertStatus = 0;
			else if (Tag.GetField(1).CheckType(0xA1, true))
			{
				FCertStatus = 1;
				_Tag = Tag.GetField(1) as TElASN1ConstrainedTag;
				// A revoked entry must contain at least one field; if that first field is not a
				// GeneralizedTime it is skipped rather than rejected, leaving FRevocationTime
				// unchanged.
				if (_Tag.Count < 1)
					throw new EElOCSPError("Invalid single OCSP response");
				if (_Tag.GetField(0).CheckType(SB_ASN1_GENERALIZEDTIME, false))
					FRevocationTime = GeneralizedTimeToDateTime(StringOfBytes((_Tag.GetField(0) as TElASN1SimpleTag).Content));
				FRevocationReasons = 0;
				// The reason is optional and only read when wrapped in a constructed [0] tag
				// holding exactly one primitive field.
				if ((_Tag.Count > 1) && _Tag.GetField(1).CheckType(SB_ASN1_A0, true))
				{
					_Tag = _Tag.GetField(1) as TElASN1ConstrainedTag;
					if ((_Tag.Count == 1) && (!_Tag.GetField(0).IsConstrained))
					{
						byte[] FReasons = (_Tag.GetField(0) as TElASN1SimpleTag).Content;
						int INumBits;
						// Byte 0 of a DER bit string counts unused bits, so the flags start at
						// byte 1, which fills the low eight bits, with byte 2 as the high byte.
						// Content {0x00, 0x20, 0x04} gives 0x20 + 0x400 = 0x420; shorter content
						// gives fewer or no bits.
						if (FReasons?.Length > 2)
							INumBits = FReasons[1] + (FReasons[2] << 8);
						else if (FReasons?.Length == 2)
							INumBits = FReasons[1];
						else
							INumBits = 0;
						// Bits 0x80 through 0x400 are copied unchanged, while 0x40 down to 0x2 are
						// mirrored into 0x2 up to 0x40. Tracing 0x420: 0x400 stays and 0x20
						// becomes 0x4, so the stored value is 0x404. Bit 0x1 is never copied.
						int TranslatedReasons = 0;
						if ((INumBits & 0x400) == 0x400)
							TranslatedReasons |= 0x400;
						if ((INumBits & 0x200) == 0x200)
							TranslatedReasons |= 0x200;
						if ((INumBits & 0x100) == 0x100)
							TranslatedReasons |= 0x100;
						if ((INumBits & 0x80) == 0x80)
							TranslatedReasons |= 0x80;
						if ((INumBits & 0x40) == 0x40)
							TranslatedReasons |= 0x2;
						if ((INumBits & 0x20) == 0x20)
							TranslatedReasons |= 0x4;
						if ((INumBits & 0x10) == 0x10)
							TranslatedReasons |= 0x8;
						if ((INumBits & 0x8) == 0x8)
							TranslatedReasons |= 0x10;
						if ((INumBits & 0x4) == 0x4)
							TranslatedReasons |= 0x20;
						if ((INumBits & 0x2) == 0x2)
							TranslatedReasons |= 0x40;
						FRevocationReasons = TranslatedReasons;
					}
				}
			}
			if (!Tag.GetField(2).CheckType(SB_ASN1_GENERALIZEDTIME, false))
				throw new EElOCSPError("Invalid single OCSP response");
			// The this-update time is required; its content bytes are turned into text and parsed
			// as GeneralizedTime.
			FThisUpdate = GeneralizedTimeToDateTime(StringOfBytes((Tag.GetField(2) as TElASN1SimpleTag).Content));
			int i = 3;
			FNextUpdate = DateTime.FromOADate(0);
			// Only field 3 is examined, and only as a constructed [0] tag; any later fields, or a
			// wrapper with a different layout, are ignored.
			if (((i) < Tag.Count) && Tag.GetField(i).CheckType(SB_ASN1_A0, true))
			{
				_Tag = Tag.GetField(i) as TElASN1ConstrainedTag;
				if ((_Tag.Count == 1) && (_Tag.GetField(0).CheckType(SB_ASN1_GENERALIZEDTIME, false)))
					FNextUpdate = GeneralizedTimeToDateTime(StringOfBytes((_Tag.GetField(0) as TElASN1SimpleTag).Content));
			}
		}

		/// <summary>
		/// Returns true when Cert's issuer name hash and serial number match this entry. The issuer
		/// key hash is compared as well, but only when Issuer is supplied, so passing null matches
		/// on name and serial alone.
		/// </summary>
		public bool CertMatches(TElX509Certificate Cert, TElX509Certificate Issuer = null)
		{
			byte[] NameHash = null, KeyHash = null;
			bool Result = false;
			// Any exception from hashing or comparing is swallowed and reported as no match.
			try
			{
				// Hashes are recomputed with the algorithm read from the response, so both sides
				// come from the same function.
				GetOCSPCertID(Cert, Issuer, FHashAlgorithm, ref NameHash, ref KeyHash);
				if ((CompareContent(NameHash, FIssuerNameHash)) && SerialNumberCorresponds(Cert, FSerialNumber))
				{
					if (Issuer != null)
						Result = CompareContent(KeyHash, FIssuerKeyHash);
					else
						Result = true;
				}
			}
			catch
			{
			}
			return Result;
		}

		/// <summary>
		/// Same matching rule as CertMatches, applied to a PKCS#7 signer identity; the serial is
		/// compared byte for byte with CompareContent instead of through SerialNumberCorresponds.
		/// </summary>
		public bool SignerMatches(TElPKCS7Issuer Signer, TElX509Certificate Issuer = null)
		{
			byte[] NameHash = null, KeyHash = null;
			bool Result = false;
			try
			{
				GetOCSPCertID(Signer, Issuer, FHashAlgorithm, ref NameHash, ref KeyHash);
				if ((CompareContent(NameHash, FIssuerNameHash)) && CompareContent(Signer.SerialNumber, FSerialNumber))
				{
					if (Issuer != null)
						Result = CompareContent(KeyHash, FIssuerKeyHash);
					else
						Result = true;
				}
			}
			catch
			{
			}
			return Result;
		}
	}

}

namespace SBX509Ext
{


	/// <summary>
	/// Pairs an access method OID, kept as raw bytes, with a location stored in a general name that
	/// this object creates and owns.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElAccessDescription : TSBDisposableBase
	{

		protected internal byte[] FAccessMethod;

		/// <summary>
		/// Created in the constructor and freed in Dispose; AccessLocation exposes it without a
		/// setter, so callers fill it in place.
		/// </summary>
		protected internal TElGeneralName FGeneralName;

		public byte[] AccessMethod
		{
			get
			{
				return FAccessMethod;
			}

			set
			{
				FAccessMethod = value;
			}
		}

		public TElGeneralName AccessLocation
		{
			get
			{
				return FGeneralName;
			}
		}

		/// <summary>
		/// The IsDestroying guard skips the body when destruction is already under way;
		/// base.Dispose runs in finally so the base class is released even if freeing the name
		/// throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!IsDestroying)
			{
				try
				{
					if (Disposing)
					{
						// FreeAndNil takes its argument by reference as an object, so the field is
						// routed through a temporary and copied back, leaving it null afterwards.
						object TempObject;
						TempObject = FGeneralName;
						FreeAndNil(ref TempObject);
						FGeneralName = TempObject as TElGeneralName;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElAccessDescription() : base()
        {
            FGeneralName = new TElGeneralName();
        }
	}

	/// <summary>
	/// Holds one instance per supported extension type, all created by the constructor so the
	/// getters return non-null objects until Dispose. It also holds a list of further extensions
	/// and an Included value that ClearExtensions resets to 0.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCertificateExtensions : TSBDisposableBase
	{
		protected internal TElAuthorityKeyIdentifierExtension FAuthorityKeyIdentifier;

		protected internal TElSubjectKeyIdentifierExtension FSubjectKeyIdentifier;

		protected internal TElKeyUsageExtension FKeyUsage;

		protected internal TElPrivateKeyUsagePeriodExtension FPrivateKeyUsagePeriod;

		protected internal TElCertificatePoliciesExtension FCertificatePolicies;

		protected internal TElPolicyMappingsExtension FPolicyMappings;

		protected internal TElAlternativeNameExtension FSubjectAlternativeName;

		protected internal TElAlternativeNameExtension FIssuerAlternativeName;

		protected internal TElBasicConstraintsExtension FBasicConstraints;

		protected internal TElNameConstraintsExtension FNameConstraints;

		protected internal TElPolicyConstraintsExtension FPolicyConstraints;

		protected internal TElExtendedKeyUsageExtension FExtendedKeyUsage;

		protected internal TElCRLDistributionPointsExtension FCRLDistributionPoints;

		protected internal TElAuthorityInformationAccessExtension FAuthorityInformationAccess;

		protected internal TElNetscapeCertTypeExtension FNetscapeCertType;

		protected internal TElNetscapeComment FNetscapeComment;

		protected internal TElNetscapeCAPolicy FNetscapeCAPolicy;

		protected internal TElNetscapeCARevokeURL FNetscapeCARevokeURL;

		protected internal TElNetscapeRevokeURL FNetscapeRevokeURL;

		protected internal TElNetscapeServerName FNetscapeServerName;

		protected internal TElNetscapeBaseURL FNetscapeBaseURL;

		protected internal TElNetscapeRenewalURL FNetscapeRenewalURL;

		protected internal TElCommonName FCommonName;

		protected internal TElSubjectDirectoryAttributesExtension FSubjectDirectoryAttributes;

		/// <summary>
		/// Stored and returned as given; the only other code here that changes it is
		/// ClearExtensions, which sets 0.
		/// </summary>
		protected internal int FIncluded;

		/// <summary>
		/// Holds TElCustomExtension items beyond the named ones, reached by index through the
		/// OtherExtensions indexer and resized through OtherCount.
		/// </summary>
		protected internal ArrayList FOtherList;

		protected internal void ClearOtherList()
		{
			FOtherList.Clear();
		}

		protected internal int GetOtherCount()
		{
			return FOtherList.Count;
		}

		/// <summary>
		/// Shrinks by removing from the end and grows by appending new empty TElCustomExtension
		/// objects. With 3 items and Value 1, indexes 2 then 1 are removed; with Value 5, new items
		/// are appended at indexes 3 and 4.
		/// </summary>
		protected internal void SetOtherCount(int Value)
		{
			if (Value < FOtherList.Count)
			{
				while (FOtherList.Count > Value)
				{
					TElCustomExtension _ExObject = (FOtherList[FOtherList.Count - 1] as TElCustomExtension);
					FOtherList.RemoveAt(FOtherList.Count - 1);
				}
			}
			else if (Value > FOtherList.Count)
			{
				while (FOtherList.Count < Value)
				{
					FOtherList.Add(new TElCustomExtension());
				}
			}
		}

		public TElAuthorityKeyIdentifierExtension AuthorityKeyIdentifier
		{
			get
			{
				return FAuthorityKeyIdentifier;
			}
		}

		public TElSubjectKeyIdentifierExtension SubjectKeyIdentifier
		{
			get
			{
				return FSubjectKeyIdentifier;
			}
		}

		public TElKeyUsageExtension KeyUsage
		{
			get
			{
				return FKeyUsage;
			}

			// Setters store the reference as given. Dispose later frees whatever object each field
			// holds at that time, and ClearExtensions calls Clear on it, so a null stored here
			// makes ClearExtensions throw.
			set
			{
				FKeyUsage = value;
			}
		}

		public TElPrivateKeyUsagePeriodExtension PrivateKeyUsagePeriod
		{
			get
			{
				return FPrivateKeyUsagePeriod;
			}

			set
			{
				FPrivateKeyUsagePeriod = value;
			}
		}

		public TElCertificatePoliciesExtension CertificatePolicies
		{
			get
			{
				return FCertificatePolicies;
			}
		}

		public TElPolicyMappingsExtension PolicyMappings
		{
			get
			{
				return FPolicyMappings;
			}

			set
			{
				FPolicyMappings = value;
			}
		}

		public TElAlternativeNameExtension SubjectAlternativeName
		{
			get
			{
				return FSubjectAlternativeName;
			}

			set
			{
				FSubjectAlternativeName = value;
			}
		}

		public TElAlternativeNameExtension IssuerAlternativeName
		{
			get
			{
				return FIssuerAlternativeName;
			}

			set
			{
				FIssuerAlternativeName = value;
			}
		}

		public TElBasicConstraintsExtension BasicConstraints
		{
			get
			{
				return FBasicConstraints;
			}

			set
			{
				FBasicConstraints = value;
			}
		}

		public TElNameConstraintsExtension NameConstraints
		{
			get
			{
				return FNameConstraints;
			}
		}

		public TElPolicyConstraintsExtension PolicyConstraints
		{
			get
			{
				return FPolicyConstraints;
			}

			set
			{
				FPolicyConstraints = value;
			}
		}

		public TElExtendedKeyUsageExtension ExtendedKeyUsage
		{
			get
			{
				return FExtendedKeyUsage;
			}
		}

		public TElCRLDistributionPointsExtension CRLDistributionPoints
		{
			get
			{
				return FCRLDistributionPoints;
			}
		}

		public TElAuthorityInformationAccessExtension AuthorityInformationAccess
		{
			get
			{
				return FAuthorityInformationAccess;
			}
		}

		public TElNetscapeCertTypeExtension NetscapeCertType
		{
			get
			{
				return FNetscapeCertType;
			}

			set
			{
				FNetscapeCertType = value;
			}
		}

		public TElNetscapeComment NetscapeComment
		{
			get
			{
				return FNetscapeComment;
			}

			set
			{
				FNetscapeComment = value;
			}
		}

		public TElNetscapeBaseURL NetscapeBaseURL
		{
			get
			{
				return FNetscapeBaseURL;
			}

			set
			{
				FNetscapeBaseURL = value;
			}
		}

		public TElNetscapeRevokeURL NetscapeRevokeURL
		{
			get
			{
				return FNetscapeRevokeURL;
			}

			set
			{
				FNetscapeRevokeURL = value;
			}
		}

		public TElNetscapeCARevokeURL NetscapeCARevokeURL
		{
			get
			{
				return FNetscapeCARevokeURL;
			}

			set
			{
				FNetscapeCARevokeURL = value;
			}
		}

		public TElNetscapeRenewalURL NetscapeRenewalURL
		{
			get
			{
				return FNetscapeRenewalURL;
			}

			set
			{
				FNetscapeRenewalURL = value;
			}
		}

		public TElNetscapeCAPolicy NetscapeCAPolicy
		{
			get
			{
				return FNetscapeCAPolicy;
			}

			set
			{
				FNetscapeCAPolicy = value;
			}
		}

		public TElNetscapeServerName NetscapeServerName
		{
			get
			{
				return FNetscapeServerName;
			}

			set
			{
				FNetscapeServerName = value;
			}
		}

		public TElCommonName CommonName
		{
			get
			{
				return FCommonName;
			}

			set
			{
				FCommonName = value;
			}
		}

		public TElSubjectDirectoryAttributesExtension SubjectDirectoryAttributes
		{
			get
			{
				return FSubjectDirectoryAttributes;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElCustomExtension GetOtherExtensions(int Index)
		{
			return (FOtherList[Index] as TElCustomExtension);
		}

		/// <summary>
		/// Read-only indexer over the other-extension list; an index outside 0 to OtherCount-1
		/// makes ArrayList throw ArgumentOutOfRangeException.
		/// </summary>
		[IndexerName("OtherExtensions")]
		public TElCustomExtension this[int Index]
		{
			get
			{
				return GetOtherExtensions(Index);
			}
		}

		public int OtherCount
		{
			get
			{
				return GetOtherCount();
			}

			set
			{
				SetOtherCount(value);
			}
		}

		public int Included
		{
			get
			{
				return FIncluded;
			}

			set
			{
				FIncluded = value;
			}
		}

		/// <summary>
		/// Frees every extension object and the other-extension list, nulling each field; the other
		/// list is emptied before being freed, and base.Dispose runs in finally regardless.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!IsDestroying)
			{
				try
				{
					if (Disposing)
					{
						object TempObject;
						TempObject = FAuthorityKeyIdentifier;
						FreeAndNil(ref TempObject);
						FAuthorityKeyIdentifier = TempObject as
							TElAuthorityKeyIdentifierExtension;
						TempObject = FKeyUsage;
						FreeAndNil(ref TempObject);
						FKeyUsage = TempObject as TElKeyUsageExtension;
						TempObject = FPrivateKeyUsagePeriod;
						FreeAndNil(ref TempObject);
						FPrivateKeyUsagePeriod = TempObject as
							TElPrivateKeyUsagePeriodExtension;
						TempObject = FSubjectAlternativeName;
						FreeAndNil(ref TempObject);
						FSubjectAlternativeName = TempObject as
							TElAlternativeNameExtension;
						TempObject = FIssuerAlternativeName;
						FreeAndNil(ref TempObject);
						FIssuerAlternativeName = TempObject as
							TElAlternativeNameExtension;
						TempObject = FBasicConstraints;
						FreeAndNil(ref TempObject);
						FBasicConstraints = TempObject as
							TElBasicConstraintsExtension;
						TempObject = FExtendedKeyUsage;
						FreeAndNil(ref TempObject);
						FExtendedKeyUsage = TempObject as
							TElExtendedKeyUsageExtension;
						TempObject = FPolicyMappings;
						FreeAndNil(ref TempObject);
						FPolicyMappings = TempObject as
							TElPolicyMappingsExtension;
						TempObject = FNameConstraints;
						FreeAndNil(ref TempObject);
						FNameConstraints = TempObject as
							TElNameConstraintsExtension;
						TempObject = FPolicyConstraints;
						FreeAndNil(ref TempObject);
						FPolicyConstraints = TempObject as
							TElPolicyConstraintsExtension;
						TempObject = FSubjectKeyIdentifier;
						FreeAndNil(ref TempObject);
						FSubjectKeyIdentifier = TempObject as
							TElSubjectKeyIdentifierExtension;
						TempObject = FCertificatePolicies;
						FreeAndNil(ref TempObject);
						FCertificatePolicies = TempObject as
							TElCertificatePoliciesExtension;
						TempObject = FCRLDistributionPoints;
						FreeAndNil(ref TempObject);
						FCRLDistributionPoints = TempObject as
							TElCRLDistributionPointsExtension;
						TempObject = FAuthorityInformationAccess;
						FreeAndNil(ref TempObject);
						FAuthorityInformationAccess = TempObject as
							TElAuthorityInformationAccessExtension;
						TempObject = FNetscapeCertType;
						FreeAndNil(ref TempObject);
						FNetscapeCertType = TempObject as
							TElNetscapeCertTypeExtension;
						TempObject = FNetscapeCAPolicy;
						FreeAndNil(ref TempObject);
						FNetscapeCAPolicy = TempObject as TElNetscapeCAPolicy;
						TempObject = FNetscapeCARevokeURL;
						FreeAndNil(ref TempObject);
						FNetscapeCARevokeURL = TempObject as TElNetscapeCARevokeURL;
						TempObject = FNetscapeRevokeURL;
						FreeAndNil(ref TempObject);
						FNetscapeRevokeURL = TempObject as TElNetscapeRevokeURL;
						TempObject = FNetscapeServerName;
						FreeAndNil(ref TempObject);
						FNetscapeServerName = TempObject as TElNetscapeServerName;
						TempObject = FNetscapeBaseURL;
						FreeAndNil(ref TempObject);
						FNetscapeBaseURL = TempObject as TElNetscapeBaseURL;
						TempObject = FNetscapeRenewalURL;
						FreeAndNil(ref TempObject);
						FNetscapeRenewalURL = TempObject as TElNetscapeRenewalURL;
						TempObject = FNetscapeComment;
						FreeAndNil(ref TempObject);
						FNetscapeComment = TempObject as TElNetscapeComment;
						TempObject = FCommonName;
						FreeAndNil(ref TempObject);
						FCommonName = TempObject as TElCommonName;
						TempObject = FSubjectDirectoryAttributes;
						FreeAndNil(ref TempObject);
						FSubjectDirectoryAttributes = TempObject as
							TElSubjectDirectoryAttributesExtension;
						ClearOtherList();
						TempObject = FOtherList;
						FreeAndNil(ref TempObject);
						FOtherList = TempObject as ArrayList;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		/// <summary>
		/// Constructs every extension object up front; the two alternative-name instances differ
		/// only by the flag passed, false for the subject and true for the issuer.
		/// </summary>
		public TElCertificateExtensions() : base()
		{
			FAuthorityKeyIdentifier = new TElAuthorityKeyIdentifierExtension();
			FSubjectKeyIdentifier = new TElSubjectKeyIdentifierExtension();
			FKeyUsage = new TElKeyUsageExtension();
			FPrivateKeyUsagePeriod = new TElPrivateKeyUsagePeriodExtension();
			FSubjectAlternativeName = new TElAlternativeNameExtension(false);
			FIssuerAlternativeName = new TElAlternativeNameExtension(true);
			FBasicConstraints = new TElBasicConstraintsExtension();
			FExtendedKeyUsage = new TElExtendedKeyUsageExtension();
			FPolicyMappings = new TElPolicyMappingsExtension();
			FNameConstraints = new TElNameConstraintsExtension();
			FPolicyConstraints = new TElPolicyConstraintsExtension();
			FCertificatePolicies = new TElCertificatePoliciesExtension();
			FCRLDistributionPoints =
				new TElCRLDistributionPointsExtension();
			FAuthorityInformationAccess =
				new TElAuthorityInformationAccessExtension();
			FNetscapeCertType = new TElNetscapeCertTypeExtension();
			FNetscapeCAPolicy = new TElNetscapeCAPolicy();
			FNetscapeCARevokeURL = new TElNetscapeCARevokeURL();
			FNetscapeRevokeURL = new TElNetscapeRevokeURL();
			FNetscapeServerName = new TElNetscapeServerName();
			FNetscapeBaseURL = new TElNetscapeBaseURL();
			FNetscapeRenewalURL = new TElNetscapeRenewalURL();
			FNetscapeComment = new TElNetscapeComment();
			FCommonName = new TElCommonName();
			FSubjectDirectoryAttributes =
				new TElSubjectDirectoryAttributesExtension();
			FOtherList = new ArrayList();
		}

		/// <summary>
		/// Returns false instead of throwing when Index is at or past the end; a negative Index
		/// passes the check and ArrayList.RemoveAt throws.
		/// </summary>
		public bool RemoveOther(int Index)
		{
			bool result;
			if (Index < FOtherList.Count)
			{
				FOtherList.RemoveAt(Index);
				result = true;
			}
			else
				result = false;
			return result;
		}

		/// <summary>
		/// Resets each named extension through its own Clear, empties the other list and sets
		/// Included to 0, keeping the objects themselves so the properties stay non-null.
		/// </summary>
		public void ClearExtensions()
		{
			FAuthorityKeyIdentifier.Clear();
			FSubjectKeyIdentifier.Clear();
			FKeyUsage.Clear();
			FPrivateKeyUsagePeriod.Clear();
			FCertificatePolicies.Clear();
			FPolicyMappings.Clear();
			FSubjectAlternativeName.Clear();
			FIssuerAlternativeName.Clear();
			FBasicConstraints.Clear();
			FNameConstraints.Clear();
			FPolicyConstraints.Clear();
			FExtendedKeyUsage.Clear();
			FCRLDistributionPoints.Clear();
			FAuthorityInformationAccess.Clear();
			FNetscapeCertType.Clear();
			FNetscapeComment.Clear();
			FNetscapeCAPolicy.Clear();
			FNetscapeCARevokeURL.Clear();
			FNetscapeRevokeURL.Clear();
			FNetscapeServerName.Clear();
			FNetscapeBaseURL.Clear();
			FNetscapeRenewalURL.Clear();
			FCommonName.Clear();
			FSubjectDirectoryAttributes.Clear();
			ClearOtherList();
			FIncluded = 0;
		}
	}

	/// <summary>
	/// Keeps a list of TElAccessDescription items, filled by decoding in SetValue or created empty
	/// through Count.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElAuthorityInformationAccessExtension :
		TElCustomExtension
	{

		protected internal ArrayList FList;

		protected internal int GetCount()
		{
			return FList.Count;
		}

		/// <summary>
		/// Shrinking removes the tail with one RemoveRange call: Count 5 set to 2 removes 3 items
		/// starting at index 2. Growing appends new empty descriptions, and a negative value makes
		/// RemoveRange throw.
		/// </summary>
		protected internal void SetCount(int Value)
		{
			if (Value < FList.Count)
				FList.RemoveRange(Value, FList.Count - Value);
			else
			{
				while (FList.Count < Value)
				{
					FList.Add(new TElAccessDescription());
				}
			}
		}

		protected internal void ClearList()
		{
			FList.Clear();
		}

		protected internal override void Clear()
		{
			ClearList();
		}

		/// <summary>
		/// The OID is fixed by this class, and SetOID ignores any value assigned, so the extension
		/// always reports the authority information access OID.
		/// </summary>
		protected internal override byte[] GetOID()
		{
			return SB_CERT_OID_AUTHORITY_INFORMATION_ACCESS;
		}

		protected internal override void SetOID(byte[] Value)
		{
		}

		/// <summary>
		/// The base class receives the raw value first; the bytes are then decoded into access
		/// descriptions that are appended to FList, and entries already in the list stay.
		/// </summary>
		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);
			TElASN1ConstrainedTag Seq = new TElASN1ConstrainedTag();
			try
			{
				// The buffer must decode to exactly one top-level SEQUENCE holding the
				// descriptions; otherwise RaiseInvalidExtensionError is called.
				if (Seq.LoadFromBuffer(Value))
				{
					if ((Seq.Count == 1) && Seq.GetField(0).CheckType(SB_ASN1_SEQUENCE, true))
					{
						TElASN1ConstrainedTag Descriptions = Seq.GetField(0) as TElASN1ConstrainedTag;
						int DescriptionCount = Descriptions.Count;
						for (int i = 0; i < DescriptionCount; i++)
						{
							// Each description must itself be a SEQUENCE, or
							// RaiseInvalidExtensionError is called. An inner SEQUENCE without
							// exactly two fields, or without an OBJECT identifier first, is
							// skipped silently.
							if (Descriptions.GetField(i).CheckType(SB_ASN1_SEQUENCE, true))
							{
								TElASN1ConstrainedTag Entry = Descriptions.GetField(i) as TElASN1ConstrainedTag;
								if ((Entry.Count == 2) && Entry.GetField(0).CheckType(SB_ASN1_OBJECT, false))
								{
									TElAccessDescription descr = new TElAccessDescription();
									descr.FAccessMethod = (Entry.GetField(0) as TElASN1SimpleTag).Content;
									// The second field is passed as it is to the general name's
									// LoadFromTag, with no type check here.
									descr.FGeneralName.LoadFromTag(Entry.GetField(1));
									FList.Add(descr);
								}
							}
							else
								RaiseInvalidExtensionError();
						}
					}
					else
						RaiseInvalidExtensionError();
				}
				else
					RaiseInvalidExtensionError();
			}
			finally
			{
				// The temporary tag tree is freed in finally, whether decoding succeeded or raised
				// an error.
				object TempObject;
				TempObject = Seq;
				FreeAndNil(ref TempObject);
				Seq = TempObject as TElASN1ConstrainedTag;
			}
		}

		public int Count
		{
			get
			{
				return GetCount();
			}

			set
			{
				SetCount(value);
			}
		}

		/// <summary>
		/// Empties and then frees the description list before the base class disposes.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!IsDestroying)
			{
				try
				{
					if (Disposing)
					{
						ClearList();
						object TempObject;
						TempObject = FList;
						FreeAndNil(ref TempObject);
						FList = TempObject as ArrayList;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		/// <summary>
		/// Returns the item at Index cast to TElAccessDescription; out-of-range indexes throw from
		/// ArrayList.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElAccessDescription GetAccessDescriptions(int Index)
		{
			return (FList[Index] as TElAccessDescription);
		}

		[IndexerName("AccessDescriptions")]
		public TElAccessDescription this[int Index]
		{
			get
			{
				return GetAccessDescriptions(Index);
			}
		}

		public TElAuthorityInformationAccessExtension() : base()
		{
			FList = new ArrayList();
		}

		/// <summary>
		/// Removes the description at Index; reading FList[Index] first means an out-of-range index
		/// throws before anything is removed.
		/// </summary>
		public void Remove(int Index)
		{
			TElAccessDescription ADescr = (FList[Index] as TElAccessDescription);
			FList.RemoveAt(Index);
		}
	}
}
