using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace PellaLor.Common.Net.Distributed.Messaging.Transport
{
    /// <summary>
    /// The transport handler a grid's server names in its configuration (by type name): the commands of the grid go
    /// over TCP in their binary serialization, each message as its length (4 bytes) followed by the serialized message.
    /// </summary>
    public sealed class BinaryCommandTransportHandler
    {
        /// <summary>
        /// Writes one message to the stream.
        /// </summary>
        public static void WriteMessage(Stream stream, object message)
        {
            using (MemoryStream buffer = new MemoryStream())
            {
                new BinaryFormatter().Serialize(buffer, message);
                byte[] length = BitConverter.GetBytes((int)buffer.Length);
                stream.Write(length, 0, length.Length);
                buffer.WriteTo(stream);
                stream.Flush();
            }
        }

        /// <summary>
        /// Reads the next message of the stream; null when the other side closed the connection.
        /// </summary>
        public static object ReadMessage(Stream stream)
        {
            byte[] length = new byte[4];
            if (!ReadFully(stream, length))
            {
                return null;
            }
            byte[] message = new byte[BitConverter.ToInt32(length, 0)];
            if (!ReadFully(stream, message))
            {
                return null;
            }
            using (MemoryStream buffer = new MemoryStream(message))
            {
                return new BinaryFormatter().Deserialize(buffer);
            }
        }

        private static bool ReadFully(Stream stream, byte[] buffer)
        {
            for (int offset = 0, read; offset != buffer.Length; offset += read)
            {
                read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read == 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
