/*
 * Reads a certificate revocation list from raw DER, Base64 or PEM bytes into its issuer name,
 * update times, signature algorithm, revoked entries and extensions, and keeps both the decoded
 * bytes and the signed to-be-signed part. LoadFromBuffer is the single entry point for loading:
 * the stream and PEM loaders end in it, and it hands the inner list to ParseCertList, which calls
 * ParseRevokedCertificates for the entries. SaveToBuffer emits only the bytes kept by the last
 * successful load, so Assign and the PEM saver depend on a prior load. Add, Remove and IndexOf
 * first check that a certificate's issuer names carry every attribute of the list's issuer, then
 * match serial numbers. Validate checks the signature over the kept to-be-signed bytes with the
 * signer certificate's key.
 */
namespace SBCRL 
{
	using System;
	using System.Runtime.InteropServices;
	using System.ComponentModel;
	using SBRDN;
	using SBAlgorithmIdentifier;
	using SBX509;
	using SBASN1Tree;
	using SBUtils;
	using SBCustomCrypto;
	using SBPEM;
	using SBCryptoProv;
	using SBPublicKeyCrypto;
	
	
	/// <summary>
	/// Contains certificate revocation.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[System.ComponentModel.ToolboxItem(true)]
	public class TElCertificateRevocationList : TSBControlBase
	{
		/// <summary>
		/// Result codes returned by the load, save and validate methods; 0 means success.
		/// </summary>
		private const int SB_CERT_NO_ERROR = 0;
		private const int SB_CERT_ERROR_UNEXPECTED_CERTIFICATE_CONTENT = 8705;
		private const int SB_CERT_ERROR_INVALID_ALGORITHM_IDENTIFIER = 8706;
		private const int SB_CERT_ERROR_ISSUER_NOT_FOUND = 8707;
		private const int SB_CERT_ERROR_BAD_CERTIFICATE_SIGNATURE = 8708;
		private const int SB_ERROR_UNKNOWN_VERSION = 8709;
		private const int SB_CERT_ERROR_UNSUPPORTED_ALGORITHM = 8710;
		private const int SB_CERT_ERROR_INVALID_CERTIFICATE = 8711;
		private const int SB_CERT_ERROR_INTERNAL_ERROR = 8716;
		private const int SB_CERT_ERROR_INSUFFICIENT_BUFFER = 8717;
		private const int SB_CERT_ERROR_NO_SIGNED_DATA = 8718;
		private const int SB_CERT_ERROR_UNSUPPORTED_TYPE = 8719;
		
		/// <summary>
		/// DER tag bytes; 0xA0 is the constructed context-specific [0] tag that wraps the
		/// list-level extensions.
		/// </summary>
		private const byte SB_ASN1_INTEGER = 0x02;
		private const byte SB_ASN1_BIT_STRING = 0x03;
		private const byte SB_ASN1_UTC = 0x17;
		private const byte SB_ASN1_GENERALIZEDTIME = 0x18;
		private const byte SB_ASN1_SEQUENCE = 0x30;
		private const byte SB_ASN1_CRL_EXTENSIONS = 0xA0;
		
		/// <summary>
		/// Issuer name attributes, created in the constructor, filled by ParseCertList and freed in
		/// Dispose.
		/// </summary>
		protected TElRelativeDistinguishedName FIssuer;
		
		protected System.DateTime FThisUpdate;
		
		/// <summary>
		/// DateTime.MinValue stands for an absent nextUpdate, both when parsing and when saving.
		/// </summary>
		protected System.DateTime FNextUpdate;
		
		/// <summary>
		/// 0 after LoadFromBuffer resets it, 2 once an explicit version field is parsed; only
		/// version 2 lets list or entry extensions load.
		/// </summary>
		protected int FVersion;
		
		protected string FLocation;
		
		protected System.Collections.ArrayList FItems;
		
		protected bool FDisposed;
		
		/// <summary>
		/// Signature value taken from the BIT STRING, with a leading zero unused-bits byte dropped.
		/// </summary>
		protected byte[] FSignature;
		
		/// <summary>
		/// Stays null until a list is parsed; ParseCertList frees and replaces it on every load.
		/// </summary>
		protected TElAlgorithmIdentifier FSignatureAlgorithm;
		
		protected TElCRLExtensions FExtensions;
		
        /// <summary>
        /// Exact encoded bytes of the to-be-signed list, copied from the input so Validate checks
        /// the signature over the original encoding.
        /// </summary>
        protected byte[] FTBS;

        /// <summary>
        /// Decoded bytes of the last successful load; ClearList empties it and SaveToBuffer returns
        /// it unchanged.
        /// </summary>
        protected byte[] FCRLBinary;

        /// <summary>
        /// Returns the loaded algorithm's numeric ID, or 32767 when no list has been parsed yet.
        /// </summary>
        protected int GetSignatureAlgorithm()
		{
			int Result;
			if (FSignatureAlgorithm != null)
				Result = (int) FSignatureAlgorithm.Algorithm;
			else
				 Result = 32767;
			return Result;
		}
		
		/// <summary>
		/// Walks the to-be-signed fields with the cursor Idx: optional version, signature
		/// algorithm, issuer, thisUpdate, optional nextUpdate, optional revoked list, optional [0]
		/// extensions. For a version 1 list the first field is the constructed algorithm
		/// identifier, so the version branch is skipped and FVersion stays 0.
		/// </summary>
		protected int ParseCertList(TElASN1ConstrainedTag Tag)
		{
			int Result;
			int Idx;
			Result = SB_CERT_ERROR_UNEXPECTED_CERTIFICATE_CONTENT;
			if (Tag.TagId != SB_ASN1_SEQUENCE)
				return Result;
			if (Tag.Count < 1)
				return Result;
			Idx = 0;
			// A primitive first field can only be the version: a one-byte INTEGER holding 1 or 2,
			// recorded as version 2.
			if (!Tag.GetField(Idx).IsConstrained)
			{
				if ((Tag.GetField(Idx).TagId != SB_ASN1_INTEGER) || ((((TElASN1SimpleTag) (Tag.GetField(Idx))).Content != null) ? ((System.Array) ((TElASN1SimpleTag) (Tag.GetField(Idx))).Content).Length : 0) != 1 ||
				   ((((((TElASN1SimpleTag) (Tag.GetField(Idx))).Content[0] != 0x02) && (((TElASN1SimpleTag) (Tag.GetField(Idx))).Content[0] != 0x01)))))
					return Result;
				FVersion = 2;
				Idx = Idx + 1;
			}
			// Frees the algorithm left by a previous load before a new one is created.
			if (FSignatureAlgorithm != null)
			{
				object TempObj = FSignatureAlgorithm;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				FSignatureAlgorithm = (TElAlgorithmIdentifier)TempObj;
			}
			try
			{
				// A primitive field here fails the cast; any failure is reported as an invalid
				// algorithm identifier.
				FSignatureAlgorithm = TElAlgorithmIdentifier.CreateFromTag((TElASN1ConstrainedTag) (Tag.GetField(Idx)));
			}
			catch (Exception)
			{
				Result = SB_CERT_ERROR_INVALID_ALGORITHM_IDENTIFIER;
				return Result;
			}
			// Resets the code so each early return below reports unexpected content.
			Result = SB_CERT_ERROR_UNEXPECTED_CERTIFICATE_CONTENT;
			Idx = Idx + 1;
			if (Idx >= Tag.Count)
				return Result;
			if (!Tag.GetField(Idx).IsConstrained)
				return Result;
			if (!FIssuer.LoadFromTag((TElASN1ConstrainedTag) (Tag.GetField(Idx)), false))
				return Result;
			Idx = Idx + 1;
			if (Idx >= Tag.Count)
				return Result;
			if (Tag.GetField(Idx).IsConstrained)
				return Result;
			// thisUpdate is required and may be either UTCTime or GeneralizedTime.
			if (Tag.GetField(Idx).TagId == SB_ASN1_UTC)
			{
				FThisUpdate = SBUtils.__Global.UTCTimeToDateTime(SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag) (Tag.GetField(Idx))).Content), false);
			}
			else
			{
				if (Tag.GetField(Idx).TagId == SB_ASN1_GENERALIZEDTIME)
				{
					FThisUpdate = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag) (Tag.GetField(Idx))).Content));
				}
				else
				{
					return Result;
				}
			}
			Idx = Idx + 1;
			// Past this point the list is already complete, so running out of fields returns
			// success.
			Result = SB_CERT_NO_ERROR;
			if (Idx >= Tag.Count)
			{
				FNextUpdate = System.DateTime.MinValue;
				return Result;
			}
			else
			{
				// nextUpdate is optional; a constructed field here is left for the revoked-list
				// check below.
				if (!Tag.GetField(Idx).IsConstrained)
				{
					if (Tag.GetField(Idx).TagId == SB_ASN1_UTC)
					{
						FNextUpdate = SBUtils.__Global.UTCTimeToDateTime(SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag) (Tag.GetField(Idx))).Content), false);
					}
					else
					{
						if (Tag.GetField(Idx).TagId == SB_ASN1_GENERALIZEDTIME)
						{
							FNextUpdate = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag) (Tag.GetField(Idx))).Content));
						}
						else
						{
							return Result;
						}
					}
					Idx = Idx + 1;
				}
			}
			if (Idx >= Tag.Count)
				return Result;
			// An error from ParseRevokedCertificates ends parsing and is returned; if extensions
			// follow, their outcome decides the result.
			if (Tag.GetField(Idx).IsConstrained && (Tag.GetField(Idx).TagId == SB_ASN1_SEQUENCE))
			{
				Result = ParseRevokedCertificates((TElASN1ConstrainedTag) (Tag.GetField(Idx)));
				if (Result != 0)
					return Result;
				Idx = Idx + 1;
			}
			if (Idx >= Tag.Count)
				return Result;
			// List extensions are accepted only after a version 2 field; their loader's result
			// becomes the method's result.
			if (Tag.GetField(Idx).IsConstrained && (Tag.GetField(Idx).TagId == SB_ASN1_CRL_EXTENSIONS))
			{
				if (FVersion != 2)
				{
					Result = SB_ERROR_UNKNOWN_VERSION;
					return Result;
				}
				Result = FExtensions.LoadFromTag((TElASN1ConstrainedTag) (Tag.GetField(Idx)));
			}
			else
				return Result;
			return Result;
		}
		
        /// <summary>
        /// Each entry must be a SEQUENCE of serial INTEGER, revocation date and optional
        /// extensions; entries are appended to FItems in encoded order, and entries added before a
        /// malformed one remain in the list.
        /// </summary>
        protected int ParseRevokedCertificates(TElASN1ConstrainedTag Tag)
		{
			int Result;
			int Idx;
			TElASN1ConstrainedTag cert;
			byte[] serial;
			System.DateTime rdate;
			TElRevocationItem item;

			rdate = System.DateTime.MinValue;
			Result = SB_CERT_ERROR_UNEXPECTED_CERTIFICATE_CONTENT;
			if (Tag.TagId != SB_ASN1_SEQUENCE)
				return Result;
			for (Idx = 0; Idx <= Tag.Count - 1; Idx ++)
			{
				if (!Tag.GetField(Idx).IsConstrained || (Tag.GetField(Idx).TagId != SB_ASN1_SEQUENCE))
					return Result;
				cert = (TElASN1ConstrainedTag) (Tag.GetField(Idx));
				if (cert.Count < 2)
					return Result;
				if ((cert.GetField(0).IsConstrained) || (cert.GetField(0).TagId != SB_ASN1_INTEGER))
					return Result;
				// Keeps the INTEGER content bytes as the serial number, leading zero bytes
				// included.
				serial = ((TElASN1SimpleTag) (cert.GetField(0))).Content;
				if (!cert.GetField(1).IsConstrained && (cert.GetField(1).TagId == SB_ASN1_UTC))
				{
					rdate = SBUtils.__Global.UTCTimeToDateTime(SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag) (cert.GetField(1))).Content), false);
				}
				else
				{
					if (!cert.GetField(1).IsConstrained && (cert.GetField(1).TagId == SB_ASN1_GENERALIZEDTIME))
					{
						rdate = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag) (cert.GetField(1))).Content));
					}
					else
					{
						return Result;
					}
				}
				// An entry with a third field carries extensions, which are allowed only in
				// version 2 lists.
				if ((cert.Count == 3) && (FVersion != 2))
				{
					Result = SB_ERROR_UNKNOWN_VERSION;
					return Result;
				}
				item = new TElRevocationItem();
				if (cert.Count == 3)
					Result = item.Extensions.LoadFromTag((TElASN1ConstrainedTag) (cert.GetField(2)));
				item.SerialNumber = serial;
				item.RevocationDate = rdate;
				FItems.Add(item);
			}
			return 0;
		}
		
        /// <summary>
        /// Builds a to-be-signed tag tree in the same field order ParseCertList reads, always
        /// writing version value 1; FSignatureAlgorithm must be set before calling.
        /// </summary>
        protected void SaveCertList(TElASN1ConstrainedTag Tag, TElX509Certificate Certificate)
		{
			TElASN1ConstrainedTag elem;
			TElASN1SimpleTag stag;
			Tag.TagId = SB_ASN1_SEQUENCE;
			stag =(TElASN1SimpleTag) (Tag.GetField(Tag.AddField(false)));
			stag.TagId = SB_ASN1_INTEGER;
			stag.Content = SBUtils.__Global.GetByteArrayFromByte(0x01);
			elem = (TElASN1ConstrainedTag) (Tag.GetField(Tag.AddField(true)));
			FSignatureAlgorithm.SaveToTag(elem);
			elem = (TElASN1ConstrainedTag) (Tag.GetField(Tag.AddField(true)));
			FIssuer.SaveToTag(elem);
			stag = (TElASN1SimpleTag) (Tag.GetField(Tag.AddField(false)));
			// Dates before year 2050 are written as UTCTime and later ones as GeneralizedTime, so
			// 2049-12-31 gives UTCTime and 2050-01-01 gives GeneralizedTime.
			if (FThisUpdate.Year < 2050)
			{
				stag.TagId = SB_ASN1_UTC;
				stag.Content = (byte[]) (TBufferTypeConst) SBUtils.__Global.DateTimeToUTCTime(FThisUpdate, false);
			}
			else
			{
				stag.TagId = SB_ASN1_GENERALIZEDTIME;
				stag.Content = (byte[]) (TBufferTypeConst) SBUtils.__Global.DateTimeToGeneralizedTime(FThisUpdate);
			}
			// A MinValue nextUpdate is left out entirely.
			if (FNextUpdate != System.DateTime.MinValue)
			{
				stag = (TElASN1SimpleTag) (Tag.GetField(Tag.AddField(false)));
				if (FNextUpdate.Year < 2050)
				{
					stag.TagId = SB_ASN1_UTC;
					stag.Content = (byte[]) (TBufferTypeConst) SBUtils.__Global.DateTimeToUTCTime(FNextUpdate, false);
				}
				else
				{
					stag.TagId = SB_ASN1_GENERALIZEDTIME;
					stag.Content = (byte[]) (TBufferTypeConst) SBUtils.__Global.DateTimeToGeneralizedTime(FNextUpdate);

				}
			}
			// The revoked list is optional and is omitted when FItems is empty.
			if (FItems.Count > 0)
			{
				elem = (TElASN1ConstrainedTag) (Tag.GetField(Tag.AddField(true)));
				SaveRevokedCertificates(elem);
			}
			// Extensions are written only when a known extension flag is set or other extensions
			// exist; FExtensions fills an inner element inside the [0] wrapper.
			if ((FExtensions.Included != 0x00) || (FExtensions.OtherCount > 0))
			{
				elem = (TElASN1ConstrainedTag) (Tag.GetField(Tag.AddField(true)));
				elem.TagId = SB_ASN1_CRL_EXTENSIONS;
				elem = (TElASN1ConstrainedTag) (elem.GetField(elem.AddField(true)));
				FExtensions.SaveToTag(elem);
			}
		}
		
        /// <summary>
        /// Writes one SEQUENCE per item, in FItems order, with serial, date and optional
        /// extensions.
        /// </summary>
        protected void SaveRevokedCertificates(TElASN1ConstrainedTag Tag)
		{
			int i;
			TElASN1ConstrainedTag elem, cract;
			TElASN1SimpleTag stag;
			Tag.TagId = SB_ASN1_SEQUENCE;
			for (i = 0; i <= FItems.Count - 1; i ++)
			{
				elem =(TElASN1ConstrainedTag) (Tag.GetField(Tag.AddField(true)));
				elem.TagId = SB_ASN1_SEQUENCE;
				stag =(TElASN1SimpleTag) (elem.GetField(elem.AddField(false)));
				stag.TagId = SB_ASN1_INTEGER;
				stag.Content = ((TElRevocationItem) (FItems[i])).SerialNumber;
				stag = (TElASN1SimpleTag) (elem.GetField(elem.AddField(false)));
				if (((TElRevocationItem) (FItems[i])).RevocationDate.Year < 2050)
				{
					stag.TagId = SB_ASN1_UTC;
					stag.Content = (byte[]) (TBufferTypeConst) SBUtils.__Global.DateTimeToUTCTime(((TElRevocationItem) (FItems[i])).RevocationDate, false);
				}
				else
				{
					stag.TagId = SB_ASN1_GENERALIZEDTIME;
					stag.Content = (byte[]) (TBufferTypeConst) SBUtils.__Global.DateTimeToGeneralizedTime(((TElRevocationItem) (FItems[i])).RevocationDate);
				}
				// Entry extensions are written only when the entry has any.
				if ((((TElRevocationItem) (FItems[i])).Extensions.Included != 0x00) || (((TElRevocationItem) (FItems[i])).Extensions.OtherCount > 0))
				{
					cract = (TElASN1ConstrainedTag) (elem.GetField(elem.AddField(true)));
					((TElRevocationItem) (FItems[i])).Extensions.SaveToTag(cract);
				}
			}
		}
		
		/// <summary>
		/// Emptying FCRLBinary as well means SaveToBuffer reports SB_CERT_ERROR_UNSUPPORTED_TYPE
		/// until the next successful load.
		/// </summary>
		protected void ClearList()
		{
			FItems.Clear();
			SBUtils.__Global.SetLength(ref FCRLBinary, 0);
		}
		
		protected int GetCount()
		{
			return FItems.Count;
		}
		
		/// <summary>
		/// The ArrayList indexer throws ArgumentOutOfRangeException for an index outside
		/// 0..Count-1.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElRevocationItem GetItems(int Index)
		{
			return (TElRevocationItem) (FItems[Index]);
		}
		
		/// <summary>
		/// FDisposed makes repeat calls do nothing; owned objects are freed only when Disposing is
		/// true, and base.Dispose runs even if freeing throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						ClearList();
						object TempObj = FItems;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						FItems = (System.Collections.ArrayList)TempObj;
						TempObj = FIssuer;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						FIssuer = (TElRelativeDistinguishedName)TempObj;
						TempObj = FExtensions;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						FExtensions = (TElCRLExtensions)TempObj;
						if (FSignatureAlgorithm != null)
						{
							TempObj = FSignatureAlgorithm;
							SBUtils.__Global.FreeAndNil(ref TempObj);
							FSignatureAlgorithm = (TElAlgorithmIdentifier)TempObj;
						}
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
		
		#region Constructor
		/// <summary>
		/// Owned issuer, item list and extensions are created here; the signature algorithm is left
		/// null until a load.
		/// </summary>
		public TElCertificateRevocationList(Component Owner) : base()
		{
			FIssuer = new TElRelativeDistinguishedName();
			FSignatureAlgorithm = null;
			FItems = new System.Collections.ArrayList();
			FExtensions = new TElCRLExtensions();
			FDisposed = false;
		}
		
		public TElCertificateRevocationList() : this(null)
		{
		}
		#endregion
		
		/// <summary>
		/// Adds a revocation item to the CRL.
		/// </summary>
		/// <param name="Certificate">Certificate to revoke.</param>
		public int Add(TElX509Certificate Certificate)
		{
			// Returns the new item's index, or -1 when the issuer check fails or the serial is
			// already listed. Example: with issuer CN=A and O=B, a certificate whose issuer has
			// only CN=A returns -1; an empty issuer skips the check.
			SBUtils.__Global.CheckLicenseKey();
			System.Collections.ArrayList values = new System.Collections.ArrayList();
			bool issFound;
			int I, J;
			TElRevocationItem Item;
			int Result;
			for (I = 0; I <= FIssuer.Count - 1; I ++)
			{
				// The values found for each issuer OID must include one byte-equal to the list's
				// own value.
				Certificate.IssuerRDN.GetValuesByOID(FIssuer.get_OIDs(I), values);
				issFound = false;
				for (J = 0; J <= values.Count - 1; J ++)
				{
					if (SBUtils.__Global.CompareMem(((byte[])values[J]), (byte[]) FIssuer[I]))
					{
						issFound = true;
						break;
					}
				}
				if (!issFound)
				{
					Result = -1;
					return Result;
				}
			}
			for (I = 0; I <= FItems.Count - 1; I ++)
			{
				if (SBX509.__Global.SerialNumberCorresponds(Certificate, ((TElRevocationItem) (FItems[I])).FSerialNumber))
				{
					Result = -1;
					return Result;
				}
			}
			Item = new TElRevocationItem();
			Item.FSerialNumber = SBX509.__Global.GetOriginalSerialNumber(Certificate);
			// The revocation date is the current time converted to UTC.
			Item.FRevocationDate = System.TimeZone.CurrentTimeZone.ToUniversalTime(System.DateTime.Now);

			Result = FItems.Add(Item);
			return Result;
		}
		
		/// <summary>
		/// Adds an item to the CRL.
		/// </summary>
		/// <param name="SerialNumber">Serial number of certificate to revoke.</param>
		public int Add(byte[] SerialNumber)
		{
			// Unlike the certificate overload, no issuer check is made; duplicates are found by
			// comparing byte content.
			int I;
			TElRevocationItem Item;
			int Result;
			for (I = 0; I <= FItems.Count - 1; I ++)
			{
				if (SBUtils.__Global.CompareContent(((TElRevocationItem) (FItems[I])).FSerialNumber, SerialNumber))
				{
					Result = -1;
					return Result;
				}
			}
			Item = new TElRevocationItem();
			// The caller's array is cloned so later changes to it do not alter the stored serial.
			Item.FSerialNumber = SBUtils.__Global.CloneBuffer(SerialNumber);
			Item.FRevocationDate = System.TimeZone.CurrentTimeZone.ToUniversalTime(System.DateTime.Now);
			Result = FItems.Add(Item);
			return Result;
		}
		
		/// <summary>
		/// Assigns another CRL to this one.
		/// </summary>
		/// <param name="Source">Source CRL.</param>
		public void Assign(TElCertificateRevocationList Source)
		{
			// Copies by encoding Source and loading the bytes, so Source must hold loaded bytes;
			// Location travels separately because it is not part of the encoding.
			byte[] buf;
			Source.SaveToBuffer(out buf);
			if (LoadFromBuffer(buf) != 0)
			{
				throw new EElCRLError("Invalid CRL");
			}
			Location = Source.Location;
		}
		
		/// <summary>
        /// Removes a revocation item from the CRL.
		/// </summary>
		/// <param name="Certificate">Certificate, information about which should be removed from the CRL.</param>

		public bool Remove(TElX509Certificate Certificate)
		{
			// Uses the same issuer check as Add, then removes only the first item whose serial
			// matches the certificate.
			SBUtils.__Global.CheckLicenseKey();
			System.Collections.ArrayList values;
			bool issFound = false;
			values = new System.Collections.ArrayList();
			int I, J;
			bool Result;
			for (I = 0; I <= FIssuer.Count - 1; I ++)
			{
				Certificate.IssuerRDN.GetValuesByOID(FIssuer.get_OIDs(I), values);
				if (values.IndexOf(FIssuer[I]) < 0)
					issFound = false;
				for (J = 0; J <= values.Count - 1; J ++)
				{
					if (SBUtils.__Global.CompareMem(((byte[])values[J]), (byte[]) FIssuer[I]))
					{
						issFound = true;
						break;
					}
				}
				if (!issFound)
				{
					Result = false;
					return Result;
				}
			}
			for (I = 0; I <= FItems.Count - 1; I ++)
			{
				if (SBX509.__Global.SerialNumberCorresponds(Certificate, ((TElRevocationItem) (FItems[I])).FSerialNumber))
				{
					FItems.RemoveAt(I);
					Result = true;
					return Result;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Removes a revocation item from the CRL.
		/// </summary>
		/// <param name="Index">Index of the item to remove.</param>

		public bool Remove(int Index)
		{
			bool Result;
			// An index outside 0..Count-1 returns false instead of throwing.
			if ((Index >= 0) && (Index < FItems.Count))
			{
				FItems.RemoveAt(Index);
				Result = true;
			}
			else
			{
				Result = false;
			}
			return Result;
		}
		
		/// <summary>
		/// Checks if the certificate is revoked.
		/// </summary>
		/// <param name="Certificate">Certificate to be checked.</param>
		public bool IsPresent(TElX509Certificate Certificate)
		{
			return (IndexOf(Certificate) >= 0);
		}
		
		/// <summary>
		/// Returns the index of a certificate item in the CRL.
		/// </summary>
		/// <param name="Certificate">Certificate to find.</param>
		public int IndexOf(TElX509Certificate Certificate)
		{
			// Returns the first matching item's index, or -1 when the issuer check fails or no
			// serial matches.
			SBUtils.__Global.CheckLicenseKey();
			System.Collections.ArrayList values;
			bool issFound;
			int I, J;
			int Result = -1;
			values = new System.Collections.ArrayList();
			for (I = 0; I <= FIssuer.Count - 1; I ++)
			{
				Certificate.IssuerRDN.GetValuesByOID(FIssuer.get_OIDs(I), values);
				issFound = false;
				for (J = 0; J <= values.Count - 1; J ++)
				{
					if (SBUtils.__Global.CompareMem(((byte[])values[J]), (byte[]) FIssuer[I]))
					{
						issFound = true;
						break;
					}
				}
				if (!issFound)
				{
					return Result;
				}
			}
			for (I = 0; I <= FItems.Count - 1; I ++)
			{
				if (SBX509.__Global.SerialNumberCorresponds(Certificate, ((TElRevocationItem) (FItems[I])).FSerialNumber))
				{
					Result = I;
					break;
				}
			}
			return Result;
		}
		
		/// <summary>
		/// Clears the list of revocation items.
		/// </summary>
		public void Clear()
		{
			ClearList();
		}
		
		/// <summary>
		/// Loads the CRL from a memory buffer.
		/// </summary>
		/// <param name="Buffer">Memory buffer containing the CRL.</param>
		public int LoadFromBuffer(byte[] Buffer)
		{
			// Resets version, kept bytes and items, decodes Base64 (Unicode or single-byte) input
			// or copies raw DER, then expects one top-level SEQUENCE of exactly three fields:
			// to-be-signed list, signature algorithm, signature value.
			byte[] arr = null;
			SBUtils.__Global.CheckLicenseKey();
			int Result;
			FVersion = 0;
			SBUtils.__Global.SetLength(ref FCRLBinary, 0);
			ClearList();
			// Size starts as the input length and the decoders replace it with the decoded length.
			int Size = ((Buffer != null) ? Buffer.Length : 0);
			SBUtils.__Global.SetLength(ref arr, Size);
			if (SBPEM.__Global.IsBase64UnicodeSequence(Buffer))
			{
				SBUtils.__Global.Base64UnicodeDecode(Buffer, ref arr, ref Size);
			}
			else
			{
				
				if (SBPEM.__Global.IsBase64Sequence(Buffer))
				{
					SBUtils.__Global.Base64Decode(Buffer, ref arr, ref Size);
				}
				else
				{
					SBUtils.__Global.Move(Buffer, 0, arr, 0, Size);
				}
			}
			// Trims the buffer to the decoded length before parsing.
			SBUtils.__Global.SetLength(ref arr, Size);
			TElASN1ConstrainedTag CRLTag = new TElASN1ConstrainedTag();
			TElAlgorithmIdentifier SignatureAlgorithmActual;
			Result = SB_CERT_ERROR_UNEXPECTED_CERTIFICATE_CONTENT;
			if (!CRLTag.LoadFromBuffer(arr))
				return Result;
			// More than one top-level element is rejected.
			if (CRLTag.Count != 1)
				return Result;
			if (!CRLTag.GetField(0).IsConstrained)
				return Result;
			TElASN1ConstrainedTag tbsCertList = (TElASN1ConstrainedTag) (CRLTag.GetField(0));
			if (!tbsCertList.IsConstrained || (tbsCertList.TagId != SB_ASN1_SEQUENCE) || (tbsCertList.Count != 3))
				return Result;
			if (!tbsCertList.GetField(0).IsConstrained)
				return Result;
			Result = ParseCertList((TElASN1ConstrainedTag) (tbsCertList.GetField(0)));
			if (Result != 0)
				return Result;
			// TagOffset and TagSize locate the to-be-signed element inside arr, so FTBS keeps its
			// exact bytes.
			SBUtils.__Global.SetLength(ref FTBS, (int) tbsCertList.GetField(0).TagSize);
			SBUtils.__Global.Move(arr, (int) tbsCertList.GetField(0).TagOffset, FTBS, 0, ((FTBS != null) ? FTBS.Length : 0));
			Result = SB_CERT_ERROR_BAD_CERTIFICATE_SIGNATURE;
			if (!tbsCertList.GetField(1).IsConstrained)
				return Result;
			try
			{
				SignatureAlgorithmActual = TElAlgorithmIdentifier.CreateFromTag((TElASN1ConstrainedTag) (tbsCertList.GetField(1)));
			}
			catch (Exception)
			{
				return Result;
			}
			// The outer algorithm must equal the one inside the to-be-signed list; the temporary
			// copy is freed on both paths.
			if (!SignatureAlgorithmActual.Equals(FSignatureAlgorithm))
			{
				object TempObj = SignatureAlgorithmActual;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				SignatureAlgorithmActual = (TElAlgorithmIdentifier)TempObj;
				return Result;
			}
			else
			{
				object TempObj = SignatureAlgorithmActual;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				SignatureAlgorithmActual = (TElAlgorithmIdentifier)TempObj;
			}
			if (tbsCertList.GetField(2).IsConstrained || (tbsCertList.GetField(2).TagId != SB_ASN1_BIT_STRING))
			{
				Result = SB_CERT_ERROR_UNEXPECTED_CERTIFICATE_CONTENT;
				return Result;
			}
			FSignature = (byte[]) (((TElASN1SimpleTag) (tbsCertList.GetField(2))).Content);
			// The first BIT STRING content byte counts unused bits; when it is 0 it is stripped so
			// only the signature bytes remain.
			if ((FSignature != null ? FSignature.Length : 0) > 0 && FSignature[0] == 0)
			{
				FSignature = SBUtils.__Global.CloneBuffer(FSignature, 1, (FSignature != null ? FSignature.Length : 0) - 1);
			}
			// The decoded bytes are kept only once every check has passed.
			FCRLBinary = SBUtils.__Global.CloneArray(arr);
			return 0;
		}
		
		/// <summary>
		/// Saves the CRL to a memory buffer.
		/// </summary>
		/// <param name="Buffer">Memory buffer.</param>
		public int SaveToBuffer(out byte[] Buffer)
		{
			// Two-pass call: with Size 0 the first pass only reports the needed size, the buffer
			// is sized, and the second pass copies; any error leaves an empty buffer.
			int Size = 0;
			Buffer = null;
			SaveToBuffer(ref Buffer, ref Size);
			SBUtils.__Global.SetLength(ref Buffer, Size);
			int Result = SaveToBuffer(ref Buffer, ref Size);
			if (Result == 0)
			{
				SBUtils.__Global.SetLength(ref Buffer, Size);
			}
			else
			{
				SBUtils.__Global.SetLength(ref Buffer, 0);
			}
			return Result;
		}
		
		public int SaveToBuffer(ref byte[] Buffer, ref int Size)
		{
			int Result;
			// Size is the caller's capacity on entry and the needed or written length on return.
			if (((FCRLBinary != null) ? FCRLBinary.Length : 0) == 0)
			{
				Result = SB_CERT_ERROR_UNSUPPORTED_TYPE;
			}
			else
			{
				if ((Size >= ((FCRLBinary != null) ? FCRLBinary.Length : 0)))
				{
					Size = (FCRLBinary != null) ? FCRLBinary.Length : 0;
					SBUtils.__Global.Move(FCRLBinary, 0, Buffer, 0, Size);
					Result = 0;
				}
				else
				{
					Size = (FCRLBinary != null) ? FCRLBinary.Length : 0;
					Result = SB_CERT_ERROR_INSUFFICIENT_BUFFER;
				}
			}
			return Result;
		}

		#region PEM-specific functions
		/// <summary>
		/// Loads an object from a PEM-formatted buffer (base-64 encoded and delimited with header and footer).
		/// </summary>
		/// <param name="Buffer">Memory buffer containing the object.</param>
		/// <param name="Passphrase">Encryption key (if any) required for decryption.</param>
		/// <returns>If succeeds, 0 is returned. If failes, error code is returned.</returns>
		public int LoadFromBufferPEM(byte[] Buffer, string Passphrase)
		{
			string Header = null;
			int Size = 0;
			byte[] arr = null;
			// The first decode sizes the output, the second fills it; the PEM header text is not
			// checked here.
			SBPEM.__Global.Decode(Buffer, ref arr, Passphrase, ref Size, ref Header);
			SBUtils.__Global.SetLength(ref arr, Size);
			int Result = SBPEM.__Global.Decode(Buffer, ref arr, Passphrase, ref Size, ref Header);
			if (Result != 0)
			{
				int _Result = Result;
				return _Result;
			}
			SBUtils.__Global.SetLength(ref arr, Size);
			Result = LoadFromBuffer(arr);
			return Result;
		}
		
		
		/// <summary>
		/// Saves the CRL to a PEM-encoded buffer.
		/// </summary>
		/// <param name="Buffer">Target buffer.</param>
		/// <param name="Size">Size value, containing the input size and yielding the output size value.</param>
		/// <param name="Passphrase">Encryption key (if any).</param>

		public int SaveToBufferPEM(ref byte[] Buffer, ref int Size, [System.Runtime.InteropServices.DefaultParameterValue("")] string Passphrase)
		{
			byte[] arr;
			// Encodes the kept bytes with the "X509 CRL" PEM label; a failed encode is reported as
			// SB_CERT_ERROR_INTERNAL_ERROR.
			int Result = SaveToBuffer(out arr);
			if (Result != 0)
				return Result;
			if (!SBPEM.__Global.Encode(arr, ref Buffer, ref Size, "X509 CRL", false, Passphrase))
				Result = SB_CERT_ERROR_INTERNAL_ERROR;
			return Result;
		}
		#endregion
		/// <summary>
		/// Loads the CRL from a stream.
		/// </summary>
		/// <param name="Stream">Stream, containing the CRL.</param>
		///<param name="Count">Number of bytes to read from the stream. If it exceeds the stream's length, the stream's length is used.</param>
		public int LoadFromStream(System.IO.Stream Stream, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Count)
		{
			byte[] arr = null;
			int Result;
			// Count 0 means the rest of the stream; otherwise it is capped at what remains.
			// Example: a 100-byte stream at position 40 reads 60 bytes for Count 0 or Count 200.
			if (Count == 0)
			{
				Count = (int) (Stream.Length - Stream.Position);
			}
			else
			{
				Count = (int) SBUtils.__Global.Min(Count, Stream.Length - Stream.Position);
			}
			SBUtils.__Global.SetLength(ref arr, Count);
			int i = Stream.Read(arr, 0, Count);
			// Trims to the number of bytes the single Read actually returned.
			SBUtils.__Global.SetLength(ref arr, i);
			Result = LoadFromBuffer(arr);
			return Result;
		}
		
		/// <summary>
		/// Loads a PEM-encoded object from a stream.
		/// </summary>
		/// <param name="Stream">Stream containing the object.</param>
		/// <param name="Passphrase">Passphrase used to decrypt the key.</param>
		/// <param name="Count">Maximum number of bytes to process.</param>
		/// <returns>If succeeds, 0 is returned. If failes, error code is returned.</returns>

		public int LoadFromStreamPEM(System.IO.Stream Stream, [System.Runtime.InteropServices.DefaultParameterValue("")] string Passphrase, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Count)
		{

			byte[] arr = null;
			// Count 0 means the rest of the stream, read in one Read call.
			if (Count == 0)
			{
				Count = (int) (Stream.Length - Stream.Position);
			}
			SBUtils.__Global.SetLength(ref arr, Count);
			Stream.Read(arr, 0, ((arr != null) ? arr.Length : 0));
			return LoadFromBufferPEM(arr, Passphrase);
		}
		
		/// <summary>
		/// Tries to detect whether CRLs are "matching", i.e. whether one can be deemed as an update to the other.
		/// </summary>
		/// <param name="CRL">CRL object to compate to the current one.</param>
		/// <param name="CheckUpdateTime">Specifies whether the matching must check for the CRL's update time. If set to False, update time ranges will not be compared.</param>

		public bool SameCRL(TElCertificateRevocationList CRL, bool CheckUpdateTime)
		{
			bool Result = false;
			// Issuers must match first; flag 16 marks an issuing distribution point, and lists
			// with none on both sides match without comparing update times.
			if (SBRDN.__Global.CompareRDN(Issuer, CRL.Issuer))
			{
				if (((16 & Extensions.Included) == 0) &&
						((16 & CRL.Extensions.Included) == 0))
				{
					Result = true;
					return Result;
				}
				// When only one list has the flag, neither branch runs and the result stays false.
				if (((16 & Extensions.Included) == 16) &&
						((16 & CRL.Extensions.Included) == 16))
				{
					TElIssuingDistributionPointCRLExtension ext1, ext2;
					
					ext1 = Extensions.IssuingDistributionPoint;
					ext2 = CRL.Extensions.IssuingDistributionPoint;
					
					if ((ext1 == null) || (ext2 == null))
						return Result;
					
					if (!((ext1.FReasonFlags == ext2.FReasonFlags) &&
							(ext1.FOnlyContainsUserCerts == ext2.FOnlyContainsUserCerts) &&
							(ext1.FOnlyContainsCACerts == ext2.FOnlyContainsCACerts) &&
							(ext1.FOnlyContainsAttributeCerts == ext2.FOnlyContainsAttributeCerts) &&
							(ext1.FIndirectCRL == ext2.FIndirectCRL)))
						return Result;
					
					// With both points present, all flags and the distribution point must be
					// equal, and CheckUpdateTime also requires equal thisUpdate and nextUpdate.
					Result = ext1.FDistributionPoint.Equals(ext2.FDistributionPoint);
					if (CheckUpdateTime && Result)
						Result = ((ThisUpdate == CRL.ThisUpdate) && (NextUpdate == CRL.NextUpdate));
				}
			}
			return Result;
		}
		
		/// <summary>
		/// Verifies the CRL against the issuer's certificate.
		/// </summary>
		/// <param name="Certificate">Certificate, which signed the CRL.</param>
		public int Validate(TElX509Certificate Certificate)
		{
			// The signer's subject names, not issuer names, must contain every issuer attribute of
			// the list.
			SBUtils.__Global.CheckLicenseKey();
			int I, J;
			bool issFound;
			System.Collections.ArrayList values;
			TElPublicKeyCrypto crypto;
			TElKeyMaterial key;
			TElPublicKeyCryptoFactory factory;
			int Result;
			if (Certificate == null)
			{
				Result = SB_CERT_ERROR_INVALID_CERTIFICATE;
				return Result;
			}
			values = new System.Collections.ArrayList();
			Result = SB_CERT_NO_ERROR;
			for (I = 0; I <= FIssuer.Count - 1; I ++)
			{
				Certificate.SubjectRDN.GetValuesByOID(FIssuer.get_OIDs(I), values);
				issFound = false;
				for (J = 0; J <= values.Count - 1; J ++)
				{
					if (SBUtils.__Global.CompareMem(((byte[])values[J]), (byte[]) FIssuer[I]))
					{
						issFound = true;
						break;
					}
				}
				if (!issFound)
				{
					Result = SB_CERT_ERROR_ISSUER_NOT_FOUND;
					break;
				}
			}
			if (Result != 0)
				return Result;
			// With no algorithm loaded, reading its ID throws inside this try; the exception is
			// swallowed and leaves crypto null, which reports an unsupported algorithm.
			crypto = null;
			try
			{
				factory = new TElPublicKeyCryptoFactory((TElCustomCryptoProvider)null);
				try
				{
					crypto = factory.CreateInstance(FSignatureAlgorithm.Algorithm);
				}
				finally
				{
					object TempObj = factory;
					SBUtils.__Global.FreeAndNil(ref TempObj);
					factory = (TElPublicKeyCryptoFactory)TempObj;
				}
			}
			catch (Exception)
			{
				
			}
			if (crypto == null)
				Result = SB_CERT_ERROR_UNSUPPORTED_ALGORITHM;
			if (Result != 0)
				return Result;
			try
			{
				// RSA verification is switched to UseAlgorithmPrefix before the key is set.
				if (crypto is TElRSAPublicKeyCrypto)
				{
					((TElRSAPublicKeyCrypto) crypto).UseAlgorithmPrefix = true;
				}
				try
				{
					// Returning here still runs the outer finally, which frees crypto.
					key = Certificate.KeyMaterial;
					if (key == null)
					{
						Result = SB_CERT_ERROR_UNSUPPORTED_ALGORITHM;
						return Result;
					}
					crypto.LoadParameters(FSignatureAlgorithm);
					crypto.KeyMaterial = (TElPublicKeyMaterial) (key);
				}
				catch (Exception)
				{
					Result = SB_CERT_ERROR_INVALID_CERTIFICATE;
					return Result;
				}
				// An empty FTBS, as before any successful load, yields
				// SB_CERT_ERROR_NO_SIGNED_DATA instead of a verification attempt.
				if ((FTBS != null ? FTBS.Length : 0) != 0)
				{
					try
					{
						if (crypto.VerifyDetached(FTBS, 0, ((FTBS != null) ? FTBS.Length : 0), FSignature, 0, ((FSignature != null) ? FSignature.Length : 0)) ==
							TSBPublicKeyVerificationResult.pkvrSuccess)
							Result = SB_CERT_NO_ERROR;
						else
							Result = SB_CERT_ERROR_BAD_CERTIFICATE_SIGNATURE;
					}
					catch (Exception)
					{
						Result = SB_CERT_ERROR_INTERNAL_ERROR;
					}
				}
				else
					Result = SB_CERT_ERROR_NO_SIGNED_DATA;
			}
			finally
			{
				object TempObj = crypto;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				crypto = (TElPublicKeyCrypto)TempObj;
			}
			return Result;
		}
		
		#region Properties
		
		/// <summary>
		/// Location of the CRL.
		/// </summary>
		public string Location
		{
			// Location is not part of the encoding; only Assign copies it.
			get
			{
				return FLocation;
			}
			set
			{
				FLocation = value;
			}
		}
		
		/// <summary>
		/// Access to Issuer information.
		/// </summary>
		public TElRelativeDistinguishedName Issuer
		{
			get
			{
				// Returns the owned issuer object, so changes made through it alter this list.
				return FIssuer;
			}
		}
		
		/// <summary>
		/// This update date.
		/// </summary>
		public System.DateTime ThisUpdate
		{
			get
			{
				return FThisUpdate;
			}
			set
			{
				// Setting this changes only the field, not the bytes that SaveToBuffer returns.
				FThisUpdate = value;
			}
		}
		
		/// <summary>
		/// The next update date.
		/// </summary>
		public System.DateTime NextUpdate
		{
			get
			{
				return FNextUpdate;
			}
			set
			{
				// MinValue means no nextUpdate; setting it does not change the kept bytes.
				FNextUpdate = value;
			}
		}
		
		/// <summary>
		/// Signature algorithm ID.
		/// </summary>
		public int SignatureAlgorithm
		{
			get
			{
				// 32767 when no list has been loaded.
				return GetSignatureAlgorithm();
			}
		}
		
		/// <summary>
		/// Access to CRL's entries.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Items")]
		public TElRevocationItem this[int Index]
		{
			get
			{
				return GetItems(Index);
			}
		}
		
		/// <summary>
		/// Number of items in CRL.
		/// </summary>
		public int Count
		{
			get
			{
				// Number of revoked entries currently in FItems.
				return GetCount();
			}
		}
		
		/// <summary>
		/// CRL Extensions.
		/// </summary>
		public TElCRLExtensions Extensions
		{
			get
			{
				// Returns the owned extensions object, loaded only from version 2 lists.
				return FExtensions;
			}
		}
		#endregion
	}
}
