#region Imports

using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Filter
{
    /// <summary>
    /// Builds the processing result cache key of a mail filter: every member variable that can
    /// change the filter's result is appended, and the key is the hash of all of them, so two
    /// filters with equal settings share cached results and any change gives a new key.
    /// </summary>
    public sealed class MailFilterProcessingResultCacheKeyBuilder : IDisposable
    {
        #region Private member variables

        private readonly MemoryStream _stream = new MemoryStream();

        private readonly BinaryWriter _writer;

        #endregion

        #region Construction

        public MailFilterProcessingResultCacheKeyBuilder()
        {
            _writer = new BinaryWriter(_stream, Encoding.UTF8);
        }

        #endregion

        #region Append

        public void Append(bool value)
        {
            _writer.Write((byte)1);
            _writer.Write(value);
        }

        public void Append(byte value)
        {
            _writer.Write((byte)2);
            _writer.Write(value);
        }

        public void Append(int value)
        {
            _writer.Write((byte)3);
            _writer.Write(value);
        }

        public void Append(uint value)
        {
            _writer.Write((byte)4);
            _writer.Write(value);
        }

        public void Append(long value)
        {
            _writer.Write((byte)5);
            _writer.Write(value);
        }

        public void Append(ulong value)
        {
            _writer.Write((byte)6);
            _writer.Write(value);
        }

        public void Append(double value)
        {
            _writer.Write((byte)7);
            _writer.Write(value);
        }

        public void Append(string value)
        {
            if (value == null)
            {
                _writer.Write((byte)0);
                return;
            }
            _writer.Write((byte)8);
            _writer.Write(value);
        }

        public void Append(Guid value)
        {
            _writer.Write((byte)9);
            _writer.Write(value.ToByteArray());
        }

        public void Append(DateTime value)
        {
            _writer.Write((byte)10);
            _writer.Write(value.ToBinary());
        }

        public void Append(byte[] value)
        {
            if (value == null)
            {
                _writer.Write((byte)0);
                return;
            }
            _writer.Write((byte)11);
            _writer.Write(value.Length);
            _writer.Write(value);
        }

        /// <summary>
        /// Appends every element of a list or array, with the element count, so [a,b] and [ab]
        /// give different keys.
        /// </summary>
        public void Append(IEnumerable values)
        {
            if (values == null)
            {
                _writer.Write((byte)0);
                return;
            }
            _writer.Write((byte)12);
            int count = 0;
            foreach (object value in values)
            {
                Append(value);
                count++;
            }
            _writer.Write(count);
        }

        /// <summary>
        /// Appends any other value: enums by their number, participants by their own members,
        /// everything else by its invariant text.
        /// </summary>
        public void Append(object value)
        {
            if (value == null)
            {
                _writer.Write((byte)0);
                return;
            }

            if (value is string)
            {
                Append((string)value);
            }
            else if (value is byte[])
            {
                Append((byte[])value);
            }
            else if (value is Enum)
            {
                _writer.Write((byte)13);
                _writer.Write(value.GetType().FullName);
                _writer.Write(Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (value is IMailFilterProcessingResultCacheKeyBuilderParticipant)
            {
                _writer.Write((byte)14);
                ((IMailFilterProcessingResultCacheKeyBuilderParticipant)value).AddProcessingResultCacheKeyMemberVariables(this);
            }
            else if (value is IEnumerable)
            {
                Append((IEnumerable)value);
            }
            else
            {
                _writer.Write((byte)15);
                _writer.Write(value.GetType().FullName);
                _writer.Write(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        #endregion

        #region Key

        /// <summary>
        /// The key of everything appended so far.
        /// </summary>
        public byte[] ToArray()
        {
            _writer.Flush();
            using (SHA1 sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(_stream.GetBuffer(), 0, (int)_stream.Length);
            }
        }

        public void Dispose()
        {
            _writer.Close();
        }

        #endregion
    }
}
