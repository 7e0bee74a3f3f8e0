/*
 * Wraps a native GSS-API library that is loaded at runtime and exposes it through an abstract
 * mechanism contract. TElGSSBaseMechanism keeps the list of supported mechanism OIDs, plus MD5
 * digests of their encoded forms built on demand, so callers can name a mechanism by either form.
 * TElGSSAPIMechanism loads the library named by LibraryName in Initialize, binds gss_* exports to
 * delegates, checks them and fills the OID list from gss_indicate_mechs. Every later call checks
 * the delegates again and records the last major and minor status. GSSBufferDesc copies managed
 * bytes into unmanaged memory for the native calls and back out. The usual order is: set
 * LibraryName, Initialize, AcquireCred, ImportName, InitSecContext with tokens exchanged with the
 * peer, GetMIC or VerifyMIC, ReleaseName and ReleaseContext, then Dispose.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;

using SBUtils;
using SBMD;
using SBGSSAPIBase;

namespace SBGSSAPI {
	
	/// <summary>
	/// Abstract contract for one security mechanism; each abstract operation returns a major status
	/// code and also leaves it in FMajorStatus.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public abstract class TElGSSBaseMechanism {
		/// <summary>
		/// Status pair of the most recent operation, read back through GetLastMajorStatus and
		/// GetLastMinorStatus.
		/// </summary>
		protected internal uint FMajorStatus;
		protected internal uint FMinorStatus;
		/// <summary>
		/// Raw OID bytes of each supported mechanism; derived classes fill it, and index i here
		/// matches index i in FMechHashes.
		/// </summary>
		protected internal ArrayList FMechOIDs;
		/// <summary>
		/// Digests parallel to FMechOIDs, kept in step only by count: they are rebuilt when the two
		/// counts differ, not when an OID is replaced in place.
		/// </summary>
		protected internal ArrayList FMechHashes;
		public abstract bool Initialize();
		
		public abstract uint AcquireCred(byte[] MechOID, ref TElGSSCustomContext Ctx);
		
		public abstract uint AcceptSecContext(TElGSSCustomContext Ctx, TElGSSCustomName SourceName, byte[] InputToken, ref byte[] OutputToken);
		
		public abstract uint InitSecContext(TElGSSCustomContext Ctx, TElGSSCustomName TargetName, bool DelegateCred, byte[] InputToken, ref byte[] OutputToken);
		
		public abstract uint ReleaseContext(ref TElGSSCustomContext Ctx);
		
		public abstract uint ImportName(byte[] MechOID, string InputName, ref TElGSSCustomName OutputName);
		
		public abstract uint ReleaseName(ref TElGSSCustomName Name);
		
		public abstract uint GetMIC(TElGSSCustomContext Ctx, byte[] MessageBuffer, ref byte[] MessageToken);
		
		public abstract uint VerifyMIC(TElGSSCustomContext Ctx, byte[] MessageBuffer, byte[] MessageToken);
		
		protected virtual int GetCount() {
			return FMechOIDs.Count;
		}
		
		protected virtual byte[] GetMechs(int Index) {
			return FMechOIDs[Index] as byte[];
		}
		
		/// <summary>
		/// Rebuilds every digest from scratch: each OID goes through EncodeMechOID, is hashed with
		/// MD5, and the digest struct is turned into a byte array so CompareContent can match it
		/// against caller input.
		/// </summary>
		protected void RecalculateMechHashes() {
			SBUtils.TMessageDigest128 VHash;
			int i;
			FMechHashes.Clear();
			{
				// With an empty list _stop is -1, so the guard skips the do-while entirely.
				int _stop = FMechOIDs.Count - 1;
				i = 0;
				if (i <= _stop) {
					do {
						VHash =  SBMD.__Global.HashMD5(SBGSSAPIBase.__Global.EncodeMechOID(FMechOIDs[i] as byte[]));
						FMechHashes.Add(SBUtils.__Global.StructureToByteArray(VHash));
						i ++;
					} while (!(i == _stop + 1));
				}
			}
		}
		
		public TElGSSBaseMechanism() : base() {
			FMechOIDs =  new ArrayList();
			FMechHashes =  new ArrayList();
		}
		
		public uint GetLastMajorStatus() {
			return FMajorStatus;
		}
		
		public uint GetLastMinorStatus() {
			return FMinorStatus;
		}
		
		/// <summary>
		/// Accepts either a raw OID or a digest. Raw OIDs are compared first and the first match
		/// returns true; otherwise digests are refreshed if needed and compared. Example: two OIDs
		/// and no digests yet; a 16-byte digest misses the first loop, the counts 0 and 2 differ,
		/// two digests are built, and the second loop matches one.
		/// </summary>
		public virtual bool IsMechSupported(byte[] OID) {
			int i;
			bool result = false;
			{
				int _stop = FMechOIDs.Count - 1;
				i = 0;
				if (i <= _stop) {
					do {
						if (SBUtils.__Global.CompareContent(OID, FMechOIDs[i] as byte[])) {
							result = true;
							return result;
						}
						i ++;
					} while (!(i == _stop + 1));
				}
			}
			if (FMechHashes.Count != FMechOIDs.Count) {
				RecalculateMechHashes();
			}
			{
				int _stop = FMechHashes.Count - 1;
				i = 0;
				if (i <= _stop) {
					do {
						if (SBUtils.__Global.CompareContent(OID, FMechHashes[i] as byte[])) {
							result = true;
							return result;
						}
						i ++;
					} while (!(i == _stop + 1));
				}
			}
			return result;
		}
		
		/// <summary>
		/// Both checks read ResponseFlags, which InitSecContext copies from the native call; a null
		/// context gives false.
		/// </summary>
		public virtual bool IsIntegrityAvailable(TElGSSCustomContext Ctx) {
			return (Ctx != null) && ((Ctx.ResponseFlags &  32) > 0);
		}
		
		public virtual bool IsMutualAvailable(TElGSSCustomContext Ctx) {
			return (Ctx != null) && ((Ctx.ResponseFlags &  2) > 0);
		}
		
		/// <summary>
		/// Maps a digest back to its raw OID. Returns an empty array, not null, when nothing
		/// matches, which lets AcquireCred and ImportName fall back to treating their input as a
		/// raw OID.
		/// </summary>
		public byte[] GetMechOIDByHash(byte[] Hash) {
			int i;
			byte[] result = default(byte[] );
			SBUtils.__Global.SetLength(ref result, 0);
			if (FMechHashes.Count != FMechOIDs.Count) {
				RecalculateMechHashes();
			}
			{
				int _stop = FMechHashes.Count - 1;
				i = 0;
				if (i <= _stop) {
					do {
						if (SBUtils.__Global.CompareContent(Hash, FMechHashes[i] as byte[])) {
							result = FMechOIDs[i] as byte[];
							break;
						}
						i ++;
					} while (!(i == _stop + 1));
				}
			}
			return result;
		}
		
		public virtual MetaClass GetMetaClass() {
			return MetaClass.instance;
		}
		
		/// <summary>
		/// Class reference with a factory method; this base version throws because the class is
		/// abstract, and TElGSSAPIMechanism.MetaClass overrides it.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass {
			
			internal static readonly MetaClass instance = new MetaClass();
			protected internal  MetaClass() : base() { }
			
			public static MetaClass Instance { get { return instance; } }
			
			public virtual Type ActualType { get { return typeof(TElGSSBaseMechanism); } }
			
			public virtual object @new() {
				throw new Exception("Abstract Class");
			}
			
		}
		
		/// <summary>
		/// Count and the indexer go through the virtual GetCount and GetMechs, which read
		/// FMechOIDs; an index outside the list throws from ArrayList.
		/// </summary>
		public int Count { get { return GetCount(); } }
		
		[System.Runtime.CompilerServices.IndexerName("Mechs")]
		public byte[] this[int Index] { get { return GetMechs(Index); } }
	}
	
	/// <summary>
	/// Length-and-pointer pair passed by ref to native functions. Memory from AllocHGlobal lives
	/// until Dispose; copies of the struct share the same pointer, so only one copy should be
	/// disposed.
	/// </summary>
	public struct GSSBufferDesc : IDisposable {
		public int len;
		public IntPtr value;
		
		/// <summary>
		/// Allocates BufferSize bytes without initialising them.
		/// </summary>
		public GSSBufferDesc(int BufferSize) {
			this.len = BufferSize;
			this.value = Marshal.AllocHGlobal(BufferSize);
		}

				
		/// <summary>
		/// A null buffer counts as empty: len is 0, AllocHGlobal(0) is still called and the copy is
		/// skipped.
		/// </summary>
		public GSSBufferDesc(byte[] Buffer) {
			this.len = ((Buffer != null) ? Buffer.Length : 0);
			this.value = Marshal.AllocHGlobal(this.len);
			if (this.len > 0) {
				Marshal.Copy(Buffer, 0, this.value, this.len);
			}
		}

		/// <summary>
		/// Zeroing value makes a second Dispose on the same copy do nothing.
		/// </summary>
		public void Dispose()
        {
			if (this.value != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(this.value);
				this.value = IntPtr.Zero;
				this.len = 0;
			}
        }
				
		/// <summary>
		/// Copies len bytes into a new managed array; with len 0 the result is an empty array
		/// rather than null.
		/// </summary>
		public byte[] GetBuffer() {
			byte[] result = default(byte[] );
			SBUtils.__Global.SetLength(ref result, 0);
			if (this.len > 0) {
				SBUtils.__Global.SetLength(ref result, this.len);
				Marshal.Copy(this.value, result, 0, this.len);
			}
			return result;
		}
	}
	
	/// <summary>
	/// Native OID-set layout: an element count followed by a pointer to contiguous GSSBufferDesc
	/// entries, which IndicateMechs walks.
	/// </summary>
	public struct GSSOIDSetDesc {
		public int count;
		public IntPtr elements;
	}
	
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElGSSAPIContext : TElGSSCustomContext {
		/// <summary>
		/// Native context handle; it starts as zero, the first gss_init_sec_context call fills it
		/// through the by-ref argument, and ReleaseContext deletes it.
		/// </summary>
		public IntPtr Context;
		public TElGSSAPIContext() : base() {
		}
	}
	
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElGSSAPIName : TElGSSCustomName {
		/// <summary>
		/// Native name handle from gss_import_name, freed by ReleaseName.
		/// </summary>
		public IntPtr ServiceName;
		public TElGSSAPIName() : base() {
		}
	}
	
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElGSSAPIMechanism : TElGSSBaseMechanism, IDisposable {
		private GSSAcceptSecContextMethod FAcceptSecContext;
		private GSSAcquireCredMethod FAcquireCred;
		private GSSDeleteSecContextMethod FDeleteSecContext;
		private GSSGetMicMethod FGetMic;
		private GSSIndicateMechsMethod FIndicateMechs;
		private GSSInitSecContextMethod FInitSecContext;
		private GSSImportNameMethod FImportName;
		private GSSReleaseBufferMethod FReleaseBuffer;
		private GSSReleaseCredMethod FReleaseCred;
		private GSSReleaseNameMethod FReleaseName;
		private GSSReleaseOIDSetMethod FReleaseOIDSet;
		private GSSVerifyMicMethod FVerifyMic;
		/// <summary>
		/// Handle from LoadLibrary; zero means no library is loaded, which Initialize,
		/// SetLibraryName and Dispose all test.
		/// </summary>
		private IntPtr FLibraryHandle;
		private string FLibraryName;
		
		/// <summary>
		/// kernel32 imports, so loading works only on Windows.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern IntPtr LoadLibrary(string dllname);
		
		[DllImport("kernel32.dll", EntryPoint = "FreeLibrary", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern bool FreeLibrary(IntPtr hModule);
		
		[DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern IntPtr GetProcAddress(IntPtr hModule, string procname);
		
		/// <summary>
		/// Appends each OID the library reports to FMechOIDs, without clearing it first. P moves
		/// forward by the marshalled size of one GSSBufferDesc per entry; for count 3, descriptors
		/// are read at offsets 0, size and 2*size.
		/// </summary>
		private void IndicateMechs() {
			IntPtr ptr = IntPtr.Zero;
			FMajorStatus =  FIndicateMechs(ref FMinorStatus, ref ptr);
			if (FMajorStatus == 0u) {
				GSSOIDSetDesc mechList = (GSSOIDSetDesc)Marshal.PtrToStructure(ptr,   typeof(GSSOIDSetDesc));
				IntPtr P = mechList.elements;
				int i;
				{
					int _stop = (int)(mechList.count) - 1;
					i = 0;
					if (i <= _stop) {
						do {
							GSSBufferDesc VDesc = (GSSBufferDesc)Marshal.PtrToStructure(P,   typeof(GSSBufferDesc));
							FMechOIDs.Add(VDesc.GetBuffer());
							P += Marshal.SizeOf(typeof(GSSBufferDesc));
							i ++;
						} while (!(i == _stop + 1));
					}
				}
			}
			// The OID set is handed back to the library; its release status replaces the stored
			// status only when the query itself returned 0.
			uint VSMinor = 0;
			uint VSMajor =  FReleaseOIDSet(ref VSMinor, ref ptr);
			if ((FMajorStatus == 0) && (VSMajor == 851968u)) {
				SetStatus(VSMajor, VSMinor);
			}
		}
		
		/// <summary>
		/// Changing the name clears every bound delegate and unloads the current library; the new
		/// one is loaded only by the next Initialize. If FreeLibrary fails, a Win32Exception is
		/// thrown and the handle is kept.
		/// </summary>
		private void SetLibraryName(string Value) {
			FLibraryName = Value;
			if (FLibraryHandle != (IntPtr) 0) {
				FAcceptSecContext = default(GSSAcceptSecContextMethod);
				FAcquireCred = default(GSSAcquireCredMethod);
				FDeleteSecContext = default(GSSDeleteSecContextMethod);
				FGetMic = default(GSSGetMicMethod);
				FIndicateMechs = default(GSSIndicateMechsMethod);
				FInitSecContext = default(GSSInitSecContextMethod);
				FImportName = default(GSSImportNameMethod);
				FReleaseBuffer = default(GSSReleaseBufferMethod);
				FReleaseCred = default(GSSReleaseCredMethod);
				FReleaseName = default(GSSReleaseNameMethod);
				FReleaseOIDSet = default(GSSReleaseOIDSetMethod);
				FVerifyMic = default(GSSVerifyMicMethod);
				if (!FreeLibrary(FLibraryHandle)) {
					throw  new Win32Exception(Marshal.GetLastWin32Error());
				}
				FLibraryHandle = IntPtr.Zero;
			}
		}
		
		/// <summary>
		/// Stores both codes and returns the major one, so callers can set and return in one step.
		/// </summary>
		private uint SetStatus(uint Major, uint Minor) {
			FMajorStatus = Major;
			FMinorStatus = Minor;
			return FMajorStatus;
		}
		
		/// <summary>
		/// Every delegate used by the operations must be bound; FAcquireCred and FReleaseCred are
		/// not required. Otherwise status 851968 with minor 0 is recorded.
		/// </summary>
		private bool ValidateFunctions() {
			bool result = true;
			if ((FAcceptSecContext == null) || (FDeleteSecContext == null) || (FGetMic == null) || (FIndicateMechs == null) || (FInitSecContext == null) || (FImportName == null) || (FReleaseBuffer == null) || (FReleaseName == null) || (FReleaseOIDSet == null) || (FVerifyMic == null)) {
				SetStatus(851968u, 0);
				result = false;
			}
			return result;
		}
		
		public TElGSSAPIMechanism() : base() {
			FLibraryHandle = IntPtr.Zero;
		}
		
		/// <summary>
		/// Unloads the library but leaves the delegate fields set.
		/// </summary>
		public void Dispose() {
			if (FLibraryHandle != (IntPtr) 0) {
				if (!FreeLibrary(FLibraryHandle)) {
					throw  new Win32Exception(Marshal.GetLastWin32Error());
				}
				FLibraryHandle = IntPtr.Zero;
			}
		}
		
		/// <summary>
		/// Loads only when a name is set and no library is loaded, and binds only fields that are
		/// still null, so handlers attached through the events beforehand are kept.
		/// </summary>
		public override bool Initialize() {
			if (((FLibraryName != null) ? FLibraryName.Length : 0) > 0 && FLibraryHandle == (IntPtr) 0) {
				FLibraryHandle = LoadLibrary(FLibraryName);
				if (FLibraryHandle != (IntPtr) 0) {
					if (FAcceptSecContext == null) {
						FAcceptSecContext = Marshal.GetDelegateForFunctionPointer(GetProcAddress(FLibraryHandle, "gss_accept_sec_context"), typeof(GSSAcceptSecContextMethod)) as GSSAcceptSecContextMethod;
					}
					if (FAcquireCred == null) {
						FAcquireCred = Marshal.GetDelegateForFunctionPointer(GetProcAddress(FLibraryHandle, "gss_acquire_cred"), typeof(GSSAcquireCredMethod)) as GSSAcquireCredMethod;
					}
					if (FDeleteSecContext == null) {
						FDeleteSecContext = Marshal.GetDelegateForFunctionPointer(GetProcAddress(FLibraryHandle, "gss_delete_sec_context"), typeof(GSSDeleteSecContextMethod)) as GSSDeleteSecContextMethod;
					}
					if (FGetMic == null) {
						FGetMic = Marshal.GetDelegateForFunctionPointer(GetProcAddress(FLibraryHandle, "gss_get_mic"), typeof(GSSGetMicMethod)) as GSSGetMicMethod;
					}
					if (FIndicateMechs == null) {
						FIndicateMechs = Marshal.GetDelegateForFunctionPointer(GetProcAddress(FLibraryHandle, "gss_indicate_mechs"), typeof(GSSIndicateMechsMethod)) as GSSIndicateMechsMethod;
					}
					if (FInitSecContext == null) {
						FInitSecContext = Marshal.GetDelegateForFunctionPointer(GetProcAddress(FLibraryHandle, "gss_init_sec_context"), typeof(GSSInitSecContextMethod)) as GSSInitSecContextMethod;
					}
					if (FImportName == null) {
						FImportName = Marshal.GetDelegateForFunctionPointer(GetProcAddress(FLibraryHandle, "gss_import_name"), typeof(GSSImportNameMethod)) as GSSImportNameMethod;
					}
					if (FReleaseBuffer == null) {
						FReleaseBuffer = Marshal.GetDelegateForFunctionPointer(GetProcAddress(FLibraryHandle, "gss_release_buffer"), typeof(GSSReleaseBufferMethod)) as GSSReleaseBufferMethod;
					}
					if (FReleaseCred == null) {
						FReleaseCred = Marshal.GetDelegateForFunctionPointer(GetProcAddress(FLibraryHandle, "gss_release_cred"), typeof(GSSReleaseCredMethod)) as GSSReleaseCredMethod;
					}
					if (FReleaseName == null) {
						FReleaseName = Marshal.GetDelegateForFunctionPointer(GetProcAddress(FLibraryHandle, "gss_release_name"), typeof(GSSReleaseNameMethod)) as GSSReleaseNameMethod;
					}
					if (FReleaseOIDSet == null) {
						FReleaseOIDSet = Marshal.GetDelegateForFunctionPointer(GetProcAddress(FLibraryHandle, "gss_release_oid_set"), typeof(GSSReleaseOIDSetMethod)) as GSSReleaseOIDSetMethod;
					}
					if (FVerifyMic == null) {
						FVerifyMic = Marshal.GetDelegateForFunctionPointer(GetProcAddress(FLibraryHandle, "gss_verify_mic"), typeof(GSSVerifyMicMethod)) as GSSVerifyMicMethod;
					}
				}
			}
			// Validation runs even when nothing was loaded, so delegates supplied only through
			// events can pass it; the mechanism list is filled only after a pass.
			bool result =  ValidateFunctions();
			if (result) {
				IndicateMechs();
			}
			return result;
		}
		
		/// <summary>
		/// Makes no native call and only builds a fresh context. MechOID may be a digest, which
		/// GetMechOIDByHash resolves; otherwise it is kept as given. The request flags are the two
		/// bits IsIntegrityAvailable and IsMutualAvailable test. Always returns 0.
		/// </summary>
		public override uint AcquireCred(byte[] MechOID, ref TElGSSCustomContext Ctx) {
			byte[] VMech =  GetMechOIDByHash(MechOID);
			if (((VMech != null) ? VMech.Length : 0) == 0) {
				VMech = MechOID;
			}
			Ctx =  new TElGSSAPIContext();
			Ctx.MechOID = SBUtils.__Global.CloneBuffer(VMech);
			Ctx.RequestFlags =  32u | 2u;
			Ctx.ResponseFlags =  0;
			(Ctx as TElGSSAPIContext).Context =  IntPtr.Zero;
			return SetStatus(0u, 0);
		}
		
		/// <summary>
		/// The acceptor side is not implemented: it always returns status 851968 and leaves
		/// OutputToken unchanged.
		/// </summary>
		public override uint AcceptSecContext(TElGSSCustomContext Ctx, TElGSSCustomName SourceName, byte[] InputToken, ref byte[] OutputToken) {
			return SetStatus(851968u, 0);
		}
		
		/// <summary>
		/// One step of client context setup. A wrong context or name type gives status 524288;
		/// missing delegates give the validation status. Both cases empty OutputToken. DelegateCred
		/// adds bit 1 for this call only, without changing Ctx.RequestFlags.
		/// </summary>
		public override uint InitSecContext(TElGSSCustomContext Ctx, TElGSSCustomName TargetName, bool DelegateCred, byte[] InputToken, ref byte[] OutputToken) {
			TElGSSAPIContext CtxAPI;
			TElGSSAPIName TargetNameAPI;
			GSSBufferDesc InputDesc;
			GSSBufferDesc OutputDesc;
			GSSBufferDesc MechDesc;
			uint RequestFlags;
			uint ResponseFlags = default(uint );
			uint time_rec = default(uint );
			uint VSMinor;
			uint VSMajor;
			if (!(Ctx is TElGSSAPIContext) || !(TargetName is TElGSSAPIName)) {
				SBUtils.__Global.SetLength(ref OutputToken,  0);
				return SetStatus(524288u, 0);
			}
			if (!ValidateFunctions()) {
				SBUtils.__Global.SetLength(ref OutputToken,  0);
				return FMajorStatus;
			}
			CtxAPI =  Ctx as TElGSSAPIContext;
			TargetNameAPI =  TargetName as TElGSSAPIName;
			RequestFlags = Ctx.RequestFlags;
			if (DelegateCred) {
				RequestFlags =  (Ctx.RequestFlags |  1u);
			}
			// The mech OID and input token are copied to unmanaged memory; a null InputToken
			// becomes a zero-length buffer.
			MechDesc =  new GSSBufferDesc(CtxAPI.MechOID);
			OutputDesc =  new GSSBufferDesc(0);
			InputDesc =  new GSSBufferDesc(InputToken);
			// CtxAPI.Context goes by ref, so the first call creates the native handle and later
			// calls continue it; the returned flags are kept on Ctx.
			FMajorStatus =  unchecked(FInitSecContext(ref FMinorStatus, IntPtr.Zero, ref CtxAPI.Context, TargetNameAPI.ServiceName, ref MechDesc, RequestFlags, 0, IntPtr.Zero, ref InputDesc, IntPtr.Zero, ref OutputDesc, ref ResponseFlags, ref time_rec));
			Ctx.ResponseFlags =  ResponseFlags;
			MechDesc.Dispose();
			InputDesc.Dispose();
			// The token is copied out before the library-owned buffer is released, and only a
			// non-empty buffer is released. The release status replaces the result only when init
			// returned 0 or 1 and the release returned 851968.
			OutputToken =  OutputDesc.GetBuffer();
			if (OutputDesc.len != 0) {
				VSMinor =  0;
				VSMajor =  FReleaseBuffer(ref VSMinor, ref OutputDesc);
				if ((FMajorStatus == 0u || FMajorStatus == 1u) && (VSMajor == 851968u)) {
					return SetStatus(VSMajor, VSMinor);
				}
			}
			return FMajorStatus;
		}
		
		/// <summary>
		/// Deletes the native context if one exists, then frees the managed object and sets Ctx to
		/// null. With a zero handle, the returned status is whatever an earlier call left. On a
		/// type mismatch Ctx is left untouched.
		/// </summary>
		public override uint ReleaseContext(ref TElGSSCustomContext Ctx) {
			TElGSSAPIContext CtxAPI;
			uint result;
			if (!(Ctx is TElGSSAPIContext)) {
				result =  SetStatus(524288u, 0);
				return result;
			}
			if (!ValidateFunctions()) {
				result =  FMajorStatus;
				return result;
			}
			CtxAPI =  Ctx as TElGSSAPIContext;
			if (CtxAPI.Context != IntPtr.Zero) {
				FMajorStatus =  unchecked(FDeleteSecContext(ref FMinorStatus, ref CtxAPI.Context, IntPtr.Zero));
			}
			{
				object o = Ctx;
				SBUtils.__Global.FreeAndNil(ref o);
				Ctx = o as TElGSSCustomContext;
			}
			;
			return FMajorStatus;
		}
		
		/// <summary>
		/// Prefixes InputName with "host@" (for example "srv" becomes "host@srv"), imports it as a
		/// host-based service name, and wraps the handle in a new TElGSSAPIName carrying the
		/// resolved mech OID. On failure OutputName is not assigned.
		/// </summary>
		public override uint ImportName(byte[] MechOID, string InputName, ref TElGSSCustomName OutputName) {
			GSSBufferDesc ImportDesc;
			GSSBufferDesc HNType;
			IntPtr ServiceName = default(IntPtr );
			string VServiceName;
			byte[] VMech;
			uint result;
			if (!ValidateFunctions()) {
				result =  FMajorStatus;
				return result;
			}
			VServiceName = "host@" + InputName;
			ImportDesc =  new GSSBufferDesc(SBUtils.__Global.BytesOfString(VServiceName));
			HNType =  new GSSBufferDesc((byte[])__Global.GSS_C_NT_HOSTBASED_SERVICE_OID);
			FMajorStatus =  FImportName(ref FMinorStatus, ref ImportDesc, ref HNType, ref ServiceName);
			ImportDesc.Dispose();
			HNType.Dispose();
			result =  FMajorStatus;
			if (FMajorStatus != 0) {
				return result;
			}
			VMech =  GetMechOIDByHash(MechOID);
			if (((VMech != null) ? VMech.Length : 0) == 0) {
				VMech = MechOID;
			}
			OutputName =  new TElGSSAPIName();
			OutputName.MechOID = SBUtils.__Global.CloneBuffer(VMech);
			(OutputName as TElGSSAPIName).ServiceName = ServiceName;
			return result;
		}
		
		/// <summary>
		/// Checks the delegates before the type, frees the native handle, then frees the managed
		/// name and sets it to null.
		/// </summary>
		public override uint ReleaseName(ref TElGSSCustomName Name) {
			uint result;
			if (!ValidateFunctions()) {
				result =  FMajorStatus;
				return result;
			}
			if (!(Name is TElGSSAPIName)) {
				result =  SetStatus(851968u, 0);
				return result;
			}
			FMajorStatus =  FReleaseName(ref FMinorStatus, ref (Name as TElGSSAPIName).ServiceName);
			{
				object o1 = Name;
				SBUtils.__Global.FreeAndNil(ref o1);
				Name = o1 as TElGSSCustomName;
			}
			;
			return FMajorStatus;
		}
		
		/// <summary>
		/// Signs with QOP 0. The token is copied out before the library buffer is released; the
		/// release status replaces the result only when signing returned 0 and the release returned
		/// 851968.
		/// </summary>
		public override uint GetMIC(TElGSSCustomContext Ctx, byte[] MessageBuffer, ref byte[] MessageToken) {
			TElGSSAPIContext CtxAPI;
			GSSBufferDesc MessageDesc;
			GSSBufferDesc TokenDesc;
			uint VSMinor;
			uint VSMajor;
			uint result;
			if (!(Ctx is TElGSSAPIContext)) {
				SBUtils.__Global.SetLength(ref MessageToken,  0);
				result =  SetStatus(524288u, 0);
				return result;
			}
			if (!ValidateFunctions()) {
				SBUtils.__Global.SetLength(ref MessageToken,  0);
				result =  FMajorStatus;
				return result;
			}
			CtxAPI =  Ctx as TElGSSAPIContext;
			MessageDesc =  new GSSBufferDesc(MessageBuffer);
			TokenDesc =  new GSSBufferDesc(0);
			FMajorStatus =  FGetMic(ref FMinorStatus, CtxAPI.Context, 0, ref MessageDesc, ref TokenDesc);
			MessageDesc.Dispose();
			MessageToken =  TokenDesc.GetBuffer();
			if (TokenDesc.len > 0) {
				VSMinor =  0;
				VSMajor =  FReleaseBuffer(ref VSMinor, ref TokenDesc);
				if (FMajorStatus == 0 && (VSMajor == 851968u)) {
					result =  SetStatus(VSMajor, VSMinor);
					return result;
				}
			}
			return FMajorStatus;
		}
		
		/// <summary>
		/// Both inputs are copied to unmanaged memory; the reported QOP state is received and
		/// discarded, and the native status is returned directly.
		/// </summary>
		public override uint VerifyMIC(TElGSSCustomContext Ctx, byte[] MessageBuffer, byte[] MessageToken) {
			TElGSSAPIContext CtxAPI;
			GSSBufferDesc MessageDesc;
			GSSBufferDesc TokenDesc;
			uint vqop_state = default(uint );
			uint result;
			if (!(Ctx is TElGSSAPIContext)) {
				result =  SetStatus(524288u, 0);
				return result;
			}
			if (!ValidateFunctions()) {
				result =  FMajorStatus;
				return result;
			}
			CtxAPI =  Ctx as TElGSSAPIContext;
			MessageDesc =  new GSSBufferDesc(MessageBuffer);
			TokenDesc =  new GSSBufferDesc(MessageToken);
			FMajorStatus =  FVerifyMic(ref FMinorStatus, CtxAPI.Context, ref MessageDesc, ref TokenDesc, ref vqop_state);
			TokenDesc.Dispose();
			MessageDesc.Dispose();
			return FMajorStatus;
		}
		
		public override TElGSSBaseMechanism.MetaClass GetMetaClass() {
			return TElGSSAPIMechanism.MetaClass.instance;
		}
		
		/// <summary>
		/// Setting this unloads any loaded library; call Initialize again to load the new one.
		/// </summary>
		public string LibraryName {
			get {
				return FLibraryName;
			}
			set {
				SetLibraryName(value);
			}
		}

		/// <summary>
		/// Each event combines a handler into the field the native binding would fill. Set before
		/// Initialize, it replaces that export, because Initialize binds only null fields. With
		/// several handlers combined, the call returns the last handler's result.
		/// </summary>
		public event GSSAcceptSecContextMethod accept_sec_context { 
			add {
				FAcceptSecContext = Delegate.Combine(FAcceptSecContext, (Delegate)value) as GSSAcceptSecContextMethod;
			}
			remove {
				FAcceptSecContext = Delegate.Remove(FAcceptSecContext, (Delegate)value) as GSSAcceptSecContextMethod;
			}
		} 
		
		public event GSSAcquireCredMethod acquire_cred { 
			add {
				FAcquireCred = Delegate.Combine(FAcquireCred, (Delegate)value) as GSSAcquireCredMethod;
			}
			remove {
				FAcquireCred = Delegate.Remove(FAcquireCred, (Delegate)value) as GSSAcquireCredMethod;
			}
		} 
		
		public event GSSDeleteSecContextMethod delete_sec_context { 
			add {
				FDeleteSecContext = Delegate.Combine(FDeleteSecContext, (Delegate)value) as GSSDeleteSecContextMethod;
			}
			remove {
				FDeleteSecContext = Delegate.Remove(FDeleteSecContext, (Delegate)value) as GSSDeleteSecContextMethod;
			}
		} 
		
		public event GSSGetMicMethod get_mic { 
			add {
				FGetMic = Delegate.Combine(FGetMic, (Delegate)value) as GSSGetMicMethod;
			}
			remove {
				FGetMic = Delegate.Remove(FGetMic, (Delegate)value) as GSSGetMicMethod;
			}
		} 
		
		public event GSSIndicateMechsMethod indicate_mechs { 
			add {
				FIndicateMechs = Delegate.Combine(FIndicateMechs, (Delegate)value) as GSSIndicateMechsMethod;
			}
			remove {
				FIndicateMechs = Delegate.Remove(FIndicateMechs, (Delegate)value) as GSSIndicateMechsMethod;
			}
		} 
		
		public event GSSInitSecContextMethod init_sec_context { 
			add {
				FInitSecContext = Delegate.Combine(FInitSecContext, (Delegate)value) as GSSInitSecContextMethod;
			}
			remove {
				FInitSecContext = Delegate.Remove(FInitSecContext, (Delegate)value) as GSSInitSecContextMethod;
			}
		} 
		
		public event GSSImportNameMethod import_name { 
			add {
				FImportName = Delegate.Combine(FImportName, (Delegate)value) as GSSImportNameMethod;
			}
			remove {
				FImportName = Delegate.Remove(FImportName, (Delegate)value) as GSSImportNameMethod;
			}
		} 
		
		public event GSSReleaseBufferMethod release_buffer { 
			add {
				FReleaseBuffer = Delegate.Combine(FReleaseBuffer, (Delegate)value) as GSSReleaseBufferMethod;
			}
			remove {
				FReleaseBuffer = Delegate.Remove(FReleaseBuffer, (Delegate)value) as GSSReleaseBufferMethod;
			}
		} 
		
		public event GSSReleaseCredMethod release_cred { 
			add {
				FReleaseCred = Delegate.Combine(FReleaseCred, (Delegate)value) as GSSReleaseCredMethod;
			}
			remove {
				FReleaseCred = Delegate.Remove(FReleaseCred, (Delegate)value) as GSSReleaseCredMethod;
			}
		} 
		
		public event GSSReleaseNameMethod release_name { 
			add {
				FReleaseName = Delegate.Combine(FReleaseName, (Delegate)value) as GSSReleaseNameMethod;
			}
			remove {
				FReleaseName = Delegate.Remove(FReleaseName, (Delegate)value) as GSSReleaseNameMethod;
			}
		} 
		
		public event GSSReleaseOIDSetMethod release_oid_set { 
			add {
				FReleaseOIDSet = Delegate.Combine(FReleaseOIDSet, (Delegate)value) as GSSReleaseOIDSetMethod;
			}
			remove {
				FReleaseOIDSet = Delegate.Remove(FReleaseOIDSet, (Delegate)value) as GSSReleaseOIDSetMethod;
			}
		} 
		
		public event GSSVerifyMicMethod verify_mic { 
			add {
				FVerifyMic = Delegate.Combine(FVerifyMic, (Delegate)value) as GSSVerifyMicMethod;
			}
			remove {
				FVerifyMic = Delegate.Remove(FVerifyMic, (Delegate)value) as GSSVerifyMicMethod;
			}
		} 
		
		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		new public class MetaClass : TElGSSBaseMechanism.MetaClass {
			
			internal new static readonly MetaClass instance = new MetaClass();
			protected internal  MetaClass() : base() { }
			
			public new static MetaClass Instance { get { return instance; } }
			
			public override Type ActualType { get { return typeof(TElGSSAPIMechanism); } }
			
			public override object @new() {
				return  new TElGSSAPIMechanism();
			}
			
		}
	}
		
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public sealed class __Global {
		
		private __Global() { }
		/// <summary>
		/// Name-type OID that ImportName passes to gss_import_name with the "host@" service string.
		/// </summary>
		public static readonly SBUtils.TBufferTypeConst GSS_C_NT_HOSTBASED_SERVICE_OID = (SBUtils.TBufferTypeConst) "";
		
	}
}
