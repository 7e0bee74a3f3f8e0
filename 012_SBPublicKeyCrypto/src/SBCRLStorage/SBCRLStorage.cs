/*
 * Keeps one shared, reference-counted CRL manager that owns a CRL cache and an ordered list of
 * retriever factories. It also defines an abstract CRL storage with indexed access, matching
 * against a certificate and distribution point, lookup and export, plus the distribution point
 * type that the matching reads. Callers pair each CRLManagerAddRef with one CRLManagerRelease.
 * Storages bracket their scans with BeginRead and EndRead, which do nothing unless a subclass
 * overrides them.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Resources;
using System.Runtime.InteropServices;

using SBCRL;
using SBRDN;
using SBUtils;
using SBX509;
using SBX509Ext;

namespace SBCRLStorage
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		/// <summary>
		/// The clc values are single-bit flags that are OR-ed into TElDistributionPoint.Included
		/// and tested with a bitwise AND.
		/// </summary>
		public const short clcIssuer = 1;
		public const short clcDistributionPoint = 2;
		public const short clcNumber = 4;
		public const short clcReason = 8;
		public const short clcAuthorityKeyIdentifier = 16;
		public const short clcBaseCRLNumber = 32;
		public const short cloExactMatch = 1;
		public const short cloMatchAll = 2;
		/// <summary>
		/// The manager is shared by every caller of CRLManagerAddRef and counted by
		/// CRLManagerUseCount; neither field is locked.
		/// </summary>
		internal static TElCRLManager CRLManager = null;
		internal static int CRLManagerUseCount = 0;

		/// <summary>
		/// Creates the manager lazily on first use and returns the same instance on later calls,
		/// counting each call.
		/// </summary>
		public static TElCRLManager CRLManagerAddRef()
		{
			if (CRLManager == null)
				CRLManager = new TElCRLManager();
			CRLManagerUseCount++;
			return CRLManager;
		}

		public static void CRLManagerRelease()
		{
			CRLManagerUseCount--;
			// The manager is freed only when the count drops exactly to zero, so the next AddRef
			// builds a fresh one.
			if (CRLManagerUseCount == 0)
			{
				{
					// FreeAndNil takes an object reference, so the field is copied out and read
					// back after the call.
					object localref1 = CRLManager;
					SBUtils.__Global.FreeAndNil(ref localref1);
                    CRLManager = localref1 as TElCRLManager;
				}
			}
		}

	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCRLManager
	{
		private ArrayList FFactoryList;
		private TElCRLCacheStorage FCache;

		public TElCRLManager()			
		{
			FCache = new TElCRLCacheStorage();
			FFactoryList = new ArrayList();
		}

		public void PurgeExpiredCRLs()
		{
			(FCache as SBCRLStorage.TElMemoryCRLStorage).BeginRead();
			try
			{
				int i;
                i = 0;
				// Count is reread on every pass because removals shrink the cache. i advances only
				// when an entry is kept, so after a removal the entry that now sits at i is
				// checked.
				while (i < FCache.Count)
				{
					if (FCache[i].NextUpdate < DateTime.Now)
						(FCache as SBCRLStorage.TElMemoryCRLStorage).Remove(i);
					else
						i = i + 1;
				}
			}
			finally
			{
				(FCache as SBCRLStorage.TElMemoryCRLStorage).EndRead();
			}
		}

		public void RegisterCRLRetrieverFactory(TElCustomCRLRetrieverFactory Factory)
		{
			FFactoryList.Add(Factory);
		}

		public void UnregisterCRLRetrieverFactory(TElCustomCRLRetrieverFactory Factory)
		{            
			FFactoryList.Remove(Factory);
		}

		/// <summary>
		/// Returns a retriever from the first factory, in registration order, that supports
		/// NameType, or null if none does or the list is empty.
		/// </summary>
		public TElCustomCRLRetriever FindCRLRetrieverByType(TSBGeneralName NameType)
		{
			TElCustomCRLRetriever Result;
			int i;
			TElCustomCRLRetrieverFactory Factory;
			Result = null;
            // The bound becomes exclusive: Count 3 gives 2, then 3 below, so i takes 0, 1 and 2.
            // Count 0 gives -1, and the loop is skipped.
            int localref1 = FFactoryList.Count - 1;
            i = 0;
			if (i <= localref1)
			{
                localref1 = localref1 + 1;
                do
				{
					Factory = FFactoryList[i] as TElCustomCRLRetrieverFactory;
					if (Factory.SupportsNameType(NameType))
					{
						Result = Factory.GetRetrieverInstance();
						break;
					}
					i++;
                } while (i != localref1);
			}
			return Result;
		}

		public TElCRLCacheStorage CRLCache
		{
			get
			{
				return FCache;
			}
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
    }

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ToolboxItem(false)]
	public abstract class TElCustomCRLStorage : TSBControlBase 
	{
		protected abstract int GetCount();

        /// <summary>
		/// Gets a CRL from the storage.
		/// </summary>
		/// 
		/// <param name="Index">
		/// Index of the CRL in storage.  
		/// </param>
		/// 
		/// <returns>
		/// The CRL at the given index.
		/// </returns>
		[
		EditorBrowsable(EditorBrowsableState.Never),
		]
		public abstract TElCertificateRevocationList GetCRL(int Index);

		public abstract int Add(TElCertificateRevocationList CRL);

		public abstract void Remove(int Index);

		public abstract void Clear();

		public virtual void BeginRead()
		{}

		public virtual void EndRead()
		{}

		/// <summary>
		/// Finds the matching CRLs.
		/// </summary>
		public void FindMatchingCRLs(TElX509Certificate Certificate, TElDistributionPoint DistributionPoint, ArrayList List)
		{
			int i;
			TElCertificateRevocationList CRL;
			int Index;
			bool Match;

			BeginRead();
			try
			{
				int localref1 = Count - 1;
				i = 0;
				if (i <= localref1)
				{
                    localref1 = localref1 + 1;
                    do
					{
						CRL = this[i];
						// When the point names a CRL issuer, the first directory name is compared
						// with the CRL issuer, and the CRL must carry an issuing distribution
						// point. Otherwise the certificate's own issuer is compared.
						if ((DistributionPoint.CRLIssuer != null) && (DistributionPoint.CRLIssuer.Count > 0))
						{
							Index = DistributionPoint.CRLIssuer.FindNameByType(TSBGeneralName.gnDirectoryName, 0);
							Match = (Index != -1) && (SBRDN.__Global.CompareRDN(CRL.Issuer, DistributionPoint.CRLIssuer[Index].DirectoryName)) && (CRL.Extensions.IssuingDistributionPoint != null);
                        }
						else
							Match = SBRDN.__Global.CompareRDN(Certificate.IssuerRDN, CRL.Issuer);

						// Only matched CRLs with an issuing distribution point that is not limited
						// to attribute certificates are narrowed further. A CRL whose point list
						// is empty keeps its match.
						if ((Match) && (CRL.Extensions.IssuingDistributionPoint != null) && (!CRL.Extensions.IssuingDistributionPoint.OnlyContainsAttributeCerts))
						{
							// With clcIssuer set in Included, the CRL's points are checked against
							// the point's Name; without it, against the point's CRLIssuer.
							if ((CRL.Extensions.IssuingDistributionPoint.DistributionPoint.Count > 0) && ((DistributionPoint.Included &
								SBCRLStorage.__Global.clcIssuer) == SBCRLStorage.__Global.clcIssuer))
								Match = CRL.Extensions.IssuingDistributionPoint.DistributionPoint.HasCommon(DistributionPoint.Name);
							else if ((CRL.Extensions.IssuingDistributionPoint.DistributionPoint.Count > 0) && ((DistributionPoint.Included &
								SBCRLStorage.__Global.clcIssuer) != SBCRLStorage.__Global.clcIssuer))
								Match = CRL.Extensions.IssuingDistributionPoint.DistributionPoint.HasCommon(DistributionPoint.CRLIssuer);
						}
						if (Match)
							List.Add(CRL);
						i++;
                    } while (i != localref1);
				}
			}
			finally
			{
				EndRead();
			}
		}                                                             

		public int FindFirst(TElCRLLookup Lookup)
		{
			// The last index is reset to -1 so the lookup's FindNext starts again instead of
			// continuing an earlier search.
			Lookup.FLastIndex = - 1;
			return FindNext(Lookup);
		}

		public int FindNext(TElCRLLookup Lookup)
		{
			return Lookup.FindNext(this);
		}

		/// <summary>
		/// Appends every CRL to Storage in index order without clearing it, and calls neither
		/// BeginRead nor EndRead.
		/// </summary>
		public void ExportTo(TElCustomCRLStorage Storage)
		{
			int i;
			int localref1 = Count - 1;
			i = 0;
			if (i <= localref1)
			{
                localref1 = localref1 + 1;
                do
				{
					Storage.Add(this[i]);
					i++;
                } while (i != localref1);
			}
		}

		protected TElCustomCRLStorage(): base()
		{
		}

		/// <summary>
		/// IndexerName exposes the indexer as CRLs; it and Count forward to the abstract GetCRL and
		/// GetCount.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("CRLs")]
		public TElCertificateRevocationList this[int Index]
		{
			get
			{
				return GetCRL(Index);
			}
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}
	}
}

namespace SBX509Ext
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElDistributionPoint : TSBDisposableBase
	{
		protected internal TElGeneralNames FName;
		protected internal TElGeneralNames FCRLIssuer;
		protected internal int FReasonFlags;
		protected internal short FIncluded;

		protected override void Dispose(bool Disposing)
		{
			// The whole body sits under the Destroying test, so when Destroying is true neither
			// the names are freed nor base.Dispose runs.
			if (!Destroying)
				try
				{
					if (Disposing)
					{
						{
							object localref1 = FName;
							SBUtils.__Global.FreeAndNil(ref localref1);
                            FName = localref1 as TElGeneralNames;
							localref1 = FCRLIssuer;
							SBUtils.__Global.FreeAndNil(ref localref1);
                            FCRLIssuer = localref1 as TElGeneralNames;
						}
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
		}

		public TElDistributionPoint(): base()
		{
			FName = new TElGeneralNames();
			FCRLIssuer = new TElGeneralNames();
			FReasonFlags = 1919;
			// 7 is clcIssuer, clcDistributionPoint and clcNumber (1 + 2 + 4), so a new point
			// passes the clcIssuer test in FindMatchingCRLs.
			FIncluded = 7;
		}

		public TElGeneralNames Name
		{
			get
			{
				return FName;
			}
		}

		public int ReasonFlags
		{
			get
			{
				return FReasonFlags;
			}
			set
			{
				FReasonFlags = value;
			}
		}

		public TElGeneralNames CRLIssuer
		{
			get
			{
				return FCRLIssuer;
			}
		}

		public short Included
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
	}
}
