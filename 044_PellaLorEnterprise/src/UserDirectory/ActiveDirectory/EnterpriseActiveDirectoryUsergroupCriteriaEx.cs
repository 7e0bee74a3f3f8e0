/*
 * Decides whether a directory object belongs to a usergroup by comparing the container part of its
 * ADs path with a list of Active Directory unit paths, optionally also filtering by user type. The
 * evaluation type picks exact-container (Equals) or subtree (EndsWith) matching, and the user-type
 * array defaults to the single All entry, which means no filter. The Evaluate overloads all trim
 * the path the same way and run the same loop, differing only in where the evaluation type comes
 * from and whether the user type is checked. State is persisted as a versioned binary layout and
 * as named JSON attributes with defaults for absent ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.UserDirectory.LDAP;

namespace PellaLor.Enterprise.UserDirectory.ActiveDirectory
{
	[Serializable]
	internal sealed class EnterpriseActiveDirectoryUsergroupCriteriaEx : Settings, IUsergroupCriteria, IJSONSerializableObjectWithSurrogate
	{
		#region Constructors

		public EnterpriseActiveDirectoryUsergroupCriteriaEx() { }
		/// <summary>
		/// Field initializers still run before the base constructor, so anything a stored version
		/// does not contain keeps the All user types, the empty list and Equals.
		/// </summary>
		private EnterpriseActiveDirectoryUsergroupCriteriaEx( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context ) { }

		#endregion Constructors

		#region Serialization

		/// <summary>
		/// The version 2 layout has the user-type array after the criteria list, which version 1
		/// lacks; a layout change needs a new version and a new case in the reader.
		/// </summary>
		private const uint VERSION = 2;

		private const string EvaluationTypeAttributeName = "EvaluationType";
		private const string LDAPCriteriaListAttributeName = "LDAPCriteriaList";
		private const string UserTypesAttributeName = "UserTypes";

		public override void DeserializeObjectDataCallback( Common.IO.Serialization.SerializationReaderProxy reader, uint version )
		{
			switch ( version )
			{
				case 2:
					// Layout: evaluation-type byte (Equals if absent), criteria count, each
					// criterion object, user-type count, then one byte per user type; this order
					// must match SerializeObjectDataCallback.
					_evaluationType = (EvaluationTypeEnum)reader.ReadByte( (byte)EvaluationTypeEnum.Equals );

					Int32 evaluationList2Count = reader.ReadInt32( 0 );

					_ldapCriteriaList = new List<ActiveDirectoryUnitInformation>( evaluationList2Count );

					for ( int index = 0; index != evaluationList2Count; index++ )
					{
						// Entries that are null or not ActiveDirectoryUnitInformation are skipped,
						// so the list can end up shorter than the stored count.
						ActiveDirectoryUnitInformation information = reader.ReadObject() as ActiveDirectoryUnitInformation;
						if ( information != null )
							_ldapCriteriaList.Add( information );
					}

					evaluationList2Count = reader.ReadInt32( 0 );

					// A stored count of zero yields an empty array, which matches no user type in
					// the type-filtered Evaluate overloads, unlike the All default.
					_userTypes = new UserTypeEnum[ evaluationList2Count ];

					for ( int index = 0; index != evaluationList2Count; index++ )
					{
						_userTypes[ index ] = (UserTypeEnum)reader.ReadByte();
					}
					break;
				// Version 1 has no user types, so _userTypes keeps its current value, which for a
				// freshly constructed object is All; any other version number reads nothing.
				case 1:
					_evaluationType = (EvaluationTypeEnum)reader.ReadByte( (byte)EvaluationTypeEnum.Equals );

					Int32 evaluationListCount = reader.ReadInt32( 0 );

					_ldapCriteriaList = new List<ActiveDirectoryUnitInformation>( evaluationListCount );

					for ( int index = 0; index != evaluationListCount; index++ )
					{
						ActiveDirectoryUnitInformation information = reader.ReadObject() as ActiveDirectoryUnitInformation;
						if ( information != null )
							_ldapCriteriaList.Add( information );
					}
					break;
			}
		}
		
		/// <summary>
		/// Always writes the version 2 layout, in exactly the order case 2 reads it back.
		/// </summary>
		public override void SerializeObjectDataCallback( Common.IO.Serialization.SerializationWriter writer )
		{
			writer.Write( (byte)_evaluationType );

			int criteriaCount = _ldapCriteriaList.Count;
			writer.Write( criteriaCount );

			for ( int index = 0; index != criteriaCount; index++ )
			{
				writer.WriteObject( _ldapCriteriaList[ index ] );
			}

			criteriaCount = _userTypes.Length;
			writer.Write( criteriaCount );

			for ( int index = 0; index != criteriaCount; index++ )
			{
				writer.Write( (byte)_userTypes[ index ] );
			}
		}

		public void JsonSerialize( JsonWriter writer )
		{
			writer.Serialize
			(
				writer.CreateAttributeSerializer( EvaluationTypeAttributeName, (byte)_evaluationType, true ),
				writer.CreateAttributeSerializer( LDAPCriteriaListAttributeName, _ldapCriteriaList, true ),
				writer.CreateAttributeSerializer( UserTypesAttributeName, Conversion.ConvertToList( _userTypes, from => (byte)from ), true )
			);
		}

		/// <summary>
		/// Absent attributes fall back to Equals, an empty list and the single All user type; user
		/// types travel as bytes and are cast back to the enum.
		/// </summary>
		public void JsonDeserialize( JsonReader reader )
		{
			reader.Deserialize
			(
				reader.CreateAttributeDeserializer( EvaluationTypeAttributeName, v => _evaluationType = (EvaluationTypeEnum)v, (byte)DEFAULT_EVALUATION_TYPE, true ),
				reader.CreateAttributeDeserializer<ActiveDirectoryUnitInformation>( LDAPCriteriaListAttributeName, v => _ldapCriteriaList = v, new List<ActiveDirectoryUnitInformation>(), true ),
				reader.CreateAttributeDeserializer<byte>( UserTypesAttributeName, v => _userTypes = Conversion.ConvertToArray( v, from => (UserTypeEnum)from ), Conversion.ConvertToList( ALL_USERTYPES, from => (byte)from ), true )
			);
		}

		#endregion

		#region Variables

		/// <summary>
		/// The shared ALL_USERTYPES array is assigned, not copied, so writing into the array
		/// returned by UserTypes would change the default for every instance.
		/// </summary>
		private UserTypeEnum[] _userTypes = ALL_USERTYPES;
		private List<ActiveDirectoryUnitInformation> _ldapCriteriaList = new List<ActiveDirectoryUnitInformation>();
		private EvaluationTypeEnum _evaluationType = EvaluationTypeEnum.Equals;

		#endregion


		#region IUsergroupCriteria

		public UserTypeEnum[] UserTypes
		{
			get { return _userTypes; }
			// Null becomes the All default, so the evaluation code can read Length without a null
			// check.
			set { _userTypes = value == null ? ALL_USERTYPES : value; }
		}

		/// <summary>
		/// Accepts a bare ADs path, evaluated without user-type filtering, or a two-element array
		/// of path and UserTypeEnum; any other shape, including null or a null path element,
		/// returns false.
		/// </summary>
		public bool Evaluate( object value )
		{
			if ( value is string )
			{
				return Evaluate( ( value as string ) );
			}
			else if ( value is object[] )
			{
				object[] data = value as object[];

				if ( data.Length == 2 && data[ 0 ] is string && data[ 1 ] is UserTypeEnum )
				{
					return Evaluate( ( data[ 0 ] as string ), (UserTypeEnum)data[ 1 ] );
				}
			}

			return false;
		}

		#endregion IUsergroupCriteria


		#region ActiveDirectoryUsergroupProvider

		/// <summary>
		/// Lowercase markers for the comma that starts an ou= or dc= component, where the object's
		/// own leading component ends.
		/// </summary>
		private static readonly String[] ADSPATH_SEARCH_STRINGS = { ",ou=", ",dc=" };

		public bool Evaluate( string adsPath )
		{
			// Lowercasing lets the lowercase markers match; a null path throws here.
			adsPath = adsPath.ToLower();

			int index;
			int length;

			index = Functions.StringIndexOfAny( adsPath, ADSPATH_SEARCH_STRINGS, false, out index, out length );

			if ( index != -1 )
			{
				// Dropping everything up to and including that comma leaves the container path,
				// e.g. 'CN=User,OU=Sales,DC=corp,DC=local' becomes 'ou=sales,dc=corp,dc=local'; a
				// path without a marker matches nothing.
				adsPath = adsPath.Substring( index + 1 );

				for ( int x = 0, count = _ldapCriteriaList.Count; x != count; x++ )
				{
					// With criterion 'dc=corp,dc=local', the container above fails Equals but
					// passes EndsWith; an evaluation type of None matches nothing.
					if ( _evaluationType == EvaluationTypeEnum.Equals && adsPath.Equals( _ldapCriteriaList[ x ].AdsPath, StringComparison.OrdinalIgnoreCase )
						|| _evaluationType == EvaluationTypeEnum.EndsWith && adsPath.EndsWith( _ldapCriteriaList[ x ].AdsPath, StringComparison.OrdinalIgnoreCase ) )
					{
						return true;
					}
				}
			}

			return false;
		}

		public bool Evaluate( string adsPath, UserTypeEnum userType )
		{
			adsPath = adsPath.ToLower();

			int index;
			int length;

			index = Functions.StringIndexOfAny( adsPath, ADSPATH_SEARCH_STRINGS, false, out index, out length );

			if ( index != -1 )
			{
				adsPath = adsPath.Substring( index + 1 );

				for ( int x = 0, count = _ldapCriteriaList.Count; x != count; x++ )
				{
					// Same path test as the single-argument overload, and the user type must also
					// be listed unless the array is exactly the single All entry.
					if
					(
						( _evaluationType == EvaluationTypeEnum.Equals && adsPath.Equals( _ldapCriteriaList[ x ].AdsPath, StringComparison.OrdinalIgnoreCase )
						|| _evaluationType == EvaluationTypeEnum.EndsWith && adsPath.EndsWith( _ldapCriteriaList[ x ].AdsPath, StringComparison.OrdinalIgnoreCase ) )
						&&
						( ( _userTypes.Length == 1 && (int)_userTypes[ 0 ] == (int)UserTypeEnum.All ) || Array.IndexOf( _userTypes, userType ) != -1 )
					)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// True only for a one-element array holding All; an array listing All with other types
		/// does not count, and a null array throws.
		/// </summary>
		public static bool IsAllUserTypes( UserTypeEnum[] userTypes )
		{
			return userTypes.Length == 1 && (int)userTypes[ 0 ] == (int)ALL_USERTYPES[ 0 ];
		}

		/// <summary>
		/// Uses the given evaluation type instead of the stored one and ignores user types.
		/// </summary>
		public bool Evaluate( string adsPath, EvaluationTypeEnum evaluationType )
		{
			adsPath = adsPath.ToLower();

			int index;
			int length;

			index = Functions.StringIndexOfAny( adsPath, ADSPATH_SEARCH_STRINGS, false, out index, out length );

			if ( index != -1 )
			{
				adsPath = adsPath.Substring( index + 1 );

				for ( int x = 0, count = _ldapCriteriaList.Count; x != count; x++ )
				{
					if ( evaluationType == EvaluationTypeEnum.Equals && adsPath.Equals( _ldapCriteriaList[ x ].AdsPath, StringComparison.OrdinalIgnoreCase )
						|| evaluationType == EvaluationTypeEnum.EndsWith && adsPath.EndsWith( _ldapCriteriaList[ x ].AdsPath, StringComparison.OrdinalIgnoreCase ) )
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Combines the explicit evaluation type with the same user-type filter as the two-argument
		/// overload.
		/// </summary>
		public bool Evaluate( string adsPath, UserTypeEnum userType, EvaluationTypeEnum evaluationType )
		{
			adsPath = adsPath.ToLower();

			int index;
			int length;

			index = Functions.StringIndexOfAny( adsPath, ADSPATH_SEARCH_STRINGS, false, out index, out length );

			if ( index != -1 )
			{
				adsPath = adsPath.Substring( index + 1 );

				for ( int x = 0, count = _ldapCriteriaList.Count; x != count; x++ )
				{
					if
					(
						( evaluationType == EvaluationTypeEnum.Equals && adsPath.Equals( _ldapCriteriaList[ x ].AdsPath, StringComparison.OrdinalIgnoreCase )
						|| evaluationType == EvaluationTypeEnum.EndsWith && adsPath.EndsWith( _ldapCriteriaList[ x ].AdsPath, StringComparison.OrdinalIgnoreCase ) )
						&&
						( ( _userTypes.Length == 1 && (int)_userTypes[ 0 ] == (int)UserTypeEnum.All ) || Array.IndexOf( _userTypes, userType ) != -1 )
					)
					{
						return true;
					}
				}
			}

			return false;
		}

		public EvaluationTypeEnum EvaluationType
		{
			get { return _evaluationType; }
			set { _evaluationType = value; }
		}

		public ActiveDirectoryUnitInformation[] LDAPCriterias
		{
			// Returns a new array on each read, so resizing it does not affect the stored list,
			// though its elements are the stored objects.
			get { return _ldapCriteriaList.ToArray(); }
			set
			{
				int count = value.Length;

				_ldapCriteriaList = new List<ActiveDirectoryUnitInformation>( count );

				for ( int x = 0; x != count; x++ )
				{
					// Each entry is cloned so later changes to the caller's objects leave the
					// criteria unchanged; a null array or null element throws.
					_ldapCriteriaList.Add( value[ x ].Clone() );
				}

				// Orders criteria by AdsPath length, longest first; Equals compares the lists
				// position by position, so this order also matters for equality.
				_ldapCriteriaList.Sort( ( s1, s2 ) => ( s1.AdsPath.Length.CompareTo( s2.AdsPath.Length ) ) * -1 );
			}
		}

		public static readonly UserTypeEnum[] ALL_USERTYPES = { UserTypeEnum.All };

		public enum EvaluationTypeEnum : byte
		{
			None = 0,
			Equals = 1,
			EndsWith = 2,
			// the name the Mail Gateway's upgrade (RunOnce) gives EndsWith: a user under one of the units
			UserInOneOf = EndsWith,
			// and the Exchange edition's upgrade (RunOnce): a user in the subtree of the unit
			Subtree = EndsWith,
			// and the administration's WebForms usergroup dialog: every user of the domains (in the subtree of a domain's root),
			// and the users of the organizational units chosen in its tree
			FullDomain = EndsWith,
			ContainerBased = Equals
		}

		/// <summary>
		/// Fallback for a missing JSON evaluation type, the same value the binary reader and the
		/// field initializer use.
		/// </summary>
		const EvaluationTypeEnum DEFAULT_EVALUATION_TYPE = EvaluationTypeEnum.Equals;

		public override uint Version
		{
			get { return VERSION; }
		}

		public override bool Equals( object obj )
		{
			return obj is EnterpriseActiveDirectoryUsergroupCriteriaEx && this.Equals( obj as EnterpriseActiveDirectoryUsergroupCriteriaEx );
		}

		public bool Equals( EnterpriseActiveDirectoryUsergroupCriteriaEx criteria )
		{
			if ( criteria != null )
			{
				if ( object.ReferenceEquals( this, criteria ) )
					return true;

				// Evaluation type is compared first, then user types and criteria in order, so the
				// same entries in a different order are not equal.
				if ( _evaluationType == criteria.EvaluationType && _ldapCriteriaList != null && criteria.LDAPCriterias != null )
				{
					int count = _userTypes.Length;
					int length = criteria._userTypes.Length;

					if ( count == length )
					{
						int index = 0;

						for ( ; index != count && _userTypes[ index ] == criteria._userTypes[ index ]; index++ ) { } // checks all element of the arrays

						if ( index == count )
						{
							count = _ldapCriteriaList.Count;
							length = criteria.LDAPCriterias.Length;

							if ( count == length )
							{
								index = 0;

								// criteria.LDAPCriterias builds a fresh array on every read; each
								// pair of elements is compared with the element's own Equals.
								for ( ; index != count && _ldapCriteriaList[ index ].Equals( criteria.LDAPCriterias[ index ] ); index++ ) { } // checks all element of the arrays

								if ( index == count )
									return true;
							}
						}
					}
				}
			}

			return false;
		}

		#endregion ActiveDirectoryUsergroupProvider

	}
}
