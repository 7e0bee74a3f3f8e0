/*
 * Writes the answer to a user group lookup as JSON. It holds the user's group and a count, both
 * given once through the constructor and kept read-only.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web;

namespace PellaLor.MailGateway.Administration.Pages.Login.JSON {
	internal sealed class GetUserUsergroupResponse : IJSONWritableObject {
		private readonly IUsergroup _usergroup;
		private readonly Int32 _totalCount;

		internal GetUserUsergroupResponse(IUsergroup usergroup, Int32 totalCount) {
			_usergroup = usergroup;
			_totalCount = totalCount;
		}

		public void JsonSerialize(JsonWriter writer) {
			// The login handler passes the count of all cached user groups, not of users, as
			// TotalCount.
			writer.Serialize(
				writer.CreateAttributeSerializer<IUsergroup>("Usergroup", _usergroup, true),
				writer.CreateAttributeSerializer<Int32>("TotalCount", _totalCount, true)
			);
		}
	}
}
