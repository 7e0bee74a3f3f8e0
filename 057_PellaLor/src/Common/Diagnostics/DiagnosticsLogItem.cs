using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Diagnostics
{
	/// <summary>
	/// Defines the data to be logged in a standard log.
	/// </summary>
	public class DiagnosticsLogItem : FastSerializableObject
	{
		protected DiagnosticsLogItem() : base(){}
		public override void SerializeObjectData(SerializationWriter writer)
		{
			// Do not serialize anything, a generic log item is not supposed to be persisted or streamed.
		}
		public override void DeserializeObjectData(SerializationReader reader)
		{
			// Do not serialize anything, a generic log item is not supposed to be persisted or streamed.
		}
	}
}
