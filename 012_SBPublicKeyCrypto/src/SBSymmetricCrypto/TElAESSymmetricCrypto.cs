/*
 * Defines a symmetric cipher class that adds no cipher logic of its own: every constructor
 * forwards to TElSymmetricCrypto. The only local behaviour is picking algorithm identifier 28677
 * when the caller gives neither an ID nor an OID. A nested MetaClass singleton, returned by
 * GetMetaClass, lets code that holds only a TElSymmetricCrypto.MetaClass reference build instances
 * of this exact type. It does so through @new overloads, each of which calls the matching
 * constructor.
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
	/// Inherits all key handling, context creation and encryption flow from TElSymmetricCrypto;
	/// only the default identifier and the metaclass are specific to this type.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElAESSymmetricCrypto : TElSymmetricCrypto
	{
		
		/// <summary>
		/// The parameterless form hands identifier 28677, cmDefault and a null provider straight to
		/// the base constructor, so no later FAlgID assignment is needed.
		/// </summary>
		public TElAESSymmetricCrypto() : base(28677, TSBSymmetricCryptoMode.cmDefault, null)
		{
		}
		
		
		/// <summary>
		/// The caller's AlgID is kept exactly as given, even when it differs from 28677.
		/// </summary>
		public TElAESSymmetricCrypto(int AlgID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, CryptoProvider)
		{
		}
		
		
		/// <summary>
		/// An explicit OID is passed through as is; this class does not compare it with 28677.
		/// </summary>
		public TElAESSymmetricCrypto(byte[] AlgOID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, CryptoProvider)
		{
		}
		
		
		public TElAESSymmetricCrypto([System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(Mode, CryptoProvider)
		{
			// The base overload used here receives no algorithm, so FAlgID is set after the base
			// constructor returns, replacing whatever value it held at that point.
			FAlgID = 28677;
		}
		
		
		/// <summary>
		/// These overloads take a provider manager and mirror the three above; only the mode-only
		/// one sets FAlgID itself.
		/// </summary>
		public TElAESSymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, Manager, CryptoProvider)
		{
		}
		
		
		public TElAESSymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, Manager, CryptoProvider)
		{
		}
		
		
		public TElAESSymmetricCrypto(TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(Mode, Manager, CryptoProvider)
		{
			FAlgID = 28677;
		}
		
		/// <summary>
		/// Returns the one shared instance each time, so two metaclass references for this type are
		/// the same object.
		/// </summary>
		public override TElSymmetricCrypto.MetaClass GetMetaClass()
		{ 
			return SBSymmetricCrypto.TElAESSymmetricCrypto.MetaClass.Instance; 
		}
		
		
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : TElSymmetricCrypto.MetaClass
		{
			protected internal MetaClass() {}
			/// <summary>
			/// Created once when the nested type is initialized; the protected internal constructor
			/// limits other instances to this assembly and to derived classes.
			/// </summary>
			internal static readonly SBSymmetricCrypto.TElAESSymmetricCrypto.MetaClass instance = new SBSymmetricCrypto.TElAESSymmetricCrypto.MetaClass();
			
			public override System.Type ActualType
			{ 
				get
				{ 
					return typeof(SBSymmetricCrypto.TElAESSymmetricCrypto); 
				}
			}
			
			public override object @new(TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{ 
				return new TElAESSymmetricCrypto(Mode, Manager, CryptoProvider); 
			}
			
			public override object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{ 
				return new TElAESSymmetricCrypto(AlgOID, Mode, Manager, CryptoProvider); 
			}
			
			public override object @new(int AlgID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElAESSymmetricCrypto(AlgID, Mode, Manager, CryptoProvider); 
			}
			
			/// <summary>
			/// Goes through the mode-only constructor, so the result carries identifier 28677
			/// whatever the caller's mode.
			/// </summary>
			public override object @new([System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElAESSymmetricCrypto(Mode, CryptoProvider); 
			}
			
			public override object @new(byte[] AlgOID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElAESSymmetricCrypto(AlgOID, Mode, CryptoProvider); 
			}
			
			public override object @new(int AlgID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElAESSymmetricCrypto(AlgID, Mode, CryptoProvider); 
			}
			
			/// <summary>
			/// Yields the same state as the parameterless constructor: identifier 28677, cmDefault
			/// mode and no provider.
			/// </summary>
			public override object @new()
			{
				return new TElAESSymmetricCrypto();
			}
			
			/// <summary>
			/// Public access point for the singleton held in instance.
			/// </summary>
			public static MetaClass Instance { get { return instance; } }
		}
	}
}
