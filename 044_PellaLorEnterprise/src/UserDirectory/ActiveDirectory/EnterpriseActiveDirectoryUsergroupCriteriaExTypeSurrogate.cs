/*
 * Lets the JSON serializer handle this criteria class and the IUsergroupCriteria interface:
 * reading builds a fresh criteria object and fills it from the reader, and writing hands the value
 * to its own JsonSerialize.
 */
using System;

using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.UserDirectory;

namespace PellaLor.Enterprise.UserDirectory.ActiveDirectory
{
	public sealed class EnterpriseActiveDirectoryUsergroupCriteriaExTypeSurrogate : IJSONSerializationTypeSurrogate
	{
		public bool CanConvert( Type objectType )
		{
			// Matches only these two exact types, not other types that implement the interface.
			return typeof( EnterpriseActiveDirectoryUsergroupCriteriaEx ) == objectType || typeof( IUsergroupCriteria ) == objectType;
		}

		public object JsonDeserialize( JsonReader reader )
		{
			EnterpriseActiveDirectoryUsergroupCriteriaEx criteria = new EnterpriseActiveDirectoryUsergroupCriteriaEx();
			( criteria as IJSONReadableObjectWithSurrogate ).JsonDeserialize( reader );
			return criteria;
		}

		public void JsonSerialize( JsonWriter writer, object value )
		{
			( value as IJSONWritableObjectWithSurrogate ).JsonSerialize( writer );
		}
	}
}
