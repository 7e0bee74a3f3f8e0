/*
 * Base for settings objects that serialize through the fast serializer with a version number in
 * front. The writer puts Version first and the reader reads it back before each hands over to its
 * callback. A type that implements IAutomateSerialization gets a reflection-based callback that
 * stores its instance fields by name. Any other type must override both callbacks, or they throw.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Reflection;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Data
{
	/// <summary>
	/// Defines the basic structure of the Settings class which is to be intergrated with the Configuration system of Whiteshark.NET
	/// </summary>
	[Serializable]
	abstract public class Settings : FastSerializableObject, ISettings
	{
		protected Settings() { }
		protected Settings(SerializationInfo info, StreamingContext context) : base (info, context) { }
		public override void SerializeObjectData(SerializationWriter writer)
		{
			((BinaryWriter) writer).Write(Version);
			// The version is written before the callback's data, which matches
			// DeserializeObjectData reading it first.
			SerializeObjectDataCallback(writer);
		}
		public virtual void SerializeObjectDataCallback(SerializationWriter writer)
		{
			if (this is IAutomateSerialization)
			{
				// We automatically serialize fields and their values truing to write faster
				var dictionary = new Dictionary<String, Object>();
				FieldInfo[] fields = this.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
				for(int i = 0, count = fields.Length; i != count; i++)
				{
					// Public and non-public instance fields alike are written, keyed by field
					// name.
					dictionary.Add(fields[i].Name, fields[i].GetValue(this));
				}
				
				writer.Write<String, Object>(dictionary); 
			}
			else
			{
				throw new NotImplementedException("Class does not inherit from IAutomateSerialization - override SerializeObjectDataCallback(), DeserializeObjectDataCallback() and Version");
			}
		}
		public override void DeserializeObjectData(SerializationReader reader)
		{
			// This method is a fall-back method that the Callback method works from.
			this.DeserializeObjectDataCallback(new SerializationReaderProxy(reader), reader.ReadUInt32());
		}
		public virtual void DeserializeObjectDataCallback(SerializationReaderProxy reader, UInt32 version)
		{
			if (this is IAutomateSerialization)
			{
				// We automatically deserialize fields and their values
				var dictionaryResult = new Dictionary<String, FieldInfo>();
				FieldInfo[] fields = this.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
				for(int i = 0, count = fields.Length; i != count; i++)
				{
					dictionaryResult.Add(fields[i].Name, fields[i]);
				}

				// A stream entry whose name the type no longer has is skipped, and a field missing
				// from the stream keeps its current value, so adding or removing fields still
				// reads back; the version number is not consulted here.
				Dictionary<String, Object> deserializedDictionaryObjects = reader.ReadDictionary<String, Object>(new Dictionary<string, object>());

				// overwrite previous values
				FieldInfo lookup;
				foreach (String header in deserializedDictionaryObjects.Keys)
				{
					if (dictionaryResult.TryGetValue(header, out lookup))
					{
						lookup.SetValue(this, deserializedDictionaryObjects[header]);
					}
				}
			}
			else
			{
				throw new NotImplementedException("Class does not inherit from IAutomateSerialization - override SerializeObjectDataCallback(), DeserializeObjectDataCallback() and Version");
			}
		}
		virtual public UInt32 Version
		{
			// Types that write their own callbacks override this so the reader can tell their
			// formats apart.
			get { return 0; }
		}
	}
}
