using System;
using System.Collections.Generic;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls.Datagrid.JSON;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes.JSON
{
	/// <summary>
	/// Request datastructure for the JSON Datagrid populate web method.
	/// </summary>
	public sealed class MailboxGridDataRequest : DataGridDataRequest
	{
		/// <summary>
		/// Default for including policy guids.
		/// </summary>
		internal const bool DEFAULT_INCLUDE_POLICYGUID = false;

		private bool _includePolicyGuid;

		/// <summary>
		/// Stays null unless the client sends excludeUserUniqueIDs; readers must allow for null.
		/// </summary>
		private List<Guid> _excludeUserUniqueIDs;

		/// <summary>
		/// Constructor.
		/// </summary>
		public MailboxGridDataRequest()
		{
		}

		/// <summary>
		/// <see langword="True" /> to include policy guids in the serialization, otherwise <see langword="false" />.
		/// </summary>
		internal bool IncludePolicyGuid
		{
			get { return _includePolicyGuid; }
		}

		internal List<Guid> ExcludeUserUniqueIDs
		{
			get { return _excludeUserUniqueIDs; }
		}

		protected override void WebDeserialize( RequestHandlerContext context )
		{
			base.WebDeserialize( context );

			// Reads the flag from the request values; the JSON deserializer below can also set it,
			// and whichever runs last wins.
			_includePolicyGuid = context.GetRequestValue( "includePolicyGuid", DEFAULT_INCLUDE_POLICYGUID );
		}

		protected override JsonAttributeDeserializer[] GetAttributeDeserializers( JsonReader reader )
		{
			return new JsonAttributeDeserializer[]
			{
				reader.CreateAttributeDeserializer( "includePolicyGuid", delegate( bool v )
				{
					_includePolicyGuid = v;
				} , DEFAULT_INCLUDE_POLICYGUID, true ),

				reader.CreateAttributeDeserializer<Guid>( "excludeUserUniqueIDs", delegate( List<Guid> v )
				{
					_excludeUserUniqueIDs = v;
				} , null, true ),
			};
		}
	}
}
