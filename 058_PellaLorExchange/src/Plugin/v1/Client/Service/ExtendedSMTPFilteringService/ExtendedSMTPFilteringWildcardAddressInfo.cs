using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using PellaLor.Common;
using PellaLor.Common.Core;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService
{
	/// <summary>
	/// A wildcard address informaton class
	/// </summary>
	[Serializable]
	public sealed class ExtendedSMTPFilteringWildcardAddressInfo : Settings, IJSONSerializableObject, ICloneable<ExtendedSMTPFilteringWildcardAddressInfo>
	{
		/// <summary>
		/// Bumped to 2 when the binary layout changed from one address to a counted list;
		/// DeserializeObjectDataCallback still reads version 1 data, so any new layout needs a new
		/// number and a new branch there.
		/// </summary>
		private const uint VERSION = 2;

		/// <summary>
		/// The unique user ID
		/// </summary>
		internal Guid UniqueUserID;

		/// <summary>
		/// The wildcard email addresses
		/// </summary>
		internal List<string> WildcardEmailAddresses = new List<string>(1);

		/// <summary>
		/// Initializes a new instance of the ExtendedSMTPFilteringWildcardAddressInfo class.
		/// </summary>
		public ExtendedSMTPFilteringWildcardAddressInfo()
		{
			// empty constructor
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="clone">The ExtendedSMTPFilteringWildcardAddressInfo instance to clone</param>
		private ExtendedSMTPFilteringWildcardAddressInfo(ExtendedSMTPFilteringWildcardAddressInfo clone) : this()
		{
			// Guid is a value type, so plain assignment already gives an independent copy.
			this.UniqueUserID = clone.UniqueUserID;
			// The address list is copied so the clone and the source can be changed separately.
			this.WildcardEmailAddresses = CloneableHelper.Clone(clone.WildcardEmailAddresses);
		}

		/// <summary>
		/// Initializes a new instance of the ExtendedSMTPFilteringWildcardAddressInfo class.
		/// </summary>
		internal ExtendedSMTPFilteringWildcardAddressInfo(Guid uniqueUserID, string wildcardEmailAddress)
		{
			this.UniqueUserID = uniqueUserID;
			// Only the instance field initializer has run here, so the list starts empty and this
			// constructor leaves exactly one address in it.
			this.WildcardEmailAddresses.Add(wildcardEmailAddress);
		}

		/// <summary>
		/// Initializes a new instance of the ExtendedSMTPFilteringWildcardAddressInfo class using the specified reader.
		/// </summary>
		/// <param name="reader">The reader to use to initialize this instance.</param>
		public ExtendedSMTPFilteringWildcardAddressInfo(SerializationReader reader)
			: base(reader)
		{
			// empty constructor
		}

		/// <summary>
		/// Serialization constructor
		/// </summary>
		/// <param name="info">The SerializationInfo instance is used to deserialize this instance.</param>
		/// <param name="context">The StreamingContext instance describes the source and destination of the serialized stream.</param>
		private ExtendedSMTPFilteringWildcardAddressInfo(SerializationInfo info, StreamingContext context)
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
			// The write order here must match the version 2 branch of
			// DeserializeObjectDataCallback: user ID, then the Int32 count, then each string.
			writer.Write(this.UniqueUserID);

			// The count is written first so the reader knows how many strings follow; zero writes
			// just the count and reads back as an empty list.
			int cntWildcardEmailAddresses = this.WildcardEmailAddresses.Count;
			((BinaryWriter)writer).Write(cntWildcardEmailAddresses);
			// Strings go through the BinaryWriter overload, which prefixes each one with its
			// length.
			for (int a = 0; a < cntWildcardEmailAddresses; a++)
			{
				((BinaryWriter)writer).Write(this.WildcardEmailAddresses[a]);
			}
		}

		/// <summary>
		/// Deserialize the object data callback
		/// </summary>
		/// <param name="reader">The SerializationReaderProxy to read the serialized data from</param>
		/// <param name="version">The serialized version of the data</param>
		public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
		{
			// Versions other than 1 and 2 are skipped silently, leaving the ID and list at their
			// constructor defaults.
			if (version == 2)
			{
				this.UniqueUserID = reader.ReadGuid(Guid.Empty);

				// A missing count reads as 0, which gives an empty list.
				int cntWildcardEmailAddresses = reader.ReadInt32(0);
				// The list is replaced instead of appended to, so addresses set before
				// deserializing are dropped.
				this.WildcardEmailAddresses = new List<string>(cntWildcardEmailAddresses);
				for (int a = 0; a < cntWildcardEmailAddresses; a++)
				{
					// Null entries are skipped, so the list may end up shorter than the stored
					// count.
					string item = reader.ReadString(null);
					if (item != null)
						this.WildcardEmailAddresses.Add(item);
				}
			}
			else if (version == 1)
			{
				// Version 1 stored a single address with no count; it is appended to the default
				// list so old data loads as a one-item list.
				this.UniqueUserID = reader.ReadGuid(Guid.Empty);
				string item = reader.ReadString(null);
				if (item != null)
					this.WildcardEmailAddresses.Add(item);
			}
		}

		/// <summary>
		/// Gets the version of the serialized data for this object.
		/// </summary>
		public override uint Version
		{
			// Written with the data so the reader can choose the matching branch in
			// DeserializeObjectDataCallback.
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
				writer.CreateAttributeSerializer<List<string>>("WildcardEmailAddresses", this.WildcardEmailAddresses, true)
			);
		}

		/// <summary>
		/// Performs the deserialization of the object using the specified JSON reader.
		/// </summary>
		/// <param name="reader">The JSON reader to use when loading the serialized object.</param>
		public void JsonDeserialize(JsonReader reader)
		{
			// If the addresses are missing, a new one-slot empty list is used, so
			// WildcardEmailAddresses is not left null by this default.
			reader.Deserialize(
				reader.CreateAttributeDeserializer<Guid>("UniqueUserID", v => this.UniqueUserID = v, Guid.Empty, true),
				reader.CreateAttributeDeserializer<string>("WildcardEmailAddresses", (List<string> v) => this.WildcardEmailAddresses = v, new List<string>(1), true)
			);
		}

		#endregion

		#region ICloneable<ExtendedSMTPFilteringWildcardAddressInfo> Members

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new object that is a copy of this instance.</returns>
		public ExtendedSMTPFilteringWildcardAddressInfo Clone()
		{
			// Goes through the copy constructor, so the address list is copied rather than shared.
			return new ExtendedSMTPFilteringWildcardAddressInfo(this);
		}

		#endregion
	}

	/// <summary>
	/// A typed list for ExtendedSMTPFilteringWildcardAddressInfo objects
	/// </summary>
	[Serializable]
	public sealed class ExtendedSMTPFilteringWildcardAddressInfoList : FastSerializableList<ExtendedSMTPFilteringWildcardAddressInfo>, ICloneable<ExtendedSMTPFilteringWildcardAddressInfoList>
	{
		/// <summary>
		/// Initializes a new instance of the ExtendedSMTPFilteringWildcardAddressInfoList class.
		/// </summary>
		public ExtendedSMTPFilteringWildcardAddressInfoList()
		{
			// empty constructor code
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="clone">The ExtendedSMTPFilteringWildcardAddressInfoList instance to clone</param>
		private ExtendedSMTPFilteringWildcardAddressInfoList(ExtendedSMTPFilteringWildcardAddressInfoList clone) : base((IEnumerable<ExtendedSMTPFilteringWildcardAddressInfo>)clone)
		{
			// empty constructor code
		}

		/// <summary>
		/// Initializes a new instance of the ExtendedSMTPFilteringWildcardAddressInfoList class.
		/// </summary>
		internal ExtendedSMTPFilteringWildcardAddressInfoList(int capacity)
			: base(capacity)
		{
			// empty constructor
		}

		/// <summary>
		/// Initializes a new instance of the ExtendedSMTPFilteringWildcardAddressInfoList class.
		/// </summary>
		internal ExtendedSMTPFilteringWildcardAddressInfoList(IEnumerable<ExtendedSMTPFilteringWildcardAddressInfo> collection)
			: base(collection)
		{
			// empty constructor
		}

		/// <summary>
		/// Initializes a new instance of the ExtendedSMTPFilteringWildcardAddressInfoList class using the specified reader.
		/// </summary>
		/// <param name="reader">The reader to use to initialize this list.</param>
		internal ExtendedSMTPFilteringWildcardAddressInfoList(SerializationReader reader)
			: base(reader)
		{
			// empty constructor
		}

		/// <summary>
		/// Serialization constructor
		/// </summary>
		/// <param name="info">The SerializationInfo instance is used to deserialize this instance.</param>
		/// <param name="context">The StreamingContext instance describes the source and destination of the serialized stream.</param>
		private ExtendedSMTPFilteringWildcardAddressInfoList(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// empty constructor
		}

		#region ICloneable<ExtendedSMTPFilteringWildcardAddressInfoList> Members

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new object that is a copy of this instance.</returns>
		public ExtendedSMTPFilteringWildcardAddressInfoList Clone()
		{
			// The base constructor gets the same item references, so items are shared between the
			// two lists rather than cloned one by one.
			return new ExtendedSMTPFilteringWildcardAddressInfoList(this);
		}

		#endregion
	}
}
