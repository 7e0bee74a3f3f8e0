using System.Data;
namespace PellaLor.Enterprise.Data
{ 
	/// <summary> A shell class wrapping a data set.</summary> 
	public interface IWrappedDataSet : System.Runtime.Serialization.ISerializable
    {
		/// <summary>
		/// Implementers of ISerializable also need a (SerializationInfo, StreamingContext)
		/// constructor so that they can be deserialized.
		/// </summary>
		DataSet DataSet { get; } 
    }
}
