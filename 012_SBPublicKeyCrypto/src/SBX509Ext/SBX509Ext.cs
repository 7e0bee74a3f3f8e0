/*
 * Turns the DER value of three X.509 extensions into fields: extended key usage purposes, CRL
 * distribution points and key usage bits. Each class fixes its OID in GetOID and ignores SetOID.
 * Each SetValue first passes the bytes to base.SetValue, then parses them with a
 * TElASN1ConstrainedTag that is freed in a finally block. A value that fails to load or has the
 * wrong outer shape goes to RaiseInvalidExtensionError. The parsed state is held in fields exposed
 * through properties and indexers, and Clear resets it.
 */
using System;
using System.Collections;
using System.Reflection;

using SBUtils;
using SBStrUtils;
using SBConstants;
using SBCRLCommon;
using SBASN1;
using SBASN1Tree;
using SBSHA;
using SBRDN;
using SBX509;

namespace SBX509Ext
{
	/// <summary>
	/// Known purposes are kept as six flags, and any other purpose OID is kept as raw content bytes
	/// in FCustomUsages.
	/// </summary>
	public class TElExtendedKeyUsageExtension : TElCustomExtension
	{
		protected internal bool FServerAuthentication;
		protected internal bool FClientAuthentication;
		protected internal bool FCodeSigning;
		protected internal bool FEmailProtection;
		protected internal bool FTimeStamping;
		protected internal bool FOCSPSigning;
		protected internal ArrayList FCustomUsages;

		protected internal override void Clear()
		{
			FServerAuthentication = false;
			FClientAuthentication = false;
			FCodeSigning = false;
			FEmailProtection = false;
			FTimeStamping = false;
			FOCSPSigning = false;
			ClearCustomUsages();
		}

		/// <summary>
		/// The OID is fixed here; SetOID below accepts a value and discards it.
		/// </summary>
		protected internal override byte[] GetOID()
		{
			return __Global.SB_CERT_OID_EXTENDED_KEY_USAGE;
		}

		protected internal override void SetOID(byte[] Value)
		{
		}

		/// <summary>
		/// Indexing with 0 or 1 maps false to 0 and true to 1, which is used to count set flags.
		/// </summary>
		private static readonly int[] BoolToCount = new int[] {0, 1};

		/// <summary>
		/// Expects one SEQUENCE (tag 48) whose children are all OIDs (tag 6). A non-OID child
		/// raises the error, though children handled before it keep their effect. Flags are only
		/// ever set to true and OIDs only appended, so earlier state stays unless Clear ran first.
		/// </summary>
		protected internal override void SetValue(byte[] Value)
		{
			SBASN1Tree.TElASN1ConstrainedTag Tags;
			base.SetValue(Value);
			Tags = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				if (Tags.LoadFromBuffer(Value))
				{
					if ((Tags.Count == 1) && Tags.GetField(0).CheckType(48, true))
					{
						int I;
						byte[] Buf;
						int stop = (Tags.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).Count - 1;
						for (I = 0; I <= stop; I++)
						{
							if ((Tags.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(I).CheckType(6, false))
							{
								Buf = ((Tags.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(I) as SBASN1Tree.TElASN1SimpleTag).Content;
								// The content is compared against the six known OIDs in turn; the
								// first match sets its flag, and content matching none becomes a
								// custom usage.
								if (SBUtils.__Global.CompareContent(Buf, SBConstants.__Global.SB_OID_SERVER_AUTH))
									FServerAuthentication = true;
								else if (SBUtils.__Global.CompareContent(Buf, SBConstants.__Global.SB_OID_CLIENT_AUTH))
									FClientAuthentication = true;
								else if (SBUtils.__Global.CompareContent(Buf, SBConstants.__Global.SB_OID_CODE_SIGNING))
									FCodeSigning = true;
								else if (SBUtils.__Global.CompareContent(Buf, SBConstants.__Global.SB_OID_EMAIL_PROT))
									FEmailProtection = true;
								else if (SBUtils.__Global.CompareContent(Buf, SBConstants.__Global.SB_OID_TIME_STAMPING))
									FTimeStamping = true;
								else if (SBUtils.__Global.CompareContent(Buf, SBConstants.__Global.SB_OID_OCSP_SIGNING))
									FOCSPSigning = true;
								else
									FCustomUsages.Add(Buf);
							}
							else
							{
								RaiseInvalidExtensionError();
							}
						}
					}
					else
					{
						RaiseInvalidExtensionError();
					}
				}
				else
				{
					RaiseInvalidExtensionError();
				}
			}
			finally
			{
				object tempRefparam = Tags;
				SBUtils.__Global.FreeAndNil(ref tempRefparam);
				Tags = tempRefparam as SBASN1Tree.TElASN1ConstrainedTag;
			}
		}

		/// <summary>
		/// Count of set flags plus custom usages. For example, ServerAuthentication and CodeSigning
		/// set with two custom OIDs gives 2 + 2 = 4.
		/// </summary>
		protected internal int GetTotalUsageCount()
		{
			return GetCustomUsageCount() + (BoolToCount[ServerAuthentication ? 1 : 0] + BoolToCount[ClientAuthentication ? 1 : 0] + BoolToCount[CodeSigning ? 1 : 0] + BoolToCount[EmailProtection ? 1 : 0] + BoolToCount[TimeStamping ? 1 : 0] + BoolToCount[OCSPSigning ? 1 : 0]);
		}

		protected internal int GetCustomUsageCount()
		{
			return FCustomUsages.Count;
		}

		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						object tempRefparam = FCustomUsages;
						SBUtils.__Global.FreeAndNil(ref tempRefparam);
						FCustomUsages = tempRefparam as ArrayList;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		/// <summary>
		/// Index must lie in 0..Count-1; otherwise EElCertificateError is thrown instead of the
		/// list's own exception.
		/// </summary>
		protected internal byte[] GetCustomUsage(int Index)
		{
			byte[] result;
			if (Index >= 0 && Index < FCustomUsages.Count)
				result = FCustomUsages[Index] as byte[];
			else
				throw new EElCertificateError("List index out of bounds");
			return (result);
		}

		/// <summary>
		/// Stores a copy made by CloneBuffer, whereas AddCustomUsage adds the given array itself.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		protected internal void SetCustomUsage(int Index, byte[] Value)
		{
			if (Index >= 0 && Index < FCustomUsages.Count)
				FCustomUsages[Index] = SBUtils.__Global.CloneBuffer(Value);
			else
				throw new EElCertificateError("List index out of bounds");
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public TElExtendedKeyUsageExtension()
		{
			FCustomUsages = new ArrayList();
		}

		/// <summary>
		/// Returns the index of the new entry; there is no duplicate check, so the same OID can
		/// appear twice.
		/// </summary>
		public int AddCustomUsage(byte[] UsageOID)
		{
			return FCustomUsages.Add(UsageOID);
		}

		/// <summary>
		/// Uses the same bounds rule and the same error as GetCustomUsage.
		/// </summary>
		public void RemoveCustomUsage(int Index)
		{
			if (((FCustomUsages.Count - 1) >= Index) && (Index >= 0))
				FCustomUsages.RemoveAt(Index);
			else
				throw new EElCertificateError("List index out of bounds");
		}

		public void ClearCustomUsages()
		{
			FCustomUsages.Clear();
		}

		public int TotalUsageCount
		{
			get
			{
				return GetTotalUsageCount();
			}
		}

		public bool ServerAuthentication
		{
			get
			{
				return FServerAuthentication;
			}
			set
			{
				FServerAuthentication = value;
			}
		}

		public bool ClientAuthentication
		{
			get
			{
				return FClientAuthentication;
			}
			set
			{
				FClientAuthentication = value;
			}
		}

		public bool CodeSigning
		{
			get
			{
				return FCodeSigning;
			}
			set
			{
				FCodeSigning = value;
			}
		}

		public bool EmailProtection
		{
			get
			{
				return FEmailProtection;
			}
			set
			{
				FEmailProtection = value;
			}
		}

		public bool TimeStamping
		{
			get
			{
				return FTimeStamping;
			}
			set
			{
				FTimeStamping = value;
			}
		}

		public bool OCSPSigning
		{
			get
			{
				return FOCSPSigning;
			}
			set
			{
				FOCSPSigning = value;
			}
		}

		[System.Runtime.CompilerServices.IndexerName("CustomUsages")]
		public byte[] this[int Index]
		{
			get
			{
				return GetCustomUsage(Index);
			}
			set
			{
				SetCustomUsage(Index, value);
			}
		}

		public int CustomUsageCount
		{
			get
			{
				return GetCustomUsageCount();
			}
		}
	}
	
	/// <summary>
	/// Holds parsed distribution points as TElDistributionPoint objects in FPoints.
	/// </summary>
	public class TElCRLDistributionPointsExtension : TElCustomExtension
	{
		protected internal ArrayList FPoints;

		protected internal int GetCount()
		{
			return FPoints.Count;
		}

		/// <summary>
		/// Shrinking drops entries from the end; growing appends new empty points. For example, a
		/// Count of 3 set to 1 removes indices 1 and 2, and set to 5 adds two blank points.
		/// </summary>
		protected internal void SetCount(int Value)
		{
			if (Value < FPoints.Count)
				FPoints.RemoveRange(Value, FPoints.Count - Value);
			else
			{
				while (FPoints.Count < Value)
				{
					FPoints.Add(new TElDistributionPoint());
				}
			}
		}

		protected internal void ClearList()
		{
			FPoints.Clear();
		}

		protected internal override void Clear()
		{
			ClearList();
		}

		protected internal override byte[] GetOID()
		{
			return __Global.SB_CERT_OID_CRL_DISTRIBUTION_POINTS;
		}

		protected internal override void SetOID(byte[] Value)
		{
		}

		/// <summary>
		/// Expects one SEQUENCE of distribution-point SEQUENCEs. In each, optional fields are read
		/// in order, and J moves past a field only when its outer tag matches: first [0] (tag 160),
		/// then [1] reason bits (tag 129), then [2] CRL issuer (tag 162). Parsed points are
		/// appended to the existing list, not put in place of it.
		/// </summary>
		protected internal override void SetValue(byte[] Value)
		{
			SBASN1Tree.TElASN1ConstrainedTag Tag;
			base.SetValue(Value);
			Tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				if (Tag.LoadFromBuffer(Value))
				{
					if ((Tag.Count == 1) && Tag.GetField(0).CheckType(48, true))
					{
						SBASN1Tree.TElASN1ConstrainedTag PointTag;
						int I;
						int J;
						TElDistributionPoint Point;
						int Reasons;
						byte[] Buf;
						ushort flags;
						int stop = (Tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).Count - 1;
						for (I = 0; I <= stop; I++)
						{
							Point = new TElDistributionPoint();
							// A Point is created for every child but added only when that child is
							// a SEQUENCE; other children are skipped without error.
							if ((Tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(I).CheckType(48, true))
							{
								PointTag = (Tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(I) as SBASN1Tree.TElASN1ConstrainedTag;
								J = 0;
								if ((J < PointTag.Count) && PointTag.GetField(J).CheckType(160, true))
								{
									// Inside [0], a single [0] child is loaded as the name list,
									// and a single [1] child becomes one directory-name entry. Any
									// other shape leaves the name empty but still advances J.
									if (((PointTag.GetField(J) as SBASN1Tree.TElASN1ConstrainedTag).Count == 1) && (PointTag.GetField(J) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0).CheckType(160, true))
									{
										Point.FName.LoadFromTag(((object)((((object)(PointTag.GetField(J)) as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0))) as SBASN1Tree.TElASN1ConstrainedTag, false);
									}
									else if (((PointTag.GetField(J) as SBASN1Tree.TElASN1ConstrainedTag).Count == 1) && (PointTag.GetField(J) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0).CheckType(161, true))
									{
										Point.FName.Add();
										Point.FName[0].FNameType = TSBGeneralName.gnDirectoryName;
										Point.FName[0].DirectoryName.LoadFromTag(((object)((((object)(PointTag.GetField(J)) as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0))) as SBASN1Tree.TElASN1ConstrainedTag, false);
									}
									J++;
								}
								if ((J < PointTag.Count) && PointTag.GetField(J).CheckType(129, false))
								{
									Buf = ((object)(PointTag.GetField(J)) as SBASN1Tree.TElASN1SimpleTag).Content;

									// Buf[0] is skipped as the BIT STRING's unused-bit count.
									// Buf[1] gives the low byte of flags, and Buf[2], when
									// present, the high byte; content shorter than two bytes gives
									// 0.
									if (Buf != null && ((System.Array)Buf).Length > 2)
										flags = (ushort) (Buf[1] + (Buf[2] << 8));
									else if (Buf != null && ((System.Array)Buf).Length == 2)
										flags = Buf[1];
									else
										flags = 0;
									// Flag values 1024, 512, 256 and 128 keep their values, while
									// 64 down to 2 are mirrored to 2 up to 64, and value 1 is not
									// carried over. For example, content {0, 0x02, 0x01} gives
									// flags 258 and Reasons 256 | 64 = 320.
									Reasons = (int)0;
									if ((flags & 1024) == 1024)
										Reasons = Reasons | 1024;
									if ((flags & 512) == 512)
										Reasons = Reasons | 512;
									if ((flags & 256) == 256)
										Reasons = Reasons | 256;
									if ((flags & 128) == 128)
										Reasons = Reasons | 128;
									if ((flags & 64) == 64)
										Reasons = Reasons | 2;
									if ((flags & 32) == 32)
										Reasons = Reasons | 4;
									if ((flags & 16) == 16)
										Reasons = Reasons | 8;
									if ((flags & 8) == 8)
										Reasons = Reasons | 16;
									if ((flags & 4) == 4)
										Reasons = Reasons | 32;
									if ((flags & 2) == 2)
										Reasons = Reasons | 64;

									Point.FReasonFlags = Reasons;
									J++;
								}
								// The CRL issuer is loaded from the [2] tag itself, not from a
								// child of it.
								if ((J < PointTag.Count) && PointTag.GetField(J).CheckType(162, true))
								{
									Point.FCRLIssuer.LoadFromTag(PointTag.GetField(J) as SBASN1Tree.TElASN1ConstrainedTag, false);
								}
								FPoints.Add(Point);
							}
						}
					}
					else
					{
						RaiseInvalidExtensionError();
					}
				}
				else
				{
					RaiseInvalidExtensionError();
				}
			}
			finally
			{
				object tempRefparam = Tag;
				SBUtils.__Global.FreeAndNil(ref tempRefparam);
				Tag = tempRefparam as SBASN1Tree.TElASN1ConstrainedTag;
			}
		}

		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						ClearList();
						object tempRefparam = FPoints;
						SBUtils.__Global.FreeAndNil(ref tempRefparam);
						FPoints = tempRefparam as ArrayList;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public TElDistributionPoint GetDistributionPoints(int Index)
		{
			return (FPoints[Index] as TElDistributionPoint);
		}

		public TElCRLDistributionPointsExtension()
		{
			FPoints = new ArrayList();
		}

		/// <summary>
		/// ArrayList.RemoveAt throws ArgumentOutOfRangeException for an index outside 0..Count-1.
		/// </summary>
		public void Remove(int Index)
		{
			FPoints.RemoveAt(Index);
		}

		[System.Runtime.CompilerServices.IndexerName("DistributionPoints")]
		public TElDistributionPoint this[int Index]
		{
			get
			{
				return GetDistributionPoints(Index);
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
	}
	
	/// <summary>
	/// Keeps the nine key usage bits as separate flags.
	/// </summary>
	public class TElKeyUsageExtension : TElCustomExtension
	{
		protected internal bool FDigitalSignature;
		protected internal bool FNonRepudiation;
		protected internal bool FKeyEncipherment;
		protected internal bool FDataEncipherment;
		protected internal bool FKeyAgreement;
		protected internal bool FKeyCertSign;
		protected internal bool FCRLSign;
		protected internal bool FEncipherOnly;
		protected internal bool FDecipherOnly;

		protected internal override void Clear()
		{
			FDigitalSignature = false;
			FNonRepudiation = false;
			FKeyEncipherment = false;
			FDataEncipherment = false;
			FKeyAgreement = false;
			FKeyCertSign = false;
			FCRLSign = false;
			FEncipherOnly = false;
			FDecipherOnly = false;
		}

		protected internal override byte[] GetOID()
		{
			return __Global.SB_CERT_OID_KEY_USAGE;
		}

		protected internal override void SetOID(byte[] Value)
		{
		}

		/// <summary>
		/// Expects one BIT STRING (tag 3). Buf[0] is the DER unused-bit count, so the bits start at
		/// Buf[1], most significant first: 128 is DigitalSignature, down to 1 for EncipherOnly. The
		/// top bit of Buf[2] is DecipherOnly.
		/// </summary>
		protected internal override void SetValue(byte[] Value)
		{
			SBASN1Tree.TElASN1ConstrainedTag Tag;
			int Size;
			byte[] Buf = default(byte[]);
			SBUtils.__Global.SetLength(ref Buf, 0);
			base.SetValue(Value);
			Tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				if (Tag.LoadFromBuffer(Value))
				{
					if ((Tag.Count == 1) && Tag.GetField(0).CheckType(3, false))
					{
						Buf = ((object)(Tag.GetField(0)) as SBASN1Tree.TElASN1SimpleTag).Content;
						Size = ((System.Array)Buf) != null ? ((System.Array)Buf).Length : 0;
						// With at least two bytes, all eight flags are reassigned; shorter content
						// leaves them as they were. For example, content {5, 0xA0} sets
						// DigitalSignature (128) and KeyEncipherment (32) and clears the other
						// six.
						if (Size >= 2)
						{
							FDigitalSignature = (Buf[1] & 128) == 128;
							FNonRepudiation = (Buf[1] & 64) == 64;
							FKeyEncipherment = (Buf[1] & 32) == 32;
							FDataEncipherment = (Buf[1] & 16) == 16;
							FKeyAgreement = (Buf[1] & 8) == 8;
							FKeyCertSign = (Buf[1] & 4) == 4;
							FCRLSign = (Buf[1] & 2) == 2;
							FEncipherOnly = (Buf[1] & 1) == 1;
						}
						// DecipherOnly is written only when a third byte exists, so with two bytes
						// it keeps its earlier value.
						if (Size >= 3)
							FDecipherOnly = (Buf[2] & 128) == 128;
					}
					else
					{
						RaiseInvalidExtensionError();
					}
				}
				else
				{
					RaiseInvalidExtensionError();
				}
			}
			finally
			{
				object tempRefparam = Tag;
				SBUtils.__Global.FreeAndNil(ref tempRefparam);
				Tag = tempRefparam as SBASN1Tree.TElASN1ConstrainedTag;
			}
		}

		public TElKeyUsageExtension()
		{
		}

		public bool DigitalSignature
		{
			get
			{
				return FDigitalSignature;
			}
			set
			{
				FDigitalSignature = value;
			}
		}

		public bool NonRepudiation
		{
			get
			{
				return FNonRepudiation;
			}
			set
			{
				FNonRepudiation = value;
			}
		}

		public bool KeyEncipherment
		{
			get
			{
				return FKeyEncipherment;
			}
			set
			{
				FKeyEncipherment = value;
			}
		}

		public bool DataEncipherment
		{
			get
			{
				return FDataEncipherment;
			}
			set
			{
				FDataEncipherment = value;
			}
		}

		public bool KeyAgreement
		{
			get
			{
				return FKeyAgreement;
			}
			set
			{
				FKeyAgreement = value;
			}
		}

		public bool KeyCertSign
		{
			get
			{
				return FKeyCertSign;
			}
			set
			{
				FKeyCertSign = value;
			}
		}

		public bool CRLSign
		{
			get
			{
				return FCRLSign;
			}
			set
			{
				FCRLSign = value;
			}
		}

		public bool EncipherOnly
		{
			get
			{
				return FEncipherOnly;
			}
			set
			{
				FEncipherOnly = value;
			}
		}

		public bool DecipherOnly
		{
			get
			{
				return FDecipherOnly;
			}
			set
			{
				FDecipherOnly = value;
			}
		}
	}
}
