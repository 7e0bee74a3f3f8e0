/*
 * Holds the JSON data for mailbox search and state actions. A single-mailbox search request adds
 * an IncludePolicyGuid flag to the base search control request. Its response writes a result
 * count, one mailbox as a MailboxGridData row and an email address. A filter state request carries
 * a user state and the list of unique ids to apply it to, and Validate only accepts a non-empty id
 * list.
 */
using System;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls.JSON;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes.JSON
{
	public sealed class SearchSingleMailboxRequestData : SearchControlRequest
	{
		private const bool DEFAULT_INCLUDE_POLICYGUID = false;

		private bool _includePolicyGuid;

		public SearchSingleMailboxRequestData()
		{
			_includePolicyGuid = DEFAULT_INCLUDE_POLICYGUID;
		}

		internal bool IncludePolicyGuid
		{
			get { return _includePolicyGuid; }
		}

		/// <summary>
		/// The base search request reads its own attributes, and this adds IncludePolicyGuid, which
		/// stays false when absent.
		/// </summary>
		protected override JsonAttributeDeserializer[] GetCustomAttributes( JsonReader reader )
		{
			return new JsonAttributeDeserializer[]
			{
				reader.CreateAttributeDeserializer( "IncludePolicyGuid" , delegate( bool v )
				{
					_includePolicyGuid = v;
				} , DEFAULT_INCLUDE_POLICYGUID, true ),
			};
		}
	}

	public sealed class SearchSingleMailboxResponseData : IJSONWritableObject, IJSONWritableObjectWithSurrogate
	{
		private readonly int _resultCount;
		private readonly MailboxGridData _user;
		private readonly String _emailAddress;

		internal SearchSingleMailboxResponseData( int resultCount, IPluginUser user, String emailAddress, bool includePolicyGuid = false )
		{
			_resultCount = resultCount;
			// The user is wrapped into a grid row at construction, so the response serializes the
			// same row shape the mailbox grid uses, with or without policy guids.
			_user = new MailboxGridData( user, includePolicyGuid );
			_emailAddress = emailAddress;
		}

		public void JsonSerialize( JsonWriter writer )
		{
			writer.Serialize(
				writer.CreateAttributeSerializer( "ResultCount", _resultCount , true ),
				writer.CreateAttributeSerializer( "Mailbox", _user, true ),
				writer.CreateAttributeSerializer( "EmailAddress", _emailAddress, true )
			);
		}
	}

	public sealed class SetMailboxFilterStateRequestData : IJSONReadableObject, IJSONReadableObjectWithSurrogate
	{
		private System.Collections.Generic.List< Guid > _uniqueIDList;
		private UserStateEnum _userState;

		public SetMailboxFilterStateRequestData()
		{
		}

		public void JsonDeserialize( JsonReader reader )
		{
			reader.Deserialize
			(
				reader.CreateAttributeDeserializer( "UserState", delegate( int v )
				{
					// Any integer is cast to the enum as it stands, and a missing attribute gives
					// 0.
					_userState = ( UserStateEnum )v;
				} , 0, true ),

				reader.CreateAttributeDeserializer<Guid>( "UniqueIDs", delegate( System.Collections.Generic.List< Guid > v )
				{
					_uniqueIDList = v;
				} , null, true )
			);
		}

		internal System.Collections.Generic.List< Guid> UniqueIDList
		{
			get { return _uniqueIDList; }
		}

		internal UserStateEnum UserState
		{
			get { return _userState; }
		}

		/// <summary>
		/// Only the id list is checked, so a state of 0 passes validation.
		/// </summary>
		internal bool Validate()
		{
			return _uniqueIDList != null && _uniqueIDList.Count != 0;
		}
	}
}
