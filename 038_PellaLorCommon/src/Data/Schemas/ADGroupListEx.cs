using System;
using System.Data;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Data.Schemas
{
	/// <summary>
	/// Serialized as one byte array under the key "_"; the constructor and GetObjectData must use
	/// the same key.
	/// </summary>
	[Serializable]
	public sealed class ADGroupListEx : ADGroupList, ISerializable
	{
		#region Construction

		public ADGroupListEx()
		{
		}

		private ADGroupListEx(SerializationInfo info, StreamingContext context)
		{
			// Rebuilds tables and rows from the byte array written by GetObjectData.
			AdoNetHelper.DeserializeTypedDataSet(this, (byte[]) info.GetValue("_", typeof (byte[])));
		}

		#endregion

		#region ISerializable

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("_", AdoNetHelper.SerializeTypedDataSet(this));
		}

		#endregion
	}
}
