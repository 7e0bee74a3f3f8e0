/*
 * Holds one directory group as a name and object GUID, with no setters, so a group can only be set
 * up through the constructor or one of the deserializers. The binary form is the name followed by
 * the GUID, and the two serialize methods must keep that order. The JSON form uses the attributes
 * Name and ObjectGuid.
 */
using System;
using System.Runtime.Serialization;

using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.UserDirectory.ActiveDirectory
{
	[Serializable]
	public sealed class EnterpriseActiveDirectoryGroup : FastSerializableObject, IJSONSerializableObject
	{
		#region Instance Variables (2)

		private string _name;
		private Guid _objectGuid = Guid.Empty;

		#endregion Instance Variables

		#region Constructors (3)

		private EnterpriseActiveDirectoryGroup()
			: base()
		{
		}

		public EnterpriseActiveDirectoryGroup(
			string name,
			Guid objectGuid)
			: base()
		{
			_name = name;
			_objectGuid = objectGuid;
		}

		private EnterpriseActiveDirectoryGroup(
			SerializationInfo info,
			StreamingContext context
			)
			: base(info, context)
		{
		}

		#endregion Constructors


		#region Overrides (2)

		public override void DeserializeObjectData(
			SerializationReader reader)
		{
			_name = reader.ReadString();
			_objectGuid = reader.ReadGuid();
		}

		public override void SerializeObjectData(
			SerializationWriter writer)
		{
			writer.Write(_name);
			writer.Write(_objectGuid);
		}

		#endregion Overrides

		#region Properties (2)

		public string Name
		{
			get { return _name; }
		}

		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}

		#endregion Properties

		#region IJSONSerializableObject Members

		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer<string>("Name", _name, true),
				writer.CreateAttributeSerializer("ObjectGuid", _objectGuid, true)
				);
		}

		public void JsonDeserialize(JsonReader reader)
		{
			// A missing attribute leaves its field at the default given here: a null name or an
			// empty GUID.
			reader.Deserialize(
				reader.CreateAttributeDeserializer("Name", delegate(string v) { _name = v; }, (string)null, true),
				reader.CreateAttributeDeserializer("ObjectGuid", delegate(Guid v) { _objectGuid = v; }, default(Guid), true)
				);
		}

		#endregion

		#region Methods (1)

		/// <summary>
		/// The group counts as valid only when it has a non-empty name and a non-empty GUID. For
		/// example, a group deserialized from JSON without ObjectGuid fails, because its GUID stays
		/// Guid.Empty.
		/// </summary>
		public bool Validate()
		{
			return
				!string.IsNullOrEmpty(_name) &&
				_objectGuid != Guid.Empty
				;
		}

		#endregion Methods
	}
}
