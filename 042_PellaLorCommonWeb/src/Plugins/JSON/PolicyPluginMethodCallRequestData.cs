/*
 * Holds the policy Guid, module Guid and mail direction that pick out which policy plugin a web
 * method call targets. It is filled from either a JSON body or a query string. Both readers use
 * the same three names and apply the same defaults when a value is absent: Guid.Empty for the
 * Guids and Incoming for the direction. The properties have no setters, so only a deserialize call
 * changes them.
 */
using System;

using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.IO.Serialization.QueryString;
using PellaLor.Common.IO.Serialization.Web;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Web.Plugins.JSON
{
	public sealed class PolicyPluginMethodCallRequestData:
			IWebReadableObject,
			IJSONReadableObjectWithSurrogate,
			IQueryStringReadableObject
	{
		private Guid _policyGuid;
		private Guid _moduleGuid;
		private MailDirectionEnum _mailDirection;

		public Guid PolicyGuid
		{
			get { return _policyGuid; }
		}

		public Guid ModuleGuid
		{
			get { return _moduleGuid; }
		}

		public MailDirectionEnum MailDirection
		{
			get { return _mailDirection; }
		}

#region IJSONReadableObjectWithSurrogate Members

		public void JsonDeserialize(JsonReader reader)
		{
			// The direction arrives as a number and is cast to the enum, and a cast to an enum
			// does not check that the number names a defined member.
			reader.Deserialize(
					reader.CreateAttributeDeserializer("PolicyGuid", jsonValue => _policyGuid = jsonValue, Guid.Empty, true),
					reader.CreateAttributeDeserializer("ModuleGuid", jsonValue => _moduleGuid = jsonValue, Guid.Empty, true),
					reader.CreateAttributeDeserializer("MailDirection", jsonValue => _mailDirection = (MailDirectionEnum)jsonValue, (byte)MailDirectionEnum.Incoming, true));
		}

#endregion

#region IQueryStringReadableObject Members

		public void QueryStringDeserialize(QueryStringReader reader)
		{
			_policyGuid = reader.ReadGuid("PolicyGuid", Guid.Empty);
			_moduleGuid = reader.ReadGuid("ModuleGuid", Guid.Empty);
			// ReadByte returns the raw number, and the cast keeps it even when no
			// MailDirectionEnum member has that value.
			_mailDirection = (MailDirectionEnum)reader.ReadByte("MailDirection", (byte)MailDirectionEnum.Incoming);
		}

#endregion
	}
}
