/*
 * Turns the DER-encoded values of five X.509 certificate extensions into editable objects:
 * certificate policies, policy mappings, basic constraints, name constraints and policy
 * constraints. Each extension class overrides SetValue, which first hands the raw bytes to the
 * base class, then loads them into a temporary ASN.1 tree, walks it, and fills its own fields or
 * lists. The tree is freed in a finally block. A structure that does not match the expected shape
 * calls RaiseInvalidExtensionError. List-backed extensions expose a Count setter that truncates
 * from the end or appends fresh default items, and each class reports a fixed OID while ignoring
 * any OID assigned to it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using SBUtils;
using SBConstants;
using SBASN1Tree;

namespace SBX509Ext
{
	/// <summary>
	/// Holds the user-notice qualifier of one policy: an organization string, its notice numbers
	/// and an explicit display text. ParseNotice fills these fields directly.
	/// </summary>
	public class TElUserNotice : MarshalByRefObject
	{
		protected internal String FOrganization;
		protected internal int[] FNoticeNumbers;
		protected internal String FExplicitText;
		protected internal int GetNoticeNumbersCount()
		{
			return FNoticeNumbers == null ? 0 : FNoticeNumbers.Length;
		}

		protected internal void SetNoticeNumbersCount(int Value)
		{
			// Resizes the notice-number array through SBUtils SetLength; the count and the indexer
			// read the same array, so a new count takes effect immediately.
			SBUtils.__Global.SetLength(ref FNoticeNumbers, Value);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public int GetNoticeNumbers(int Index)
		{
			int I = Index;
			// Only the upper bound is tested here; a null array counts as length 0, so any index
			// fails with EElCertificateError until a count has been set.
			if (I >= ((FNoticeNumbers == null) ? 0 : FNoticeNumbers.Length))
			{
				throw new EElCertificateError("List index out of bounds");
			}
			int Result = FNoticeNumbers[Index];
			return Result;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetNoticeNumbers(int Index, int Value)
		{
			int I = Index;
			// Same upper-bound test as the getter, so a value can be written only into a slot that
			// SetNoticeNumbersCount or parsing has already created.
			if (I >= ((FNoticeNumbers == null) ? 0 : FNoticeNumbers.Length))
			{
				throw new EElCertificateError("List index out of bounds");
			}
			FNoticeNumbers[Index] = Value;
		}

		public TElUserNotice()
		{
		}

		public String Organization
		{
			get { return FOrganization; }
			set	{ FOrganization = value; }
		}

		[IndexerName("NoticeNumbers")]
		public int this[int Index]
		{
			get { return GetNoticeNumbers(Index); }
			set	{ SetNoticeNumbers(Index, value); }
		}

		public int NoticeNumbersCount
		{
			get { return GetNoticeNumbersCount(); }
			set	{ SetNoticeNumbersCount(value); }
		}

		public String ExplicitText
		{
			get { return FExplicitText; }
			set	{ FExplicitText = value; }
		}

	}

	/// <summary>
	/// One PolicyInformation entry: the policy OID bytes, an optional CPS URI and an owned user
	/// notice that is disposed along with it.
	/// </summary>
	public class TElSinglePolicyInformation : TSBDisposableBase
	{
		protected internal byte[] FPolicyIdentifier;
		protected internal String FCPSURI;
		protected internal TElUserNotice FUserNotice;
		protected override void  Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						// FreeAndNil takes its argument by ref as object, so the typed field is
						// copied into an object variable and whatever FreeAndNil leaves there is
						// cast back.
						object TempObject = FUserNotice;
						SBUtils.__Global.FreeAndNil(ref TempObject);
						FUserNotice = TempObject as TElUserNotice;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElSinglePolicyInformation()
		{
			// The notice is created up front and has no setter, so callers and ParseNotice can
			// always write into it until this object is disposed.
			this.FUserNotice = new TElUserNotice();
		}

		public byte[] PolicyIdentifier
		{
			get { return FPolicyIdentifier; }
			set	{ FPolicyIdentifier = value; }
		}

		public String CPSURI
		{
			get { return FCPSURI; }
			set	{ FCPSURI = value; }
		}

		public TElUserNotice UserNotice
		{
			get { return FUserNotice; }
		}
	}

	/// <summary>
	/// List of TElSinglePolicyInformation entries filled by SetValue; the indexer and Count give
	/// access to it.
	/// </summary>
	public class TElCertificatePoliciesExtension : TElCustomExtension
	{
		protected internal ArrayList FList;
		protected internal int GetCount()
		{
			return FList.Count;
		}

		protected internal void SetCount(int Value)
		{
			// Shrinking removes the tail entries; for example, Count 3 set to 1 removes indexes 1
			// and 2. Growing appends new empty entries until the count is reached.
			if (Value < FList.Count)
				FList.RemoveRange(Value, FList.Count - Value);
			else
				while (FList.Count < Value)
					FList.Add(new TElSinglePolicyInformation());
		}

		protected internal void ClearList()
		{
			FList.Clear();
		}

		protected internal override void  Clear()
		{
			ClearList();
		}

		protected internal override byte[] GetOID()
		{
			// The OID is fixed per class, which is why SetOID below has an empty body and any
			// assigned OID is ignored.
			return (byte[])__Global.SB_CERT_OID_CERTIFICATE_POLICIES;
		}

		protected internal override void  SetOID(byte[] Value)
		{
		}

		protected internal override void  SetValue(byte[] Value)
		{
			// The base class receives the raw bytes before any parsing, so it sees the value even
			// when parsing later raises an error.
			base.SetValue(Value);
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			try
			{
				if (Tag.LoadFromBuffer(Value))
				{
					// The buffer must hold exactly one top-level element, a constructed SEQUENCE
					// (tag 0x30); anything else is rejected.
					if ((Tag.Count == 1) && (Tag.GetField(0).CheckType(48, true)))
					{
						TElASN1ConstrainedTag Seq = (TElASN1ConstrainedTag)(Tag.GetField(0));
						int I = 0;
						while (I < Seq.Count)
						{
							// Each element of the outer sequence must itself be a SEQUENCE, or
							// RaiseInvalidExtensionError is called.
							if (Seq.GetField(I).CheckType(48, true))
							{
								TElASN1ConstrainedTag PolicyInfo = (TElASN1ConstrainedTag)(Seq.GetField(I));
								int J = 0;
								byte[] PolID;
								// The first field of a policy entry must be an OBJECT IDENTIFIER
								// (tag 6). An entry without it is skipped with no error and adds
								// nothing to the list.
								if ((J < PolicyInfo.Count) && (PolicyInfo.GetField(J).CheckType(6, false)))
								{
									PolID = ((TElASN1SimpleTag)(PolicyInfo.GetField(J))).Content;
									J++;
								}
								else
								{
									I++;
									continue;
								}
								// Entries are appended to FList, and PolInfoIndex keeps the
								// position so that qualifiers found below are stored on this same
								// entry.
								int PolInfoIndex = FList.Add(new TElSinglePolicyInformation());
								((TElSinglePolicyInformation)(FList[PolInfoIndex])).PolicyIdentifier = PolID;
								// The optional second field is the SEQUENCE of policy qualifiers;
								// each qualifier is itself a SEQUENCE of an identifier and a
								// value.
								if ((J < PolicyInfo.Count) && (PolicyInfo.GetField(J).CheckType(48, true)))
								{
									for (int N1 = 0; N1 < ((TElASN1ConstrainedTag)(PolicyInfo.GetField(J))).Count; N1++)
									{
										if (((TElASN1ConstrainedTag)(PolicyInfo.GetField(J))).GetField(N1).CheckType(48, true))
										{
											TElASN1ConstrainedTag PQTag = (TElASN1ConstrainedTag)(((TElASN1ConstrainedTag)(PolicyInfo.GetField(J))).GetField(N1));
											// J and PolID are reused for the qualifier. The policy
											// OID has already been stored on the entry, so
											// overwriting PolID here does not change it.
											J = 0;
											if ((J < PQTag.Count) && (PQTag.GetField(J).CheckType(6, false)))
											{
												PolID = ((TElASN1SimpleTag)(PQTag.GetField(J))).Content;
												J++;
											}
											else
											{
												continue;
											}
											if (J < PQTag.Count)
											{
												// A CPS qualifier is taken only when its value is an
												// IA5String (tag 22). The bytes are turned into the
												// URI string, and a later CPS qualifier replaces an
												// earlier one.
												if (SBUtils.__Global.CompareContent(PolID, SBConstants.__Global.SB_OID_QT_CPS) && (PQTag.GetField(J).CheckType(22, false)))
												{
													((TElSinglePolicyInformation)(FList[PolInfoIndex])).FCPSURI = SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag)(PQTag.GetField(J))).Content);
												}
												else if (SBUtils.__Global.CompareContent(PolID, SBConstants.__Global.SB_OID_QT_UNOTICE) && (PQTag.GetField(J).CheckType(48, true)))
												{
													// A user-notice qualifier whose value is a SEQUENCE
													// is parsed into the entry's existing TElUserNotice
													// rather than a new one.
													ParseNotice(((TElASN1ConstrainedTag)(PQTag.GetField(J))), ((TElSinglePolicyInformation)(FList[PolInfoIndex])).FUserNotice);
												}
											}
										}
									}
								}
							}
							else
							{
								// Raising inside the loop leaves the entries already appended in
								// FList.
								RaiseInvalidExtensionError();
							}
							I++;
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
				// Runs on success and on error, so the temporary tree is released even when
				// RaiseInvalidExtensionError throws.
				object TempObject = Tag;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Tag = TempObject as SBASN1Tree.TElASN1ConstrainedTag;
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
						// The list is emptied before the list object itself is released.
						ClearList();
						object TempObject = FList;
						SBUtils.__Global.FreeAndNil(ref TempObject);
						FList = TempObject as ArrayList;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElSinglePolicyInformation GetPolicyInformation(int Index)
		{
			return FList[Index] as TElSinglePolicyInformation;
		}

		public TElCertificatePoliciesExtension()
		{
			this.FList = new ArrayList();
		}

		public void Remove(int Index)
		{
			FList.RemoveAt(Index);
		}

		[IndexerName("PolicyInformation")]
		public TElSinglePolicyInformation this[int Index]
		{
			get { return GetPolicyInformation(Index); }
		}

		public int Count
		{
			get { return GetCount(); }
			set	{ SetCount(value); }
		}

		private void ParseNotice(TElASN1ConstrainedTag Tag, TElUserNotice Notice)
		{
			int I = 0;
			if ((I < Tag.Count) && (Tag.GetField(I).CheckType(48, true)))
			{
				TElASN1ConstrainedTag DisplayText = (TElASN1ConstrainedTag)(Tag.GetField(I));
				I++;
				// The noticeRef is used only when it has exactly two fields: a primitive
				// UTF8String, IA5String or VisibleString (tags 12, 22, 26) for the organization,
				// and a SEQUENCE of numbers.
				if ((DisplayText.Count == 2) && (DisplayText.GetField(0).TagId == 12 || DisplayText.GetField(0).TagId == 22 || DisplayText.GetField(0).TagId == 26) && (!DisplayText.GetField(0).IsConstrained) && (DisplayText.GetField(1).CheckType(48, true)))
				{
					Notice.FOrganization = SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag)(DisplayText.GetField(0))).Content);
					for (int N1 = 0; N1 < ((TElASN1ConstrainedTag)(DisplayText.GetField(1))).Count; N1++)
					{
						if (((TElASN1ConstrainedTag)(DisplayText.GetField(1))).GetField(N1).CheckType(2, false))
						{
							// The number array grows by one for each INTEGER (tag 2) read;
							// non-integer elements are passed over. For example, a sequence of 1
							// and 3 yields FNoticeNumbers {1, 3}.
							int LenNum = Notice.FNoticeNumbers == null ? 0 : Notice.FNoticeNumbers.Length;
							SBUtils.__Global.SetLength(ref Notice.FNoticeNumbers, LenNum + 1);
							Notice.FNoticeNumbers[LenNum] = SBASN1Tree.__Global.ASN1ReadInteger(((TElASN1ConstrainedTag)(DisplayText.GetField(1))).GetField(N1) as TElASN1SimpleTag);
						}
					}
				}
			}
			// Explicit text is accepted only as a primitive UTF8String or VisibleString (tags 12
			// or 26); tag 22 is not in this test.
			if (I < Tag.Count && (Tag.GetField(I).TagId == 12 || Tag.GetField(I).TagId == 26) && (!Tag.GetField(I).IsConstrained))
			{
				Notice.FExplicitText = SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag)(Tag.GetField(I))).Content);
			}
		}
	}

	/// <summary>
	/// One mapping pair of raw policy OID bytes, from the issuer's domain and from the subject's
	/// domain.
	/// </summary>
	public class TElPolicyMapping : MarshalByRefObject
	{
		protected internal byte[] FIssuerDomainPolicy;
		protected internal byte[] FSubjectDomainPolicy;
		public TElPolicyMapping()
		{
		}

		public byte[] IssuerDomainPolicy
		{
			get { return FIssuerDomainPolicy; }
			set	{ FIssuerDomainPolicy = value; }
		}

		public byte[] SubjectDomainPolicy
		{
			get { return FSubjectDomainPolicy; }
			set	{ FSubjectDomainPolicy = value; }
		}
	}

	/// <summary>
	/// List of TElPolicyMapping pairs; SetValue appends one pair per inner SEQUENCE of the
	/// extension value.
	/// </summary>
	public class TElPolicyMappingsExtension : TElCustomExtension
	{
		protected internal ArrayList FList;

		protected internal int GetCount()
		{
			return FList.Count;
		}

		protected internal void SetCount(int Value)
		{
			// Same truncate-or-append rule as the certificate policies list, with new empty
			// TElPolicyMapping items.
			if (Value < FList.Count)
				FList.RemoveRange(Value, FList.Count - Value);
			else
				while (FList.Count < Value)
					FList.Add(new TElPolicyMapping());
		}

		protected internal void ClearList()
		{
			FList.Clear();
		}

		protected internal override byte[] GetOID()
		{
			return (byte[])__Global.SB_CERT_OID_POLICY_MAPPINGS;
		}

		protected internal override void  Clear()
		{
			ClearList();
		}

		protected internal override void  SetOID(byte[] Value)
		{
		}

		protected internal override void  SetValue(byte[] Value)
		{
			base.SetValue(Value);
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			try
			{
				if (Tag.LoadFromBuffer(Value))
				{
					if ((Tag.Count == 1) && (Tag.GetField(0).CheckType(48, true)))
					{
						for (int N1 = 0; N1 < ((TElASN1ConstrainedTag)(Tag.GetField(0))).Count; N1++)
						{
							if (((TElASN1ConstrainedTag)(Tag.GetField(0))).GetField(N1).CheckType(48, true))
							{
								TElASN1ConstrainedTag Seq = (TElASN1ConstrainedTag)(((TElASN1ConstrainedTag)(Tag.GetField(0))).GetField(N1));
								// A mapping must be a SEQUENCE of exactly two OBJECT IDENTIFIERs;
								// any other shape raises an error.
								if ((Seq.Count == 2) && Seq.GetField(0).CheckType(6, false) && Seq.GetField(1).CheckType(6, false))
								{
									// Growing Count by one makes SetCount append a fresh
									// TElPolicyMapping, which the indexer at position Cnt then
									// returns for filling.
									int Cnt = Count;
									Count = Cnt + 1;
									(this[Cnt]).IssuerDomainPolicy = ((TElASN1SimpleTag)(Seq.GetField(0))).Content;
									(this[Cnt]).SubjectDomainPolicy = ((TElASN1SimpleTag)(Seq.GetField(1))).Content;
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
				object TempObject = Tag;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Tag = TempObject as TElASN1ConstrainedTag;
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
						object TempObject = FList;
						SBUtils.__Global.FreeAndNil(ref TempObject);
						FList = TempObject as ArrayList;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElPolicyMapping GetPolicies(int Index)
		{
			return FList[Index] as TElPolicyMapping;
		}

		public TElPolicyMappingsExtension()
		{
			this.FList = new ArrayList();
		}

		public void Remove(int Index)
		{
			FList.RemoveAt(Index);
		}

		public int Count
		{
			get { return GetCount(); }
			set	{ SetCount(value); }
		}

		[IndexerName("Policies")]
		public TElPolicyMapping this[int Index]
		{
			get { return GetPolicies(Index); }
		}
	}

	/// <summary>
	/// Holds the CA flag and the path-length limit; SetValue resets both before parsing.
	/// </summary>
	public class TElBasicConstraintsExtension : TElCustomExtension
	{
		protected internal bool FCA;
		protected internal int FPathLenConstraint;
		protected internal override void  Clear()
		{
			FCA = false;
			FPathLenConstraint = 0;
		}

		protected internal override byte[] GetOID()
		{
			return (byte[])__Global.SB_CERT_OID_BASIC_CONSTRAINTS;
		}

		protected internal override void  SetOID(byte[] Value)
		{
		}

		protected internal override void  SetValue(byte[] Value)
		{
			base.SetValue(Value);
			// Resetting first means a value that raises an error never keeps results from an
			// earlier parse.
			FCA = false;
			FPathLenConstraint = 0;
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			try
			{
				if (Tag.LoadFromBuffer(Value))
				{
					if (Tag.Count == 1 && Tag.GetField(0).CheckType(48, true))
					{
						int N1 = 0;
						byte[] B;
						if ((((TElASN1ConstrainedTag)(Tag.GetField(0))).Count > N1) && (((TElASN1ConstrainedTag)(Tag.GetField(0))).GetField(N1).CheckType(1, false)))
						{
							B = ((TElASN1SimpleTag)(((TElASN1ConstrainedTag)(Tag.GetField(0))).GetField(N1))).Content;
							// CA is true only when the BOOLEAN (tag 1) content starts with byte
							// 0xFF; an absent or empty boolean gives false.
							FCA = (B != null) && ((B).Length > 0) && (B[0] == 255);
							N1++;
						}
						else
							FCA = false;
						// An INTEGER (tag 2) sets the path length; when it is absent the field
						// becomes -1, which differs from the 0 that Clear sets.
						if ((((TElASN1ConstrainedTag)(Tag.GetField(0))).Count > N1) && (((TElASN1ConstrainedTag)(Tag.GetField(0))).GetField(N1).CheckType(2, false)))
						{
							B = ((TElASN1SimpleTag)(((TElASN1ConstrainedTag)(Tag.GetField(0))).GetField(N1))).Content;
							FPathLenConstraint = 0;
							// Bytes are read as big-endian from the end, at most the last four.
							// For example, content {0x01, 0x02} gives 0x02 | 0x01 << 8 = 258, and
							// {0x00, 0x80} gives 128.
							int I = (B == null) ? 0 : ((B).Length);
							int J = 0;
							while (I > 0 && J < 4)
							{
								FPathLenConstraint = FPathLenConstraint | (B[I - 1] << (J * 8));
								I--;
								J++;
							}
						}
						else
							FPathLenConstraint = -1;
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
				object TempObject = Tag;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Tag = TempObject as TElASN1ConstrainedTag;
			}
		}

		public TElBasicConstraintsExtension()
		{
		}

		public bool CA
		{
			get { return FCA; }
			set	{ FCA = value; }
		}

		public int PathLenConstraint
		{
			get { return FPathLenConstraint; }
			set	{ FPathLenConstraint = value; }
		}
	}

	/// <summary>
	/// One subtree of a name constraint: an owned general name as its base plus Minimum and Maximum
	/// integers, both 0 until set.
	/// </summary>
	public class TElNameConstraint : TSBDisposableBase
	{
		protected internal TElGeneralName FBase;
		protected internal int FMinimum;
		protected internal int FMaximum;
		protected override void  Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						object TempObject = FBase;
						SBUtils.__Global.FreeAndNil(ref TempObject);
						FBase = TempObject as TElGeneralName;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElNameConstraint()
		{
			this.FBase = new TElGeneralName();
		}

		public TElGeneralName Base
		{
			get { return FBase; }
		}

		public int Minimum
		{
			get { return FMinimum; }
			set	{ FMinimum = value; }
		}

		public int Maximum
		{
			get { return FMaximum; }
			set	{ FMaximum = value; }
		}
	}

	/// <summary>
	/// Keeps permitted and excluded subtrees in two separate lists of TElNameConstraint. SetValue
	/// fills both through ParseExtension.
	/// </summary>
	public class TElNameConstraintsExtension : TElCustomExtension
	{
		protected internal ArrayList FPermittedList;
		protected internal ArrayList FExcludedList;
		protected internal int GetPermittedCount()
		{
			return FPermittedList.Count;
		}

		protected internal int GetExcludedCount()
		{
			return FExcludedList.Count;
		}

		protected internal void SetPermittedCount(int Value)
		{
			if (Value < FPermittedList.Count)
				FPermittedList.RemoveRange(Value, FPermittedList.Count - Value);
			else
				while (FPermittedList.Count < Value)
					FPermittedList.Add(new TElNameConstraint());
		}

		protected internal void SetExcludedCount(int Value)
		{
			if (Value < FExcludedList.Count)
				FExcludedList.RemoveRange(Value, FExcludedList.Count - Value);
			else
				while (FExcludedList.Count < Value)
					FExcludedList.Add(new TElNameConstraint());
		}

		protected internal void ClearList()
		{
			FPermittedList.Clear();
			FExcludedList.Clear();
		}

		protected internal override void  Clear()
		{
			ClearList();
		}

		protected internal override byte[] GetOID()
		{
			return (byte[])__Global.SB_CERT_OID_NAME_CONSTRAINTS;
		}

		protected internal override void  SetOID(byte[] Value)
		{
		}

		protected internal override void  SetValue(byte[] Value)
		{
			base.SetValue(Value);
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			try
			{
				if (Tag.LoadFromBuffer(Value))
				{
					if ((Tag.Count == 1) && (Tag.GetField(0).CheckType(48, true)))
					{
						TElASN1ConstrainedTag Seq = (TElASN1ConstrainedTag)(Tag.GetField(0));
						int N1 = 0;
						// The permitted subtrees are the optional context tag [0] in constructed
						// form (0xA0). N1 advances only when it is present.
						if ((N1 < Seq.Count) && (Seq.GetField(N1).CheckType(160, true)))
						{
							ParseExtension(((TElASN1ConstrainedTag)(Seq.GetField(N1))), FPermittedList);
							N1++;
						}
						// The excluded subtrees are the optional tag [1] (0xA1). If [0] was
						// absent, N1 is still 0, so [1] can be read at the first position.
						if ((N1 < Seq.Count) && (Seq.GetField(N1).CheckType(161, true)))
						{
							ParseExtension(((TElASN1ConstrainedTag)(Seq.GetField(N1))), FExcludedList);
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
				object TempObject = Tag;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Tag = TempObject as TElASN1ConstrainedTag;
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
						object TempObject = FPermittedList;
						SBUtils.__Global.FreeAndNil(ref TempObject);
						FPermittedList = TempObject as ArrayList;
						TempObject = FExcludedList;
						SBUtils.__Global.FreeAndNil(ref TempObject);
						FExcludedList = TempObject as ArrayList;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElNameConstraint GetPermittedSubtrees(int Index)
		{
			return FPermittedList[Index] as TElNameConstraint;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElNameConstraint GetExcludedSubtrees(int Index)
		{
			return FExcludedList[Index] as TElNameConstraint;
		}


		public TElNameConstraintsExtension()
		{
			this.FPermittedList = new ArrayList();
			this.FExcludedList = new ArrayList();
		}

		public void RemovePermitted(int Index)
		{
			FPermittedList.RemoveAt(Index);
		}

		public void RemoveExcluded(int Index)
		{
			FExcludedList.RemoveAt(Index);
		}

		[IndexerName("PermittedSubtrees")]
		public TElNameConstraint this[int Index]
		{
			get { return GetPermittedSubtrees(Index); }
		}

		/// <summary>
		/// Plain method access to excluded subtrees, since the class indexer already serves the
		/// permitted list.
		/// </summary>
		public TElNameConstraint get_ExcludedSubtrees(int Index)
		{
			return GetExcludedSubtrees(Index);
		}

		public int PermittedCount
		{
			get { return GetPermittedCount(); }
			set	{ SetPermittedCount(value); }
		}

		public int ExcludedCount
		{
			get { return GetExcludedCount(); }
			set	{ SetExcludedCount(value); }
		}

		/// <summary>
		/// Appends one TElNameConstraint to List for each GeneralSubtree SEQUENCE in Tag; any other
		/// element calls RaiseInvalidExtensionError.
		/// </summary>
		private void ParseExtension(TElASN1ConstrainedTag Tag, ArrayList List)
		{
			for (int N1 = 0; N1 < (Tag.Count); N1++)
			{
				if (Tag.GetField(N1).CheckType(48, true))
				{
					// The entry is added before its fields are checked, so an empty subtree
					// SEQUENCE still leaves a default entry in the list.
					int Idx = List.Add(new TElNameConstraint());
					TElASN1ConstrainedTag Seq = (TElASN1ConstrainedTag)(Tag.GetField(N1));
					int I = 0;
					if (I >= Seq.Count)
						continue;
					(List[Idx] as TElNameConstraint).FBase.LoadFromTag(Seq.GetField(I));
					I++;
					// Minimum is the optional primitive [0] (0x80); when absent it is set to 0.
					if ((I < Seq.Count) && (Seq.GetField(I).CheckType(128, false)))
					{
						(List[Idx] as TElNameConstraint).FMinimum = SBASN1Tree.__Global.ASN1ReadInteger(Seq.GetField(I) as TElASN1SimpleTag);
						I++;
					}
					else
						(List[Idx] as TElNameConstraint).FMinimum = 0;
					// Maximum is the optional primitive [1] (0x81); when absent the entry keeps
					// its previous value, which is 0 for a new entry.
					if ((I < Seq.Count) && (Seq.GetField(I).CheckType(129, false)))
						(List[Idx] as TElNameConstraint).FMaximum = SBASN1Tree.__Global.ASN1ReadInteger(Seq.GetField(I) as TElASN1SimpleTag);
				}
				else
					RaiseInvalidExtensionError();
			}
		}
	}

	/// <summary>
	/// Holds the two skip counts of a policy-constraints value, each an optional context-tagged
	/// integer.
	/// </summary>
	public class TElPolicyConstraintsExtension : TElCustomExtension
	{
		protected internal int FRequireExplicitPolicy;
		protected internal int FInhibitPolicyMapping;

		protected internal override void  Clear()
		{
			FRequireExplicitPolicy = 0;
			FInhibitPolicyMapping = 0;
		}

		protected internal override byte[] GetOID()
		{
			return (byte[])__Global.SB_CERT_OID_POLICY_CONSTRAINTS;
		}

		protected internal override void  SetOID(byte[] Value)
		{
		}

		protected internal override void  SetValue(byte[] Value)
		{
			base.SetValue(Value);
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			try
			{
				if (Tag.LoadFromBuffer(Value))
				{
					if ((Tag.Count == 1) && (Tag.GetField(0).CheckType(48, true)))
					{
						// [0] (0x80) sets RequireExplicitPolicy and [1] (0x81) sets
						// InhibitPolicyMapping. SetValue does not reset these fields, so one that
						// is absent keeps its earlier value.
						int N1 = 0;
						if ((N1 < (((TElASN1ConstrainedTag)(Tag.GetField(0))).Count)) && (((TElASN1ConstrainedTag)(Tag.GetField(0))).GetField(N1).CheckType(128, false)))
						{
							FRequireExplicitPolicy = SBASN1Tree.__Global.ASN1ReadInteger(((TElASN1ConstrainedTag)(Tag.GetField(0))).GetField(N1) as TElASN1SimpleTag);
							N1++;
						}
						if ((N1 < ((TElASN1ConstrainedTag)(Tag.GetField(0))).Count) && (((TElASN1ConstrainedTag)(Tag.GetField(0))).GetField(N1).CheckType(129, false)))
						{
							FInhibitPolicyMapping = SBASN1Tree.__Global.ASN1ReadInteger(((TElASN1ConstrainedTag)(Tag.GetField(0))).GetField(N1) as TElASN1SimpleTag);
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
				object TempObject = Tag;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Tag = TempObject as TElASN1ConstrainedTag;
			}
		}

		public TElPolicyConstraintsExtension()
		{
		}

		public int RequireExplicitPolicy
		{
			get { return FRequireExplicitPolicy; }
			set	{ FRequireExplicitPolicy = value; }
		}

		public int InhibitPolicyMapping
		{
			get { return FInhibitPolicyMapping; }
			set	{ FInhibitPolicyMapping = value; }
		}
	}
}
