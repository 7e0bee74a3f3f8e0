/*
 * Holds a Win32 algorithm description record, a provider manager that admits only a FIPS-mode
 * Win32 crypto provider, and X.509 and CRL extension classes that convert between typed fields and
 * DER bytes. TElCustomExtension keeps the OID, the critical flag and the raw value. The CRL
 * extensions here override the virtual Get and Set pairs, so assigning Value parses the bytes into
 * fields and reading Value re-encodes from those fields. The base SetValue calls the virtual Clear
 * before storing the buffer, so each subclass resets its parsed state before it parses.
 * TElGeneralNames is the name list that the authority key identifier extension loads and saves in
 * its [1] field.
 */
using System;
using System.Collections;
using SBUtils;

namespace SBCryptoProvWin32
{
	/// <summary>
	/// Plain record of one algorithm's identifiers, bit size, capability flags, default key and
	/// block sizes, name and FIPS flag; it has no behaviour of its own.
	/// </summary>
	internal class TElWin32AlgorithmInfo
	{
		protected internal int FAlgorithm;
		protected internal int FWin32Algorithm;
		protected internal int FBits;
		protected internal bool FCanGenerate;
		protected internal bool FCanEncrypt;
		protected internal bool FCanSign;
		protected internal bool FCanDigest;
		protected internal bool FCanKex;
		protected internal int FDefaultKeySize;
		protected internal int FDefaultBlockSize;
		protected internal string FName;
		protected internal bool FFIPSCompliant;

		public TElWin32AlgorithmInfo() : base()
		{
		}
	}
}

namespace SBCryptoProvManager
{
	/// <summary>
	/// Provider manager limited to FIPS use: Init registers one Win32 provider with FIPS mode on,
	/// and IsProviderAllowed rejects any provider that is not such a provider.
	/// </summary>
	public class TElFIPSCompliantCryptoProviderManager : SBCryptoProv.TElCustomCryptoProviderManager
	{
		protected SBCryptoProv.TElCustomCryptoProvider FFIPSCompliantCryptoProvider;

		public override void  Init()
		{
			SBCryptoProv.TElCustomCryptoProvider P;
			
			base.Init();
			P = new SBCryptoProvWin32.TElWin32CryptoProvider();
			// The provider is enabled and switched to FIPS mode for public-key, symmetric, hashing
			// and non-private operations before registration, so it already passes
			// IsProviderAllowed's FIPSMode test when registered.
			P.Enabled = true;
			(P.Options as SBCryptoProvWin32.TElWin32CryptoProviderOptions).FIPSMode = true;
			(P.Options as SBCryptoProvWin32.TElWin32CryptoProviderOptions).UseForPublicKeyOperations = true;
			(P.Options as SBCryptoProvWin32.TElWin32CryptoProviderOptions).UseForSymmetricKeyOperations = true;
			(P.Options as SBCryptoProvWin32.TElWin32CryptoProviderOptions).UseForHashingOperations = true;
			(P.Options as SBCryptoProvWin32.TElWin32CryptoProviderOptions).UseForNonPrivateOperations = true;
			// Kept so that Deinit can unregister and free this same instance.
			FFIPSCompliantCryptoProvider = P;
			RegisterCryptoProvider(P);
		}
		
		public override void  Deinit()
		{
			object Dummy;
			
			// The default-provider reference is dropped before the FIPS provider is unregistered
			// and freed, and base teardown runs last.
			FDefaultProvider = null;
			UnregisterCryptoProvider(FFIPSCompliantCryptoProvider);
			// FreeAndNil takes an object by reference, so the field goes through a local and is
			// reassigned from whatever FreeAndNil leaves there.
			Dummy = FFIPSCompliantCryptoProvider;
			SBUtils.Unit.FreeAndNil(ref Dummy);
			FFIPSCompliantCryptoProvider = Dummy as SBCryptoProv.TElCustomCryptoProvider;
			base.Deinit();
		}
		
		public override bool IsProviderAllowed(SBCryptoProv.TElCustomCryptoProvider Prov)
		{
			bool Result = false;
			
			// `is` is false for null and for any other provider type, so those return false
			// without reading Options; a Win32 provider with FIPSMode false also returns false.
			Result = (Prov is SBCryptoProvWin32.TElWin32CryptoProvider) && ((Prov.Options as SBCryptoProvWin32.TElWin32CryptoProviderOptions).FIPSMode);
			return Result;
		}
	}
	
	public class Unit : SBCryptoProvManager.__Global
	{
	}
	
	public class EElCryptoProviderManagerError : SBCryptoProv.EElCryptoProviderError
	{
		public EElCryptoProviderManagerError(string Message) : base(Message)
		{
		}
		
		public EElCryptoProviderManagerError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}
		
		public EElCryptoProviderManagerError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}
}

namespace SBX509Ext
{
	/// <summary>
	/// Generic extension holding an OID, a critical flag and raw value bytes; subclasses override
	/// the virtual accessors to give the value a typed meaning.
	/// </summary>
	public class TElCustomExtension : TSBDisposableBase
	{
		protected internal bool FCritical;
		protected internal byte[] FOID;
		protected internal byte[] FValue;
		
		/// <summary>
		/// SetValue calls this virtually, so a subclass override runs there too.
		/// </summary>
		protected internal virtual void  Clear()
		{
			SBUtils.Unit.SetLength(ref FOID, 0);
			SBUtils.Unit.SetLength(ref FValue, 0);
		}
		
		protected internal virtual byte[] GetOID()
		{
			byte[] Result = null;
			
			// Returns the stored array itself, so changes a caller makes to it reach the
			// extension.
			Result = FOID;
			return Result;
		}
		
		protected internal virtual void  SetOID(byte[] Value)
		{
			// The input is cloned, so later changes to the caller's array do not alter the stored
			// OID.
			FOID = SBUtils.Unit.CloneBuffer(Value);
		}
		
		protected internal virtual void  SetValue(byte[] Value)
		{
			// In the base class Clear also empties FOID; in subclasses it resets the parsed fields
			// before the new bytes are read.
			Clear();
			FValue = SBUtils.Unit.CloneBuffer(Value);
		}
		
		protected internal virtual byte[] GetValue()
		{
			byte[] Result = null;
			
			Result = FValue;
			return Result;
		}
		
		protected internal void  RaiseInvalidExtensionError()
		{
			// Only a critical extension raises; for a non-critical one a parse failure returns
			// silently and leaves the fields as Clear left them.
			if (Critical)
			{
				throw new EElCertificateError("Unrecognized critical certificate extension");
			}
		}
		
		public TElCustomExtension() : base()
		{
			SBUtils.Unit.SetLength(ref FOID, 0);
			SBUtils.Unit.SetLength(ref FValue, 0);
		}
		
		/// <summary>
		/// Encodes SEQUENCE { OID (0x06), BOOLEAN critical (0x01), OCTET STRING value (0x04) }; the
		/// boolean is always written, 0xFF for true and 0x00 for false.
		/// </summary>
		public virtual void  SaveToTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
		{
			SBASN1Tree.TElASN1SimpleTag SimpleTag;
			
			try 
			{
				Tag.TagId = (byte)0x30;
				// AddField(false) adds a primitive field and returns its index, and GetField
				// fetches it for filling.
				SimpleTag = Tag.GetField(Tag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				SimpleTag.TagId = (byte)0x06;
				// Reads the OID and Value properties, so a subclass's fixed OID and freshly
				// encoded value are used.
				SimpleTag.Content = OID;
				SimpleTag = Tag.GetField(Tag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				SimpleTag.TagId = (byte)0x01;
				if (Critical)
				{
					SimpleTag.Content = SBUtils.Unit.GetByteArrayFromByte(255);
				}
				else
				{
					SimpleTag.Content = SBUtils.Unit.GetByteArrayFromByte(0);
				}
				SimpleTag = Tag.GetField(Tag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				SimpleTag.TagId = (byte)0x04;
				SimpleTag.Content = SBUtils.Unit.CloneBuffer(Value);
			}
			catch (Exception)
			{
				// Any exception raised while building the tag is replaced by this certificate
				// error.
				throw new EElCertificateError("Out of memory encoding certificate extension");
			}
		}
		
		public bool Critical
		{
			get
			{
				return FCritical;
			}
			set
			{
				FCritical = value;
			}
		}
		
		public byte[] OID
		{
			get
			{
				return GetOID();
			}
			set
			{
				SetOID(value);
			}
		}
		
		public byte[] Value
		{
			get
			{
				return GetValue();
			}
			set
			{
				SetValue(value);
			}
		}
	}
	
	public class EElCertificateError : SBUtils.ESecureBlackboxError
	{
		public EElCertificateError(string Message) : base(Message)
		{
		}
		
		public EElCertificateError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}
		
		public EElCertificateError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}
}

namespace SBCRL
{
	/// <summary>
	/// CRL authority key identifier extension with three optional parts: key identifier [0], issuer
	/// names [1] and issuer serial [2]; Value parses into these fields and is encoded from them.
	/// </summary>
	public class TElAuthorityKeyIdentifierCRLExtension : SBX509Ext.TElCustomExtension
	{
		private byte[] FKeyIdentifier;
		private SBX509Ext.TElGeneralNames FAuthorityCertIssuer;
		private byte[] FAuthorityCertSerial;
		/// <summary>
		/// Decides whether the [1] issuer field is written; set when parsing finds it, and exposed
		/// as IssuerSet.
		/// </summary>
		private bool FSaveIssuer;
		
		protected internal override void  Clear()
		{
			SBUtils.Unit.SetLength(ref FKeyIdentifier, 0);
			SBUtils.Unit.SetLength(ref FAuthorityCertSerial, 0);
			// The issuer list object is emptied, not replaced, so a reference taken from
			// AuthorityCertIssuer stays valid.
			FAuthorityCertIssuer.Clear();
			IssuerSet = false;
		}
		
		protected internal override byte[] GetOID()
		{
			byte[] Result = null;
			
			// Fixed OID; SetOID ignores assignments, so OID always reports this value.
			Result =  (byte[])__Global.SB_OID_EXT_AUTHORITYKEYIDENTIFIER;
			return Result;
		}
		
		protected internal override void  SetOID(byte[] Value)
		{
		}
		
		protected internal override void  SetValue(byte[] Value)
		{
			SBASN1Tree.TElASN1ConstrainedTag Tag;
			SBASN1Tree.TElASN1ConstrainedTag FullTag;
			int i;
			
			// base.SetValue calls the overriding Clear, so all three fields and IssuerSet are
			// reset before parsing.
			base.SetValue(Value);
			Tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try 
			{
				if (Tag.LoadFromBuffer(Value))
				{
					// The buffer must hold exactly one element, and it must be a constructed
					// SEQUENCE.
					if (Tag.Count == 1 && (Tag.GetField(0).CheckType((byte)0x30, true)))
					{
						FullTag = Tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
						// i walks the SEQUENCE children and each optional field is tested only at
						// the current position, in [0], [1], [2] order. Example: children [0], [2]
						// yield a key identifier at 0, fail the issuer test at 1, then read the
						// serial at 1; a field after a higher-numbered one is ignored.
						i = 0;
						if ((i < FullTag.Count) && FullTag.GetField(i).CheckType((byte)0x80, false))
						{
							FKeyIdentifier = (FullTag.GetField(i) as SBASN1Tree.TElASN1SimpleTag).Content;
							i++;
						}
						if ((i < FullTag.Count) && FullTag.GetField(i).CheckType((byte)0xa1, true))
						{
							// true lets bare SEQUENCE children be read as directory names.
							FAuthorityCertIssuer.LoadFromTag(FullTag.GetField(i) as SBASN1Tree.TElASN1ConstrainedTag, true);
							FSaveIssuer = true;
							i++;
						}
						if ((i < FullTag.Count) && FullTag.GetField(i).CheckType((byte)0x82, false))
						{
							FAuthorityCertSerial = (FullTag.GetField(i) as SBASN1Tree.TElASN1SimpleTag).Content;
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
				// The parsed tree is freed whether parsing succeeds or raises.
				object Dummy;
				Dummy = Tag;
				SBUtils.Unit.FreeAndNil(ref Dummy);
				Tag = Dummy as SBASN1Tree.TElASN1ConstrainedTag;
			}
		}
		
		protected internal override byte[] GetValue()
		{
			byte[] Result = null;
			SBASN1Tree.TElASN1ConstrainedTag Tag;
			SBASN1Tree.TElASN1ConstrainedTag Tag2;
			SBASN1Tree.TElASN1SimpleTag STag;
			byte[] v = null;
			int i;
			object Dummy;
			
			// Encodes from the current fields, not from the FValue stored by SetValue; an empty
			// key identifier or serial is left out.
			Tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try 
			{
				Tag.TagId = (byte)0x30;
				if ((FKeyIdentifier == null ? 0 : FKeyIdentifier.Length) > 0)
				{
					STag = Tag.GetField(Tag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
					STag.TagId = (byte)0x80;
					STag.Content = SBUtils.Unit.CloneBuffer(FKeyIdentifier);
				}
				// Written whenever IssuerSet is true, even if the name list is empty.
				if (FSaveIssuer)
				{
					Tag2 = Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
					FAuthorityCertIssuer.SaveToTag(Tag2);
					// TElGeneralNames.SaveToTag sets the tag to 0x30, so the [1] tag must be
					// applied after it.
					Tag2.TagId = (byte)0xa1;
				}
				if ((FAuthorityCertSerial == null ? 0 : FAuthorityCertSerial.Length) > 0)
				{
					STag = Tag.GetField(Tag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
					STag.TagId = (byte)0x82;
					STag.Content = SBUtils.Unit.CloneBuffer(FAuthorityCertSerial);
				}
				i = 0;
				// The first SaveToBuffer, with an empty buffer and i at 0, leaves a size in i; the
				// buffer is sized to it, saved into again and trimmed to the final i.
				SBUtils.Unit.SetLength(ref v, 0);
				Tag.SaveToBuffer(ref v, ref i);
				SBUtils.Unit.SetLength(ref v, i);
				Tag.SaveToBuffer(ref v, ref i);
				SBUtils.Unit.SetLength(ref v, i);
				Result = v;
				Dummy = Tag;
				SBUtils.Unit.FreeAndNil(ref Dummy);
				Tag = Dummy as SBASN1Tree.TElASN1ConstrainedTag;
			}
			catch (Exception)
			{
				// On failure the tree is freed and the original exception is rethrown.
				Dummy = Tag;
				SBUtils.Unit.FreeAndNil(ref Dummy);
				Tag = Dummy as SBASN1Tree.TElASN1ConstrainedTag;
				throw;
			}
			return Result;
		}
		
		protected override void  Dispose(bool Disposing)
		{
			// With FInDestructor set nothing runs, not even base.Dispose; otherwise the issuer
			// list is freed only when Disposing, and base.Dispose runs in finally even if that
			// raises.
			if (!FInDestructor)
			{
				try 
				{
					if (Disposing)
					{
						object Dummy = FAuthorityCertIssuer;
						SBUtils.Unit.FreeAndNil(ref Dummy);
						FAuthorityCertIssuer = Dummy as SBX509Ext.TElGeneralNames;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		
		public TElAuthorityKeyIdentifierCRLExtension() : base()
		{
			// Created here and kept until Dispose; Clear and SetValue rely on it existing.
			FAuthorityCertIssuer = new SBX509Ext.TElGeneralNames();
			IssuerSet = false;
		}
		
		public byte[] KeyIdentifier
		{
			get
			{
				return FKeyIdentifier;
			}
			set
			{
				// Stores the array as given; GetValue clones it when encoding.
				FKeyIdentifier = value;
			}
		}
		
		public SBX509Ext.TElGeneralNames AuthorityCertIssuer
		{
			get
			{
				// Read-only: callers edit the list in place, and GetValue writes it only while
				// IssuerSet is true.
				return FAuthorityCertIssuer;
			}
		}
		
		public byte[] AuthorityCertSerial
		{
			get
			{
				return FAuthorityCertSerial;
			}
			set
			{
				FAuthorityCertSerial = value;
			}
		}
		
		public bool IssuerSet
		{
			get
			{
				return FSaveIssuer;
			}
			set
			{
				FSaveIssuer = value;
			}
		}
	}
}

namespace SBX509Ext
{
	/// <summary>
	/// Ordered list of TElGeneralName entries with subset, equality and overlap tests and ASN.1
	/// loading and saving.
	/// </summary>
	public class TElGeneralNames : SBUtils.TSBDisposableBase
	{
		private ArrayList FNames;
		
		protected int GetCount()
		{
			int Result = 0;
			
			Result = FNames.Count;
			return Result;
		}
		
		protected override void  Dispose(bool Disposing)
		{
			object Dummy;
			
			// Same guard as in the other Dispose overrides: with FInDestructor set nothing runs;
			// otherwise the list is emptied and freed only when Disposing.
			if (!FInDestructor)
			{
				try 
				{
					if (Disposing)
					{
						Clear();
						Dummy = FNames;
						SBUtils.Unit.FreeAndNil(ref Dummy);
						FNames = Dummy as ArrayList;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public TElGeneralName GetNames(int Index)
		{
			// Add is the only place entries are inserted and it always inserts TElGeneralName, so
			// the `as` cast finds one.
			return FNames[Index] as TElGeneralName;
		}
		
		/// <summary>
		/// Subset test: true when every name in Other matches some name here by
		/// TElGeneralName.Equals; an empty Other gives true, and the scan stops at the first
		/// missing name.
		/// </summary>
		public bool Contains(TElGeneralNames Other)
		{
			bool Result = false;
			int i;
			int j;
			TElGeneralName Name;
			bool Present;
			
			Result = true;
			for (i = 0; i < Other.Count; i++)
			{
				Name = Other[i];
				Present = false;
				for (j = 0; j < Count; j++)
				{
					if (Name.Equals(this[j]))
					{
						Present = true;
						break;
					}
				}
				if (!Present)
				{
					Result = false;
					return Result;
				}
			}
			return Result;
		}
		
		public TElGeneralNames() : base()
		{
			FNames = new ArrayList();
		}
		
		public void  Assign(TElGeneralNames Source)
		{
			int i;
			
			// `is` is false for null, so a null Source raises this error.
			if (!(Source is TElGeneralNames))
			{
				throw new EElCertificateError("Invalid type cast");
			}
			// Entries are dropped and fresh ones added, each copied from the source at the same
			// index, so order and count follow Source.
			Clear();
			for (i = 0; i < Source.Count; i++)
			{
				Add();
				this[i].Assign(Source[i]);
			}
		}
		
		public void  AssignTo(TElGeneralNames Dest)
		{
			if (!(Dest is TElGeneralNames))
			{
				throw new EElCertificateError("Invalid type cast");
			}
			Dest.Assign(this);
		}
		
		public bool Equals(TElGeneralNames Other)
		{
			bool Result = false;
			
			// Counts must match and each list must contain the other; duplicates are not counted,
			// so {A, A, B} equals {A, B, B}.
			Result = Count == Other.Count && Contains(Other) && Other.Contains(this);
			return Result;
		}
		
		/// <summary>
		/// Returns true on the first equal pair, and false when either list is empty.
		/// </summary>
		public bool HasCommon(TElGeneralNames Other)
		{
			bool Result = false;
			int i;
			int j;
			TElGeneralName Name;
			
			Result = false;
			for (i = 0; i < Count; i++)
			{
				Name = this[i];
				for (j = 0; j < Other.Count; j++)
				{
					if (Name.Equals(Other[j]))
					{
						Result = true;
						return Result;
					}
				}
			}
			return Result;
		}
		
		public int Add()
		{
			int Result = 0;
			
			// Returns the index of the new blank name, which callers fill through the indexer.
			Result = FNames.Add(new TElGeneralName());
			return Result;
		}
		
		public void  Remove(int Index)
		{
			// An out-of-range index raises a certificate error instead of the ArrayList exception.
			if (Index < 0 || Index >= FNames.Count)
			{
				throw new EElCertificateError("List index out of bounds");
			}
			FNames.RemoveAt(Index);
		}
		
		public void  Clear()
		{
			FNames.Clear();
		}
		
		/// <summary>
		/// Addr must not be null, since ToLower is called on it.
		/// </summary>
		public bool ContainsEmailAddress(string Addr)
		{
			bool Result = false;
			int I;
			
			I = - 1;
			Result = false;
			// Each search restarts one past the last hit and compares lower-cased forms. Example:
			// for names [email, DNS, email], entries 0 and 2 are compared, then a search from 3
			// returns -1 and ends the loop.
			do 
			{
				I = FindNameByType(TSBGeneralName.gnRFC822Name, I + 1);
				if (I >= 0 && String.Compare(this[I].RFC822Name.ToLower(), Addr.ToLower()) == 0)
				{
					Result = true;
					break;
				}
			}
			while (I >= 0);
			return Result;
		}
		
		/// <summary>
		/// Linear search from StartIndex; returns -1 when no entry has NameType or StartIndex is at
		/// or past Count.
		/// </summary>
		public int FindNameByType(TSBGeneralName NameType, int StartIndex = 0)
		{
			int Result = 0;
			int i;
			
			i = StartIndex;
			while (i < Count && this[i].NameType != NameType)
			{
				i++;
			}
			if (i < Count)
			{
				Result = i;
			}
			else
			{
				Result = - 1;
			}
			return Result;
		}
		
		/// <summary>
		/// Rebuilds the list with one name per child of Tag; a child that fails to load makes the
		/// result false, but the remaining children are still read.
		/// </summary>
		public bool LoadFromTag(SBASN1Tree.TElASN1ConstrainedTag Tag, bool AllowRDN = false)
		{
			bool Result = false;
			int i;
			int Index;
			
			Clear();
			Result = true;
			for (i = 0; i < Tag.Count; i++)
			{
				Index = Add();
				if (!this[Index].LoadFromTag(Tag.GetField(i)))
				{
					// With AllowRDN, a bare SEQUENCE that is not a tagged general name is taken as
					// a directory name.
					if (AllowRDN && (Tag.GetField(i).CheckType((byte)0x30, true)))
					{
						this[Index].DirectoryName.LoadFromTag(Tag.GetField(i) as SBASN1Tree.TElASN1ConstrainedTag, false);
						this[Index].NameType = TSBGeneralName.gnDirectoryName;
					}
					else
					{
						// The failed entry is the last one added, so removing it keeps later
						// indexes aligned with Add.
						Remove(Index);
						Result = false;
					}
				}
			}
			return Result;
		}
		
		/// <summary>
		/// Appends one primitive field per name and drops any that a name fails to save; the result
		/// is always true.
		/// </summary>
		public bool SaveToTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
		{
			bool Result = false;
			int i;
			SBASN1Tree.TElASN1SimpleTag SubTag;
			int Index;
			
			for (i = 0; i < Count; i++)
			{
				Index = Tag.AddField(false);
				SubTag = Tag.GetField(Index) as SBASN1Tree.TElASN1SimpleTag;
				if (!this[i].SaveToTag(SubTag))
				{
					Tag.RemoveField(Index);
				}
			}
			Tag.TagId = (byte)0x30;
			Result = true;
			return Result;
		}
		
		/// <summary>
		/// Other .NET languages see this indexer under the name Names.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Names")]
		public TElGeneralName this[int Index]
		{
			get
			{
				return (TElGeneralName) GetNames(Index);
			}
		}
		
		public int Count
		{
			get
			{
				return (int) GetCount();
			}
		}
	}
}

namespace SBCRL
{
	/// <summary>
	/// CRL number extension: Value is a DER INTEGER whose content bytes are kept in FBinaryNumber
	/// and also exposed as a 32-bit Number.
	/// </summary>
	public class TElCRLNumberCRLExtension : SBX509Ext.TElCustomExtension
	{
		private byte[] FBinaryNumber;
		
		protected internal override void  Clear()
		{
			// Empty content reads as zero in both GetNumber and GetValue.
			FBinaryNumber = SBUtils.Unit.EmptyBuffer;
		}
		
		protected internal override byte[] GetOID()
		{
			byte[] Result = null;
			
			Result =  (byte[])__Global.SB_OID_EXT_CRLNUMBER;
			return Result;
		}
		
		protected internal override void  SetOID(byte[] Value)
		{
		}
		
		protected internal override void  SetValue(byte[] Value)
		{
			int Length;
			byte[] V = null;
			
			base.SetValue(Value);
			// Only a buffer of at least two bytes starting with the INTEGER tag 0x02 is read, and
			// its second byte is taken as the content length; otherwise the number stays empty as
			// Clear set it.
			if (Value == null || Value.Length < 2 || Value[0] != 0x02)
			{
				return;
			}
			Length = Value[1];
			// Example: 02 02 01 00 gives length 2 and content 01 00, while 02 05 01 claims 5 bytes
			// where 1 remains and is skipped.
			if (Length > Value.Length - 2)
			{
				return;
			}
			SBUtils.Unit.SetLength(ref V, Length);
			SBUtils.Unit.Move(Value, 2, V, 0, Length);
			FBinaryNumber = SBUtils.Unit.CloneBuffer(V);
		}
		
		protected internal override byte[] GetValue()
		{
			byte[] Result = null;
			byte[] V = null;
			int NumberLength;
			
			// Encodes from FBinaryNumber, not FValue; empty content becomes 02 01 00, the INTEGER
			// zero.
			NumberLength = FBinaryNumber == null ? 0 : FBinaryNumber.Length;
			if (NumberLength == 0)
			{
				SBUtils.Unit.SetLength(ref V, 3);
				V[0] = 0x02;
				V[1] = 0x01;
				V[2] = 0x00;
			}
			else
			{
				SBUtils.Unit.SetLength(ref V, 2 + NumberLength);
				V[0] = 0x02;
				// The length is written as a single byte.
				V[1] = (byte)NumberLength;
				SBUtils.Unit.Move(FBinaryNumber, 0, V, 2, NumberLength);
			}
			Result = V;
			return Result;
		}
		
		protected internal int GetNumber()
		{
			int Result = 0;
			int i;
			int NumberLength;
			
			NumberLength = FBinaryNumber == null ? 0 : FBinaryNumber.Length;
			if (NumberLength == 0)
			{
				Result = 0;
			}
			else
			{
				// Up to four bytes are read big-endian: for content 01 00 the loop takes index 1
				// at shift 0, then index 0 at shift 8, giving 256.
				if (NumberLength < 5)
				{
					Result = 0;
					int Shift = 0;
					for (i = NumberLength; i >= 1; i--)
					{
						Result = Result | (FBinaryNumber[i - 1] << Shift);
						Shift = Shift + 8;
					}
				}
				else
				{
					throw new EElCRLError("Number is too long to fit into 32 bit integer");
				}
			}
			return Result;
		}
		
		protected internal void  SetNumber(int Value)
		{
			byte[] Buff = null;
			int I;
			
			// Zero is stored as empty content, which GetValue writes as 02 01 00.
			if (Value == 0)
			{
				SBUtils.Unit.SetLength(ref FBinaryNumber, 0);
			}
			else
			{
				SBUtils.Unit.SetLength(ref Buff, 4);
				Buff[0] = (byte)((Value >> 24) & 0xFF);
				Buff[1] = (byte)((Value >> 16) & 0xFF);
				Buff[2] = (byte)((Value >> 8) & 0xFF);
				Buff[3] = (byte)(Value & 0xFF);
				I = 0;
				while (Buff[I] == 0x00 && I < 4)
				{
					I++;
				}
				SBUtils.Unit.SetLength(ref FBinaryNumber, 4 - I);
				SBUtils.Unit.Move(Buff, I, FBinaryNumber, 0, FBinaryNumber == null ? 0 : FBinaryNumber.Length);
			}
		}
		
		public TElCRLNumberCRLExtension() : base()
		{
		}
		
		public int Number
		{
			get
			{
				return GetNumber();
			}
			set
			{
				SetNumber(value);
			}
		}
		
		public byte[] BinaryNumber
		{
			get
			{
				return FBinaryNumber;
			}
			set
			{
				// Stored as given; it changes what both Number and Value return.
				FBinaryNumber = value;
			}
		}
	}
	
	public class EElCRLError : SBUtils.ESecureBlackboxError
	{
		public EElCRLError(string Message) : base(Message)
		{
		}
		
		public EElCRLError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}
		
		public EElCRLError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}
	
	public class Unit : SBCRL.__Global
	{
	}
}

namespace SBCRL
{
	/// <summary>
	/// Shared CRL constants: error codes, extension flags, extension OIDs and message text.
	/// </summary>
	public class __Global
	{
		/// <summary>
		/// Error codes run consecutively from 8705 to 8719.
		/// </summary>
		public const int SB_CRL_ERROR_INVALID_FORMAT = 8705;
		public const int SB_CRL_ERROR_BAD_SIGNATURE_ALGORITHM = 8706;
		public const int SB_CRL_ERROR_INVALID_ISSUER = 8707;
		public const int SB_CRL_ERROR_INVALID_SIGNATURE = 8708;
		public const int SB_CRL_ERROR_UNSUPPORTED_VERSION = 8709;
		public const int SB_CRL_ERROR_UNSUPPORTED_ALGORITHM = 8710;
		public const int SB_CRL_ERROR_INVALID_CERTIFICATE = 8711;
		public const int SB_CRL_ERROR_ALREADY_EXISTS = 8712;
		public const int SB_CRL_ERROR_NOT_FOUND = 8713;
		public const int SB_CRL_ERROR_PRIVATE_KEY_NOT_FOUND = 8714;
		public const int SB_CRL_ERROR_UNSUPPORTED_CERTIFICATE = 8715;
		public const int SB_CRL_ERROR_INTERNAL_ERROR = 8716;
		public const int SB_CRL_ERROR_BUFFER_TOO_SMALL = 8717;
		public const int SB_CRL_ERROR_NOTHING_TO_VERIFY = 8718;
		public const int SB_CRL_ERROR_NO_SIGNED_CRL_FOUND = 8719;
		
		/// <summary>
		/// Flags for CRL-level extensions; the values 1, 2, 4, 8 and 16 are distinct bits and can
		/// be combined.
		/// </summary>
		public const short crlAuthorityKeyIdentifier = 1;
		public const short crlIssuerAlternativeName = 2;
		public const short crlCRLNumber = 4;
		public const short crlDeltaCRLIndicator = 8;
		public const short crlIssuingDistributionPoint = 16;
		/// <summary>
		/// The entry-level set reuses 1, 2, 4 and 8, so its values overlap the CRL-level set and
		/// the two belong in separate variables.
		/// </summary>
		public const short crlReasonCode = 1;
		public const short crlHoldInstructionCode = 2;
		public const short crlInvalidityDate = 4;
		public const short crlCertificateIssuer = 8;
		
		/// <summary>
		/// Encoded OID bytes; the authority key identifier and CRL number extensions return their
		/// entries from GetOID.
		/// </summary>
		internal static SBUtils.TBufferTypeConst SB_OID_EXT_AUTHORITYKEYIDENTIFIER = (SBUtils.TBufferTypeConst)"U\u001D#";
		internal static SBUtils.TBufferTypeConst SB_OID_EXT_ISSUERALTERNATIVENAME = (SBUtils.TBufferTypeConst)"U\u001D\u0012";
		internal static SBUtils.TBufferTypeConst SB_OID_EXT_CRLNUMBER = (SBUtils.TBufferTypeConst)"U\u001D\u0014";
		internal static SBUtils.TBufferTypeConst SB_OID_EXT_DELTACRLINDICATOR = (SBUtils.TBufferTypeConst)"U\u001D\u001B";
		internal static SBUtils.TBufferTypeConst SB_OID_EXT_ISSUINGDISTRIBUTIONPOINT = (SBUtils.TBufferTypeConst)"U\u001D\u001C";
		internal static SBUtils.TBufferTypeConst SB_OID_EXT_REASONCODE = (SBUtils.TBufferTypeConst)"U\u001D\u0015";
		internal static SBUtils.TBufferTypeConst SB_OID_EXT_HOLDINSTRUCTIONCODE = (SBUtils.TBufferTypeConst)"U\u001D\u0017";
		internal static SBUtils.TBufferTypeConst SB_OID_EXT_INVALIDITYDATE = (SBUtils.TBufferTypeConst)"U\u001D\u0018";
		internal static SBUtils.TBufferTypeConst SB_OID_EXT_CERTIFICATEISSUER = (SBUtils.TBufferTypeConst)"U\u001D\u001D";
		internal static SBUtils.TBufferTypeConst SB_OID_EXT_HIC_NONE = (SBUtils.TBufferTypeConst)"";
		internal static SBUtils.TBufferTypeConst SB_OID_EXT_HIC_CALLISSUER = (SBUtils.TBufferTypeConst)"";
		internal static SBUtils.TBufferTypeConst SB_OID_EXT_HIC_REJECT = (SBUtils.TBufferTypeConst)"";
		
		internal const string SInvalidCRL = "Invalid CRL";
		/// <summary>
		/// Same text that GetNumber raises for content longer than four bytes.
		/// </summary>
		internal const string SNumberTooLong = "Number is too long to fit into 32 bit integer";
		
		internal const double YEAR2050 = 54789;
	}
}
