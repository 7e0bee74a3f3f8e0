namespace PellaLor.Common.IO.Serialization
{
    /// <summary>
    /// Provides functionality to easily serialize an object to any stream type, in all cases the stream contain the same kind of data.
    /// </summary>
    public static class ObjectSerializer
    {
        /// <summary>
        /// Serializes an object to binary format.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] SerializeObjectToBytes(object data)
        {
            System.IO.MemoryStream ms = null;
            SerializationWriter writer = null;
            try
            {
                ms = new System.IO.MemoryStream();
                // Once the writer exists it takes charge of the stream; the finally block then
                // closes only the writer and never disposes the stream separately.
                writer = new SerializationWriter(ms);
                SerializeObject(data, writer);
                // EndSerialization must run before ToArray, or the returned bytes may lack pending
                // output.
                writer.EndSerialization();
                return ms.ToArray();
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                    writer = null;
                    ms = null;
                }
                else if (ms != null)
                {
                    ms.Dispose();
                    ms = null;
                }
            }
        }

        /// <summary>
        /// Serializes an object to binary format, in a buffer whose Length is the serialized length.
        /// </summary>
        public static PellaLor.Common.Datatypes.IASCIIStringBuffer SerializeObject(object data)
        {
            return new PellaLor.Common.Datatypes.ASCIIStringBuffer(SerializeObjectToBytes(data));
        }

        /// <summary>
        /// Serializes object data to the given SerializationWriter class instance.
        /// The object can be deserialized by the object itself properly, or by using ObjectSerializer.DeserializeObject().
        /// </summary>
        /// <param name="data"></param>
        /// <param name="writer"></param>
        public static void SerializeObject(object data, SerializationWriter writer)
        {
            // The check is for exactly DataSet, so typed DataSet subclasses are written as they
            // are, without the wrapper. Null passes straight to WriteObject.
            if ((data != null) && (data.GetType() == typeof(System.Data.DataSet)))
            {
                data = new WrappedDataSet(data as System.Data.DataSet);
            }
            writer.WriteObject(data);
        }
    }
}
