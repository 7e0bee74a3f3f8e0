/*
 * Reads a JSON request that sets the filter order of one policy for one mail direction.
 * JsonDeserialize fills the policy Guid, the filter Guid list and the direction, and Validate
 * reports whether the policy and list can be used.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies.JSON
{
	public sealed class SetPolicyFilterOrderRequestData : IJSONReadableObject
	{
		private Guid _policyGuid;
		private MailDirectionEnum _mailDirection;
		private List<Guid> _filterGuids;

		public SetPolicyFilterOrderRequestData()
		{
		}

		#region IJSONReadableObject Members

		public void JsonDeserialize(JsonReader reader)
		{
			// MailDirection gets the same int-to-byte narrowing and default 1 as in the toggle
			// request; FilterGuids defaults to null.
			reader.Deserialize(
				reader.CreateAttributeDeserializer("PolicyGuid", delegate(Guid v) { _policyGuid = v; }, Guid.Empty, true),
				reader.CreateAttributeDeserializer<Guid>("FilterGuids", delegate(List<Guid> v) { _filterGuids = v; }, null, true),
				reader.CreateAttributeDeserializer("MailDirection", delegate(int v) { _mailDirection = (MailDirectionEnum) (byte) v; }, 1, true)
				);
		}

		#endregion

		internal Guid PolicyGuid
		{
			get { return _policyGuid; }
		}

		internal List<Guid> FilterGuids
		{
			get { return _filterGuids; }
		}

		internal MailDirectionEnum MailDirection
		{
			get { return _mailDirection; }
		}

		/// <summary>
		/// The direction is not checked, so any byte value passes; a null or empty list, or an
		/// empty policy Guid, gives false.
		/// </summary>
		internal bool Validate()
		{
			return _filterGuids != null && _filterGuids.Count != 0 && _policyGuid != Guid.Empty;
		}
	}
}
