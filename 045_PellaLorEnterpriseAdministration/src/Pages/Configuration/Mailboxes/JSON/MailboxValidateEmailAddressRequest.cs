/*
 * Reads an email address check request from JSON: a user group id, an address and a user id. A
 * missing Guid defaults to Guid.Empty and a missing address defaults to null. The address is
 * trimmed after reading. Validate then requires a group that is neither empty nor the global one,
 * and an address that is not empty.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes.JSON
{
	public sealed class MailboxValidateEmailAddressRequest : IJSONReadableObject, IJSONReadableObjectWithSurrogate
	{
		private String _emailAddress;
		private Guid _usergroupID;
		private Guid _uniqueUserID;

		internal String EmailAddress
		{
			get { return _emailAddress; }
		}

		internal Guid UsergroupID
		{
			get { return _usergroupID; }
		}

		internal Guid UniqueUserID
		{
			get { return _uniqueUserID; }
		}

		public void JsonDeserialize( JsonReader reader )
		{
			reader.Deserialize
			(
				reader.CreateAttributeDeserializer( "UsergroupID", delegate( Guid v ) { _usergroupID = v; } , Guid.Empty, true ),
				reader.CreateAttributeDeserializer( "EmailAddress", delegate( String v ) { _emailAddress = v; } , null, true ),
				reader.CreateAttributeDeserializer( "UniqueUserID", delegate( Guid v ) { _uniqueUserID = v; } , Guid.Empty, true )
			);

			// Clean up email address
			if( _emailAddress != null )
				_emailAddress = _emailAddress.Trim();
		}

		/// <summary>
		/// Trimming runs in JsonDeserialize, so an address of only spaces is empty by now and fails
		/// here. The unique user id is not checked.
		/// </summary>
		internal Boolean Validate()
		{
			return _usergroupID != Guid.Empty
				&& _usergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID
                && String.IsNullOrEmpty(_emailAddress) == false;
		}
	}
}
