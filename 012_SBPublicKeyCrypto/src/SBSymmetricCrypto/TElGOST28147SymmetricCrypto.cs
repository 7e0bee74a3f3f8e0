/*
 * Builds a symmetric cipher object that carries two extra byte buffers, a parameter set and an
 * S-box table, and hands them to the provider whenever a context is created. ParamSet and SBoxes
 * copy data in and out, so outside arrays never share storage with the fields. If a context
 * already exists, a non-empty new value is also written straight into it. InitializeEncryption and
 * InitializeDecryption replace the base flow. Each one discards any previous context, requires key
 * material, packs the non-empty buffers into a TElCPParameters list, and opens a new context by
 * OID if one is stored, otherwise by numeric ID.
 */
using System;
using SBConstants;
using SBCryptoProv;
using SBCryptoProvUtils;
using SBUtils;
using SBSymmetricCrypto;
using System.Security;
using System.Runtime.InteropServices;

namespace SBSymmetricCrypto
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElGOST28147SymmetricCrypto : TElSymmetricCrypto
	{
		/// <summary>
		/// Parameter-set buffer; it is sent to the provider only while it has at least one byte.
		/// </summary>
		private byte[] FParamSet;
		
		/// <summary>
		/// S-box buffer; the same length rule applies as for FParamSet.
		/// </summary>
		private byte[] FSBoxes;
		
		/// <summary>
		/// Returns a copy, so editing the result does not change what later initializations send.
		/// </summary>
		private byte[] GetParamSet()
		{
			return SBUtils.__Global.CloneBuffer(FParamSet);
		}
		
		/// <summary>
		/// Stores a copy first. The live context is updated only when one exists and the new value
		/// has bytes. Assigning null or an empty array therefore changes the stored field but
		/// leaves a value already written into the context as it was.
		/// </summary>
		private void SetParamSet(byte[] Value)
		{
			FParamSet = SBUtils.__Global.CloneBuffer(Value);
			if (FContext != null && FParamSet != null && FParamSet.Length > 0)
				FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_GOST28147_1989_PARAMSET, FParamSet);
		}
		
		private byte[] GetSBoxes()
		{
			return SBUtils.__Global.CloneBuffer(FSBoxes);
		}
		
		/// <summary>
		/// Same pattern as SetParamSet, but written under the parameters key instead of the
		/// parameter-set key.
		/// </summary>
		private void SetSBoxes(byte[] Value)
		{
			FSBoxes = SBUtils.__Global.CloneBuffer(Value);
			if (FContext != null && FSBoxes != null && FSBoxes.Length > 0)
				FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_GOST28147_1989_PARAMETERS, FSBoxes);
		}
		
		/// <summary>
		/// Runs base.Init first, then resets both buffers to the shared EmptyBuffer.
		/// </summary>
		protected override void  Init()
		{
			base.Init();
			FParamSet = SBUtils.__Global.EmptyBuffer;
			FSBoxes = SBUtils.__Global.EmptyBuffer;
		}
		
		
		/// <summary>
		/// Identifier 28707 is used here and by the mode-only constructors; the ID and OID
		/// constructors keep what the caller passes.
		/// </summary>
		public TElGOST28147SymmetricCrypto() : base(28707, TSBSymmetricCryptoMode.cmDefault, null)
		{
		}
		
		
		public TElGOST28147SymmetricCrypto(int AlgID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, CryptoProvider)
		{
		}
		
		
		public TElGOST28147SymmetricCrypto(byte[] AlgOID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, CryptoProvider)
		{
		}
		
		
		public TElGOST28147SymmetricCrypto([System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(Mode, CryptoProvider)
		{
			FAlgID = 28707;
		}
		
		
		public TElGOST28147SymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, Manager, CryptoProvider)
		{
		}
		
		
		public TElGOST28147SymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, Manager, CryptoProvider)
		{
		}
		
		
		public TElGOST28147SymmetricCrypto(TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(Mode, Manager, CryptoProvider)
		{
			FAlgID = 28707;
		}
		
		
		/// <summary>
		/// Replaces the base setup so the two buffers can go to the provider at context creation
		/// rather than being set afterwards.
		/// </summary>
		public override void InitializeEncryption()
		{
			// A previous context is released through the provider that created it before a new one
			// is opened. A context whose CryptoProvider is null is not released here.
			if (FContext != null && FContext.CryptoProvider != null)
				FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
			// Key material is required. Without it an EElSymmetricCryptoError is thrown before any
			// parameter list is built.
			if (FKeyMaterial == null)
				throw new EElSymmetricCryptoError("Key material is not set");
			TElCPParameters Parameters = new TElCPParameters();
			try
			{
				// Only non-empty buffers are added. With both empty, the list reaches the provider
				// with no entries.
				if (FParamSet != null && FParamSet.Length > 0)
					Parameters.Add(SBCryptoProv.__Global.SB_CTXPROP_GOST28147_1989_PARAMSET, FParamSet, 0);
				if (FSBoxes != null && FSBoxes.Length > 0)
					Parameters.Add(SBCryptoProv.__Global.SB_CTXPROP_GOST28147_1989_PARAMETERS, FSBoxes, 0);
				// A stored non-empty OID takes priority, with FAlgID consulted only when there is
				// none. The OID form of EncryptInit also receives EmptyBuffer as its second
				// argument.
				if (FAlgOID == null || FAlgOID.Length == 0)
				{
					FContext = GetSuitableCryptoProvider().EncryptInit(FAlgID, SBSymmetricCrypto.__Global.ConvertSymmetricCryptoMode(FMode), FKeyMaterial.FKey, Parameters, null, null);
				}
				else
				{
					FContext = GetSuitableCryptoProvider().EncryptInit(FAlgOID, SBUtils.__Global.EmptyBuffer, SBSymmetricCrypto.__Global.ConvertSymmetricCryptoMode(FMode), FKeyMaterial.FKey, Parameters, null, null);
				}
				// Padding is set on the new context inside the try, after EncryptInit has
				// returned.
				FContext.Padding = SBSymmetricCrypto.__Global.ConvertSymmetricCipherPadding(FPadding);
			}
			finally
			{
				// FreeAndNil takes an object by ref, so the list goes through an object variable.
				// The finally block frees it whether or not the provider call throws.
				object ParametersObj = Parameters;
				SBUtils.__Global.FreeAndNil(ref ParametersObj);
			}
		}
		
		/// <summary>
		/// Follows the same order as InitializeEncryption (release, key check, parameters,
		/// OID-or-ID choice) but calls DecryptInit.
		/// </summary>
		public override void InitializeDecryption()
		{
			if (FContext != null && FContext.CryptoProvider != null)
				FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
			if (FKeyMaterial == null)
				throw new EElSymmetricCryptoError("Key material is not set");
			TElCPParameters Parameters = new TElCPParameters();
			try
			{
				if (FParamSet != null && FParamSet.Length > 0)
					Parameters.Add(SBCryptoProv.__Global.SB_CTXPROP_GOST28147_1989_PARAMSET, FParamSet, 0);
				if (FSBoxes != null && FSBoxes.Length > 0)
					Parameters.Add(SBCryptoProv.__Global.SB_CTXPROP_GOST28147_1989_PARAMETERS, FSBoxes, 0);
				if (FAlgOID == null || FAlgOID.Length == 0)
				{
					FContext = GetSuitableCryptoProvider().DecryptInit(FAlgID, SBSymmetricCrypto.__Global.ConvertSymmetricCryptoMode(FMode), FKeyMaterial.FKey, Parameters, null, null);
				}
				else
				{
					FContext = GetSuitableCryptoProvider().DecryptInit(FAlgOID, SBUtils.__Global.EmptyBuffer, SBSymmetricCrypto.__Global.ConvertSymmetricCryptoMode(FMode), FKeyMaterial.FKey, Parameters, null, null);
				}
			}
			finally
			{
				object ParametersObj = Parameters;
				SBUtils.__Global.FreeAndNil(ref ParametersObj);
			}
			// Here padding is set after the finally block, so it runs only when DecryptInit
			// returned normally and the parameter list is already freed.
			FContext.Padding = SBSymmetricCrypto.__Global.ConvertSymmetricCipherPadding(FPadding);
		}
		
		public override TElSymmetricCrypto.MetaClass GetMetaClass()
		{ 
			// Returns the shared singleton for this cipher type.
			return SBSymmetricCrypto.TElGOST28147SymmetricCrypto.MetaClass.Instance; 
		}
		
		
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : TElSymmetricCrypto.MetaClass
		{
			protected internal MetaClass() {}
			/// <summary>
			/// Single instance created at type initialization; protected internal construction
			/// limits new copies to this assembly and to subclasses.
			/// </summary>
			internal static readonly SBSymmetricCrypto.TElGOST28147SymmetricCrypto.MetaClass instance = new SBSymmetricCrypto.TElGOST28147SymmetricCrypto.MetaClass();
			
			public override System.Type ActualType
			{ 
				get
				{ 
					return typeof(SBSymmetricCrypto.TElGOST28147SymmetricCrypto); 
				}
			}
			
			public override object @new(TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{ 
				return new TElGOST28147SymmetricCrypto(Mode, Manager, CryptoProvider); 
			}
			
			public override object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{ 
				return new TElGOST28147SymmetricCrypto(AlgOID, Mode, Manager, CryptoProvider); 
			}
			
			public override object @new(int AlgID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElGOST28147SymmetricCrypto(AlgID, Mode, Manager, CryptoProvider); 
			}
			
			public override object @new([System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElGOST28147SymmetricCrypto(Mode, CryptoProvider); 
			}
			
			public override object @new(byte[] AlgOID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElGOST28147SymmetricCrypto(AlgOID, Mode, CryptoProvider); 
			}
			
			public override object @new(int AlgID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElGOST28147SymmetricCrypto(AlgID, Mode, CryptoProvider); 
			}
			
			/// <summary>
			/// Produces an object with identifier 28707, cmDefault and buffers reset by Init.
			/// </summary>
			public override object @new()
			{
				return new TElGOST28147SymmetricCrypto();
			}
			
			public static MetaClass Instance { get { return instance; } }
		}
		
		
		/// <summary>
		/// Reads return copies and writes go through SetParamSet. A value set before initialization
		/// travels in the init parameters, and a non-empty one set afterwards also goes into the
		/// current context.
		/// </summary>
		public byte[] ParamSet
		{
			get
			{
				return GetParamSet();
			}
			set
			{
				SetParamSet(value);
			}
		}
		
		
		/// <summary>
		/// Wraps GetSBoxes and SetSBoxes with the same copy-on-read and copy-on-write rules as
		/// ParamSet.
		/// </summary>
		public byte[] SBoxes
		{
			get
			{
				return GetSBoxes();
			}
			set
			{
				SetSBoxes(value);
			}
		}
	}

}
