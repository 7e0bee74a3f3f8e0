using System.Runtime.Serialization;
using System.Security.Permissions;
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.SMTP.Data.Schemas
{
	[System.Serializable]
	public sealed class LogonUserInformationEx : LogonUserInformation, System.Runtime.Serialization.ISerializable
	{
		public LogonUserInformationEx()
		{
		}

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="LogonUserInformationEx"/> class.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination for this serialization.</param>
		private LogonUserInformationEx(SerializationInfo info, StreamingContext context)
		{
			// The whole typed dataset comes back from one byte array. The key "_" must match the
			// one GetObjectData writes.
			AdoNetHelper.DeserializeTypedDataSet(this, (byte[])info.GetValue("_", typeof(byte[])));
		}

		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			// Stores the dataset as a single byte blob under "_", which the private constructor
			// reads back.
			info.AddValue("_", AdoNetHelper.SerializeTypedDataSet(this));
		}
	}
}
