/*
 * Keeps certificate revocation lists in memory and finds entries in such a store.
 * TElMemoryCRLStorage holds its own CRL objects in an ArrayList guarded by a shared reader/writer
 * resource. Readers bracket access with BeginRead and EndRead, while Add, Remove and Clear take
 * the write side themselves. TElCRLCacheStorage avoids a second entry for a CRL that SameCRL
 * matches, and keeps whichever copy has the later NextUpdate. TElCRLLookup walks a storage from
 * where its last match ended, so repeated FindNext calls yield successive matches until -1, and
 * setting Criteria restarts the walk. The retriever and factory types declare how a CRL is fetched
 * for a certificate by location and name type.
 */
using SBX509Ext;
using SBCRL;
using SBX509;
using SBRDN;
using SBUtils;
using SBSharedResource;
using System;
using System.Runtime;
using Microsoft.Win32;
using System.Collections;
using System.ComponentModel;

namespace SBCRLStorage
{
    [ToolboxItem(false)]
    public class TElCRLLookup : TSBControlBase
    {
        /// <summary>
        /// Bit flags choosing which fields FindNext tests. FindNext acts only on bit 1, the issuer
        /// test against FIssuerRDN.
        /// </summary>
        protected internal int FCriteria;

        /// <summary>
        /// Bit 1 selects strict CompareRDN over NonstrictCompareRDN for the issuer test. Bit 2 is
        /// consulted only when the issuer does not match.
        /// </summary>
        protected internal short FOptions;

        protected internal SBRDN.TElRelativeDistinguishedName FIssuerRDN;

        protected internal SBX509Ext.TElGeneralName FDistributionPoint;

        protected internal byte[] FNumber;

        protected internal int FReasons;

        protected internal byte[] FAuthorityKeyIdentifier;

        protected internal byte[] FBaseCRLNumber;

        /// <summary>
        /// Index of the last storage entry FindNext examined, or -1 before the first search. The
        /// next search starts one past it.
        /// </summary>
        protected internal int FLastIndex;

        protected internal bool FDisposed;

        /// <summary>
        /// Resetting FLastIndex to -1 makes the next FindNext scan from entry 0 again, so the new
        /// criteria are applied to the whole storage.
        /// </summary>
        protected internal void SetCriteria(int Value)
        {
            FCriteria = Value;
            FLastIndex = -1;
        }

        /// <summary>
        /// Scans Storage from FLastIndex + 1 and returns the index of the first CRL whose issuer
        /// matches FIssuerRDN, or -1 once the end is reached. After a match at index 3 the next
        /// call starts at 4. After -1, FLastIndex stays on the last entry, so later calls keep
        /// returning -1 until Criteria is set again. The scan itself takes no lock on the storage.
        /// </summary>
        protected internal virtual int FindNext(SBCRLStorage.TElCustomCRLStorage Storage)
        {
            SBUtils.__Global.CheckLicenseKey();
            int i = FLastIndex + 1;
            int Result = -1;
            while (true)
            {
                if (i >= Storage.Count)
                    break;
                // Recorded before the entry is tested, so the position advances even over entries
                // that do not match.
                FLastIndex = i;
                TElCertificateRevocationList CRL = Storage[i];
                bool Found = false;
                // i already points past the current entry, which is why a match is reported as i -
                // 1.
                i = i + 1;
                // When bit 1 of Criteria is clear nothing sets Found, so the loop runs to the end
                // and returns -1.
                if ((FCriteria & 1) == 1)
                {
                    bool Matches;
                    if ((FOptions & 1) == 1)
                        Matches = SBRDN.__Global.CompareRDN(FIssuerRDN, CRL.Issuer);
                    else
                        Matches = SBRDN.__Global.NonstrictCompareRDN(FIssuerRDN, CRL.Issuer);
                    // With option bit 2 set, a non-matching entry is skipped at once.
                    if (!(Matches) && ((FOptions & 2) == 2))
                    {
                        continue;
                    }
                    Found = !Found ? Matches : true;
                }
                if (Found)
                {
                    Result = i - 1;
                    break;
                }
            }
            return Result;
        }

        /// <summary>
        /// Frees the owned issuer RDN only on explicit disposal. FDisposed turns any later call
        /// into a no-op, and base.Dispose still runs if freeing throws.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (!FDisposed)
            {
                try
                {
                    if (Disposing)
                    {
                        object Obj = FIssuerRDN;
                        SBUtils.__Global.FreeAndNil(ref Obj);
                        FIssuerRDN = Obj as SBRDN.TElRelativeDistinguishedName;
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

        /// <summary>
        /// AOwner is not used. The lookup starts with an empty issuer RDN and no previous position.
        /// </summary>
        public TElCRLLookup(System.ComponentModel.Component AOwner) : base()
        {
            FLastIndex = -1;
            FIssuerRDN = new SBRDN.TElRelativeDistinguishedName();
            FDisposed = false;
        }

        public TElCRLLookup() : this(null)
        {
        }

        /// <summary>
        /// Returns the owned RDN instance, so the issuer criterion is set by filling it in place.
        /// Dispose frees it.
        /// </summary>
        public SBRDN.TElRelativeDistinguishedName IssuerRDN
        {
            get
            {
                return FIssuerRDN;
            }
        }


        public SBX509Ext.TElGeneralName DistributionPoint
        {
            get
            {
                return FDistributionPoint;
            }
        }


        public byte[] Number
        {
            get
            {
                return FNumber;
            }
            set
            {
                FNumber = value;
            }
        }


        public int Reasons
        {
            get
            {
                return FReasons;
            }
            set
            {
                FReasons = value;
            }
        }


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


        public byte[] BaseCRLNumber
        {
            get
            {
                return FBaseCRLNumber;
            }
            set
            {
                FBaseCRLNumber = value;
            }
        }


        /// <summary>
        /// Setting goes through SetCriteria, which also restarts the FindNext walk.
        /// </summary>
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

    }

    [ToolboxItem(true)]
    public class TElMemoryCRLStorage : TElCustomCRLStorage
    {
        /// <summary>
        /// Reader/writer gate for FList. Reads are bracketed by BeginRead and EndRead, and writes
        /// take it inside Add, Remove and Clear.
        /// </summary>
        protected SBSharedResource.TElSharedResource FSharedResource;

        /// <summary>
        /// Holds the CRL objects created by Add, in insertion order. Storage indices are positions
        /// in this list.
        /// </summary>
        protected ArrayList FList;

        protected bool FDisposed;

        /// <summary>
        /// Reads FList.Count without taking the shared resource.
        /// </summary>
        protected override int GetCount()
        {
            return FList.Count;
        }

        /// <summary>
        /// On explicit disposal, empties the list under the write lock, then frees the list and the
        /// shared resource. Clear must run first because it needs FSharedResource. base.Dispose
        /// runs even if a step throws.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (!FDisposed)
            {
                if (Disposing)
                {
                    try
                    {
                        Clear();
                        object Obj = FList;
                        SBUtils.__Global.FreeAndNil(ref Obj);
                        FList = Obj as ArrayList;
                        Obj = FSharedResource;
                        SBUtils.__Global.FreeAndNil(ref Obj);
                        FSharedResource = Obj as SBSharedResource.TElSharedResource;
                        FDisposed = true;
                    }
                    finally
                    {
                        base.Dispose(Disposing);
                    }
                }
            }
        }

        /// <summary>
        /// Takes no lock. An Index outside 0..Count-1 makes the ArrayList indexer throw.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override SBCRL.TElCertificateRevocationList GetCRL(int Index)
        {
            return (SBCRL.TElCertificateRevocationList) (((SBCRL.TElCertificateRevocationList) FList[Index]));
        }

        public TElMemoryCRLStorage() : base()
        {
            FList = new ArrayList();
            FSharedResource = new SBSharedResource.TElSharedResource();
        }

        /// <summary>
        /// Blocks until reading is allowed. Each call is paired with EndRead, which releases
        /// through Done.
        /// </summary>
        public override void BeginRead()
        {
            FSharedResource.WaitToRead();
        }

        public override void EndRead()
        {
            FSharedResource.Done();
        }

        /// <summary>
        /// Stores a new CRL filled by Assign from the argument, not the argument itself, and
        /// returns its list index (0 for the first add). The copy is made before the write lock is
        /// taken. If copying or adding throws, the new object is freed and the exception rethrown.
        /// </summary>
        public override int Add(SBCRL.TElCertificateRevocationList CRL)
        {
            SBCRL.TElCertificateRevocationList NewCRL = new SBCRL.TElCertificateRevocationList(null);
            try
            {
                NewCRL.Assign(CRL);
                FSharedResource.WaitToWrite();
                try
                {
                    return FList.Add(NewCRL);
                }
                finally
                {
                    FSharedResource.Done();
                }
            }
            catch
            {
                object Obj = NewCRL;
                SBUtils.__Global.FreeAndNil(ref Obj);
                NewCRL = Obj as SBCRL.TElCertificateRevocationList;
                throw;
            }
        }

        /// <summary>
        /// Later entries shift down by one. Removing at or before a TElCRLLookup's last position
        /// therefore makes its next FindNext skip one entry.
        /// </summary>
        public override void Remove(int Index)
        {
            FSharedResource.WaitToWrite();
            try
            {
                FList.RemoveAt(Index);
            }
            finally
            {
                FSharedResource.Done();
            }
        }

        /// <summary>
        /// Empties the list under the write lock. Dispose relies on this running while
        /// FSharedResource still exists.
        /// </summary>
        public override void Clear()
        {
            FSharedResource.WaitToWrite();
            try
            {
                FList.Clear();
            }
            finally
            {
                FSharedResource.Done();
            }
        }
    }

    [ToolboxItem(false)]
    public class TElCRLCacheStorage : TElMemoryCRLStorage
    {
        /// <summary>
        /// Checks every stored entry with SameCRL. If an entry matches and the new CRL has a later
        /// NextUpdate, the old object is disposed and a new copy takes its index; otherwise the
        /// stored entry stays. Either way that index is returned, so a fresher CRL matching entry 2
        /// replaces it and Add returns 2. Only when nothing matches is the CRL appended through
        /// base.Add.
        /// </summary>
        public override int Add(SBCRL.TElCertificateRevocationList CRL)
        {
            int EqualIndex = -1;
            FSharedResource.WaitToWrite();
            try
            {
                for (int i = 0; i <= Count - 1; i++)
                {
                    TElCertificateRevocationList OldCRL = this[i];
                    if (OldCRL.SameCRL(CRL, false))
                    {
                        if (OldCRL.NextUpdate < CRL.NextUpdate)
                        {
                            FList.RemoveAt(i);
                            OldCRL.Dispose();
                            TElCertificateRevocationList NewCRL = new SBCRL.TElCertificateRevocationList(null);
                            NewCRL.Assign(CRL);
                            // Inserting at i keeps every other entry's index unchanged.
                            FList.Insert(i, NewCRL);
                        }
                        EqualIndex = i;
                        break;
                    }
                }
                if (EqualIndex == -1)
                    return base.Add(CRL);
                else
                    return EqualIndex;
            }
            finally
            {
                FSharedResource.Done();
            }
        }
    }

    /// <summary>
    /// Base for components that fetch a CRL for a certificate. SupportsNameType tells which
    /// general-name kinds of Location an implementation handles, and GetCRL fetches from Location
    /// using both certificates.
    /// </summary>
    [ToolboxItem(false)]
    public abstract class TElCustomCRLRetriever : TSBControlBase
    {
        protected internal bool FDisposed;

        public abstract bool SupportsNameType(SBX509Ext.TSBGeneralName NameType);

        public abstract SBCRL.TElCertificateRevocationList GetCRL(SBX509.TElX509Certificate ACertificate, SBX509.TElX509Certificate CACertificate, SBX509Ext.TSBGeneralName NameType, string Location);

    }

    /// <summary>
    /// Creates retriever instances. SupportsNameType lets a caller pick a factory before asking it
    /// for a retriever.
    /// </summary>
    public abstract class TElCustomCRLRetrieverFactory
    {
        public abstract bool SupportsNameType(SBX509Ext.TSBGeneralName NameType);

        public abstract SBCRLStorage.TElCustomCRLRetriever GetRetrieverInstance();

    }
}
