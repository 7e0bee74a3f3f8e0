using System.Data;
using System.IO;

namespace PellaLor.Enterprise.Data.Serialization.Data
{
	/// <summary>
	/// Serializes a typed DataSet as its XML with the schema, so that the Ex data sets travel over remoting as one byte
	/// array and are read back into a data set of the same tables.
	/// </summary>
	public static class AdoNetHelper
	{
		public static byte[] SerializeTypedDataSet(DataSet dataSet)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				dataSet.WriteXml(stream, XmlWriteMode.WriteSchema);
				return stream.ToArray();
			}
		}

		public static void DeserializeTypedDataSet(DataSet dataSet, byte[] data)
		{
			using (MemoryStream stream = new MemoryStream(data))
			{
				dataSet.Clear();
				dataSet.ReadXml(stream, XmlReadMode.IgnoreSchema);
			}
		}
	}
}
