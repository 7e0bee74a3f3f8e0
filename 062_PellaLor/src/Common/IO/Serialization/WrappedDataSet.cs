using System;
using System.Data;
using System.IO;
using System.Runtime.Serialization;

namespace PellaLor.Common.IO.Serialization
{
	/// <summary>
	/// Carries a DataSet through the fast serialization (ObjectSerializer wraps every plain DataSet
	/// in one, ObjectDeserializer unwraps it). The DataSet is stored as its XML with the schema.
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class WrappedDataSet : FastSerializableObject
	{
		private DataSet _dataSet;

		/// <summary>
		/// Constructor for the reader; DeserializeObjectData fills the DataSet.
		/// </summary>
		private WrappedDataSet()
		{
		}

		/// <summary>
		/// Wraps the DataSet.
		/// </summary>
		/// <param name="dataSet">The DataSet to carry; may be null.</param>
		public WrappedDataSet(DataSet dataSet)
		{
			_dataSet = dataSet;
		}

		/// <summary>
		/// Constructor for formatter serialization.
		/// </summary>
		/// <param name="info">Serialization Information</param>
		/// <param name="context">Streaming Context</param>
		private WrappedDataSet(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// The DataSet carried.
		/// </summary>
		public DataSet DataSet
		{
			get
			{
				return _dataSet;
			}
		}

		/// <summary>
		/// Writes whether a DataSet is there and then its XML with the schema.
		/// </summary>
		/// <param name="writer">The writer to serialize to.</param>
		public override void SerializeObjectData(SerializationWriter writer)
		{
			writer.Write(_dataSet != null);
			if (_dataSet != null)
			{
				using (StringWriter xml = new StringWriter())
				{
					_dataSet.WriteXml(xml, XmlWriteMode.WriteSchema);
					writer.Write(xml.ToString());
				}
			}
		}

		/// <summary>
		/// Reads what SerializeObjectData wrote.
		/// </summary>
		/// <param name="reader">The reader to deserialize from.</param>
		public override void DeserializeObjectData(SerializationReader reader)
		{
			_dataSet = null;
			if (reader.ReadBoolean())
			{
				_dataSet = new DataSet();
				using (StringReader xml = new StringReader(reader.ReadString()))
				{
					_dataSet.ReadXml(xml, XmlReadMode.ReadSchema);
				}
			}
		}
	}
}
