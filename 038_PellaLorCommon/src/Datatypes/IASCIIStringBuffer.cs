using System;
using System.IO;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// A growing byte buffer that holds mail and protocol text. Strings go in and come out
    /// through the buffer's character set (ISO-8859-1 unless set), so every byte maps to one
    /// character. The buffer is shared by reference count: each holder that calls AddReference
    /// disposes it once.
    /// </summary>
    public interface IASCIIStringBuffer : IReferenceCounter
    {
        /// <summary>
        /// Number of bytes in use.
        /// </summary>
        int Length { get; set; }

        /// <summary>
        /// The backing array; only the first Length bytes are in use.
        /// </summary>
        byte[] InternalBuffer { get; }

        /// <summary>
        /// A stream over the buffer, positioned at its start: reads return the content, writes
        /// overwrite and extend it.
        /// </summary>
        Stream GetStream();

        /// <summary>
        /// A copy of the bytes in use.
        /// </summary>
        byte[] GetBufferCopy();

        /// <summary>
        /// Sets the character set that strings are encoded and decoded with.
        /// </summary>
        void SetCharacterSet(string charset);

        void Append(string value);
        void Append(byte[] value);
        void Append(byte[] value, int offset, int count);

        /// <summary>
        /// Appends up to count bytes read from the stream; read tells how many came.
        /// </summary>
        void Append(Stream stream, int count, out int read);

        /// <summary>
        /// Replaces every occurrence of oldValue within count bytes from startIndex.
        /// </summary>
        void Replace(string oldValue, string newValue, int startIndex, int count);
        void Replace(byte[] oldValue, byte[] newValue, int startIndex, int count);

        /// <summary>
        /// Position of value within count bytes from startIndex, or -1.
        /// </summary>
        int IndexOf(string value, int startIndex, int count, bool ignoreCase);

        void Remove(int startIndex, int count);
        void Clear();

        /// <summary>
        /// A new buffer with a copy of the content and the same character set.
        /// </summary>
        IASCIIStringBuffer Clone();
    }
}
