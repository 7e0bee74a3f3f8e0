/*
 * Keeps an ordered list of cryptographic providers and one designated default, all guarded by a
 * single reader/writer lock, and decides which provider should handle a given algorithm or
 * operation. Registering a provider links it back to this manager, and the first one registered
 * becomes the default unless that is changed. Provider lookups return the default when it supports
 * the request, and otherwise scan the list in registration order for the first enabled match.
 * Subclasses fill the list by overriding Init, which the constructor calls after the list and lock
 * exist, and clean up in Deinit, which Dispose calls before freeing both.
 */
using System;
using System.Collections;
using SBSharedResource;
using SBUtils;

namespace SBCryptoProv
{
	#region TElCustomCryptoProviderManager
	public class TElCustomCryptoProviderManager : TSBComponentBase
	{
		/// <summary>
		/// Registration order matters: every scan below takes the first enabled match, so an
		/// earlier provider wins over a later one that supports the same thing.
		/// </summary>
		protected ArrayList FProviders;
		/// <summary>
		/// Reads take it with WaitToRead and changes take it with WaitToWrite, each paired with
		/// Done in a finally block so that an exception inside does not leave it held.
		/// </summary>
		protected TElSharedResource FLock;
		/// <summary>
		/// Null until the first RegisterCryptoProvider call fills it.
		/// </summary>
		protected TElCustomCryptoProvider FDefaultProvider;
		
		protected TElCustomCryptoProvider GetDefaultCryptoProvider()
		{
			FLock.WaitToRead();
			try
			{
				return FDefaultProvider;
			}
			finally
			{
				FLock.Done();
			}
		}
		
		protected TElCustomCryptoProvider GetCryptoProvider(int Index)
		{
			FLock.WaitToRead();
			try
			{
				// An index out of range throws from ArrayList; the as-cast yields null for an
				// entry that is not a provider.
				return FProviders[Index] as TElCustomCryptoProvider;
			}
			finally
			{
				FLock.Done();
			}
		}
		
		protected int GetCount()
		{
			FLock.WaitToRead();
			try
			{
				return FProviders.Count;
			}
			finally
			{
				FLock.Done();
			}
		}
		
		/// <summary>
		/// Deinit runs first so a subclass can still use the list and the lock; only then are both
		/// freed, and base disposal runs even if that throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			try
			{
				if (Disposing)
				{
					Deinit();
					object tmp = FProviders;
					SBUtils.__Global.FreeAndNil(ref tmp);
					FProviders = tmp as ArrayList;
					tmp = FLock;
					SBUtils.__Global.FreeAndNil(ref tmp);
					FLock = tmp as TElSharedResource;
				}
			}
			finally
			{
				base.Dispose(Disposing);
			}
		}

		public TElCustomCryptoProviderManager()
		{
			FProviders = new ArrayList();
			FLock = new TElSharedResource();
			FDefaultProvider = null;
			// Init is virtual and is called last, so a subclass override runs before the subclass
			// constructor body but after FProviders and FLock exist; calling it any earlier would
			// hand the override null fields.
			Init();
		}
		
		public virtual void Init()
		{
		}
		
		public virtual void Deinit()
		{
		}
		
		/// <summary>
		/// Appends without checking for duplicates, so one provider can appear twice. Returns the
		/// new index: registering A on an empty manager returns 0 and makes A the default, then
		/// registering B returns 1 and the default stays A.
		/// </summary>
		public int RegisterCryptoProvider(TElCustomCryptoProvider Prov)
		{
			FLock.WaitToWrite();
			try
			{
				Prov.CryptoProviderManager = this;
				int result = FProviders.Add(Prov);
				
				if (FDefaultProvider == null)
					FDefaultProvider = Prov;
				
				return result;
			}
			finally
			{
				FLock.Done();
			}
		}
		
		public void UnregisterCryptoProvider(TElCustomCryptoProvider Prov)
		{
			FLock.WaitToWrite();
			try
			{
				// The default cannot be removed here; move the default elsewhere with
				// SetDefaultCryptoProvider first.
				if (Prov == DefaultCryptoProvider)
					throw new EElCryptoProviderManagerError("Cannot unregister the default cryptographic provider");
				
				int i = FProviders.IndexOf(Prov);
				// A provider that is not in the list is ignored and no error is raised.
				if (i >= 0)
				{
					Prov.FCryptoProviderManager = null;
					FProviders.RemoveAt(i);
				}
			}
			finally
			{
				FLock.Done();
			}
		}
		
		/// <summary>
		/// Removes by position without comparing the entry to the default, unlike the overload
		/// above; an index out of range throws from ArrayList.
		/// </summary>
		public void UnregisterCryptoProvider(int Index)
		{
			FLock.WaitToWrite();
			try
			{
				(FProviders[Index] as TElCustomCryptoProvider).FCryptoProviderManager = null;
				FProviders.RemoveAt(Index);
			}
			finally
			{
				FLock.Done();
			}
		}
		
		/// <summary>
		/// A provider not yet in the list is registered first, so after this call the default is a
		/// member of the list.
		/// </summary>
		public void SetDefaultCryptoProvider(TElCustomCryptoProvider Prov)
		{
			FLock.WaitToWrite();
			try
			{
				int i = FProviders.IndexOf(Prov);
				if (i < 0)
					RegisterCryptoProvider(Prov);
				
				FDefaultProvider = Prov;
			}
			finally
			{
				FLock.Done();
			}
		}
		
		public void SetDefaultCryptoProvider(int Index)
		{
			FLock.WaitToWrite();
			try
			{
				// An index out of range throws from ArrayList, and the default stays unchanged.
				FDefaultProvider = (FProviders[Index] as TElCustomCryptoProvider);
			}
			finally
			{
				FLock.Done();
			}
		}
		
		/// <summary>
		/// Keeps the current default if it is already of the given class; otherwise takes the first
		/// listed provider of that class; otherwise builds one and registers it.
		/// </summary>
		public void SetDefaultCryptoProviderType(TElCustomCryptoProvider.MetaClass Value)
		{
		    TElCustomCryptoProvider Prov;
		
		    FLock.WaitToWrite();
		    try
		    {
		        // The finally block below still releases the lock on this early return.
		        if ((FDefaultProvider != null) && (FDefaultProvider.GetMetaClass() == Value))
		            return;
		
		        bool Found = false;
				// Enabled is not checked here, so a disabled provider of the requested class can
				// become the default.
				for (int i = 0; i <= FProviders.Count - 1; i++)
					if ((FProviders[i] as TElCustomCryptoProvider).GetMetaClass() == Value)
					{
					    FDefaultProvider = FProviders[i] as TElCustomCryptoProvider;
		                Found = true;
		                break;
					}
					
				if (!Found)
				{
		            // A temporary instance is created only to call GetDefaultInstance and is freed
		            // at once; the instance that call returns is the one registered, so it has to
		            // outlive the temporary.
		            var Prov1 = (TElCustomCryptoProvider)(Value.@new());
		            try
		            {
						Prov = Prov1.GetDefaultInstance();
					}
					finally
					{
						object tmp = Prov1;
						SBUtils.__Global.FreeAndNil(ref tmp);
						Prov1 = tmp as TElCustomCryptoProvider;
					}
		            
		            int i = RegisterCryptoProvider(Prov);
		            // The index returned by RegisterCryptoProvider points at Prov itself.
		            FDefaultProvider = FProviders[i] as TElCustomCryptoProvider;
		        }
		    }
		    finally
		    {
		        FLock.Done();
		    }
		}		
		
		/// <summary>
		/// The default gets the first chance whether or not it is Enabled; only if it declines is
		/// the list scanned for the first enabled provider that accepts. Throws when nothing fits,
		/// so callers never get null.
		/// </summary>
		public TElCustomCryptoProvider GetSuitableProvider(int Operation, int Algorithm, int Mode,
		    TElCustomCryptoKey Key, TElCPParameters Params)
		{
		    TElCustomCryptoProvider Prov = null;
		    
		    FLock.WaitToRead();
		    try
		    {
				if (FDefaultProvider.IsOperationSupported(Operation, Algorithm, Mode, Key, Params))
			        Prov = FDefaultProvider;
		        else
		        {
					for (int i = 0; i <= FProviders.Count - 1; i++)
						if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsOperationSupported(Operation, Algorithm, Mode, Key, Params))
						{
					    	Prov = FProviders[i] as TElCustomCryptoProvider;
							break;
						}
				}
		    }
		    finally
		    {
		        FLock.Done();
		    }
		    
		    // This runs after the lock has been released, so the exception is raised without
		    // holding it.
		    if (Prov == null)
                throw new EElCryptoProviderManagerError(string.Format("Unsupported cryptographic operation. Operation: {0}, Algorithm: {1}, Mode: {2}.", Operation, Algorithm, Mode));
                
		    return Prov;
		}

		public TElCustomCryptoProvider GetSuitableProvider(int Operation, byte[] AlgOID, byte[] AlgParams, int Mode,
		    TElCustomCryptoKey Key, TElCPParameters Params)
		{
		    TElCustomCryptoProvider Prov = null;

		    FLock.WaitToRead();
		    try
		    {
				if (FDefaultProvider.IsOperationSupported(Operation, AlgOID, AlgParams, Mode, Key, Params))
			        Prov = FDefaultProvider;
		        else
		        {
					for (int i = 0; i <= FProviders.Count - 1; i++)
						if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsOperationSupported(Operation, AlgOID, AlgParams, Mode, Key, Params))
						{
					    	Prov = FProviders[i] as TElCustomCryptoProvider;
							break;
						}
				}
		    }
		    finally
		    {
		        FLock.Done();
		    }
		    
		    if (Prov == null)
                throw new EElCryptoProviderManagerError(string.Format("Unsupported cryptographic operation. Operation: {0}, Algorithm: {1}, Params: {2}, Mode: {3}.", Operation, SBUtils.__Global.OIDToStr(AlgOID), SBUtils.__Global.BinaryToString(AlgParams), Mode));
                
		    return Prov;
		}

		/// <summary>
		/// Checks only algorithm and mode support; with no operation involved, the error message
		/// reports Operation as 0.
		/// </summary>
		public TElCustomCryptoProvider GetSuitableProvider(int Algorithm, int Mode)
		{
		    TElCustomCryptoProvider Prov = null;
		    
		    FLock.WaitToRead();
		    try
		    {
				if (FDefaultProvider.IsAlgorithmSupported(Algorithm, Mode))
			        Prov = FDefaultProvider;
		        else
		        {
					for (int i = 0; i <= FProviders.Count - 1; i++)
						if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsAlgorithmSupported(Algorithm, Mode))
						{
					    	Prov = FProviders[i] as TElCustomCryptoProvider;
							break;
						}
				}
		    }
		    finally
		    {
		        FLock.Done();
		    }
		    
		    if (Prov == null)
                throw new EElCryptoProviderManagerError(string.Format("Unsupported cryptographic operation. Operation: {0}, Algorithm: {1}, Mode: {2}.", 0, Algorithm, Mode));
                
		    return Prov;
		}

		/// <summary>
		/// OID form of the overload above, with the same default-first order and the same 0 shown
		/// as the operation in the message.
		/// </summary>
		public TElCustomCryptoProvider GetSuitableProvider(byte[] AlgOID, byte[] AlgParams, int Mode)
		{
		    TElCustomCryptoProvider Prov = null;
		    
		    FLock.WaitToRead();
		    try
		    {
				if (FDefaultProvider.IsAlgorithmSupported(AlgOID, AlgParams, Mode))
			        Prov = FDefaultProvider;
		        else
		        {
					for (int i = 0; i <= FProviders.Count - 1; i++)
						if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsAlgorithmSupported(AlgOID, AlgParams, Mode))
						{
					    	Prov = FProviders[i] as TElCustomCryptoProvider;
							break;
						}
				}
		    }
		    finally
		    {
		        FLock.Done();
		    }
		    
		    if (Prov == null)
                throw new EElCryptoProviderManagerError(string.Format("Unsupported cryptographic operation. Operation: {0}, Algorithm: {1}, Params: {2}, Mode: {3}.", 0, SBUtils.__Global.OIDToStr(AlgOID), SBUtils.__Global.BinaryToString(AlgParams), Mode));
                
		    return Prov;
		}
		
		/// <summary>
		/// True if any enabled provider accepts; the default gets no special treatment here, so a
		/// disabled default does not count. An empty list gives false.
		/// </summary>
		public bool IsOperationSupported(int Operation, int Algorithm, int Mode, TElCustomCryptoKey Key,
			TElCPParameters Params)
		{
		    bool Result = false;
		    
		    FLock.WaitToRead();
		    try
		    {
				for (int i = 0; i <= FProviders.Count - 1; i++)
					if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsOperationSupported(Operation, Algorithm, Mode, Key, Params))
					{
						Result = true;
						break;
					}
			}
			finally
			{
				FLock.Done();
			}
			
			return Result;
		}

		public bool IsOperationSupported(int Operation, byte[] AlgOID, byte[] AlgParams, int Mode,
			TElCustomCryptoKey Key, TElCPParameters Params)
		{
		    bool Result = false;
		    
		    FLock.WaitToRead();
		    try
		    {
				for (int i = 0; i <= FProviders.Count - 1; i++)
					if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsOperationSupported(Operation, AlgOID, AlgParams, Mode, Key, Params))
					{
						Result = true;
						break;
					}
			}
			finally
			{
				FLock.Done();
			}
			
			return Result;
		}
		
		public bool IsAlgorithmSupported(int Algorithm, int Mode)
		{
		    bool Result = false;
		    
		    FLock.WaitToRead();
		    try
		    {
				for (int i = 0; i <= FProviders.Count - 1; i++)
					if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsAlgorithmSupported(Algorithm, Mode))
					{
						Result = true;
						break;
					}
			}
			finally
			{
				FLock.Done();
			}

			return Result;
		}
		
		public bool IsAlgorithmSupported(byte[] AlgOID, byte[] AlgParams, int Mode)
		{
		    bool Result = false;
		    
		    FLock.WaitToRead();
		    try
		    {
				for (int i = 0; i <= FProviders.Count - 1; i++)
					if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsAlgorithmSupported(AlgOID, AlgParams, Mode))
					{
				        Result = true;
				        break;
					}
			}
			finally
			{
				FLock.Done();
			}
				
		    return Result;
		}
		
		/// <summary>
		/// The base rule allows every provider; subclasses override it to restrict this.
		/// </summary>
		public virtual bool IsProviderAllowed(TElCustomCryptoProvider Prov)
		{
			return true;
		}

		/// <summary>
		/// The first enabled provider that supports the algorithm supplies the property, with no
		/// default-first step; if none qualifies, EmptyBuffer is returned.
		/// </summary>
		public byte[] GetAlgorithmProperty(int Algorithm, int Mode, byte[] PropID)
		{
		    byte[] result = SBUtils.__Global.EmptyBuffer;
		    
		    FLock.WaitToRead();
		    try
		    {
				for (int i = 0; i <= FProviders.Count - 1; i++)
					if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsAlgorithmSupported(Algorithm, Mode))
					{
						result = (FProviders[i] as TElCustomCryptoProvider).GetAlgorithmProperty(Algorithm, Mode, PropID);
						break;
					}
			}
			finally
			{
				FLock.Done();
			}
		
			return result;
		}
		
		public byte[] GetAlgorithmProperty(byte[] AlgOID, byte[] AlgParams, int Mode, byte[] PropID)
		{
		    byte[] result = SBUtils.__Global.EmptyBuffer;
		    
		    FLock.WaitToRead();
		    try
		    {
				for (int i = 0; i <= FProviders.Count - 1; i++)
					if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsAlgorithmSupported(AlgOID, AlgParams, Mode))
					{
						result = (FProviders[i] as TElCustomCryptoProvider).GetAlgorithmProperty(AlgOID, AlgParams, Mode, PropID);
						break;
					}
			}
			finally
			{
				FLock.Done();
			}
			
			return result;
		}
		
		/// <summary>
		/// Support is tested with mode 0; the result is 0 when no enabled provider supports the
		/// algorithm.
		/// </summary>
		public int GetAlgorithmClass(int Algorithm)
		{
		    int Result = 0;
		    
		    FLock.WaitToRead();
		    try
		    {
				for (int i = 0; i <= FProviders.Count - 1; i++)
					if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsAlgorithmSupported(Algorithm, 0))
					{
		        		Result = (FProviders[i] as TElCustomCryptoProvider).GetAlgorithmClass(Algorithm);
		        		break;
					}
			}
			finally
			{
				FLock.Done();
			}

			return Result;
		}
		
		public int GetAlgorithmClass(byte[] AlgOID, byte[] AlgParams)
		{
		    int Result = 0;
		    
		    FLock.WaitToRead();
		    try
		    {
				for (int i = 0; i <= FProviders.Count - 1; i++)
					if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsAlgorithmSupported(AlgOID, AlgParams, 0))
					{
		        		Result = (FProviders[i] as TElCustomCryptoProvider).GetAlgorithmClass(AlgOID, AlgParams);
		        		break;
					}
			}
			finally
			{
				FLock.Done();
			}

			return Result;
		}
		
		/// <summary>
		/// IndexerName exposes this indexer as CryptoProviders to languages that reach indexers by
		/// name.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("CryptoProviders")]
		public TElCustomCryptoProvider this[int Index]
		{
			get { return GetCryptoProvider(Index); }
		}
		
		public int Count
		{
			get { return GetCount(); }
		}

		public TElCustomCryptoProvider DefaultCryptoProvider
		{
			get { return GetDefaultCryptoProvider(); }
		}
	}
	#endregion
}
