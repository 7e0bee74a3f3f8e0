/*
 * Validates an X.509 certificate by walking from it up through its issuers. At each step it checks
 * whether the certificate is blocked or trusted, its validity period, the issuer's key usage and
 * signature, and optionally revocation through CRLs and OCSP. Issuers come from the caller's
 * storage, the certificate's own chain, a cache of certificates accepted earlier, registered
 * trusted and known storages, and Windows system stores. CRL and OCSP signers are checked by
 * calling InternalValidate again, and FValidationStack stops that recursion from looping. The
 * public Validate methods load system stores, reset the outputs and clear the chain storage before
 * walking; the SSL, S/MIME and timestamping variants first add identity and usage checks, and
 * events let callers supply CAs or CRLs and override each step's result.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Collections;
using SBUtils;
using SBConstants;
using SBRDN;
using SBX509;
using SBX509Ext;
using SBPKICommon;
using SBCustomCertStorage;
using SBCRL;
using SBCRLStorage;
using SBOCSPClient;
using SBWinCertStorage;

namespace SBCertValidator
{
  [ToolboxItem(true)]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class TElX509CertificateValidator : TSBControlBase
  {
    
    /// <summary>
    /// Retrievers already used by this validator. GetCRLRetriever searches here first and appends
    /// whatever the shared CRL manager returns, so later lookups reuse it.
    /// </summary>
    protected internal ArrayList FCRLRetrievers;
    /// <summary>
    /// OCSP clients already used by this validator, filled and searched by GetOCSPClient in the
    /// same way as FCRLRetrievers.
    /// </summary>
    protected internal ArrayList FOCSPClients;
    /// <summary>
    /// Certificates accepted by earlier walks. CheckIfTrusted, FindCA and FindSignerCertificate
    /// treat a match here as trusted. The cache survives across Validate calls and is emptied only
    /// when ResetCertificateCache is passed.
    /// </summary>
    protected internal TElMemoryCertStorage FCheckedCertificates;
    /// <summary>
    /// Certificates imported from the Chain of a certificate being validated. They are searched as
    /// trusted issuers and cleared at the start of each public Validate call.
    /// </summary>
    protected internal TElMemoryCertStorage FChainCertificates;
    /// <summary>
    /// Lists of caller-registered storages. Dispose clears these lists before freeing them, so the
    /// registered storages are only removed from the lists, never freed here.
    /// </summary>
    protected internal ArrayList FTrustedCertificates;
    protected internal ArrayList FBlockedCertificates;
    protected internal ArrayList FKnownCertificates;
    protected internal ArrayList FKnownCRLs;
    protected internal ArrayList FKnownOCSPResponses;
    /// <summary>
    /// System stores stay null until InitializeWinStorages creates them. FindCA,
    /// FindSignerCertificate and CheckIfTrusted read the trust and CA stores whenever
    /// FUseSystemStorages is set, so they rely on that call having run first.
    /// </summary>
    protected internal TElWinCertStorage FWinStorageTrust;
    protected internal TElWinCertStorage FWinStorageCA;
    protected internal TElWinCertStorage FWinStorageBlocked;
    /// <summary>
    /// When set, the public Validate methods load the system stores and the issuer searches consult
    /// them.
    /// </summary>
    protected internal Boolean FUseSystemStorages;
    /// <summary>
    /// When set, certificates from the system trust store are still found as issuers, but they are
    /// reported as untrusted.
    /// </summary>
    protected internal Boolean FIgnoreSystemTrust;
    protected internal TElCRLManager FCRLManager;
    protected internal TElOCSPClientManager FOCSPClientManager;
    protected internal Boolean FCheckOCSP;
    protected internal Boolean FCheckCRL;
    protected internal TSBCRLRetrievedEvent FOnCRLRetrieved;
    protected internal TSBCRLNeededEvent FOnCRLNeeded;
    protected internal TSBBeforeCRLRetrieverUseEvent FOnBeforeCRLRetrieverUse;
    protected internal TSBBeforeOCSPClientUseEvent FOnBeforeOCSPClientUse;
    protected internal TSBAfterCertificateValidationEvent FOnAfterCertificateValidation;
    protected internal TSBCACertificateNeededEvent FOnCACertificateNeeded;
    protected internal TSBAfterCRLUseEvent FOnAfterCRLUse;
    protected internal TSBAfterOCSPResponseUseEvent FOnAfterOCSPResponseUse;
    /// <summary>
    /// When set, checks continue on a certificate already marked invalid, so CRL and OCSP checks
    /// still run and more reason bits are collected.
    /// </summary>
    protected internal Boolean FValidateInvalidCertificates;
    /// <summary>
    /// When cleared, a trusted certificate is accepted without comparing its validity period to the
    /// validation moment.
    /// </summary>
    protected internal Boolean FCheckValidityPeriodForTrusted;
    protected internal Boolean FIgnoreCAKeyUsage;
    /// <summary>
    /// The mandatory flags turn a failed CRL retrieval or a missing OCSP answer into an invalid
    /// result, instead of only setting a reason bit.
    /// </summary>
    protected internal Boolean FMandatoryCRLCheck;
    protected internal Boolean FMandatoryOCSPCheck;
    protected internal Boolean FDisposed;
    /// <summary>
    /// Holds the certificates, CRLs and OCSP responses currently under validation. An object
    /// already present here makes the nested validation return at once, which breaks cycles such as
    /// a CRL whose signer's chain needs that same CRL.
    /// </summary>
    protected internal ArrayList FValidationStack;

    /// <summary>
    /// SBUtils FreeAndNil takes a ref object, so the field is copied into an object local and then
    /// written back cast to T. The as-cast yields null if the call leaves the local null or of
    /// another type.
    /// </summary>
    private static void FreeAndNil<T>(ref T Obj) where T : class
    {
      object Tmp = Obj;
      SBUtils.__Global.FreeAndNil(ref Tmp);
      Obj = Tmp as T;
    }

    /// <summary>
    /// Each list is emptied before it is freed, so the storages the caller registered are only
    /// removed from it. The two memory storages are freed directly.
    /// </summary>
    protected internal void DeleteStorages()
    {
      FreeAndNil(ref FCheckedCertificates);
      FreeAndNil(ref FChainCertificates);
      ClearTrustedCertificates();
      FreeAndNil(ref FTrustedCertificates);
      ClearKnownCertificates();
      FreeAndNil(ref FKnownCertificates);
      ClearBlockedCertificates();
      FreeAndNil(ref FBlockedCertificates);
      ClearKnownCRLs();
      FreeAndNil(ref FKnownCRLs);
      ClearKnownOCSPResponses();
      FreeAndNil(ref FKnownOCSPResponses);
    }

    protected internal void DeleteCRLRetrievers()
    {
      FreeAndNil(ref FCRLRetrievers);
    }

    protected internal void DeleteOCSPClients()
    {
      FreeAndNil(ref FOCSPClients);
    }

    /// <summary>
    /// Returns the first cached client whose SupportsLocation accepts the URL. Otherwise it asks
    /// the OCSP client manager and caches a non-null answer. The result is null when neither has a
    /// client for the URL.
    /// </summary>
    protected internal TElOCSPClient GetOCSPClient(string Location)
    {
      int i = 0;
      TElOCSPClient Result = null;
      for (i = 0; i <= FOCSPClients.Count - 1; i++)
      {
        if ((FOCSPClients[i] as TElOCSPClient).SupportsLocation(Location))
        {
          Result = FOCSPClients[i] as TElOCSPClient;
          break;
        }
      }
      // A client found through the manager is added to FOCSPClients, so the next request for a
      // matching location skips the manager.
      if (Result == null)
      {
        Result = FOCSPClientManager.FindOCSPClientByLocation(Location);
        if (Result != null)
          FOCSPClients.Add(Result);
      }
      return Result;
    }

    /// <summary>
    /// Works like GetOCSPClient, but keyed on the general-name type: the cached retrievers are
    /// tried first, then the CRL manager, and any non-null result is cached.
    /// </summary>
    protected internal TElCustomCRLRetriever GetCRLRetriever(TSBGeneralName NameType)
    {
      int i = 0;
      TElCustomCRLRetriever Result = null;
      for (i = 0; i <= FCRLRetrievers.Count - 1; i++)
      {
        if ((FCRLRetrievers[i] as TElCustomCRLRetriever).SupportsNameType(NameType))
        {
          Result = FCRLRetrievers[i] as TElCustomCRLRetriever;
          break;
        }
      }
      if (Result == null)
      {
        Result = FCRLManager.FindCRLRetrieverByType(NameType);
        if (Result != null)
          FCRLRetrievers.Add(Result);
      }
      return Result;
    }

    /// <summary>
    /// FDisposed makes repeated calls do nothing. When Disposing is false, only the flag is set and
    /// base.Dispose runs; the managed storages, lists and system stores are left as they are.
    /// </summary>
    protected override void Dispose(Boolean Disposing)
    {
      if (!FDisposed)
      {
        try
        {
          if (Disposing)
          {
            FreeAndNil(ref FWinStorageTrust);
            FreeAndNil(ref FWinStorageCA);
            FreeAndNil(ref FWinStorageBlocked);
            FreeAndNil(ref FValidationStack);
            DeleteStorages();
            DeleteCRLRetrievers();
            DeleteOCSPClients();
          }
        }
        finally
        {
          // Running in finally, this sets the flag and calls base.Dispose even if freeing a
          // storage throws.
          FDisposed = true;
          base.Dispose(Disposing);
        }
      }
    }

    /// <summary>
    /// Collects every CRL that the storage matches to the certificate and distribution point. It
    /// returns the first CRL whose ThisUpdate..NextUpdate range covers ValidityMoment, or else the
    /// one with the latest NextUpdate. An empty match gives null.
    /// </summary>
    protected internal TElCertificateRevocationList FindMatchingCRL(TElX509Certificate Certificate, 
      TElDistributionPoint DistributionPoint, TElCustomCRLStorage Storage, DateTime ValidityMoment)
    {
      int i = 0;
      ArrayList Accum = new ArrayList();
      TElCertificateRevocationList CrlObj;
      TElCertificateRevocationList Result = null;
      Storage.FindMatchingCRLs(Certificate, DistributionPoint, Accum);
      for (i = 0; i <= Accum.Count - 1; i++)
      {
        CrlObj = (Accum[i] as TElCertificateRevocationList);
        // The first match is taken without any test and kept unless a later one covers the moment
        // or expires later. For example, with A valid for days 1–8, B for days 8–15 and a moment
        // on day 10: A is taken, then B covers day 10 and is returned.
        if (Result == null)
          Result = CrlObj;
        else
        {
          if (CrlObj.ThisUpdate <= ValidityMoment && CrlObj.NextUpdate >= ValidityMoment)
          {
            Result = CrlObj;
            return Result;
          }
          // No CRL so far covers the moment, so the newer one is kept. This makes a stale CRL with
          // a later NextUpdate win over an older one.
          if (Result.NextUpdate < CrlObj.NextUpdate)
            Result = CrlObj;
        }
      }
      return Result;
    }

    /// <summary>
    /// A certificate is trusted when an Equals match is found in any registered trusted storage, in
    /// the cache of certificates accepted earlier, or in the system trust store. The system trust
    /// store counts only when system storages are used and system trust is not ignored.
    /// </summary>
    protected internal Boolean CheckIfTrusted(TElX509Certificate Certificate)
    {
      int r = 0;
      int i = 0;
      Boolean Result = false;
      for (i = 0; i <= FTrustedCertificates.Count - 1; i++)
      {
        r = FindCertificateInStorage(Certificate, FTrustedCertificates[i] as TElCustomCertStorage);
        if (r > -1)
        {
          Result = true;
          return Result;
        }
      }
      r = FindCertificateInStorage(Certificate, FCheckedCertificates);
      if (r > -1)
      {
        Result = true;
        return Result;
      }
      // FWinStorageTrust is only read here, so UseSystemStorages must not be set before
      // InitializeWinStorages has created it.
      if (FUseSystemStorages && (!FIgnoreSystemTrust))
      {
        r = FindCertificateInStorage(Certificate, FWinStorageTrust);
        if (r > -1)
        {
          Result = true;
          return Result;
        }
      }
      return Result;
    }

    /// <summary>
    /// Only ever downgrades the result: Validity becomes cvInvalid and the future or expired bits
    /// are ORed into Reason. A certificate inside its period leaves both unchanged. Both bounds are
    /// inclusive, so ValidFrom equal to the moment still passes.
    /// </summary>
    protected internal void CheckValidityPeriod(TElX509Certificate Certificate, 
      DateTime ValidityMoment, ref TSBCertificateValidity Validity, ref int Reason)
    {
      Double VM, Moment;
      VM = ValidityMoment.ToOADate();
      // default(DateTime) converts to OLE date 0.0, so a caller that passes no real moment gets
      // the current UTC time.
      if (VM == 0.0)
      {
        VM = DateTime.Now.ToUniversalTime().ToOADate();
      }
      Moment = Certificate.ValidFrom.ToOADate();
      if (!(Moment <= VM))
      {
        Reason |= (int)TSBCertificateValidityReason.cvrCVFuture;
        Validity = TSBCertificateValidity.cvInvalid;
      }
      Moment = Certificate.ValidTo.ToOADate();
      if (!(Moment >= VM))
      {
        Reason |= (int)TSBCertificateValidityReason.cvrCVExpired;
        Validity = TSBCertificateValidity.cvInvalid;
      }
    }

    /// <summary>
    /// Looks up a certificate whose subject name matches the signer name, such as a CRL issuer
    /// name. The sources are tried in a fixed order and the first match wins. Trusted tells the
    /// caller whether that source counts as trusted, which decides whether the signer's own chain
    /// still has to be validated.
    /// </summary>
    protected internal TElX509Certificate FindSignerCertificate(TElCustomCertStorage AdditionalCertificates,
      TElRelativeDistinguishedName Signer, ref Boolean Trusted)
    {
      int i = 0;
      int j = 0;
      TElCertificateLookup Lookup = new TElCertificateLookup((Component)null);
      TElX509Certificate Result = null;
      Trusted = false;
      Lookup.SubjectRDN.Assign(Signer);
      Lookup.Criteria = (int)TSBLookupCriteria.lcSubjectRDN;
      // The lookup options are added together as flags: it accepts partial RDN matches, matches
      // null against empty RDN values, and ignores the order of RDN fields.
      Lookup.Options = (int)TSBCertLookupOptions.loAllowIncompleteMatch
        + (int)TSBCertLookupOptions.loMatchNullEmptyRDNs
        + (int)TSBCertLookupOptions.loIgnoreRDNFieldOrder;
      // Certificates supplied by the caller are searched first, but they never make the result
      // trusted.
      if (AdditionalCertificates != null)
      {
        i = AdditionalCertificates.FindFirst(Lookup);
        if (i != -1)
        {
          Result = AdditionalCertificates[i];
          return Result;
        }
      }
      // The cache of accepted certificates, the current chain and the registered trusted storages
      // all return Trusted = true. Registered known storages come after them and do not.
      i = FCheckedCertificates.FindFirst(Lookup);
      if (i != -1)
      {
        Result = FCheckedCertificates[i];
        Trusted = true;
        return Result;
      }
      i = FChainCertificates.FindFirst(Lookup);
      if (i != -1)
      {
        Result = FChainCertificates[i];
        Trusted = true;
        return Result;
      }
      for (j = 0; j <= FTrustedCertificates.Count - 1; j++)
      {
        i = (FTrustedCertificates[j] as TElCustomCertStorage).FindFirst(Lookup);
        if (i != -1)
        {
          Result = (FTrustedCertificates[j] as TElCustomCertStorage)[i];
          Trusted = true;
          return Result;
        }
      }
      for (j = 0; j <= FKnownCertificates.Count - 1; j++)
      {
        i = (FKnownCertificates[j] as TElCustomCertStorage).FindFirst(Lookup);
        if (i != -1)
        {
          Result = (FKnownCertificates[j] as TElCustomCertStorage)[i];
          return Result;
        }
      }
      // The system trust store is consulted before the CA store. A match there is trusted unless
      // IgnoreSystemTrust is set, while a CA store match never is.
      if (FUseSystemStorages)
      {
        i = FWinStorageTrust.FindFirst(Lookup);
        if (i != -1)
        {
          Result = FWinStorageTrust[i];
          Trusted = (!FIgnoreSystemTrust);
          return Result;
        }
        i = FWinStorageCA.FindFirst(Lookup);
        if (i != -1)
        {
          Result = FWinStorageCA[i];
          return Result;
        }
      }
      return Result;
    }

    /// <summary>
    /// Finds the issuer of Certificate through each storage's GetIssuerCertificate. It uses the
    /// same source order and the same trusted/untrusted results as FindSignerCertificate, and
    /// returns null with Trusted false when no source knows the issuer.
    /// </summary>
    protected internal TElX509Certificate FindCA(TElCustomCertStorage AdditionalCertificates,
      TElX509Certificate Certificate, ref Boolean Trusted)
    {
      int i = 0;
      int j = 0;
        Trusted = false;
      TElX509Certificate Result = null;
      if (AdditionalCertificates != null)
      {
        i = AdditionalCertificates.GetIssuerCertificate(Certificate);
        if (i != -1)
        {
          Result = AdditionalCertificates[i];
          return Result;
        }
      }
      i = FCheckedCertificates.GetIssuerCertificate(Certificate);
      if (i != -1)
      {
        Result = FCheckedCertificates[i];
        Trusted = true;
        return Result;
      }
      i = FChainCertificates.GetIssuerCertificate(Certificate);
      if (i != -1)
      {
        Result = FChainCertificates[i];
        Trusted = true;
        return Result;
      }
      for (j = 0; j <= FTrustedCertificates.Count - 1; j++)
      {
        i = (FTrustedCertificates[j] as TElCustomCertStorage).GetIssuerCertificate(Certificate);
        if (i != -1)
        {
          Result = (FTrustedCertificates[j] as TElCustomCertStorage)[i];
          Trusted = true;
          return Result;
        }
      }
      for (j = 0; j <= FKnownCertificates.Count - 1; j++)
      {
        i = (FKnownCertificates[j] as TElCustomCertStorage).GetIssuerCertificate(Certificate);
        if (i != -1)
        {
          Result = (FKnownCertificates[j] as TElCustomCertStorage)[i];
          return Result;
        }
      }
      if (FUseSystemStorages)
      {
        i = FWinStorageTrust.GetIssuerCertificate(Certificate);
        if (i != -1)
        {
          Result = FWinStorageTrust[i];
          Trusted = (!FIgnoreSystemTrust);
          return Result;
        }
        i = FWinStorageCA.GetIssuerCertificate(Certificate);
        if (i != -1)
        {
          Result = FWinStorageCA[i];
          return Result;
        }
      }
      return Result;
    }

    /// <summary>
    /// A linear scan with Equals that returns the index of the first match, or -1 when the storage
    /// has none.
    /// </summary>
    protected internal int FindCertificateInStorage(TElX509Certificate Certificate,
      TElCustomCertStorage Storage)
    {
      int i = 0;
      int Result = -1;
      for (i = 0; i <= Storage.Count - 1; i++)
      {
        if (Certificate.Equals(Storage[i]))
        {
          Result = i;
          return Result;
        }
      }
      return Result;
    }

    /// <summary>
    /// A certificate is blocked if any registered blocked storage contains it. The system
    /// Disallowed store is also checked once it exists, so blocking still works when system
    /// storages are off.
    /// </summary>
    protected internal Boolean CertificateIsBlocked(TElX509Certificate Certificate)
    {
      int i = 0;
      Boolean Result = false;
      for (i = 0; i <= FBlockedCertificates.Count - 1; i++)
      {
        if (FindCertificateInStorage(Certificate, FBlockedCertificates[i] as TElCustomCertStorage) != -1)
        {
          Result = true;
          return Result;
        }
      }
      if ((FWinStorageBlocked != null) && (FindCertificateInStorage(Certificate, FWinStorageBlocked) != -1))
      {
        Result = true;
        return Result;
      }
      return Result;
    }

    /// <summary>
    /// Found is true only when the response has an entry for this certificate and CA pair. For a
    /// found entry, a response that fails ValidateOCSP sets the OCSP-failed bit, and any status
    /// other than csGood marks the certificate revoked; both set cvInvalid.
    /// </summary>
    protected internal void CheckOCSPResponse(TElOCSPResponse Response, 
      TElCustomCertStorage AdditionalCertificates, TElX509Certificate Certificate,
      TElX509Certificate CACertificate, DateTime ValidityMoment, ref Boolean Found, 
      ref TSBCertificateValidity Validity, ref int Reason)
    {
      int i = 0;
      TElOCSPSingleResponse SingleResp;
      i = Response.FindResponse(Certificate, CACertificate);
      Found = (i != -1);
      if (Found)
      {
        // ValidateOCSP may run a nested InternalValidate on the responder, which shares Reason
        // with this call.
        if (!ValidateOCSP(AdditionalCertificates, Certificate, CACertificate, Response, ValidityMoment, ref Reason))
        {
          Validity = TSBCertificateValidity.cvInvalid;
          Reason |= (int)TSBCertificateValidityReason.cvrOSPVFailed;
        }
        SingleResp = Response[i];
        if (SingleResp.CertStatus != TSBOCSPCertStatus.csGood)
        {
          Validity = TSBCertificateValidity.cvInvalid;
          Reason |= (int)TSBCertificateValidityReason.cvrRevoked;
        }
      }
    }

    /// <summary>
    /// First tries a known OCSP response that matches the pair and the moment. Failing that, it
    /// asks each OCSP URL in the certificate's Authority Information Access extension. A
    /// certificate with no such extension is left untouched, whatever MandatoryOCSPCheck says.
    /// </summary>
    protected internal void PerformOCSPCheck(TElCustomCertStorage AdditionalCertificates,
      TElX509Certificate Certificate, TElX509Certificate CACertificate, DateTime ValidityMoment,
      ref TSBCertificateValidity Validity, ref int Reason)
    {
      TElOCSPClient Client;
      int i = 0;
      TElAccessDescription AccessDesc;
      String Location = "";
      Int16 ResultCode = 0;
      Byte[] ResultDescription = null;
      TElMemoryCertStorage ReqStore;
      TElMemoryCertStorage ReqIssuerStore;
      Boolean OCSPLocationFound;
      // Known responses are searched first; a match here avoids any network request.
      TElOCSPResponse Resp = FindMatchingOCSP(Certificate, CACertificate, FKnownOCSPResponses,
        ValidityMoment);
      Boolean Res = false;
      if (Resp != null)
      {
        CheckOCSPResponse(Resp, AdditionalCertificates, Certificate, CACertificate, ValidityMoment,
          ref Res, ref Validity, ref Reason);
        TriggerAfterOCSPResponseUse(Certificate, CACertificate, Resp);
      }
      else
      {
        // The extension has to be both parsed and flagged as included before its access
        // descriptions are read.
        if (Certificate.Extensions != null && Certificate.Extensions.AuthorityInformationAccess != null
          && (Certificate.Extensions.Included & (int)TSBExtension.eeAuthorityInfoAccess) != 0
          && Certificate.Extensions.AuthorityInformationAccess.Count > 0)
        {
          // The flag starts true, so access descriptions that are not OCSP never count as a
          // failure. An OCSP entry clears it, and a usable response that leaves the certificate
          // valid sets it again.
          OCSPLocationFound = true;
          for (i = 0; i <= Certificate.Extensions.AuthorityInformationAccess.Count - 1; i++)
          {
            AccessDesc = Certificate.Extensions.AuthorityInformationAccess[i];
            // Only entries whose access method equals the OCSP access-method OID are used; other
            // entries are skipped.
            if (SBUtils.__Global.CompareContent(AccessDesc.AccessMethod, SBConstants.__Global.SB_OID_ACCESS_METHOD_OCSP))
            {
              OCSPLocationFound = false;
              Location = AccessDesc.AccessLocation.UniformResourceIdentifier;
              Client = GetOCSPClient(Location);
              // The handler may replace the client or set it to null. A null client skips this URL
              // and leaves the flag cleared.
              TriggerBeforeOCSPClientUse(Certificate, CACertificate, Location, ref Client);
              if(Client != null)
              {
                Client.URL = Location;
                // Each request gets fresh one-item storages holding the certificate and its CA,
                // which the client reads to build the request.
                ReqStore = new TElMemoryCertStorage();
                ReqIssuerStore = new TElMemoryCertStorage();
                ReqStore.Add(Certificate, false);
                ReqIssuerStore.Add(CACertificate, false);
                Client.CertStorage = ReqStore;
                Client.IssuerCertStorage = ReqIssuerStore;
                // The response is used only when PerformRequest returns 0 and the result code it
                // reports is also 0. Any other outcome leaves this location counted as failed.
                if((Client.PerformRequest(ref ResultCode, ref ResultDescription) == 0) && (ResultCode == 0))
                {
                  Resp = new TElOCSPResponse();
                  Resp.Assign(Client.Response);
                  CheckOCSPResponse(Resp, AdditionalCertificates, Certificate, CACertificate,
                    ValidityMoment, ref Res, ref Validity, ref Reason);
                  if (!Res)
                  {
                    Validity = TSBCertificateValidity.cvInvalid;
                    Reason |= (int)TSBCertificateValidityReason.cvrOSPVFailed;
                  }
                  // A revoked or unverifiable answer ends the check at once. The after-use event
                  // is then not raised, and no other location is tried.
                  if (Validity == TSBCertificateValidity.cvInvalid)
                    return;
                  OCSPLocationFound = true;
                  TriggerAfterOCSPResponseUse(Certificate, CACertificate, Resp);
                }
              }
            }
          }
          // An OCSP URL existed but no usable response came back. The reason bit is always set,
          // and the certificate becomes invalid only when the check is mandatory.
          if (!OCSPLocationFound)
          {
            Reason |= (int)TSBCertificateValidityReason.cvrOSPVFailed;
            if (MandatoryOCSPCheck)
              Validity = TSBCertificateValidity.cvInvalid;
          }
        }
      }
    }

    /// <summary>
    /// Gathers CRLs into a fresh memory storage through RetrieveCRLs, then validates each one. The
    /// certificate counts as revoked only if a validated CRL lists it with a reason that is not a
    /// hold or a removal. The first revoked entry, or an invalid CRL under MandatoryCRLCheck, stops
    /// the scan.
    /// </summary>
    protected internal void PerformCRLCheck(TElCustomCertStorage AdditionalCertificates,
      TElX509Certificate Certificate, TElX509Certificate CACertificate, DateTime ValidityMoment,
      ref TSBCertificateValidity Validity, ref int Reason)
    {
      int i = 0;
      int i2 = 0;
      TElCustomCRLStorage Storage = new TElMemoryCRLStorage();
      TElCertificateRevocationList CRL;
      TElRevocationItem RItem;
      Boolean Revoked;
      // RetrieveCRLs throws this error only when a distribution point yielded no CRL and the check
      // is mandatory. It is turned into an invalid result with the CRL-failed bit.
      try
      {
        RetrieveCRLs(Certificate, CACertificate, Storage, ValidityMoment);
      }
      catch (EElValidationFailedInternalError)
      {
        Validity = TSBCertificateValidity.cvInvalid;
        Reason |= (int)TSBCertificateValidityReason.cvrCRLVFailed;
        return;
      }
      for (i = 0; i <= Storage.Count - 1; i++)
      {
        CRL = Storage[i];
        // ValidateCRL checks the CRL signature and may validate the signer's chain through a
        // nested InternalValidate.
        if (ValidateCRL(AdditionalCertificates, CRL, ValidityMoment, ref Reason))
        {
          i2 = CRL.IndexOf(Certificate);
          if (i2 > -1)
          {
            RItem = CRL[i2];
            Revoked = true;
            // An entry without a reason-code extension counts as revoked. With one, an entry
            // flagged for removal or a certificate hold does not.
            if ((RItem.Extensions.Included & (int)TSBCRLItemExtension.ceReasonCode) == (int)TSBCRLItemExtension.ceReasonCode)
            {
              Revoked = (!RItem.Extensions.ReasonCode.RemoveFromCRL
                && (RItem.Extensions.ReasonCode.Reason != (int)TSBCRLReason.crCertificateHold));
            }
            // The after-use event fires only when the CRL lists the certificate, even when the
            // entry is later judged not revoked.
            TriggerAfterCRLUse(Certificate, CACertificate, CRL);
            if (Revoked)
            {
              Validity = TSBCertificateValidity.cvInvalid;
              Reason |= (int)TSBCertificateValidityReason.cvrRevoked;
              break;
            }
          }
        }
        else
        {
          // An unverifiable CRL always sets the CRL-failed bit. Without MandatoryCRLCheck, the
          // remaining CRLs are still scanned.
          Reason |= (int)TSBCertificateValidityReason.cvrCRLVFailed;
          if (MandatoryCRLCheck)
          {
            Validity = TSBCertificateValidity.cvInvalid;
            break;
          }
        }
      }
    }

    /// <summary>
    /// Called when the walk ends with a non-ok overall result, so the certificate is no longer
    /// treated as trusted on later walks.
    /// </summary>
    protected internal void RemoveCertificateFromChecked(TElX509Certificate Certificate)
    {
      int i = FindCertificateInStorage(Certificate, FCheckedCertificates);
      if (i != -1)
      {
        FCheckedCertificates.Remove(i);
      }
    }

    protected internal virtual void TriggerBeforeCRLRetrieverUse(TElX509Certificate Certificate,
      TElX509Certificate CACertificate, TSBGeneralName NameType, string Location,
      ref TElCustomCRLRetriever Retriever)
    {
      if (FOnBeforeCRLRetrieverUse != null)
      {
        FOnBeforeCRLRetrieverUse(this, Certificate, CACertificate, NameType, Location, ref Retriever);
      }
    }

    protected internal virtual void TriggerBeforeOCSPClientUse(TElX509Certificate Certificate,
      TElX509Certificate CACertificate, string OCSPLocation, ref TElOCSPClient Client)
    {
      if (FOnBeforeOCSPClientUse != null)
      {
        FOnBeforeOCSPClientUse(this, Certificate, CACertificate, OCSPLocation, ref Client);
      }
    }

    protected internal virtual void TriggerAfterValidation(TElX509Certificate Certificate,
      TElX509Certificate CACertificate, ref TSBCertificateValidity Validity, ref int Reason,
      ref Boolean DoContinue)
    {
      if (FOnAfterCertificateValidation != null)
      {
        FOnAfterCertificateValidation(this, Certificate, CACertificate, ref Validity, ref Reason, ref DoContinue);
      }
    }

    /// <summary>
    /// CACertificate is reset to null first, so it stays null when no handler is attached or the
    /// handler supplies nothing.
    /// </summary>
    protected internal virtual void TriggerCACertificateNeeded(TElX509Certificate Certificate,
      ref TElX509Certificate CACertificate)
    {
      CACertificate = null;
      if (FOnCACertificateNeeded != null)
      {
        FOnCACertificateNeeded(this, Certificate, ref CACertificate);
      }
    }

    /// <summary>
    /// CRLs is left as the caller passed it when no handler is attached; the handler may fill it or
    /// replace it.
    /// </summary>
    protected internal virtual void TriggerCRLNeeded(TElX509Certificate Certificate,
      TElX509Certificate CACertificate, ref TElCustomCRLStorage CRLs)
    {
      if (FOnCRLNeeded != null)
      {
        FOnCRLNeeded(this, Certificate, CACertificate, ref CRLs);
      }
    }

    protected internal virtual void TriggerCRLRetrieved(TElX509Certificate Certificate,
      TElX509Certificate CACertificate, TSBGeneralName NameType, string Location,
      TElCertificateRevocationList CRL)
    {
      if (FOnCRLRetrieved != null)
      {
        FOnCRLRetrieved(this, Certificate, CACertificate, NameType, Location, CRL);
      }
    }

    protected internal virtual void TriggerAfterCRLUse(TElX509Certificate Certificate,
      TElX509Certificate CACertificate, TElCertificateRevocationList CRL)
    {
      if (FOnAfterCRLUse != null)
      {
        FOnAfterCRLUse(this, Certificate, CACertificate, CRL);
      }
    }

    protected internal virtual void TriggerAfterOCSPResponseUse(TElX509Certificate Certificate,
      TElX509Certificate CACertificate, TElOCSPResponse Response)
    {
      if (FOnAfterOCSPResponseUse != null)
      {
        FOnAfterOCSPResponseUse(this, Certificate, CACertificate, Response);
      }
    }

    /// <summary>
    /// Returns the first known response that has an entry for the pair, a signer the CA accepts,
    /// and a time range that fits. Otherwise it returns null. GetSignerCertificate is called for
    /// every response, even those with no matching entry.
    /// </summary>
    protected internal TElOCSPResponse FindMatchingOCSP(TElX509Certificate Certificate,
      TElX509Certificate CACertificate, ArrayList OCSPResponses, DateTime ValidityMoment)
    {
      int i = 0;
      int i2 = 0;
      TElOCSPResponse Resp;
      TElX509Certificate Signer;
      TElOCSPSingleResponse Response;
      DateTime NextUpdate;
      TElOCSPResponse Result = null;
      for (i = 0; i <= OCSPResponses.Count - 1; i++)
      {
        Resp = (OCSPResponses[i] as TElOCSPResponse);
        Signer = Resp.GetSignerCertificate();
        i2 = Resp.FindResponse(Certificate, CACertificate);
        if (i2 != -1)
          Response = Resp[i2];
        else
          Response = null;
        if (Response != null)
        {
          NextUpdate = Response.NextUpdate;
          // A response is accepted when the CA signed it itself, or when the signer was issued by
          // the CA and its extended key usage lists only OCSP signing. It must also have been
          // produced less than a minute before the moment and have a NextUpdate after it. For
          // example, with a moment of 12:00, ProducedAt of 11:59:30 passes and 11:58 fails.
          if (CACertificate.Equals(Signer)
            || (Signer != null && (SBRDN.__Global.CompareRDN(Signer.IssuerRDN, CACertificate.SubjectRDN)
                && (Signer.Extensions.Included & (int)TSBExtension.eeExtendedKeyUsage) == (int)TSBExtension.eeExtendedKeyUsage)
                && Signer.Extensions.ExtendedKeyUsage.OCSPSigning
                && Signer.Extensions.ExtendedKeyUsage.TotalUsageCount == 1))
          if ((Resp.ProducedAt > ValidityMoment.AddMinutes(-1))
            && (NextUpdate > ValidityMoment))
          {
            Result = Resp;
            return Result;
          }
        }
      }
      return Result;
    }

    /// <summary>
    /// For each CRL distribution point of the certificate it adds at most one CRL to Storage. A
    /// fresh cached or known CRL is used if there is one; otherwise one is downloaded from the
    /// point's URIs. If nothing was gathered at the end, callers are asked through OnCRLNeeded.
    /// </summary>
    protected internal void RetrieveCRLs(TElX509Certificate Certificate,
      TElX509Certificate CACertificate, TElCustomCRLStorage Storage, DateTime ValidityMoment)
    {
      int i, i2, i3 = 0;
      Boolean Retrieved;
      TElDistributionPoint DistrPoint;
      TElGeneralName GenName;
      TElGeneralNames GenNames;
      TElCertificateRevocationList CRL;
      String Where = "";
      int t;
      TElCustomCRLStorage AdditionalCRLs = new TElMemoryCRLStorage();
      TElCustomCRLRetriever Retriever;
      // process CRLDP
      Retriever = null;
      // A certificate without the CRL distribution points extension skips straight to the
      // OnCRLNeeded fallback.
      if (Certificate.Extensions != null && Certificate.Extensions.CRLDistributionPoints != null &&
        (Certificate.Extensions.Included & (Int32)TSBExtension.eeCRLDistributionPoints) != 0)
      {
        t = Certificate.Extensions.CRLDistributionPoints.Count;
        for (i = 0; i <= t - 1; i++)
        {
          DistrPoint = Certificate.Extensions.CRLDistributionPoints[i];
          if (DistrPoint != null)
          {
            // CRLIssuer names take precedence over the distribution point name. A point that has
            // neither is skipped without counting as a failure.
            if (DistrPoint.CRLIssuer != null && DistrPoint.CRLIssuer.Count > 0)
              GenNames = DistrPoint.CRLIssuer;
            else if (DistrPoint.Name != null && DistrPoint.Name.Count > 0)
              GenNames = DistrPoint.Name;
            else
              GenNames = null;
            if (GenNames != null)
            {
              Retrieved = false;
              for(i2 = 0;i2 < GenNames.Count; i2++)
              {
                GenName = GenNames[i2];
                if (GenName != null)
                {
                  // Expired CRLs are purged from the shared cache before each lookup, so an
                  // outdated copy is not returned.
                  FCRLManager.PurgeExpiredCRLs();
                  // The shared cache is tried before the registered known CRL storages. The first
                  // storage that yields a match wins.
                  CRL = FindMatchingCRL(Certificate, DistrPoint, FCRLManager.CRLCache, ValidityMoment);
                  if (CRL == null)
                  {
                    for (i3 = 0; i3 <= FKnownCRLs.Count - 1; i3++)
                    {
                      CRL = FindMatchingCRL(Certificate, DistrPoint, FKnownCRLs[i3] as TElCustomCRLStorage, ValidityMoment);
                      if (CRL != null)
                        break;
                    }
                  }
                  // A missing CRL, or one whose NextUpdate has passed in current local time,
                  // triggers a download attempt. A fresh one is added to Storage directly.
                  if ((CRL == null) || (CRL.NextUpdate < DateTime.Now))
                  {
                    switch (GenName.NameType)
                    {
                      // Only URI names give a download location. Any other name type leaves Where
                      // empty, so no retriever is asked for it.
                      case TSBGeneralName.gnUniformResourceIdentifier:
                        Where = GenName.UniformResourceIdentifier;
                        break;
                      default:
                        Where = "";
                        break;
                    }
                    if (Where != "")
                    {
                      Retriever = GetCRLRetriever(GenName.NameType);
                      // The handler may swap the retriever or clear it, which skips this name.
                      TriggerBeforeCRLRetrieverUse(Certificate, CACertificate, GenName.NameType, Where, ref Retriever);
                      if (Retriever != null)
                      {
                        CRL = Retriever.GetCRL(Certificate, CACertificate, GenName.NameType, Where);
                      }
                      else
                        CRL = null;
                      if (CRL != null)
                      {
                        TriggerCRLRetrieved(Certificate, CACertificate, GenName.NameType, Where, CRL);
                        // A downloaded CRL goes both into the shared cache for later validations
                        // and into this call's Storage.
                        FCRLManager.CRLCache.Add(CRL);
                        Storage.Add(CRL);
                        // Only the local reference is released here; the cache and Storage keep
                        // their own entries.
                        FreeAndNil(ref CRL);
                        Retrieved = true;
                        break;
                      }
                    }
                  }
                  else
                  {
                    // A cached or known CRL that is still fresh is used without a download, and no
                    // other names of this point are tried.
                    Storage.Add(CRL);
                    Retrieved = true;
                    break;
                  }
                }
              }
              // Where holds the last location tried, so the error message names it; it is empty
              // when no URI name existed.
              if (!Retrieved)
              {
                if(MandatoryCRLCheck)
                  throw new EElValidationFailedInternalError("CRL Retrieval failed from " + Where);
              }
            }
          }
        }
      }
      // The fallback runs only if no distribution point supplied a CRL, which includes
      // certificates that list no distribution points.
      if (Storage.Count == 0)
      {
        TriggerCRLNeeded(Certificate, CACertificate, ref AdditionalCRLs);
        for (i = 0; i <= AdditionalCRLs.Count - 1; i++)
        {
          Storage.Add(AdditionalCRLs[i]);
        }
      }
    }

    /// <summary>
    /// Returns true when the response is signed either by the CA itself or by a delegated responder
    /// issued by the CA. The signer must also be trusted, or pass a nested non-complete chain walk
    /// plus usage checks. Any failure, including an untrusted signer with a bad chain, returns
    /// false.
    /// </summary>
    protected internal Boolean ValidateOCSP(TElCustomCertStorage AdditionalCertificates,
      TElX509Certificate Certificate, TElX509Certificate CACertificate, TElOCSPResponse Response,
      DateTime ValidityMoment, ref int Reason)
    {
      Boolean IsSignerCertificate;
      TSBCertificateValidity Validity = TSBCertificateValidity.cvOk;
      TElX509Certificate Issuer;
      Boolean IResult, Result = false;
      // check stack for self-reference
      if (FValidationStack.IndexOf(Response) > -1)
      {
        Validity = TSBCertificateValidity.cvStorageError;
        return Result;
      }
      // self-reference check end
      FValidationStack.Add(Response);
      try
      {
        // A response signed by the CA key needs no usage checks; IResult marks the
        // delegated-responder path that does.
        IsSignerCertificate = Response.IsSignerCertificate(CACertificate);
        if (IsSignerCertificate)
        {
          Issuer = CACertificate;
          IResult = false;
        }
        else
        {
          // A delegated signer is accepted only if its issuer name equals the CA's subject name;
          // otherwise Issuer is cleared and false is returned.
          Issuer = Response.GetSignerCertificate();
          if (!SBRDN.__Global.CompareRDN((Issuer.IssuerRDN), CACertificate.SubjectRDN))
            Issuer = null;
          IResult = true;
        }
        if (Issuer != null)
        {
          // The signature is checked before any chain work, so a forged response never starts a
          // nested validation.
          if (Response.Validate(Issuer) == TSBCMSSignatureValidity.csvValid)
          {
            // A trusted signer is accepted without checking its chain or key usage.
            if (!CheckIfTrusted(Issuer))
            {
              // The nested walk stops at the first invalid link and shares Reason with the caller,
              // so its reason bits reach the certificate under check.
              InternalValidate(Issuer, AdditionalCertificates, false, false, ValidityMoment, ref Validity,
                ref Reason);
              Result = (Validity == TSBCertificateValidity.cvOk);
              if (Result)
              {
                // For a delegated responder, the key usage, if present, must allow digital
                // signature or non-repudiation. The extended key usage, if present, must include
                // OCSP signing.
                if (IResult)
                {
                  if ((Issuer.Extensions.Included & (int)TSBExtension.eeKeyUsage) == (int)TSBExtension.eeKeyUsage)
                  {
                    if ((!Issuer.Extensions.KeyUsage.DigitalSignature) && (!Issuer.Extensions.KeyUsage.NonRepudiation))
                    {
                      Validity = TSBCertificateValidity.cvInvalid;
                      Reason |= (int)TSBCertificateValidityReason.cvrKNVFailed;
                      Result = false;
                    }
                  }
                  if ((Issuer.Extensions.Included & (int)TSBExtension.eeExtendedKeyUsage) == (int)TSBExtension.eeExtendedKeyUsage)
                  {
                    if (!Issuer.Extensions.ExtendedKeyUsage.OCSPSigning)
                    {
                      Validity = TSBCertificateValidity.cvInvalid;
                      Reason |= (int)TSBCertificateValidityReason.cvrKNVFailed;
                      Result = false;
                    }
                  }
                }
              }
            }
            else
              Result = true;
          }
        }
      }
      finally
      {
        FValidationStack.Remove(Response);
      }
      return Result;
    }

    /// <summary>
    /// Returns true when a signer found by the CRL's issuer name verifies the CRL signature and is
    /// either trusted, or passes a nested chain walk and has CRLSign in any key usage it declares.
    /// A signer that cannot be found gives false.
    /// </summary>
    protected internal Boolean ValidateCRL(TElCustomCertStorage AdditionalCertificates,
      TElCertificateRevocationList CRL, DateTime ValidityMoment, ref int Reason)
    {
      Boolean Trusted = false;
      TSBCertificateValidity Validity = TSBCertificateValidity.cvOk;
      TElX509Certificate Signer;
      Boolean Result = false;
      // check stack for self-reference
      if (FValidationStack.IndexOf(CRL) > -1)
      {
        Validity = TSBCertificateValidity.cvStorageError;
        return Result;
      }
      // self-reference check end
      FValidationStack.Add(CRL);
      try
      {
        Signer = FindSignerCertificate(AdditionalCertificates, CRL.Issuer, ref Trusted);
        if (Signer != null)
        {
          // Validate returns 0 for a valid signature; any other value fails the CRL.
          if (CRL.Validate(Signer) == 0)
          {
            // Only an untrusted signer gets a nested chain walk; trusted signers skip both the
            // walk and the CRLSign check.
            if (!Trusted)
            {
              InternalValidate(Signer, AdditionalCertificates, false, false, ValidityMoment, ref Validity, ref Reason);
              Result = (Validity == TSBCertificateValidity.cvOk);
              if (Result
                && ((Signer.Extensions.Included & (int)TSBExtension.eeKeyUsage) == (int)TSBExtension.eeKeyUsage))
              {
                if (!Signer.Extensions.KeyUsage.CRLSign)
                {
                  Validity = TSBCertificateValidity.cvInvalid;
                  Reason |= (int)TSBCertificateValidityReason.cvrKNVFailed;
                  Result = false;
                }
              }
            }
            else
              Result = true;
          }
        }
      }
      finally
      {
        FValidationStack.Remove(CRL);
      }
      return Result;
    }

    /// <summary>
    /// Walks Certificate → its CA → that CA's CA, checking each link and raising
    /// OnAfterCertificateValidation. The target's result is written to Validity and Reason. A
    /// failing ancestor turns Validity into cvChainUnvalidated and ORs its reasons in. The walk
    /// ends at a self-signed or unfound CA, when the handler clears Cont, or at the first invalid
    /// link unless CompleteChainValidation is set.
    /// </summary>
    protected internal void InternalValidate(TElX509Certificate Certificate,
      TElCustomCertStorage AdditionalCertificates, Boolean CompleteChainValidation,
      Boolean ResetCertificateCache, DateTime ValidityMoment, ref TSBCertificateValidity Validity,
      ref int Reason)
    {
      TElX509Certificate Cert, CA;
      Boolean Trusted = false;
      TSBCertificateValidity CertValidity;
      Boolean Cont;
      int CertReason;
      // Emptying the cache here makes every certificate, including ones accepted earlier, go
      // through the full checks again.
      if (ResetCertificateCache)
        FCheckedCertificates.Clear();
      // A null certificate or one already on the stack yields cvStorageError, and Reason is left
      // as it was.
      if (Certificate == null)
      {
        Validity = TSBCertificateValidity.cvStorageError;
        return;
      }
      // check stack for self-reference
      if (FValidationStack.IndexOf(Certificate) > -1)
      {
        Validity = TSBCertificateValidity.cvStorageError;
        return;
      }
      // self-reference check end
      FValidationStack.Add(Certificate);
      try
      {
        Cert = Certificate;
        // Certificates bundled with the target become trusted issuer candidates for this walk and
        // for any nested walks it starts.
        if (Certificate.Chain != null)
        {
          FChainCertificates.ImportFrom(Certificate.Chain, false);
        }
        // Cont has two roles. Until the CA lookup it means "skip the signature and revocation
        // checks for this link"; after that it is reset to mean "go on to the issuer".
        while (true)
        {
          if (Cert == null)
            break;
          CertValidity = TSBCertificateValidity.cvOk;
          Cont = false;
          CertReason = 0;
          // check basic validity
          if (CertificateIsBlocked(Cert))
          {
            // A blocked certificate is always invalid. Unless ValidateInvalidCertificates is set,
            // it also skips the trust and period checks.
            CertValidity = TSBCertificateValidity.cvInvalid;
            CertReason |= (int)TSBCertificateValidityReason.cvrUntrusted;
            if (!FValidateInvalidCertificates)
              Cont = true;
          }
          if (!Cont)
            Trusted = CheckIfTrusted(Cert);
          // Untrusted certificates always get the period check, and trusted ones only with
          // CheckValidityPeriodForTrusted. A trusted certificate that passes, or any trusted
          // certificate when the period check is off, skips the signature and revocation checks.
          if (!Cont && (!Trusted || CheckValidityPeriodForTrusted))
          {
            CheckValidityPeriod(Cert, ValidityMoment, ref CertValidity, ref CertReason);
            if (Trusted && CertValidity == TSBCertificateValidity.cvOk)
              Cont = true;
          }
          else
            Cont = true;
          // An expired or not-yet-valid certificate skips the remaining checks unless
          // ValidateInvalidCertificates is set.
          if ((CertValidity == TSBCertificateValidity.cvInvalid) && (!FValidateInvalidCertificates))
            Cont = true;
          // The CA is looked up even when checks are skipped, so the walk can go on to the next
          // link. FindCA overwrites Trusted with the CA's trust, which the self-signed branch does
          // not see because it makes no lookup.
          if (Cert.SelfSigned)
            CA = null;
          else
          {
            CA = FindCA(AdditionalCertificates, Cert, ref Trusted);
            if (CA == null)
              TriggerCACertificateNeeded(Cert, ref CA);
          }
          if (!Cont)
          {
            if (Cert.SelfSigned)
            {
              // A self-signed certificate has to verify its own signature. Then it is ok if
              // trusted; otherwise it is cvSelfSigned, which is not ok and stops the walk unless
              // the handler sets Cont.
              if (!Cert.Validate())
              {
                CertReason |= (int)TSBCertificateValidityReason.cvrCVFailed;
                CertValidity = TSBCertificateValidity.cvInvalid;
              }
              else if (Trusted)
                CertValidity = TSBCertificateValidity.cvOk;
              else
                CertValidity = TSBCertificateValidity.cvSelfSigned;
            }
            else if (CA == null)
            {
              CertValidity = TSBCertificateValidity.cvInvalid;
              CertReason |= (int)TSBCertificateValidityReason.cvrCANotFound;
            }
            else
            {
              // The CA-not-found bit is cleared because a CA was found for this link.
              CertReason = CertReason & ~((int)TSBCertificateValidityReason.cvrCANotFound);
              // The CA key usage is checked only for version 3 or later CAs that declare key
              // usage. A CA without keyCertSign is rejected before any signature check.
              if (!IgnoreCAKeyUsage && CA.Version >= 3 && ((CA.Extensions.Included & (int)TSBExtension.eeKeyUsage) == (int)TSBExtension.eeKeyUsage) &&
                !CA.Extensions.KeyUsage.KeyCertSign)
              {
                CertValidity = TSBCertificateValidity.cvInvalid;
                CertReason |= (int)TSBCertificateValidityReason.cvrCAKeyUsageInvalid;
              }
              else if (!Cert.ValidateWithCA(CA))
              {
                CertReason |= (int)TSBCertificateValidityReason.cvrCVFailed;
                CertValidity = TSBCertificateValidity.cvInvalid;
              }
              // Revocation checks run on a link that is still valid, or on an invalid one only
              // when ValidateInvalidCertificates is set. Both CRL and OCSP can run on the same
              // link.
              if (CheckCRL && (CertValidity == TSBCertificateValidity.cvInvalid ?
                FValidateInvalidCertificates : true))
              {
                PerformCRLCheck(AdditionalCertificates, Cert, CA, ValidityMoment, ref CertValidity, ref CertReason);
              }
              if (CheckOCSP && ((CertValidity == TSBCertificateValidity.cvInvalid ?
                FValidateInvalidCertificates : true)))
              {
                PerformOCSPCheck(AdditionalCertificates, Cert, CA, ValidityMoment, ref CertValidity, ref CertReason);
              }
            }
          }
          // calling AfterValidation
          Cont = (CertValidity == TSBCertificateValidity.cvOk);
          // Cont defaults to true only for an ok link. The handler may change the validity, the
          // reason or Cont, and what it returns is what gets recorded.
          TriggerAfterValidation(Cert, CA, ref CertValidity, ref CertReason, ref Cont);
          // processing returned results
          if (Cert == Certificate)
          {
            // The target's own result replaces the outputs, including the cvOk and 0 that the
            // public Validate preset.
            Validity = CertValidity;
            Reason = CertReason;
          }
          else
          {
            // Ancestor failures do not copy their own validity over; they mark the whole chain
            // unvalidated and OR in their reasons.
            if (CertValidity != TSBCertificateValidity.cvOk)
              Validity = TSBCertificateValidity.cvChainUnvalidated;
            if (CertReason != 0)
              Reason = Reason | CertReason;
          }
          // The walk stops at the first link the handler did not approve.
          if (!Cont)
            break;
          // Checked before the cache update, so an invalid link that breaks here is neither cached
          // nor removed from the cache.
          if ((CertValidity == TSBCertificateValidity.cvInvalid) && (!CompleteChainValidation))
            break;
          // The overall Validity is tested, not this link's result. Once any link has failed, this
          // link and every later one are removed from the trusted cache instead of added.
          if (Validity == TSBCertificateValidity.cvOk)
            FCheckedCertificates.Add(Cert, true);
          else
            RemoveCertificateFromChecked(Cert);
          // When CA is null, the next pass breaks out of the loop.
          Cert = CA;
        }
      }
      finally
      {
        // The target leaves the stack even if a check throws, so a later validation of it is not
        // mistaken for a cycle.
        FValidationStack.Remove(Certificate);
      }
    }

    /// <summary>
    /// The defaults enable CRL and OCSP checks and make both mandatory. They also check validity
    /// periods even for trusted certificates, enforce CA key usage, stop checks on invalid
    /// certificates and use system storages.
    /// </summary>
    public TElX509CertificateValidator():
      base()
    {
      FTrustedCertificates = new ArrayList();
      FBlockedCertificates = new ArrayList();
      FKnownCertificates = new ArrayList();
      FKnownCRLs = new ArrayList();
      FKnownOCSPResponses = new ArrayList();
      FCheckedCertificates = new TElMemoryCertStorage();
      FChainCertificates = new TElMemoryCertStorage();
      FCRLRetrievers = new ArrayList();
      FOCSPClients = new ArrayList();
      FCheckCRL = true;
      FCheckOCSP = true;
      FMandatoryCRLCheck = true;
      FMandatoryOCSPCheck = true;
      FCheckValidityPeriodForTrusted = true;
      FIgnoreCAKeyUsage = false;
      FValidateInvalidCertificates = false;
      this.UseSystemStorages = true;
      FDisposed = false;
      // The CRL and OCSP client managers are obtained through their AddRef functions; the
      // retriever and client lookups fall back to them.
      FCRLManager = SBCRLStorage.__Global.CRLManagerAddRef();
      FOCSPClientManager = SBOCSPClient.__Global.OCSPClientManagerAddRef();
      FValidationStack = new ArrayList();
    }

    /// <summary>
    /// Creates each system storage only if it does not exist yet, so repeated calls are cheap.
    /// Every public Validate call made with UseSystemStorages set invokes it.
    /// </summary>
    public void InitializeWinStorages()
    {
      if (FWinStorageTrust == null)
      {
        FWinStorageTrust = new TElWinCertStorage();
        // The store names are added between BeginUpdate and EndUpdate, and the certificates are
        // then preloaded so later lookups search them in memory.
        FWinStorageTrust.SystemStores.BeginUpdate();
        FWinStorageTrust.SystemStores.Add("Root");
        FWinStorageTrust.SystemStores.Add("Trust");
        FWinStorageTrust.SystemStores.Add("TrustedPublisher");
        FWinStorageTrust.SystemStores.Add("AuthRoot");
        FWinStorageTrust.SystemStores.Add("TrustedPeople");
        FWinStorageTrust.SystemStores.EndUpdate();
        FWinStorageTrust.PreloadCertificates();
      }
      if (FWinStorageCA == null)
      {
        FWinStorageCA = new TElWinCertStorage();
        FWinStorageCA.SystemStores.BeginUpdate();
        FWinStorageCA.SystemStores.Add("CA");
        FWinStorageCA.SystemStores.Add("UserDS");
        FWinStorageCA.SystemStores.Add("ADDRESSBOOK");
        FWinStorageCA.SystemStores.EndUpdate();
        FWinStorageCA.PreloadCertificates();
      }
      if (FWinStorageBlocked == null)
      {
        FWinStorageBlocked = new TElWinCertStorage();
        FWinStorageBlocked.SystemStores.BeginUpdate();
        FWinStorageBlocked.SystemStores.Add("Disallowed");
        FWinStorageBlocked.SystemStores.EndUpdate();
        FWinStorageBlocked.PreloadCertificates();
      }
    }

    /// <summary>
    /// Resets Validity to cvOk and Reason to 0 before the walk, so any value set earlier by the
    /// caller, or by the SSL, S/MIME or timestamping checks, is discarded.
    /// </summary>
    public void Validate(TElX509Certificate Certificate,
      TElCustomCertStorage AdditionalCertificates, Boolean CompleteChainValidation,
      Boolean ResetCertificateCache, DateTime ValidityMoment, ref TSBCertificateValidity Validity,
      ref int Reason)
    {
      if (UseSystemStorages)
        InitializeWinStorages();
      Validity = TSBCertificateValidity.cvOk;
      Reason = 0;
      // Chain certificates belong to a single call; the cache of accepted certificates is kept
      // unless ResetCertificateCache is set.
      FChainCertificates.Clear();
      InternalValidate(Certificate, AdditionalCertificates, CompleteChainValidation,
        ResetCertificateCache, ValidityMoment, ref Validity, ref Reason);
    }

    /// <summary>
    /// Uses no extra certificates, stops at the first invalid link, keeps the cache, and validates
    /// at the current local time.
    /// </summary>
    public void Validate(TElX509Certificate Certificate, ref TSBCertificateValidity Validity,
      ref int Reason)
    {
      Validate(Certificate, null, false, false, DateTime.Now, ref Validity, ref Reason);
    }

    /// <summary>
    /// A certificate that is not already trusted is checked first. The address must match one of
    /// its RFC 822 alternative names, and its key usage and extended key usage must allow signing
    /// and e-mail protection. A failure raises OnAfterCertificateValidation, and it ends the call
    /// unless the handler sets DoContinue; the chain is then validated by Validate.
    /// </summary>
    public void ValidateForSMIME(TElX509Certificate Certificate, String EMailAddress,
      TElCustomCertStorage AdditionalCertificates, Boolean CompleteChainValidation,
      Boolean ResetCertificateCache, DateTime ValidityMoment, ref TSBCertificateValidity Validity,
      ref int Reason)
    {
      String EMail, T;
      int i;
      TElAlternativeNameExtension Ext;
      Boolean EMailEqual;

      if (this.UseSystemStorages)
        InitializeWinStorages();

      // EMailAddress must not be null, since Trim is called on it. Both sides are trimmed and
      // lowercased, so the comparison ignores case and surrounding spaces.
      EMailAddress = EMailAddress.Trim().ToLower();
      // A trusted certificate skips the identity and usage checks entirely.
      if (!CheckIfTrusted(Certificate))
      {
        EMail = EMailAddress;
        EMailEqual = true;
        // An empty address, or a certificate without the alternative name extension, counts as a
        // match. Only a present RFC 822 name that differs makes it a mismatch.
        if ((EMail != "") && ((Certificate.Extensions.Included & (int)TSBExtension.eeSubjectAlternativeName) == (int)TSBExtension.eeSubjectAlternativeName))
        {
          Ext = Certificate.Extensions.SubjectAlternativeName;
          if (Ext.Content.Count > 0)
          {
            i = 0;
            do
            {
              // FindNameByType searches from index i and returns -1 when no further name of that
              // type exists; i++ moves past a checked name.
              i = Ext.Content.FindNameByType(TSBGeneralName.gnRFC822Name, i);
              if (i != -1)
              {
                // EMailEqual becomes false as soon as one e-mail name exists, and only an equal
                // name sets it back to true.
                EMailEqual = false;
                T = Ext.Content[i].RFC822Name;
                T = T.Trim().ToLower();
                if (T == EMail)
                {
                  EMailEqual = true;
                  break;
                }
                i++;
              }
            }
            while (i != -1);
          }
        }
        if (EMailEqual)
        {
          Boolean DoContinue = false;
          if ((Certificate.Extensions.Included & (int)TSBExtension.eeKeyUsage) == (int)TSBExtension.eeKeyUsage)
          {
            if ((!Certificate.Extensions.KeyUsage.DigitalSignature) && (!Certificate.Extensions.KeyUsage.NonRepudiation))
            {
              Validity = TSBCertificateValidity.cvInvalid;
              Reason |= (int)TSBCertificateValidityReason.cvrKNVFailed;
              DoContinue = false;
              // Validity and Reason are set before the handler runs, so the handler sees the
              // failure and can override it.
              TriggerAfterValidation(Certificate, null, ref Validity, ref Reason, ref DoContinue);
              if(!DoContinue)
                return;
              // A handler that accepts a key usage failure leaves DoContinue true, which also
              // skips the extended key usage check below.
              DoContinue = true;
            }
          }
          if (!DoContinue)
          {
            if ((Certificate.Extensions.Included & (int)TSBExtension.eeExtendedKeyUsage) == (int)TSBExtension.eeExtendedKeyUsage)
            {
              if (!Certificate.Extensions.ExtendedKeyUsage.EmailProtection)
              {
                Validity = TSBCertificateValidity.cvInvalid;
                Reason |= (int)TSBCertificateValidityReason.cvrKNVFailed;
                DoContinue = false;
                TriggerAfterValidation(Certificate, null, ref Validity, ref Reason, ref DoContinue);
                if(!DoContinue)
                  return;
              }
            }
          }
        }
        if (!EMailEqual)
        {
          Boolean DoContinue = false;
          Validity = TSBCertificateValidity.cvInvalid;
          Reason |= (int)TSBCertificateValidityReason.cvrIdentityMismatch;
          DoContinue = false;
          TriggerAfterValidation(Certificate, null, ref Validity, ref Reason, ref DoContinue);
          if (!DoContinue)
            return;
        }
      }
      // The later Validate call resets Validity and Reason. So when a handler lets a failed check
      // continue, the final result comes from chain validation alone.
      Validate(Certificate, AdditionalCertificates, CompleteChainValidation, ResetCertificateCache,
        ValidityMoment, ref Validity, ref Reason);
    }

    /// <summary>
    /// A certificate that is not already trusted must name the host through a DNS or IP alternative
    /// name, or through its common name, and its key usages must suit HostRole. A failure raises
    /// OnAfterCertificateValidation and ends the call unless the handler lets it continue; the
    /// chain is then validated by Validate.
    /// </summary>
    public void ValidateForSSL(TElX509Certificate Certificate,
      String DomainName, String IPAddress, TSBHostRole HostRole, 
      TElCustomCertStorage AdditionalCertificates, Boolean CompleteChainValidation,
      Boolean ResetCertificateCache, DateTime ValidityMoment, ref TSBCertificateValidity Validity,
      ref int Reason)
    {
      String Current;
      int i;
      TElAlternativeNameExtension Ext;
      Boolean Found;

      if (this.UseSystemStorages)
        InitializeWinStorages();

      // Neither argument may be null, since Trim is called on them. An empty string skips that
      // kind of match.
      DomainName = DomainName.Trim().ToLower();
      IPAddress = IPAddress.Trim().ToLower();

      if (!CheckIfTrusted(Certificate))
      {
        Found = false;
        if ((Certificate.Extensions.Included & (int)TSBExtension.eeSubjectAlternativeName) == (int)TSBExtension.eeSubjectAlternativeName)
        {
          Ext = Certificate.Extensions.SubjectAlternativeName;
          if (Ext.Content.Count > 0)
          {
            if (DomainName != "")
            {
              i = 0;
              do
              {
                // DNS names are compared with DomainNameMatches after lowercasing. IP addresses
                // are tried only if no DNS name matched.
                i = Ext.Content.FindNameByType(TSBGeneralName.gnDNSName, i);
                if (i != -1)
                {
                  Current = Ext.Content[i].DNSName;
                  if (SBUtils.__Global.DomainNameMatches(DomainName, Current.Trim().ToLower()))
                  {
                    Found = true;
                    break;
                  }
                  i++;
                }
              }
              while (i != -1);
            }
            if ((IPAddress != "") && (!Found))
            {
              i = 0;
              do
              {
                i = Ext.Content.FindNameByType(TSBGeneralName.gnIPAddress, i);
                if (i != -1)
                {
                  Current = Ext.Content[i].IpAddress;
                  // IP addresses are compared as exact strings, so two spellings of the same
                  // address do not match.
                  if (IPAddress == Current)
                  {
                    Found = true;
                    break;
                  }
                  i++;
                }
              }
              while (i != -1);
            }
          }
        }
        if (!Found)
        {
          // The common name is a fallback used only when no alternative name matched, including
          // when the extension is absent. It is compared against both the domain name and the IP
          // address.
          Current = Certificate.SubjectName.CommonName;
          if ((DomainName != "") && (SBUtils.__Global.DomainNameMatches(DomainName, Current.Trim().ToLower()))
            || ((IPAddress != "") && (IPAddress == Current)))
          {
            Found = true;
          }
        }
        if (Found)
        {
          Boolean DoContinue = false;
          // validate Key Usage constraints
          if ((Certificate.Extensions.Included & (int)TSBExtension.eeKeyUsage) == (int)TSBExtension.eeKeyUsage)
          {
            // If key usage is declared, digital signature is always needed. Server and both roles
            // also need key encipherment or key agreement. For example, a server certificate with
            // only digital signature fails, while the same certificate passes in the client role.
            if ((!Certificate.Extensions.KeyUsage.DigitalSignature) || (((HostRole == TSBHostRole.hrServer) || (HostRole == TSBHostRole.hrBoth))
              && ((!Certificate.Extensions.KeyUsage.KeyEncipherment) && (!Certificate.Extensions.KeyUsage.KeyAgreement))))
            {
              Validity = TSBCertificateValidity.cvInvalid;
              Reason |= (int)TSBCertificateValidityReason.cvrKNVFailed;
              DoContinue = false;
              TriggerAfterValidation(Certificate, null, ref Validity, ref Reason, ref DoContinue);
              if (!DoContinue)
                return;
              DoContinue = true;
            }
          }
          if (!DoContinue && (Certificate.Extensions.Included & (int)TSBExtension.eeExtendedKeyUsage) == (int)TSBExtension.eeExtendedKeyUsage)
          {
            // Because && binds tighter than ||, the server or both role needs server
            // authentication and the client or both role needs client authentication. So the both
            // role needs both usages.
            if (((HostRole == TSBHostRole.hrServer) || (HostRole == TSBHostRole.hrBoth))
              && !Certificate.Extensions.ExtendedKeyUsage.ServerAuthentication
              || ((HostRole == TSBHostRole.hrClient) || (HostRole == TSBHostRole.hrBoth))
              && !Certificate.Extensions.ExtendedKeyUsage.ClientAuthentication)
            {
              Validity = TSBCertificateValidity.cvInvalid;
              Reason |= (int)TSBCertificateValidityReason.cvrKNVFailed;
              DoContinue = false;
              TriggerAfterValidation(Certificate, null, ref Validity, ref Reason, ref DoContinue);
              if (!DoContinue)
                return;
            }
          }
        }
        // Found doubles as the handler's continue flag. The handler must set it to true for the
        // call to go on to chain validation.
        if (!Found)
        {
          Validity = TSBCertificateValidity.cvInvalid;
          Reason |= (int)TSBCertificateValidityReason.cvrIdentityMismatch;
          Found = false;
          TriggerAfterValidation(Certificate, null, ref Validity, ref Reason, ref Found);
          if (!Found)
            return;
        }
      }
      Validate(Certificate, AdditionalCertificates, CompleteChainValidation, ResetCertificateCache,
        ValidityMoment, ref Validity, ref Reason);
    }

    /// <summary>
    /// Requires key usage allowing digital signature or non-repudiation, and extended key usage
    /// listing time stamping as its only purpose. Unlike the SSL and S/MIME checks, a trusted
    /// certificate gets no exemption. A failure ends the call unless the handler sets its continue
    /// flag.
    /// </summary>
    public void ValidateForTimestamping(TElX509Certificate Certificate,
      TElCustomCertStorage AdditionalCertificates, Boolean CompleteChainValidation,
      Boolean ResetCertificateCache, DateTime ValidityMoment, ref TSBCertificateValidity Validity,
      ref int Reason)
    {
      Boolean Found;
      // Both extensions must be present. A certificate without key usage or extended key usage
      // fails, even though the other checks in this class treat a missing extension as allowing
      // the usage.
      Found = ((Certificate.Extensions.Included & (int)TSBExtension.eeKeyUsage) == (int)TSBExtension.eeKeyUsage)
        && (Certificate.Extensions.KeyUsage.DigitalSignature || Certificate.Extensions.KeyUsage.NonRepudiation)
        && ((Certificate.Extensions.Included & (int)TSBExtension.eeExtendedKeyUsage) == (int)TSBExtension.eeExtendedKeyUsage)
        && (Certificate.Extensions.ExtendedKeyUsage.TotalUsageCount == 1)
        && (Certificate.Extensions.ExtendedKeyUsage.TimeStamping);
      if (!Found)
      {
        Boolean Trusted = false;
        Validity = TSBCertificateValidity.cvInvalid;
        Reason |= (int)TSBCertificateValidityReason.cvrKNVFailed;
        TriggerAfterValidation(Certificate, null, ref Validity, ref Reason, ref Trusted);
        if (!Trusted)
          return;
      }
      Validate(Certificate, AdditionalCertificates, CompleteChainValidation, ResetCertificateCache,
        ValidityMoment, ref Validity, ref Reason);
    }

    /// <summary>
    /// Null and already registered storages are ignored; ArrayList.IndexOf compares with Equals.
    /// The same rules hold for the blocked, known and CRL variants.
    /// </summary>
    public void AddTrustedCertificates(TElCustomCertStorage Storage)
    {
      if ((Storage != null) && (FTrustedCertificates.IndexOf(Storage) == -1))
      {
        FTrustedCertificates.Add(Storage);
      }
    }

    public void ClearTrustedCertificates()
    {
      FTrustedCertificates.Clear();
    }

    public void AddBlockedCertificates(TElCustomCertStorage Storage)
    {
      if ((Storage != null) && (FBlockedCertificates.IndexOf(Storage) == -1))
      {
        FBlockedCertificates.Add(Storage);
      }
    }

    public void ClearBlockedCertificates()
    {
      FBlockedCertificates.Clear();
    }

    public void AddKnownCertificates(TElCustomCertStorage Storage)
    {
      if ((Storage != null) && (FKnownCertificates.IndexOf(Storage) == -1))
      {
        FKnownCertificates.Add(Storage);
      }
    }

    public void ClearKnownCertificates()
    {
      FKnownCertificates.Clear();
    }

    public void AddKnownCRLs(TElCustomCRLStorage Storage)
    {
      if ((Storage != null) && (FKnownCRLs.IndexOf(Storage) == -1))
      {
        FKnownCRLs.Add(Storage);
      }
    }

    public void ClearKnownCRLs()
    {
      FKnownCRLs.Clear();
    }

    /// <summary>
    /// Stores a new response filled by Assign rather than the caller's instance, and adds no
    /// duplicate check. FindMatchingOCSP uses the first entry that fits, in the order added.
    /// </summary>
    public void AddKnownOCSPResponses(TElOCSPResponse Response)
    {
      TElOCSPResponse New = new TElOCSPResponse();
      New.Assign(Response);
      FKnownOCSPResponses.Add(New);
    }

    public void ClearKnownOCSPResponses()
    {
      FKnownOCSPResponses.Clear();
    }

    /// <summary>
    /// Read only during checks, so changing it affects the next validation without reloading any
    /// store.
    /// </summary>
    public Boolean IgnoreSystemTrust
    {
      get
      {
        return FIgnoreSystemTrust;
      }

      set
      {
        FIgnoreSystemTrust = value;
      }
    }

    /// <summary>
    /// The stores are created lazily by the public Validate methods, so clearing this flag after
    /// they load only stops them from being consulted.
    /// </summary>
    public Boolean UseSystemStorages
    {
      get
      {
        return FUseSystemStorages;
      }

      set
      {
        FUseSystemStorages = value;
      }
    }

    public Boolean CheckCRL
    {
      get
      {
        return FCheckCRL;
      }

      set
      {
        FCheckCRL = value;
      }
    }

    public Boolean CheckOCSP
    {
      get
      {
        return FCheckOCSP;
      }

      set
      {
        FCheckOCSP = value;
      }
    }

    public Boolean CheckValidityPeriodForTrusted
    {
      get
      {
        return FCheckValidityPeriodForTrusted;
      }

      set
      {
        FCheckValidityPeriodForTrusted = value;
      }
    }

    public Boolean IgnoreCAKeyUsage
    {
      get
      {
        return FIgnoreCAKeyUsage;
      }

      set
      {
        FIgnoreCAKeyUsage = value;
      }
    }

    /// <summary>
    /// Affects both the exception in RetrieveCRLs and the handling of an unverifiable CRL in
    /// PerformCRLCheck.
    /// </summary>
    public Boolean MandatoryCRLCheck
    {
      get
      {
        return FMandatoryCRLCheck;
      }

      set
      {
        FMandatoryCRLCheck = value;
      }
    }

    /// <summary>
    /// Applies only when the certificate lists an OCSP URL and no usable response came back;
    /// certificates without one are never failed by this flag.
    /// </summary>
    public Boolean MandatoryOCSPCheck
    {
      get
      {
        return FMandatoryOCSPCheck;
      }

      set
      {
        FMandatoryOCSPCheck = value;
      }
    }

    /// <summary>
    /// Besides continuing checks on invalid certificates, this lets an expired or blocked link
    /// still reach the CA lookup and revocation checks.
    /// </summary>
    public Boolean ValidateInvalidCertificates
    {
      get
      {
        return FValidateInvalidCertificates;
      }

      set
      {
        FValidateInvalidCertificates = value;
      }
    }

    /// <summary>
    /// Raised by RetrieveCRLs only when no distribution point supplied a CRL. Every CRL the handler
    /// leaves in its storage is added for checking.
    /// </summary>
    public event TSBCRLNeededEvent OnCRLNeeded
    {
      add
      {
        FOnCRLNeeded = (TSBCRLNeededEvent) Delegate.Combine(FOnCRLNeeded, value);
      }
      remove
      {
        FOnCRLNeeded = (TSBCRLNeededEvent) Delegate.Remove(FOnCRLNeeded, value);
      }
    }

    public event TSBCRLRetrievedEvent OnCRLRetrieved
    {
      add
      {
        FOnCRLRetrieved = (TSBCRLRetrievedEvent) Delegate.Combine(FOnCRLRetrieved, value);
      }
      remove
      {
        FOnCRLRetrieved = (TSBCRLRetrievedEvent) Delegate.Remove(FOnCRLRetrieved, value);
      }
    }

    public event TSBBeforeCRLRetrieverUseEvent OnBeforeCRLRetrieverUse
    {
      add
      {
        FOnBeforeCRLRetrieverUse = (TSBBeforeCRLRetrieverUseEvent) Delegate.Combine(FOnBeforeCRLRetrieverUse, value);
      }
      remove
      {
        FOnBeforeCRLRetrieverUse = (TSBBeforeCRLRetrieverUseEvent) Delegate.Remove(FOnBeforeCRLRetrieverUse, value);
      }
    }

    public event TSBBeforeOCSPClientUseEvent OnBeforeOCSPClientUse
    {
      add
      {
        FOnBeforeOCSPClientUse = (TSBBeforeOCSPClientUseEvent) Delegate.Combine(FOnBeforeOCSPClientUse, value);
      }
      remove
      {
        FOnBeforeOCSPClientUse = (TSBBeforeOCSPClientUseEvent) Delegate.Remove(FOnBeforeOCSPClientUse, value);
      }
    }

    /// <summary>
    /// Raised for each link of the walk and for failed identity or usage checks. The handler's
    /// continue flag decides whether validation goes on.
    /// </summary>
    public event TSBAfterCertificateValidationEvent OnAfterCertificateValidation
    {
      add
      {
        FOnAfterCertificateValidation = (TSBAfterCertificateValidationEvent) Delegate.Combine(FOnAfterCertificateValidation, value);
      }
      remove
      {
        FOnAfterCertificateValidation = (TSBAfterCertificateValidationEvent) Delegate.Remove(FOnAfterCertificateValidation, value);
      }
    }

    /// <summary>
    /// Raised when no storage knows the issuer of a non-self-signed certificate; the certificate it
    /// supplies becomes that link's CA.
    /// </summary>
    public event TSBCACertificateNeededEvent OnCACertificateNeeded
    {
      add
      {
        FOnCACertificateNeeded = (TSBCACertificateNeededEvent) Delegate.Combine(FOnCACertificateNeeded, value);
      }
      remove
      {
        FOnCACertificateNeeded = (TSBCACertificateNeededEvent) Delegate.Remove(FOnCACertificateNeeded, value);
      }
    }

    public event TSBAfterCRLUseEvent OnAfterCRLUse
    {
      add
      {
        FOnAfterCRLUse = (TSBAfterCRLUseEvent) Delegate.Combine(FOnAfterCRLUse, value);
      }
      remove
      {
        FOnAfterCRLUse = (TSBAfterCRLUseEvent) Delegate.Remove(FOnAfterCRLUse, value);
      }
    }

    public event TSBAfterOCSPResponseUseEvent OnAfterOCSPResponseUse
    {
      add
      {
        FOnAfterOCSPResponseUse = (TSBAfterOCSPResponseUseEvent) Delegate.Combine(FOnAfterOCSPResponseUse, value);
      }
      remove
      {
        FOnAfterOCSPResponseUse = (TSBAfterOCSPResponseUseEvent) Delegate.Remove(FOnAfterOCSPResponseUse, value);
      }
    }
    
  }
}
