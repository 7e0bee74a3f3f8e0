/*
 * Defines a cipher subclass of TElSymmetricCrypto whose only addition is a count of leading
 * keystream bytes to skip. The base class creates the context in InitializeEncryption or
 * InitializeDecryption. The overrides then store the count in that context as a property encoded
 * by GetBufferFromInteger, but only when the count is positive. The mode-only constructors choose
 * identifier 28673 and pin the mode to cmDefault. A nested MetaClass singleton builds instances
 * through @new overloads that call the matching constructors.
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
	public class TElRC4SymmetricCrypto : TElSymmetricCrypto
	{
		/// <summary>
		/// Number of keystream bytes to drop. It is read only inside the two Initialize overrides,
		/// so changing it later does not alter a context that already exists.
		/// </summary>
		private int FSkipKeystreamBytes;
		
		private int GetSkipKeystreamBytes()
		{
			return FSkipKeystreamBytes;
		}
		
		/// <summary>
		/// Accepts any int without checking. Zero or negative values mean nothing is written to the
		/// next context.
		/// </summary>
		private void SetSkipKeystreamBytes(int Value)
		{
			FSkipKeystreamBytes = Value;
		}
		
		/// <summary>
		/// Resets the skip count to 0 after base initialization, so no skipping is requested until
		/// a positive value is set.
		/// </summary>
		protected override void  Init()
		{
			base.Init();
			FSkipKeystreamBytes = 0;
		}
		
		
		/// <summary>
		/// Passes identifier 28673, cmDefault and a null provider to the base constructor.
		/// </summary>
		public TElRC4SymmetricCrypto() : base(28673, TSBSymmetricCryptoMode.cmDefault, null)
		{
		}
		
		
		/// <summary>
		/// With an explicit ID or OID, the caller's mode reaches the base unchanged, unlike in the
		/// mode-only constructors.
		/// </summary>
		public TElRC4SymmetricCrypto(int AlgID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, CryptoProvider)
		{
		}
		
		
		public TElRC4SymmetricCrypto(byte[] AlgOID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, CryptoProvider)
		{
		}
		
		
		/// <summary>
		/// The Mode argument reaches the base constructor, but FMode is overwritten with cmDefault
		/// afterwards, so here the passed mode never stays in effect.
		/// </summary>
		public TElRC4SymmetricCrypto([System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(Mode, CryptoProvider)
		{
			FAlgID = 28673;
			FMode = TSBSymmetricCryptoMode.cmDefault;
		}
		
		
		/// <summary>
		/// Manager-taking versions: the ID and OID forms forward everything unchanged.
		/// </summary>
		public TElRC4SymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, Manager, CryptoProvider)
		{
		}
		
		
		public TElRC4SymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, Manager, CryptoProvider)
		{
		}
		
		
		/// <summary>
		/// Like the overload without a manager, this sets identifier 28673 and forces FMode to
		/// cmDefault after base construction.
		/// </summary>
		public TElRC4SymmetricCrypto(TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(Mode, Manager, CryptoProvider)
		{
			FAlgID = 28673;
			FMode = TSBSymmetricCryptoMode.cmDefault;
		}
		
		
		/// <summary>
		/// The base call must come first because it creates FContext, and the property is then set
		/// on that new context. For example, with SkipKeystreamBytes = 1024 the context receives
		/// GetBufferFromInteger(1024) under the skip-keystream key right after base setup.
		/// </summary>
		public override void InitializeEncryption()
		{
			base.InitializeEncryption();
			if (FSkipKeystreamBytes > 0)
				FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_SKIP_KEYSTREAM_BYTES, SBCryptoProvUtils.__Global.GetBufferFromInteger(FSkipKeystreamBytes));
		}
		
		/// <summary>
		/// Same sequence for decryption, so both directions skip the same count when the property
		/// holds the same value.
		/// </summary>
		public override void InitializeDecryption()
		{
			base.InitializeDecryption();
			if (FSkipKeystreamBytes > 0)
				FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_SKIP_KEYSTREAM_BYTES, SBCryptoProvUtils.__Global.GetBufferFromInteger(FSkipKeystreamBytes));
		}
		
		public override TElSymmetricCrypto.MetaClass GetMetaClass()
		{ 
			// Returns the shared metaclass object held by the nested class.
			return SBSymmetricCrypto.TElRC4SymmetricCrypto.MetaClass.Instance; 
		}
		
		
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : TElSymmetricCrypto.MetaClass
		{
			protected internal MetaClass() {}
			/// <summary>
			/// Created once at type initialization and handed out through Instance.
			/// </summary>
			internal static readonly SBSymmetricCrypto.TElRC4SymmetricCrypto.MetaClass instance = new SBSymmetricCrypto.TElRC4SymmetricCrypto.MetaClass();
			
			public override System.Type ActualType
			{ 
				get
				{ 
					return typeof(SBSymmetricCrypto.TElRC4SymmetricCrypto); 
				}
			}
			
			public override object @new(TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{ 
				return new TElRC4SymmetricCrypto(Mode, Manager, CryptoProvider); 
			}
			
			public override object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{ 
				return new TElRC4SymmetricCrypto(AlgOID, Mode, Manager, CryptoProvider); 
			}
			
			public override object @new(int AlgID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRC4SymmetricCrypto(AlgID, Mode, Manager, CryptoProvider); 
			}
			
			/// <summary>
			/// Goes through the mode-only constructor, so the resulting object uses cmDefault even
			/// if another mode is passed.
			/// </summary>
			public override object @new([System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRC4SymmetricCrypto(Mode, CryptoProvider); 
			}
			
			public override object @new(byte[] AlgOID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRC4SymmetricCrypto(AlgOID, Mode, CryptoProvider); 
			}
			
			public override object @new(int AlgID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRC4SymmetricCrypto(AlgID, Mode, CryptoProvider); 
			}
			
			public override object @new()
			{
				return new TElRC4SymmetricCrypto();
			}
			
			public static MetaClass Instance { get { return instance; } }
		}
		
		
		/// <summary>
		/// Public wrapper over the private accessors. Set it before InitializeEncryption or
		/// InitializeDecryption for the value to take effect.
		/// </summary>
		public int SkipKeystreamBytes
		{
			get
			{
				return GetSkipKeystreamBytes();
			}
			set
			{
				SetSkipKeystreamBytes(value);
			}
		}
	}

}
