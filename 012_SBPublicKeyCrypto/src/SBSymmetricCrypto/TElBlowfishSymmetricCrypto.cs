/*
 * Declares a TElSymmetricCrypto subclass whose behaviour is fully inherited, apart from its
 * default algorithm identifier 28688 and its own metaclass. Constructors given an ID or an OID
 * forward those values unchanged. The two mode-only constructors fill in 28688 after the base
 * constructor has run. The nested MetaClass is a single shared object that reports this type and
 * creates instances through @new overloads. Code that only knows the base metaclass can therefore
 * build this cipher without naming the class.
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
	/// <summary>
	/// No fields or overrides besides GetMetaClass, so encryption setup follows the base
	/// implementation unchanged.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBlowfishSymmetricCrypto : TElSymmetricCrypto
	{
		
		/// <summary>
		/// Default construction: identifier 28688, cmDefault and a null provider go to the base in
		/// one call.
		/// </summary>
		public TElBlowfishSymmetricCrypto() : base(28688, TSBSymmetricCryptoMode.cmDefault, null)
		{
		}
		
		
		/// <summary>
		/// Keeps the caller's AlgID as given; nothing here forces it to 28688.
		/// </summary>
		public TElBlowfishSymmetricCrypto(int AlgID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, CryptoProvider)
		{
		}
		
		
		/// <summary>
		/// The OID is forwarded unchanged and no identifier is filled in by this class.
		/// </summary>
		public TElBlowfishSymmetricCrypto(byte[] AlgOID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, CryptoProvider)
		{
		}
		
		
		public TElBlowfishSymmetricCrypto([System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(Mode, CryptoProvider)
		{
			// Written after base construction has finished, so this value overrides whatever
			// FAlgID held when the base constructor returned.
			FAlgID = 28688;
		}
		
		
		/// <summary>
		/// Manager-taking counterparts of the constructors above, forwarding all four arguments to
		/// the base.
		/// </summary>
		public TElBlowfishSymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, Manager, CryptoProvider)
		{
		}
		
		
		public TElBlowfishSymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, Manager, CryptoProvider)
		{
		}
		
		
		public TElBlowfishSymmetricCrypto(TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(Mode, Manager, CryptoProvider)
		{
			// Same post-construction assignment as the mode-and-provider overload, here with a
			// manager as well.
			FAlgID = 28688;
		}
		
		public override TElSymmetricCrypto.MetaClass GetMetaClass()
		{ 
			// Hands back the static singleton, so repeated calls never allocate.
			return SBSymmetricCrypto.TElBlowfishSymmetricCrypto.MetaClass.Instance; 
		}
		
		
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : TElSymmetricCrypto.MetaClass
		{
			protected internal MetaClass() {}
			/// <summary>
			/// Built once during type initialization and exposed through Instance; the protected
			/// internal constructor keeps extra instances to this assembly and to subclasses.
			/// </summary>
			internal static readonly SBSymmetricCrypto.TElBlowfishSymmetricCrypto.MetaClass instance = new SBSymmetricCrypto.TElBlowfishSymmetricCrypto.MetaClass();
			
			/// <summary>
			/// Lets generic code learn which concrete class the factory methods produce.
			/// </summary>
			public override System.Type ActualType
			{ 
				get
				{ 
					return typeof(SBSymmetricCrypto.TElBlowfishSymmetricCrypto); 
				}
			}
			
			/// <summary>
			/// Each factory overload maps one to one onto a public constructor and returns the
			/// result as object, so the caller casts it.
			/// </summary>
			public override object @new(TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{ 
				return new TElBlowfishSymmetricCrypto(Mode, Manager, CryptoProvider); 
			}
			
			public override object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{ 
				return new TElBlowfishSymmetricCrypto(AlgOID, Mode, Manager, CryptoProvider); 
			}
			
			public override object @new(int AlgID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElBlowfishSymmetricCrypto(AlgID, Mode, Manager, CryptoProvider); 
			}
			
			/// <summary>
			/// Routes to the mode-only constructor, so the new object receives identifier 28688.
			/// </summary>
			public override object @new([System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElBlowfishSymmetricCrypto(Mode, CryptoProvider); 
			}
			
			public override object @new(byte[] AlgOID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElBlowfishSymmetricCrypto(AlgOID, Mode, CryptoProvider); 
			}
			
			public override object @new(int AlgID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElBlowfishSymmetricCrypto(AlgID, Mode, CryptoProvider); 
			}
			
			/// <summary>
			/// Same result as the parameterless constructor: identifier 28688, cmDefault, no
			/// provider.
			/// </summary>
			public override object @new()
			{
				return new TElBlowfishSymmetricCrypto();
			}
			
			/// <summary>
			/// Read-only accessor for the shared metaclass object.
			/// </summary>
			public static MetaClass Instance { get { return instance; } }
		}
	}
}
