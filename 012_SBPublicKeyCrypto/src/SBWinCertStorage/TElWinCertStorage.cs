/*
 * Loads, adds and removes X.509 certificates in Windows certificate stores through the CryptoAPI,
 * presenting them as an indexed certificate storage. Open turns the store lists, storage type and
 * access type into native store handles, and keeps one duplicated certificate context per
 * certificate in FCtxList. FList and FStoreIndexes stay index-aligned with FCtxList.
 * GetCertificates builds TElX509Certificate objects lazily from those contexts and caches them in
 * FList. Add writes a certificate, and optionally its private key in a new key container, into a
 * store and then reopens everything. ClearInfo releases all native handles before a reopen or
 * disposal.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections;

using SBUtils;
using SBStringList;
using SBWinCrypt;
using SBX509;
using SBCustomCertStorage;
using SBConstants;
using SBCryptoProv;
using SBAlgorithmIdentifier;

using static SBUtils.__Global;
using static SBWinCrypt.__Global;
using static SBMSKeyBlob.__Global;
using static SBCryptoProvWin32.__Global;

namespace SBWinCertStorage
{
	/// <summary>
	/// Certificate storage backed by system, physical, registry, LDAP or memory CryptoAPI stores;
	/// any change to the store lists or storage settings re-runs Open, so the contents always
	/// reflect the current configuration.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ToolboxItem(true)]
	public class TElWinCertStorage : TElCustomCertStorage
	{
		/// <summary>
		/// Singleton class-level helper that holds the store enumeration and the provider and
		/// access mappings; the static methods of the outer class forward to its single instance.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElCustomCertStorage.MetaClass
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

			public override Type ActualType
			{
				get
				{
					return typeof(TElWinCertStorage);
				}
			}

			/// <summary>
			/// Returns the localized name the system reports for a store name; any exception from
			/// the native call or the string conversion yields an empty string instead.
			/// </summary>
			public string GetStoreFriendlyName(string StoreName)
			{
				try
				{
					IntPtr p;
					p = CryptFindLocalizedName(StoreName);
					return Marshal.PtrToStringUni(p);
				}
				catch
				{
					return "";
				}
			}

			/// <summary>
			/// Fills Stores with the physical stores under SystemStore for the given access type.
			/// The list is cleared first and wrapped in BeginUpdate/EndUpdate, so change listeners
			/// see one update only.
			/// </summary>
			public void GetAvailablePhysicalStores(string SystemStore, TElStringList Stores,
				TSBStorageAccessType AccessType = TSBStorageAccessType.atCurrentUser)
			{
				Stores.BeginUpdate();
				try
				{
					Stores.Clear();
					GCHandle pStores;
					IntPtr lpszSystemStore;
					uint dwFlags;
	
					dwFlags = SetupAccessRights(AccessType);
	
					// The managed list reaches the native enumeration callback as an opaque
					// GCHandle argument; the handle must stay allocated until
					// CertEnumPhysicalStore returns, so it is freed only in the finally block.
					pStores = GCHandle.Alloc(Stores);
					try
					{
						lpszSystemStore = Marshal.StringToCoTaskMemUni(SystemStore);
						CertEnumPhysicalStore(lpszSystemStore, dwFlags, GCHandle.ToIntPtr(pStores),
							new PFN_CERT_ENUM_PHYSICAL_STORE(__Global.CBFPhysical));
						Marshal.FreeCoTaskMem(lpszSystemStore);
					}
					finally
					{
						pStores.Free();
					}
				}
				finally
				{
					Stores.EndUpdate();
				}
			}

			/// <summary>
			/// Fills Stores with system store names for the access type; BeginUpdate is called
			/// twice and EndUpdate twice, so the nesting stays balanced on every path.
			/// </summary>
			public void GetAvailableStores(TElStringList Stores, TSBStorageAccessType AccessType = TSBStorageAccessType.atCurrentUser)
			{
				Stores.BeginUpdate();

				try
				{
					Stores.Clear();
					GCHandle pStores;
					uint dwFlags;
					bool crypt32NotPresent;
	
					dwFlags = SetupAccessRights(AccessType);
	
					crypt32NotPresent = true;
	
					// The GCHandle carries the managed list to the native enumeration callback and
					// is released in the inner finally block.
					pStores = GCHandle.Alloc(Stores);

					Stores.BeginUpdate();
					try
					{
						// When this condition holds, the list gets the four standard store names
						// instead of an enumerated set.
						if (crypt32NotPresent || (CertEnumSystemStore(dwFlags, IntPtr.Zero, GCHandle.ToIntPtr(pStores),
							new PFN_CERT_ENUM_SYSTEM_STORE(__Global.CBF)) == 0))
						{
							Stores.Add("ROOT");
							Stores.Add("CA");
							Stores.Add("MY");
							Stores.Add("SPC");
						}
					}
					finally
					{
						pStores.Free();
						Stores.EndUpdate();
					}
				}
				finally
				{
					Stores.EndUpdate();
				}
			}

			public object @new()
			{
				return new TElWinCertStorage();
			}

			public object @new(Component Owner)
			{
				return new TElWinCertStorage(Owner);
			}

			/// <summary>
			/// Maps a provider choice to a CryptoAPI provider type. For ptDefault and other
			/// unlisted values, the certificate's public key algorithm decides: 0 gives
			/// PROV_RSA_FULL, 4 gives PROV_DSS, 23 and 24 give the two GOST types, and any other
			/// value gives PROV_DSS_DH.
			/// </summary>
			internal uint GetProviderType(TSBStorageProviderType Prov, int Alg)
			{
				uint result;
				switch (Prov)
				{
					case TSBStorageProviderType.ptMicrosoftBase:
						result = PROV_DSS_DH;
						break;
					case TSBStorageProviderType.ptMicrosoftBaseDSS:
						result = PROV_DSS;
						break;
					case TSBStorageProviderType.ptMicrosoftRSASChannel:
						result = PROV_RSA_SCHANNEL;
						break;
					case TSBStorageProviderType.ptMicrosoftRSASignature:
						result = PROV_RSA_SIG;
						break;
					case TSBStorageProviderType.ptMicrosoftEnhancedDSS:
						result = PROV_DSS_DH;
						break;
					case TSBStorageProviderType.ptMicrosoftEnhancedRSAandAES:
						result = PROV_RSA_AES;
						break;
					case TSBStorageProviderType.ptCRYPTOPROGOST:
						result = PROV_GOST_94_DH;
						break;
					case TSBStorageProviderType.ptCRYPTOPROGOST2001:
						result = PROV_GOST_2001_DH;
						break;
					default:
						if (Alg == 0)
						{
							result = PROV_RSA_FULL;
						}
						else if (Alg == 4)
						{
							result = PROV_DSS;
						}
						else if (Alg == 23)
						{
							result = PROV_GOST_94_DH;
						}
						else if (Alg == 24)
						{
							result = PROV_GOST_2001_DH;
						}
						else
						{
							result = PROV_DSS_DH;
						}
						break;
				}
				return result;
			}

			/// <summary>
			/// Maps a provider choice to the provider name passed to CryptAcquireContext; ptDefault
			/// and unknown values give an empty string, which SetPrivateKeyForCertificate turns
			/// into null.
			/// </summary>
			internal string GetProviderString(TSBStorageProviderType Prov)
			{
				string result;
				switch (Prov)
				{
					case TSBStorageProviderType.ptDefault:
						result = "";
						break;
					case TSBStorageProviderType.ptMicrosoftBase:
						result = "Microsoft Base DSS and Diffie-Hellman Cryptographic Provider";
						break;
					case TSBStorageProviderType.ptMicrosoftBaseDSS:
						result = "Microsoft Base DSS Cryptographic Provider";
						break;
					case TSBStorageProviderType.ptMicrosoftBaseCryptographicProvider:
						result = "Microsoft Base Cryptographic Provider v1.0";
						break;
					case TSBStorageProviderType.ptMicrosoftRSASChannel:
						result = "Microsoft RSA SChannel Cryptographic Provider";
						break;
					case TSBStorageProviderType.ptMicrosoftRSASignature:
						result = "Microsoft RSA Signature Cryptographic Provider";
						break;
					case TSBStorageProviderType.ptMicrosoftEnhancedDSS:
						result = "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider";
						break;
					case TSBStorageProviderType.ptMicrosoftEnhancedRSAandAES:
						result = "Microsoft Enhanced RSA and AES Cryptographic Provider";
						break;
					case TSBStorageProviderType.ptMicrosoftEnhanced:
						result = "Microsoft Enhanced Cryptographic Provider v1.0";
						break;
					case TSBStorageProviderType.ptMicrosoftBaseSmartCard:
						result = "Microsoft Base Smart Card Crypto Provider";
						break;
					case TSBStorageProviderType.ptMicrosoftStrong:
						result = "Microsoft Strong Cryptographic Provider";
						break;
					case TSBStorageProviderType.ptCRYPTOPROGOST:
						result = "Crypto-Pro GOST R 34.10-94 Cryptographic Service Provider";
						break;
					case TSBStorageProviderType.ptCRYPTOPROGOST2001:
						result = "Crypto-Pro GOST R 34.10-2001 Cryptographic Service Provider";
						break;
					default:
						result = "";
						break;
				}
				return result;
			}

			/// <summary>
			/// Translates the access type into the CERT_SYSTEM_STORE_* location flag for
			/// CertOpenStore; an unknown value gives 0, which adds no location bit.
			/// </summary>
			internal uint SetupAccessRights(TSBStorageAccessType Access)
			{
				uint result;
				switch (Access)
				{
					case TSBStorageAccessType.atCurrentService:
						result = CERT_SYSTEM_STORE_CURRENT_SERVICE;
						break;
					case TSBStorageAccessType.atCurrentUser:
						result = CERT_SYSTEM_STORE_CURRENT_USER;
						break;
					case TSBStorageAccessType.atCurrentUserGroupPolicy:
						result = CERT_SYSTEM_STORE_CURRENT_USER_GROUP_POLICY;
						break;
					case TSBStorageAccessType.atLocalMachine:
						result = CERT_SYSTEM_STORE_LOCAL_MACHINE;
						break;
					case TSBStorageAccessType.atLocalMachineGroupPolicy:
						result = CERT_SYSTEM_STORE_LOCAL_MACHINE_GROUP_POLICY;
						break;
					case TSBStorageAccessType.atLocalMachineEnterprise:
						result = CERT_SYSTEM_STORE_LOCAL_MACHINE_ENTERPRISE;
						break;
					case TSBStorageAccessType.atServices:
						result = CERT_SYSTEM_STORE_SERVICES;
						break;
					case TSBStorageAccessType.atUsers:
						result = CERT_SYSTEM_STORE_USERS;
						break;
					default:
						result = 0U;
						break;
				}
				return result;
			}
		}

		public override TElCustomCertStorage.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		/// <summary>
		/// Registry root names; each entry pairs by index with the handle in ot, so the two arrays
		/// must keep the same order and length.
		/// </summary>
		static readonly string[] os =
		{
			"HKEY_CLASSES_ROOT",
			"HKEY_CURRENT_CONFIG",
			"HKEY_CURRENT_USER",
			"HKEY_LOCAL_MACHINE",
			"HKEY_USERS"
		};

		static readonly uint[] ot =
		{
			HKEY_CLASSES_ROOT,
			HKEY_CURRENT_CONFIG,
			HKEY_CURRENT_USER,
			HKEY_LOCAL_MACHINE,
			HKEY_USERS
		};

		/// <summary>
		/// System store names (or registry paths or LDAP URLs, depending on the storage type);
		/// editing the list triggers Open through its OnChange event.
		/// </summary>
		private TElStringList FStores;
		/// <summary>
		/// Physical store names that are combined with each system store name; an empty list means
		/// whole system stores are opened.
		/// </summary>
		private TElStringList FPhysicalStores;

		private TSBStorageType FStorageType;
		private TSBStorageAccessType FAccessType;
		private TSBStorageProviderType FProvider;
		private bool FReadOnly;

		/// <summary>
		/// Duplicated native certificate contexts, one per certificate, owned by this object and
		/// freed in ClearInfo or Remove; index-aligned with FList and FStoreIndexes.
		/// </summary>
		private ArrayList FCtxList;
		/// <summary>
		/// For each context, the boxed index of the store slot in FSystemStoresCtx it came from;
		/// GetCertificates uses it to rebuild the storage name.
		/// </summary>
		private ArrayList FStoreIndexes;
		/// <summary>
		/// Open store handles, kept open while their certificate contexts are in use and closed
		/// together in ClearInfo.
		/// </summary>
		private IntPtr[] FSystemStoresCtx;

		/// <summary>
		/// When true, Add falls back to CertOpenSystemStore if opening a system store with the
		/// configured flags returns no handle.
		/// </summary>
		private bool FTryCurrentUser;

		private TElCustomCryptoProvider FCryptoProvider;

        // Methods
		private void SetPhysicalStores(TElStringList Value)
		{
			FPhysicalStores.Assign(Value);
		}
		
		private void SetStores(TElStringList Value)
		{
			FStores.Assign(Value);
		}
		
		/// <summary>
		/// Storing a new type reopens only when store names exist; with an empty list, Open would
		/// only clear the state anyway.
		/// </summary>
		private void SetStorageType(TSBStorageType Value)
		{
			if (FStorageType != Value)
			{
				FStorageType = Value;
				if (FStores.Count > 0)
				{
					HandleStoresChange(null);
				}
			}
		}
		
		private void SetAccessType(TSBStorageAccessType Value)
		{
			if (FAccessType != Value)
			{
				FAccessType = Value;
				if (FStores.Count > 0)
				{
					HandleStoresChange(null);
				}
			}
		}
		
		/// <summary>
		/// Certificates built by GetCertificates use the assigned crypto provider, or the Win32
		/// provider when none is set.
		/// </summary>
		private TElCustomCryptoProvider GetSuitableCryptoProvider()
		{
			TElCustomCryptoProvider result;
			if (FCryptoProvider != null)
			{
				result = FCryptoProvider;
			}
			else
			{
				result = Win32CryptoProvider();
			}
			return result;
		}

		protected override int GetCount()
		{
			return FCtxList.Count;
		}

		/// <summary>
		/// Rebuilds the whole certificate list. It clears the previous state, opens every
		/// configured store, duplicates each enumerated context into FCtxList and pads FList with
		/// nulls so lazy loading can fill it. It throws only when no store at all could be opened;
		/// stores that fail individually leave a zero handle in their slot.
		/// </summary>
		protected void Open()
		{
			uint AccessRights;
			IntPtr StoreName;
			IntPtr Store;
			IntPtr Context;
			IntPtr PrevContext;
			int i;
			int j;
			bool Successfull;
			TElStringList DirectFileStores;

			ClearInfo();

			if (FStores.Count == 0)
			{
				return;
			}

			// Read-only mode adds CERT_STORE_READONLY_FLAG to the location flag, so every store
			// opened here refuses writes.
			AccessRights = ((TElWinCertStorage.MetaClass)GetMetaClass()).SetupAccessRights(FAccessType);

			if (FReadOnly)
			{
				AccessRights |= CERT_STORE_READONLY_FLAG;
			}

			Successfull = true;

			// Writer lock on the shared resource; released in the finally block even when a native
			// call throws.
			FSharedResource.WaitToWrite();
			try
			{
				PrevContext = IntPtr.Zero;

				// A memory storage opens one new, empty in-memory store; nothing is enumerated, so
				// Count stays 0 after Open.
				if (FStorageType == TSBStorageType.stMemory)
				{
					Store = CertOpenStore("Memory", 0U,
						unchecked((uint)IntPtr.Zero), 0, unchecked((IntPtr)IntPtr.Zero));
					if (Store != IntPtr.Zero)
					{
						SetLength(ref FSystemStoresCtx, 1);

						FSystemStoresCtx[0] = Store;

						Successfull = false;
					}
				}
				else 
				{
					// Registry and LDAP storages, and system storages without physical stores,
					// open one store per name, so slot i in FSystemStoresCtx matches FStores[i].
					if (FPhysicalStores.Count == 0 || FStorageType == TSBStorageType.stRegistry || FStorageType == TSBStorageType.stLDAP)
					{
						SetLength(ref FSystemStoresCtx, FStores.Count);

						for (i = 0; i <= FStores.Count-1; i++)
						{
							StoreName = Marshal.StringToCoTaskMemUni(FStores[i]);
							try
							{
								if (FStorageType == TSBStorageType.stSystem)
								{
									try
									{
										// The native call is wrapped so an exception leaves a zero
										// handle for this slot instead of aborting the loop.
										Store = CertOpenStore("System", 1U,
                                            unchecked((uint)IntPtr.Zero), AccessRights, StoreName);
									}
									catch
									{
										Store = IntPtr.Zero;
									}
								}
								else if (FStorageType == TSBStorageType.stRegistry)
								{
									Store = OpenRegistryStore(FStores[i], AccessRights);
								}
								else if (FStorageType == TSBStorageType.stLDAP)
								{
									Store = OpenLDAPStore(FStores[i], AccessRights);
								}
								else
								{
									Store = IntPtr.Zero;
								}
							}
							finally
							{
								Marshal.FreeCoTaskMem(StoreName);
							}

							FSystemStoresCtx[i] = Store;
							if (Store != IntPtr.Zero)
							{
								// Opening at least one store clears the failure flag; Successfull
								// therefore ends up true only when every open attempt failed.
								Successfull = false;
								// Each CertEnumCertificatesInStore call releases the context
								// passed in, so each context is duplicated before the next call to
								// keep a reference of its own.
								PrevContext = CertEnumCertificatesInStore(Store, IntPtr.Zero);
								while (PrevContext != IntPtr.Zero)
								{
									Context = CertDuplicateCertificateContext(PrevContext);
									FCtxList.Add(Context);
									FStoreIndexes.Add(i);
									PrevContext = CertEnumCertificatesInStore(Store, PrevContext);
								}
							}
						}
					}
					else
					{
						// Physical mode opens every pairing of system store and physical store.
						// For example, stores {MY, CA} and physical stores {P1, P2} give slots 0
						// MY\P1, 1 MY\P2, 2 CA\P1, 3 CA\P2; GetCertificates rebuilds the same
						// order from the slot index.
						SetLength(ref FSystemStoresCtx, FStores.Count * FPhysicalStores.Count);

						DirectFileStores = new TElStringList();

						for (i = 0; i <= FStores.Count-1; i++)
						{
							for (j = 0; j <= FPhysicalStores.Count-1; j++)
							{
								DirectFileStores.Add(FStores[i] + "\\" + FPhysicalStores[j]);
							}
						}

						for (i = 0; i <= DirectFileStores.Count-1; i++)
						{
							StoreName = Marshal.StringToCoTaskMemUni(DirectFileStores[i]);
							
							try
							{
								Store = CertOpenStore("Physical", 1U,
									unchecked((uint)IntPtr.Zero), AccessRights, StoreName);

								FSystemStoresCtx[i] = Store;
								if (Store != IntPtr.Zero)
								{
									Successfull = false;
									PrevContext = CertEnumCertificatesInStore(Store, IntPtr.Zero);
									while (PrevContext != IntPtr.Zero)
									{
										Context = CertDuplicateCertificateContext(PrevContext);
										FCtxList.Add(Context);
										FStoreIndexes.Add(i);
										PrevContext = CertEnumCertificatesInStore(Store, PrevContext);
									}
								}
							}
							finally
							{
								Marshal.FreeCoTaskMem(StoreName);
							}
						}
					}
				}

				if (PrevContext != IntPtr.Zero)
				{
					CertFreeCertificateContext(PrevContext);
				}

				// FList must have one entry per context, since GetCertificates checks FList.Count
				// and caches objects by the same index.
				while (FList.Count < FCtxList.Count)
				{
					FList.Add(null);
				}

				// Any change of contents marks the certificate chains for rebuilding.
				FRebuildChains = true;
			}
			finally
			{
				FSharedResource.Done();
			}

			// The exception is raised after the lock is released so the shared resource is not
			// left held.
			if (Successfull)
			{
				throw new EElCertStorageError("Failed to open storage");
			}
		}

		/// <summary>
		/// Opens a registry-based store from a path such as HKEY_LOCAL_MACHINE\SOFTWARE\X: the
		/// first root name found in the path selects the root handle (index 3 here) and the text
		/// after the root and one separator ("SOFTWARE\X") becomes the subkey. Returns a zero
		/// handle when no root matches or the key cannot be opened.
		/// </summary>
		protected IntPtr OpenRegistryStore(string Name, uint UserRights)
		{
			uint key = 0;
			int i;
			int sidx = -1;
			string sstr = null;
			IntPtr Store = IntPtr.Zero;

			for (i = 0; i <= os.Length-1; i++)
			{
				if (Name.IndexOf(os[i]) >= 0)
				{
					sidx = i;
					sstr = Name.Substring(1 + os[i].Length);
					
					break;
				}
			}

			if (sidx == -1)
			{
				return Store;
			}

			// The key is opened for reading and subkey enumeration only; a non-zero result means
			// failure and leaves the zero handle.
			if (RegOpenKeyEx(ot[sidx], sstr, 0, KEY_READ | KEY_ENUMERATE_SUB_KEYS, ref key) != 0)
			{
				return Store;
			}

			try
			{
				Store = CertOpenStore2(new IntPtr((int)CertStoreProvider.CERT_STORE_PROV_REG),
					(uint)CertStoreEncodingType.PKCS_7_ASN_or_X509_ASN, 0, UserRights | CERT_STORE_OPEN_EXISTING_FLAG, new IntPtr((int)key));
			}
			catch
			{
				Store = IntPtr.Zero;
			}

			// The key handle is closed as soon as the store open has been attempted, whether or
			// not it succeeded.
			RegCloseKey(key);

			return Store;
		}

		/// <summary>
		/// Opens an existing LDAP store from the given URL; the unmanaged copy of the name is freed
		/// in all cases, even when CertOpenStore throws.
		/// </summary>
		protected IntPtr OpenLDAPStore(string Name, uint UserRights)
		{
			IntPtr arg = IntPtr.Zero;
			try
			{
				arg = Marshal.StringToCoTaskMemUni(Name);

				return CertOpenStore("Ldap", (uint)CertStoreEncodingType.PKCS_7_ASN_or_X509_ASN,
									unchecked((uint)IntPtr.Zero), UserRights | CERT_STORE_OPEN_EXISTING_FLAG, arg);
			}
			finally
			{
				Marshal.FreeCoTaskMem(arg);
			}
		}

		/// <summary>
		/// Frees every owned certificate context, closes every open store handle and empties the
		/// three parallel lists, all under the writer lock; afterwards FSystemStoresCtx is an empty
		/// array, never null.
		/// </summary>
		protected void ClearInfo()
		{
			int i;

			FSharedResource.WaitToWrite();
			
			for (i = 0; i <= FList.Count-1; i++)
			{
				if (FCtxList[i] != null)
				{
                    CertFreeCertificateContext((IntPtr)FCtxList[i]);
				}
			}

			if (FSystemStoresCtx != null)
			{
				for (i = 0; i <= FSystemStoresCtx.Length-1; i++)
				{
					CertCloseStore(FSystemStoresCtx[i], 0);
				}
			}

			FSystemStoresCtx = new IntPtr[0];
			FList.Clear();
			FCtxList.Clear();
			FStoreIndexes.Clear();

			FRebuildChains = true;

			FSharedResource.Done();
		}

		protected void HandleStoresChange(Object Sender)
		{
			Open();
		}

		/// <summary>
		/// Exports a private key through CryptExportKey as a PRIVATEKEYBLOB and loads it into Cert.
		/// Returns false for a null certificate, a failed export or a non-zero result from the
		/// second parse.
		/// </summary>
		protected bool LoadPrivateKey(TElX509Certificate Cert, int Key)
		{
			uint DataLen;
			IntPtr Data;
			byte[] Blob = null;
			byte[] PrivateKeyBlob;
			int BlobLen, KeyLen, KeyType;
			bool result;

			result = true;

			if (Cert == null)
			{
				result = false;
				return result;
			}

			DataLen = 0;
			
			// The first call passes no buffer and only receives the required size in DataLen; the
			// second call fills the buffer of that size.
			CryptExportKey((uint)Key, 0, PRIVATEKEYBLOB, 0, IntPtr.Zero, ref DataLen);
			
			Data = Marshal.AllocCoTaskMem((int)DataLen);
			
			try
			{
				if (CryptExportKey((uint)Key, 0, PRIVATEKEYBLOB, 0, Data, ref DataLen) != 0)
				{
					BlobLen = 0;
					
					SetLength(ref Blob, (int)DataLen);

					Marshal.Copy(Data, Blob, 0, (int)DataLen);

					PrivateKeyBlob = null;

					// The first parse only reports the output length in BlobLen; after sizing the
					// buffer, the second parse fills it and its return value decides success.
					ParseMSKeyBlob(Blob, ref PrivateKeyBlob, ref BlobLen, out KeyType);

					SetLength(ref PrivateKeyBlob, BlobLen);

					KeyLen = ParseMSKeyBlob(Blob, ref PrivateKeyBlob, ref BlobLen, out KeyType);

					if (KeyLen == 0)
					{
						Cert.LoadKeyFromBuffer(PrivateKeyBlob);
					}
					else
					{
						result = false;
					}

				}
				else
				{
					result = false;
				}
			}
			finally
			{
				Marshal.FreeCoTaskMem(Data);
			}

			return result;
		}

		/// <summary>
		/// Imports the certificate's private key into a newly created key container and links that
		/// container to the native context through CERT_KEY_PROV_INFO_PROP_ID. Only RSA, DSA and
		/// GOST R 34.10 keys are accepted; every failure throws EElCertStorageError.
		/// </summary>
		protected void SetPrivateKeyForCertificate(IntPtr Context, TElX509Certificate Cert, bool Exportable = true,
			bool Protected = true)
		{
			uint HandleProv = 0;
			uint HandleKey = 0;
			uint HandleDerivedKey = 0;
			uint HandleHash = 0;
			uint hr;
			Guid giud;
			GCHandle h;
			GCHandle h1;
			uint pdwDataLen;
			int dwPrivateKeyLen, blobLen, flags;
			string container;
			string sProvName;
			byte[] buf1 = null;
			byte[] privKey = null;
			byte[] keyBlob = null;
			uint dwProviderType, dwFlags;
			uint dwAlgID = 0;

			SetLength(ref buf1, 0);

  			dwPrivateKeyLen = 0;
  			
			SetLength(ref privKey, dwPrivateKeyLen);

  			// Two-call pattern: the call with an empty buffer reports the key length, and the
  			// second call fills a buffer of that length; a length of 0 means the certificate holds
  			// no usable key.
  			Cert.SaveKeyToBuffer(ref privKey, ref dwPrivateKeyLen);
  			
			if (dwPrivateKeyLen == 0)
			{
				throw new EElCertStorageError("Failed to retrieve certificate private key");
			}

			SetLength(ref privKey, dwPrivateKeyLen);
			
			Cert.SaveKeyToBuffer(ref privKey, ref dwPrivateKeyLen);

			SetLength(ref privKey, dwPrivateKeyLen);

			pdwDataLen = 0;

			// A fresh GUID in braced form names the container, so each import creates a separate
			// container and CRYPT_NEWKEYSET does not clash with an existing one.
			giud = CoCreateGuid();

			container = giud.ToString("B");

			if (!(Cert.PublicKeyAlgorithmIdentifier is TElRSAAlgorithmIdentifier ||
				Cert.PublicKeyAlgorithmIdentifier is TElDSAAlgorithmIdentifier ||
				Cert.PublicKeyAlgorithmIdentifier is TElGOST3410AlgorithmIdentifier))
			{
				throw new EElCertStorageError("Failed to retrieve certificate private key");
			}

			sProvName = ((TElWinCertStorage.MetaClass)GetMetaClass()).GetProviderString(FProvider);
			dwProviderType = ((TElWinCertStorage.MetaClass)GetMetaClass()).GetProviderType(FProvider, Cert.PublicKeyAlgorithm);

			// GOST keys override the configured provider with the matching GOST provider name and
			// type, whatever Provider is set to.
			if (Cert.PublicKeyAlgorithm == 23)
			{
				sProvName = "Crypto-Pro GOST R 34.10-94 Cryptographic Service Provider";
				dwProviderType = PROV_GOST_94_DH;
			}
			else if (Cert.PublicKeyAlgorithm == 24)
			{
				sProvName = "Crypto-Pro GOST R 34.10-2001 Cryptographic Service Provider";
				dwProviderType = PROV_GOST_2001_DH;
			}

			// An empty provider name becomes null, so CryptAcquireContext uses the default
			// provider of the chosen type.
			if (sProvName == null ? true : sProvName.Length == 0)
			{
				sProvName = null;
			}

			// Machine-wide access types create the container in the machine key set; user access
			// types use the user key set.
			if (AccessType == TSBStorageAccessType.atLocalMachine || 
				AccessType == TSBStorageAccessType.atLocalMachineEnterprise ||
				AccessType == TSBStorageAccessType.atLocalMachineGroupPolicy ||
				AccessType == TSBStorageAccessType.atServices ||
				AccessType == TSBStorageAccessType.atUsers)
			{
				dwFlags = CRYPT_MACHINE_KEYSET;
			}
			else
			{
				dwFlags = 0;
			}

			if (CryptAcquireContext(ref HandleProv, container, sProvName, dwProviderType, CRYPT_NEWKEYSET | dwFlags) == 0)
			{
				hr = (uint)Marshal.GetLastWin32Error();
				throw new EElCertStorageError("Win32 error " + hr.ToString());
			}

			blobLen = 0;
			SetLength(ref keyBlob, blobLen);
			// The first call only computes blobLen; the buffer is then sized, and the second
			// call's result decides whether the key could be encoded.
			WriteMSKeyBlobEx(privKey, ref keyBlob, ref blobLen, Cert.PublicKeyAlgorithmIdentifier);
			SetLength(ref keyBlob, blobLen);

			if (!WriteMSKeyBlobEx(privKey, ref keyBlob, ref blobLen, Cert.PublicKeyAlgorithmIdentifier))
			{
				throw new EElCertStorageError("Invalid private key");
			}
			
			flags = 0;
			// CRYPT_EXPORTABLE lets the imported key be exported again later; CRYPT_USER_PROTECTED
			// asks the provider to apply user protection to the key.
			if (Exportable)
			{
				flags |= CRYPT_EXPORTABLE;
			}
			if (Protected)
			{
				flags |= CRYPT_USER_PROTECTED;
			}
			
			SetLength(ref keyBlob, blobLen);

			// GOST keys are imported together with a key derived from a hash of a fixed byte
			// string; its algorithm id is set through KP_ALGID as a 4-byte little-endian value.
			if (Cert.PublicKeyAlgorithm == 23 ||
				Cert.PublicKeyAlgorithm == 24)
			{
				CryptCreateHash(HandleProv, CALG_GR3411, 0, 0, ref HandleHash);

				buf1 = BytesOfString("password");

				// The byte array is pinned so its address stays valid while the native hash
				// function reads it.
				h = GCHandle.Alloc(buf1, GCHandleType.Pinned);
				try
				{
					CryptHashData(HandleHash, Marshal.UnsafeAddrOfPinnedArrayElement(buf1, 0), (uint)buf1.Length, 0);
				}
				finally
				{
					h.Free();
				}

				CryptDeriveKey(HandleProv, 0x661E, HandleHash, 1, ref HandleDerivedKey);

				dwAlgID = 0x661F;

				SetLength(ref buf1, 4);
				
				buf1[0] = (byte)(dwAlgID & 0xFF);
				buf1[1] = (byte)((dwAlgID >> 8) & 0xFF);
				buf1[2] = (byte)((dwAlgID >> 16) & 0xFF);
				buf1[3] = (byte)((dwAlgID >> 24));

				h1 = GCHandle.Alloc(buf1, GCHandleType.Pinned);
				try
				{
					CryptSetKeyParam(HandleDerivedKey, KP_ALGID, Marshal.UnsafeAddrOfPinnedArrayElement(buf1, 0), 0);
				}
				finally
				{
					h1.Free();
				}

				// Pinning keeps the blob address fixed during CryptImportKey; the handle is freed
				// right after the call.
				h = GCHandle.Alloc(keyBlob, GCHandleType.Pinned);

				hr = CryptImportKey(HandleProv, Marshal.UnsafeAddrOfPinnedArrayElement(keyBlob, 0), (uint)keyBlob.Length,
					0, (uint)flags, ref HandleKey);

				h.Free();

				// On failure the hash, the derived key and the provider context are released
				// before throwing; the error code is read first so these cleanup calls cannot
				// overwrite it.
				if (hr == 0)
				{
					hr = (uint)Marshal.GetLastWin32Error();
					CryptDestroyHash(HandleHash);
					CryptDestroyKey(HandleDerivedKey);
	        		CryptReleaseContext(HandleProv, 0);
					throw new EElCertStorageError("Win32 error " + hr.ToString());
				}
				else
				{
					CryptDestroyHash(HandleHash);
					CryptDestroyKey(HandleDerivedKey);
				}
			}
			else
			{
				h = GCHandle.Alloc(keyBlob, GCHandleType.Pinned);
				
				hr = CryptImportKey(HandleProv, Marshal.UnsafeAddrOfPinnedArrayElement(keyBlob, 0), (uint)keyBlob.Length,
					0, (uint)flags, ref HandleKey);

				h.Free();

				if (hr == 0)
				{
					hr = (uint)Marshal.GetLastWin32Error();
					CryptReleaseContext(HandleProv, 0);
					throw new EElCertStorageError("Win32 error " + hr.ToString());
				}
			}

			_CRYPT_KEY_PROV_INFO prov = new _CRYPT_KEY_PROV_INFO();

			IntPtr tmpIntPtr;

			// The container name is copied to unmanaged memory before the variable is reused below
			// to hold the provider name.
			prov.pwszContainerName = Marshal.StringToCoTaskMemUni(container);
			
			pdwDataLen = 0;
			// The provider name is read back with PP_NAME, size first and then the data, so the
			// stored property names the provider actually acquired even when the default one was
			// used.
			CryptGetProvParam(HandleProv, PP_NAME, IntPtr.Zero, ref pdwDataLen, 0);
			tmpIntPtr = Marshal.AllocCoTaskMem((int)pdwDataLen);

			CryptGetProvParam(HandleProv, PP_NAME, tmpIntPtr, ref pdwDataLen, 0);

			container = Marshal.PtrToStringAnsi(tmpIntPtr);

			prov.pwszProvName	  = Marshal.StringToCoTaskMemUni(container);

			prov.dwProvType = dwProviderType;
			
			prov.dwFlags = dwFlags;
			
			prov.cProvParam = 0;
			prov.rgProvParam = IntPtr.Zero;
			// The key is recorded as a key exchange key (AT_KEYEXCHANGE).
			prov.dwKeySpec = AT_KEYEXCHANGE;

			// The structure is pinned so CertSetCertificateContextProperty can read it by address;
			// the key and provider handles are released on both outcomes.
			h = GCHandle.Alloc(prov, GCHandleType.Pinned);

			if (CertSetCertificateContextProperty(Context, CERT_KEY_PROV_INFO_PROP_ID, 0, h.AddrOfPinnedObject()) == 0)
			{
				hr = (uint)Marshal.GetLastWin32Error();

				h.Free();
				CryptDestroyKey(HandleKey);
				CryptReleaseContext(HandleProv, 0);
				throw new EElCertStorageError("Win32 error " + hr.ToString());
			}
			else
			{
				h.Free();
				CryptDestroyKey(HandleKey);
				CryptReleaseContext(HandleProv, 0);
			}
		}

		/// <summary>
		/// Returns the certificate at Index, building it on first access from the native context
		/// and caching it in FList. An index at or past the end returns null; a cached object is
		/// returned without being rebuilt.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override TElX509Certificate GetCertificates(int Index)
		{
			TElX509Certificate result;
			IntPtr ancestor1;
			CERT_CONTEXT ctx;
			byte[] ASN = null;
			
			int i, j;
			int k, cnt;

            SBUtils.__Global.CheckLicenseKey();
			// The reader lock is released on each early return as well as in the finally block.
			FSharedResource.WaitToRead();

			if (Index >= FList.Count)
			{
				result = null;
				FSharedResource.Done();
				return result;
			}
			else 
			{
				if (Index < FList.Count)
				{
					if (FList[Index] is TElX509Certificate)
					{
						result = FList[Index] as TElX509Certificate;
						FSharedResource.Done();
						return result;
					}
				}
			}

			try
			{
				result = new TElX509Certificate();
				result.CryptoProvider = GetSuitableCryptoProvider();

				result.CertStorage = this;

				// The slot index is turned back into a storage name: directly when there are no
				// physical stores, otherwise by counting pairings in the same nested order Open
				// used, so slot 2 with two physical stores names the second system store and the
				// first physical store.
				i = (int)FStoreIndexes[Index];
				cnt = 0;

				result.StorageName = "";
			
				if (FPhysicalStores.Count == 0 && i < FStores.Count && i >= 0)
				{
					result.StorageName = FStores[i];
				}
				else
				{
					for (j = 0; j <= FStores.Count-1; j++)
					{
						for (k = 0; k <= FPhysicalStores.Count-1; k++)
						{
							if (cnt == i)
							{
								result.StorageName = FStores[j] + "\\" + FPhysicalStores[k];
								break;
							}
							cnt++;
						}

						// The inner loop ends early only when the slot was found, which leaves k
						// below the count; this check carries that break out of the outer loop.
						if (k < FPhysicalStores.Count)
						{
							break;
						}
					}
				}
			
				ancestor1 = (IntPtr)FCtxList[Index];

				ctx = new CERT_CONTEXT();
				// The context structure supplies the encoded certificate bytes and their length,
				// which are copied into a managed buffer for parsing.
				Marshal.PtrToStructure(ancestor1, ctx);

				SetLength(ref ASN, (int)ctx.cbCertEncoded);

				Marshal.Copy(ctx.pbCertEncoded, ASN, 0, (int)ctx.cbCertEncoded);

				result.LoadFromBuffer(ASN);

				// The certificate gets its own duplicated context, so it stays valid after
				// ClearInfo frees the storage's copy.
				result.CertHandle = CertDuplicateCertificateContext(ancestor1);

				FList[Index] = result;

				result.BelongsTo = 1;
			}
			finally
			{
				FSharedResource.Done();
			}
    
			return result;
		}

		/// <summary>
		/// Native handles are released through ClearInfo on every first disposal; the managed lists
		/// are freed only when disposing explicitly, and the base class is disposed even if this
		/// cleanup throws.
		/// </summary>
		override protected void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					ClearInfo();
					if (Disposing)
					{
						object temp1;
						temp1 = FList; SBUtils.__Global.FreeAndNil(ref temp1); FList = temp1 as TSBDisposableObjectList;
						temp1 = FCtxList; SBUtils.__Global.FreeAndNil(ref temp1); FCtxList = temp1 as ArrayList;
						temp1 = FStores; SBUtils.__Global.FreeAndNil(ref temp1); FStores = temp1 as TElStringList;
						temp1 = FPhysicalStores; SBUtils.__Global.FreeAndNil(ref temp1); FPhysicalStores = temp1 as TElStringList;
						temp1 = FStoreIndexes; SBUtils.__Global.FreeAndNil(ref temp1); FStoreIndexes = temp1 as ArrayList;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		/// <summary>
		/// Subscribing both store lists to HandleStoresChange makes every edit reopen the storage;
		/// the default is the current user's system stores, read-write.
		/// </summary>
		public TElWinCertStorage(Component Owner) : base(Owner)
		{
			FStores = new TElStringList();
			FPhysicalStores = new TElStringList();

			FStores.OnChange += new TNotifyEvent(HandleStoresChange);
			FPhysicalStores.OnChange += new TNotifyEvent(HandleStoresChange);

			FList = new TSBDisposableObjectList();

			FCtxList = new ArrayList();
			FStoreIndexes = new ArrayList();
			
			FStorageType = TSBStorageType.stSystem;
			FAccessType = TSBStorageAccessType.atCurrentUser;
			FProvider = TSBStorageProviderType.ptDefault;
			FReadOnly = false;

			FTryCurrentUser = true;
		}

		public TElWinCertStorage() : this(null) {}

		/// <summary>
		/// Adds to the first configured store, or to ROOT when none is configured, with exportable
		/// and protected key settings.
		/// </summary>
		public override void Add(TElX509Certificate Certificate, bool CopyPrivateKey = true)
		{
			if (FStores.Count == 0)
			{
				Add(Certificate, "ROOT", CopyPrivateKey, true, true);
			}
			else
			{
				Add(Certificate, FStores[0], CopyPrivateKey, true, true);
			}
		}
		
		/// <summary>
		/// Opens the named store using the current storage type and access flags, adds the encoded
		/// certificate as new and, when asked and a key exists, imports its private key and links
		/// it to the added context. The storage is reopened afterwards so the list includes the new
		/// certificate.
		/// </summary>
		[Description("Adds certificate to store")]
		[Category("Behavior")]
		public void Add(TElX509Certificate Certificate, string StoreName, bool CopyPrivateKey = false,
			bool Exportable = true, bool Protected = true)
		{
			IntPtr Store, Ctx, X509Ctx = IntPtr.Zero;
			byte[] keyblob;
			int hr, dwKeyBlobLength;
			uint Flags;
			uint StoreAddDisposition;

            SBUtils.__Global.CheckLicenseKey();
			FRebuildChains = true;

			Flags = ((TElWinCertStorage.MetaClass)GetMetaClass()).SetupAccessRights(FAccessType);

			if (FReadOnly)
			{
				Flags |= CERT_STORE_READONLY_FLAG;
			}

			if (StorageType == TSBStorageType.stSystem)
			{
				IntPtr StoreName1;

				StoreName1 = Marshal.StringToCoTaskMemUni(StoreName);
				try
				{
					Store = CertOpenStore("System", (uint)CertStoreEncodingType.PKCS_7_ASN_or_X509_ASN,
						unchecked((uint)IntPtr.Zero), Flags, StoreName1);
				}
				finally 
				{
					Marshal.FreeCoTaskMem(StoreName1);
				}

				// Fallback for system stores: when the flagged open gives no handle and
				// TryCurrentUser is set, CertOpenSystemStore is tried with the plain name.
				if (Store == IntPtr.Zero && FTryCurrentUser)
				{
					Store = CertOpenSystemStore(0, StoreName);
				}
			}
			else if (FStorageType == TSBStorageType.stRegistry)
			{
				Store = OpenRegistryStore(StoreName, Flags);
			}
			else if (FStorageType == TSBStorageType.stLDAP)
			{
				Store = OpenLDAPStore(StoreName, Flags);
			}
			else if (StorageType == TSBStorageType.stMemory)
			{
				Store = CertOpenStore("Memory", 0U,
					unchecked((uint)IntPtr.Zero), 0, unchecked((IntPtr)IntPtr.Zero));
			}
			else
			{
				Store = IntPtr.Zero;
			}

			if (Store != IntPtr.Zero)
			{
				Ctx = Marshal.AllocCoTaskMem(Certificate.CertificateSize);
				
				try
				{
					Marshal.Copy(Certificate.CertificateBinary, 0, Ctx, Certificate.CertificateSize);

    				// CERT_STORE_ADD_NEW refuses a certificate that is already in the store, so a
    				// repeated add fails instead of replacing the existing entry.
    				StoreAddDisposition = CertAddEncodedCertificateToStore(Store, 1U, Ctx, 
						    (uint)Certificate.CertificateSize, CERT_STORE_ADD_NEW, ref X509Ctx);
				}
				finally
				{
					Marshal.FreeCoTaskMem(Ctx);
				}

				if (StoreAddDisposition == 0)
				{
					hr = Marshal.GetLastWin32Error();
					CertCloseStore(Store, 0);
					
					// This error code is reported as EElDuplicateCertError; every other failure
					// becomes a general storage error. The store is closed before either exception
					// is thrown.
					if (hr == -2146885627)
					{
						throw new EElDuplicateCertError("Certificate already exists", -2146885627, 0);
					}
					
					throw new EElCertStorageError("Failed to add certificate to Windows storage due to error ", hr, 0);
				}
				try
				{
					if (CopyPrivateKey && Certificate.PrivateKeyExists)
					{
						dwKeyBlobLength = 0;
						keyblob = EmptyBuffer;
						Certificate.SaveKeyToBuffer(ref keyblob, ref dwKeyBlobLength);
						if (dwKeyBlobLength == 0)
						{
							throw new EElCertStorageError("Failed to retrieve certificate private key");
						}
						SetPrivateKeyForCertificate(X509Ctx, Certificate, Exportable, Protected);
					}

					Certificate.StorageName = StoreName;
				}
				finally
				{
    				// The context returned by the add and the store handle are released even if
    				// importing the private key throws.
    				CertFreeCertificateContext(X509Ctx);
    				CertCloseStore(Store, 0);
				}
			}
			else
			{
				throw new ESecureBlackboxError("Failed to open storage");
			}

			// Reopening rebuilds FCtxList and FList from scratch, so earlier indexes may point to
			// different certificates afterwards.
			HandleStoresChange(FStores);
		}

		/// <summary>
		/// Deletes the certificate at Index from its native store and removes it from all three
		/// parallel lists at the same position, keeping them aligned.
		/// </summary>
		public override void Remove(int Index)
		{
			IntPtr Ctx;
			IntPtr tmp;

            SBUtils.__Global.CheckLicenseKey();
			if (Index >= FList.Count || Index < 0)
			{
				throw new EElCertStorageError("Index out of bounds");
			}

			Ctx = (IntPtr)FCtxList[Index];
			// CertDeleteCertificateFromStore releases the context it receives, so a duplicate is
			// passed and the storage's own reference is freed separately afterwards.
			tmp = CertDuplicateCertificateContext(Ctx);
			
			if (CertDeleteCertificateFromStore(tmp) == 0)
			{
				throw new EElCertStorageError("Unable to delete certificate");
			}
			
			CertFreeCertificateContext((IntPtr)FCtxList[Index]);
			
			FCtxList.RemoveAt(Index);
			FList.RemoveAt(Index);
			FStoreIndexes.RemoveAt(Index);
		}

		public void Refresh()
		{
			Open();
		}

		/// <summary>
		/// Builds and caches every certificate object at once instead of on first access.
		/// </summary>
		public void PreloadCertificates()
		{
			int i;

			for (i = 0; i <= Count-1; i++)
			{
				GetCertificates(i);
			}
		}

		/// <summary>
		/// Creates a new system store at the configured location; CERT_STORE_CREATE_NEW_FLAG makes
		/// the call fail if the store exists, and the last Win32 error is then thrown.
		/// </summary>
		public void CreateStore(string StoreName)
		{
			IntPtr Store;
			uint AccessRights;
			int LastOSError;
			IntPtr arg;

			AccessRights = ((TElWinCertStorage.MetaClass)GetMetaClass()).SetupAccessRights(FAccessType);
			if (FReadOnly)
			{
				AccessRights |= CERT_STORE_READONLY_FLAG;
			}

			arg = Marshal.StringToCoTaskMemUni(StoreName);
			try
			{
				Store = CertOpenStore("System", (uint)CertStoreEncodingType.PKCS_7_ASN_or_X509_ASN,
					unchecked((uint)IntPtr.Zero), AccessRights | CERT_STORE_CREATE_NEW_FLAG, arg);
			}
			finally
			{
				Marshal.FreeCoTaskMem(arg);
			}

			if (Store != IntPtr.Zero)
			{
				CertCloseStore(Store, 0);
			}
			else
			{
				LastOSError = Marshal.GetLastWin32Error();
				throw new EElCertStorageError("Win32 error " + LastOSError.ToString());
			}
		}

		/// <summary>
		/// Deletes a system store by opening it with CERT_STORE_DELETE_FLAG; success or failure is
		/// judged from the last Win32 error afterwards.
		/// </summary>
		public void DeleteStore(string StoreName)
		{
			uint AccessRights;
			int LastOSError;
			IntPtr arg1;

			AccessRights = ((TElWinCertStorage.MetaClass)GetMetaClass()).SetupAccessRights(FAccessType);
			if (FReadOnly)
			{
				AccessRights |= CERT_STORE_READONLY_FLAG;
			}

			arg1 = Marshal.StringToCoTaskMemUni(StoreName);
			try
			{
				CertOpenStore("System", (uint)CertStoreEncodingType.PKCS_7_ASN_or_X509_ASN,
					unchecked((uint)IntPtr.Zero), AccessRights | CERT_STORE_DELETE_FLAG, arg1);
			}
			finally
			{
				Marshal.FreeCoTaskMem(arg1);
			}
		
			LastOSError = Marshal.GetLastWin32Error();
			
			if (LastOSError != 0)
			{
				throw new EElCertStorageError("Win32 error " + LastOSError.ToString());
			}
		}

		[Description("Returns the friendly name for a system store")]
		public static string GetStoreFriendlyName(string StoreName)
		{
			return MetaClass.instance.GetStoreFriendlyName(StoreName);
		}

		[Description("Returns the list of available physical stores")]
		public static void GetAvailablePhysicalStores(string SystemStore, TElStringList Stores,
			TSBStorageAccessType AccessType)
		{
			MetaClass.instance.GetAvailablePhysicalStores(SystemStore, Stores, AccessType);
		}

		[Description("Returns the list of available system stores")]
		public static void GetAvailableStores(TElStringList Stores, TSBStorageAccessType AccessType)
		{
			MetaClass.instance.GetAvailableStores(Stores, AccessType);
		}

		/// <summary>
		/// Private static forwarders to the singleton MetaClass instance.
		/// </summary>
		private static uint GetProviderType(TSBStorageProviderType Prov, int Alg)
		{
			return MetaClass.instance.GetProviderType(Prov, Alg);
		}

		private static string GetProviderString(TSBStorageProviderType Prov)
		{
			return MetaClass.instance.GetProviderString(Prov);
		}

		private static uint SetupAccessRights(TSBStorageAccessType Access)
		{
			return MetaClass.instance.SetupAccessRights(Access);
		}

		// Properties
		[Description("Returns the total number of certificates contained in store")]
		public int Count
		{
			get
			{
				return GetCount();
			}
		}

		/// <summary>
		/// Read-only indexer that loads certificates lazily through GetCertificates.
		/// </summary>
		[IndexerName("Certificates")]
		[Description("Gives access to a list of certificate objects")]
		public new TElX509Certificate this[int Index]
		{
			get
			{
				return GetCertificates(Index);
			}
		}

		public bool TryCurrentUser
		{
			get
			{
				return FTryCurrentUser;
			}
			set
			{
				FTryCurrentUser = value;
			}
		}

		[Description("Specifies a list of system stores")]
		public TElStringList SystemStores
		{
			get
			{
				return FStores;
			}
			set
			{
				SetStores(value);
			}
		}

		[Description("Specifies a list of physical stores")]
		public TElStringList PhysicalStores
		{
			get
			{
				return FPhysicalStores;
			}
			set
			{
				SetPhysicalStores(value);
			}
		}

		[Description("Specifies the certificate storage type")]
		public TSBStorageType StorageType
		{
			get
			{
				return FStorageType;
			}
			set
			{
				SetStorageType(value);
			}
		}

		[Description("Specifies the owner of certificate store")]
		public TSBStorageAccessType AccessType
		{
			get
			{
				return FAccessType;
			}
			set
			{
				SetAccessType(value);
			}
		}
		
		/// <summary>
		/// Changing Provider or ReadOnly does not reopen the storage; the new values apply to the
		/// next Open, Add or key import.
		/// </summary>
		public TSBStorageProviderType Provider
		{
			get
			{
				return FProvider;
			}
			set
			{
				FProvider = value;
			}
		}
		
		public bool ReadOnly
		{
			get
			{
				return FReadOnly;
			}
			set
			{
				FReadOnly = value;
			}
		}

		public TElCustomCryptoProvider CryptoProvider
		{
			get
			{
				return FCryptoProvider;
			}
			set
			{
				FCryptoProvider = value;
			}
		}
	}

}
