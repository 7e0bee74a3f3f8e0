using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PellaLor.Common;
using PellaLor.Common.Core;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService
{
	/// <summary>
	/// Catch-all mailbox information class
	/// </summary>
	[Serializable]
	public sealed class ExtendedSMTPFilteringCatchAllMailboxInfo : Settings, IJSONSerializableObject, ICloneable<ExtendedSMTPFilteringCatchAllMailboxInfo>
	{
		/// <summary>
		/// Written with the data and checked in DeserializeObjectDataCallback; a layout change
		/// needs a new number and a matching read branch.
		/// </summary>
		private const uint VERSION = 1;

		/// <summary>
		/// The unique user ID
		/// </summary>
		internal Guid UniqueUserID;

		/// <summary>
		/// The domain list
		/// </summary>
		internal WildcardList DomainList = new WildcardList(0);

		/// <summary>
		/// Initializes a new instance of the ExtendedSMTPFilteringCatchAllMailboxInfo class.
		/// </summary>
		public ExtendedSMTPFilteringCatchAllMailboxInfo()
		{
			// empty constructor
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="clone">The ExtendedSMTPFilteringCatchAllMailboxInfo instance to clone</param>
		private ExtendedSMTPFilteringCatchAllMailboxInfo(ExtendedSMTPFilteringCatchAllMailboxInfo clone)
		{
			// Guid is a value type, so assignment copies it.
			this.UniqueUserID = clone.UniqueUserID;
			// The domain list is cloned so the copy and the source do not share it; this throws if
			// the source list is null.
			this.DomainList = clone.DomainList.Clone();
		}

		/// <summary>
		/// Initializes a new instance of the ExtendedSMTPFilteringCatchAllMailboxInfo class.
		/// </summary>
		internal ExtendedSMTPFilteringCatchAllMailboxInfo(Guid uniqueUserID, WildcardList domainList)
		{
			this.UniqueUserID = uniqueUserID;
			// The caller's list is kept by reference, not copied, so later changes the caller
			// makes to it show up here.
			this.DomainList = domainList;
		}

		/// <summary>
		/// Initializes a new instance of the ExtendedSMTPFilteringCatchAllMailboxInfo class using the specified reader.
		/// </summary>
		/// <param name="reader">The reader to use to initialize this instance.</param>
		public ExtendedSMTPFilteringCatchAllMailboxInfo(SerializationReader reader)
			: base(reader)
		{
			// empty constructor
		}

		/// <summary>
		/// Serialization constructor
		/// </summary>
		/// <param name="info">The SerializationInfo instance is used to deserialize this instance.</param>
		/// <param name="context">The StreamingContext instance describes the source and destination of the serialized stream.</param>
		private ExtendedSMTPFilteringCatchAllMailboxInfo(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// empty constructor
		}

		/// <summary>
		/// Serialize the object data callback
		/// </summary>
		/// <param name="writer">The SerializationWriter to write the serialized data into</param>
		public override void SerializeObjectDataCallback(SerializationWriter writer)
		{
			// The write order must match the version 1 read: user ID first, then the domain list
			// as an object.
			writer.Write(this.UniqueUserID);
			// Writing through WriteObject lets the reader restore the list with ReadObject.
			writer.WriteObject(this.DomainList);
		}

		/// <summary>
		/// Deserialize the object data callback
		/// </summary>
		/// <param name="reader">The SerializationReaderProxy to read the serialized data from</param>
		/// <param name="version">The serialized version of the data</param>
		public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
		{
			// Any other version leaves the defaults from the constructor in place.
			if (version == 1)
			{
				this.UniqueUserID = reader.ReadGuid(Guid.Empty);
				// If the stored object is missing or is not a WildcardList, the "as" cast gives
				// null here instead of an empty list.
				this.DomainList = reader.ReadObject(null) as WildcardList;
			}
		}

		/// <summary>
		/// Gets the version of the serialized data for this object.
		/// </summary>
		public override uint Version
		{
			// Stored with the serialized data to pick the read branch later.
			get { return VERSION; }
		}

		#region IJSONSerializableObject Members

		/// <summary>
		/// Performs the serialization of the object based upon the current settings, using the specified JSON writer.
		/// </summary>
		/// <param name="writer">The JSON writer to write the object state with.</param>
		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("UniqueUserID", this.UniqueUserID, true),
				writer.CreateAttributeSerializer<WildcardList>("DomainList", this.DomainList, true)
			);
		}

		/// <summary>
		/// Performs the deserialization of the object using the specified JSON reader.
		/// </summary>
		/// <param name="reader">The JSON reader to use when loading the serialized object.</param>
		public void JsonDeserialize(JsonReader reader)
		{
			// A missing domain list falls back to a new empty WildcardList, unlike the binary
			// path, which can leave it null.
			reader.Deserialize(
				reader.CreateAttributeDeserializer<Guid>("UniqueUserID", v => this.UniqueUserID = v, Guid.Empty, true),
				reader.CreateAttributeDeserializer<WildcardList>("DomainList", v => this.DomainList = v, new WildcardList(0), true)
			);
		}

		#endregion

		#region ICloneable<ExtendedSMTPFilteringCatchAllMailboxInfo> Members

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new object that is a copy of this instance.</returns>
		public ExtendedSMTPFilteringCatchAllMailboxInfo Clone()
		{
			// Uses the copy constructor, so the domain list is cloned, not shared.
			return new ExtendedSMTPFilteringCatchAllMailboxInfo(this);
		}

		#endregion
	}

	/// <summary>
	/// A typed list for ExtendedSMTPFilteringCatchAllMailboxInfo objects
	/// </summary>
	[Serializable]
	public sealed class ExtendedSMTPFilteringCatchAllMailboxInfoList : FastSerializableList<ExtendedSMTPFilteringCatchAllMailboxInfo>, ICloneable<ExtendedSMTPFilteringCatchAllMailboxInfoList>
	{
		/// <summary>
		/// Initializes a new instance of the ExtendedSMTPFilteringCatchAllMailboxInfoList class.
		/// </summary>
		public ExtendedSMTPFilteringCatchAllMailboxInfoList()
		{
			// empty constructor code
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="clone">The ExtendedSMTPFilteringCatchAllMailboxInfoList instance to clone</param>
		private ExtendedSMTPFilteringCatchAllMailboxInfoList(ExtendedSMTPFilteringCatchAllMailboxInfoList clone) : base((IEnumerable<ExtendedSMTPFilteringCatchAllMailboxInfo>)clone)
		{
			// empty constructor code
		}

		/// <summary>
		/// Initializes a new instance of the ExtendedSMTPFilteringCatchAllMailboxInfoList class.
		/// </summary>
		internal ExtendedSMTPFilteringCatchAllMailboxInfoList(int capacity)
			: base(capacity)
		{
			// empty constructor
		}

		/// <summary>
		/// Initializes a new instance of the ExtendedSMTPFilteringCatchAllMailboxInfoList class.
		/// </summary>
		internal ExtendedSMTPFilteringCatchAllMailboxInfoList(IEnumerable<ExtendedSMTPFilteringCatchAllMailboxInfo> collection)
			: base(collection)
		{
			// empty constructor
		}

		/// <summary>
		/// Initializes a new instance of the ExtendedSMTPFilteringCatchAllMailboxInfoList class using the specified reader.
		/// </summary>
		/// <param name="reader">The reader to use to initialize this list.</param>
		internal ExtendedSMTPFilteringCatchAllMailboxInfoList(SerializationReader reader)
			: base(reader)
		{
			// empty constructor
		}

		/// <summary>
		/// Serialization constructor
		/// </summary>
		/// <param name="info">The SerializationInfo instance is used to deserialize this instance.</param>
		/// <param name="context">The StreamingContext instance describes the source and destination of the serialized stream.</param>
		private ExtendedSMTPFilteringCatchAllMailboxInfoList(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// empty constructor
		}

		#region ICloneable<ExtendedSMTPFilteringCatchAllMailboxInfoList> Members

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new object that is a copy of this instance.</returns>
		public ExtendedSMTPFilteringCatchAllMailboxInfoList Clone()
		{
			// Copies the item references only; both lists hold the same catch-all objects.
			return new ExtendedSMTPFilteringCatchAllMailboxInfoList(this);
		}

		#endregion
	}
}
