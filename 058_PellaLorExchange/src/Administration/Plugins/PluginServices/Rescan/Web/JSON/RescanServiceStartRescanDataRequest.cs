using PellaLor.Common.IO.Serialization.JSON;
using System.Collections.Generic;
using System;

namespace PellaLor.Exchange.Administration.Plugins.PluginServices.Rescan.Web.JSON
{
	/// <summary>
	/// Request body for starting a rescan. It is only read from JSON and carries the mailboxes
	/// chosen in the dialog.
	/// </summary>
	public sealed class RescanServiceStartRescanDataRequest : IJSONReadableObject
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="RescanServiceStartRescanDataRequest"/> class.
        /// </summary>
        public RescanServiceStartRescanDataRequest()
		{
		}

		#region ATTRIBUTES

		private List<Guid> _uniqueUserIDs;

		#endregion ATTRIBUTES

		#region PROPERTIES

		/// <summary>
		/// Gets unique user identifiers.
		/// </summary>
        internal List<Guid> UniqueUserIDs
		{
			// Stays null until JsonDeserialize has run.
			get { return _uniqueUserIDs; }
		}

		#endregion PROPERTIES

		#region FUNCTIONS

		/// <summary>
		/// Populates the instance of this class with the serialized parameters read from the specified stream.
		/// </summary>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="reader"/> is null.
		/// </exception>
		/// <exception cref="PellaLor.Common.IO.Serialization.JSON.JsonParseException">
		/// <para>Expectations were not met regarding the character content of the input.</para>
		/// </exception>
		/// <exception cref="PellaLor.Common.IO.Serialization.JSON.JsonDeserializationException">
		/// <para>The structure of the complete JSON object is incorrect.</para>
		/// </exception>
		public void JsonDeserialize(JsonReader reader)
		{
			// The attribute name must match the key sent by the client script. The final argument
			// passes true, which the other attribute calls here also use for required attributes.
			reader.Deserialize(reader.CreateAttributeDeserializer<Guid>("UniqueUserIDs", v => _uniqueUserIDs = v, null, true));
		}

		#endregion FUNCTIONS
	}
}
