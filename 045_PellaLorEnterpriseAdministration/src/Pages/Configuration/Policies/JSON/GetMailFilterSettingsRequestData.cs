/*
 * Carries the identifiers for a mail filter settings lookup (policy, filter, mail direction and
 * user), read either from a query string or from a JSON body. Both readers use the same keys and
 * the same defaults, so either transport yields the same object for the same input.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.IO.Serialization.QueryString;
using PellaLor.Common.IO.Serialization.Web;
using PellaLor.Common.Resources.Text;
using BackendPlugin = PellaLor.Common.Plugin.v1;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies.JSON
{
	/// <summary>
	/// Handle serialization/deserialization of request data.
	/// </summary>
	public sealed class GetMailFilterSettingsRequestData : IWebReadableObject
	{
		public GetMailFilterSettingsRequestData() { }

		private Guid _policyGuid;
		internal Guid PolicyGuid
		{
			get { return _policyGuid; }
		}

		private Guid _filterGuid;
		internal Guid FilterGuid
		{
			get { return _filterGuid; }
		}

		private BackendPlugin.MailDirectionEnum _mailDirection;
		internal BackendPlugin.MailDirectionEnum MailDirection
		{
			get { return _mailDirection; }
		}

		private Guid _uniqueUserID;
		internal Guid UniqueUserID
		{
			get { return _uniqueUserID; }
		}

		#region IWebReadableObject Members

		/// <summary>
		/// An absent key leaves each Guid at Guid.Empty and the mail direction at 1. The integer is
		/// cast straight to the enum as read.
		/// </summary>
		public void QueryStringDeserialize(QueryStringReader reader)
		{
			_policyGuid = reader.ReadGuid("PolicyGuid", Guid.Empty);
			_filterGuid = reader.ReadGuid("FilterGuid", Guid.Empty);
			_mailDirection = (BackendPlugin.MailDirectionEnum)reader.ReadInt32("MailDirection", 1);
			_uniqueUserID = reader.ReadGuid("UniqueUserID", Guid.Empty);
		}

		#endregion

		#region IJSONReadableObject Members

		/// <summary>
		/// Keep these keys and defaults in step with QueryStringDeserialize, or the same request
		/// would parse differently depending on how it was sent.
		/// </summary>
		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer("PolicyGuid", delegate(Guid v) { this._policyGuid = v; }, Guid.Empty, true),
				reader.CreateAttributeDeserializer("FilterGuid", delegate(Guid v) { this._filterGuid = v; }, Guid.Empty, true),
				reader.CreateAttributeDeserializer("UniqueUserID", delegate(Guid v) { this._uniqueUserID = v; }, Guid.Empty, true),
				reader.CreateAttributeDeserializer("MailDirection", delegate(int v) { this._mailDirection = (BackendPlugin.MailDirectionEnum)v; }, 1, true)
				);
		}

		#endregion
	}
}
