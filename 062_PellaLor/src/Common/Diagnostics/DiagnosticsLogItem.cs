/*
 * Base type of the items a diagnostic log queues; it holds no data, so its serialize and
 * deserialize overrides write and read nothing.
 */
using System.Runtime.InteropServices;

using PellaLor.Common.IO.Serialization;


namespace PellaLor.Common.Diagnostics
{
	/// <summary>
	/// Base class for log item
	/// </summary>
	[ComVisible(false)]
	public class DiagnosticsLogItem : FastSerializableObject
	{
		protected DiagnosticsLogItem()
		{
		}

		public override void SerializeObjectData(SerializationWriter writer)
		{			
		}

		public override void DeserializeObjectData(SerializationReader reader)
		{		
		}		
	}
}
