/*
 * Empty settings for the delete action. Validate always succeeds, the JSON methods write and read
 * nothing, and Clone returns a fresh instance because there is no state to copy.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Policy.PolicyAction.Delete
{
	[Serializable]
	public sealed class DeletePolicyActionSettings : PellaLor.Common.Data.Settings, IPolicyActionSettings, IAutomateSerialization
	{
		#region Constructors

		public DeletePolicyActionSettings()
		{
		}

		/// <summary>
		/// There are no fields, so nothing is copied; any field added later must be copied here for
		/// Clone to carry it.
		/// </summary>
		private DeletePolicyActionSettings(DeletePolicyActionSettings clone)
		{
		}

		public DeletePolicyActionSettings(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#endregion

		#region Implementation of IPolicyActionSettings

		public bool Validate()
		{
			return true;
		}

		#endregion

		#region Implementation of IJSONSerializableObject

		public void JsonSerialize(JsonWriter writer)
		{
		}

		#endregion

		#region Implementation of IJSONDeserializableObject

		public void JsonDeserialize(JsonReader reader)
		{
		}

		#endregion

		public IPolicyActionSettings Clone()
		{
			return new DeletePolicyActionSettings(this);
		}
	}
}
