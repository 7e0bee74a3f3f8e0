using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;

using System.Net;

using PellaLor.Common.Net.Mail;

using PellaLor.Common.IO;

namespace PellaLor.MailGateway.Processing.Transaction
{
	internal sealed class TransactionWriter : IDisposable
	{
        #region Private Data
        /// <summary>
        /// Marks that no mail has been written yet; it is also the placeholder value in a new
        /// file's header.
        /// </summary>
        private const long 		INVALID_TRANSACTION_INFO_OFFSET = -1;

        private static readonly Encoding StorageEncoding = Encoding.UTF8;

        /// <summary>
        /// Decides whether Dispose rewrites the header: only files made by Create get it.
        /// </summary>
        private readonly bool _isUpdate;
        private BinaryWriter _writer;

		/// <summary>
		/// Position just past the mail, where the info fields begin; it is read from the header in
		/// update mode.
		/// </summary>
		private long _transactionInfoOffset = INVALID_TRANSACTION_INFO_OFFSET;
		#endregion // Private Data

		#region Construction
        private TransactionWriter(FileStream fs, bool obfuscate, bool forUpdate)
        {
            _isUpdate = forUpdate;

            if (forUpdate)
            {
                Stream obfuscateStream = null;
                try
                {
                    Stream readingStream = null;
                    if (obfuscate)
                    {
                        // The header is read through the same kind of wrapper it was written with,
                        // so the offset comes back as a long.
                        obfuscateStream = new ObfuscatorStream(fs, false, true);
                        readingStream = obfuscateStream;
                    }
                    else
                    {
                        readingStream = fs;
                    }

                    // The header is the first sizeof(long) = 8 bytes of the file.
                    var buffer = new byte[sizeof(long)];
                    readingStream.Read(buffer, 0, buffer.Length);
                    _transactionInfoOffset = BitConverter.ToInt64(buffer, 0);

                    readingStream = null;
                }
                finally
                {
                    // The reading wrapper is disposed before the writing wrapper is built over the
                    // same FileStream.
                    if (obfuscateStream != null)
                    {
                        obfuscateStream.Dispose();
                        obfuscateStream = null;
                    }
                }
            }

            _writer = obfuscate
                ? new BinaryWriter(new ObfuscatorStream(fs, true, false), StorageEncoding)
                : new BinaryWriter(fs, StorageEncoding)
                ;
            // A new file gets the -1 placeholder first, so the mail starts at byte 8; for example,
            // a 1000-byte mail puts the info at offset 1008.
            if (forUpdate == false)
            {
                _writer.Write(_transactionInfoOffset);
            }
            else
            {
                // Update starts writing at the stored offset, replacing the info section from
                // there on.
                _writer.BaseStream.Position = _transactionInfoOffset;
            }
        }

        internal static TransactionWriter Create(string path, bool obfuscate)
        {
			return new TransactionWriter(
                FileHelper.CreateFileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None, 131072),
                obfuscate,
                false
            );
        }

        /// <summary>
        /// Asks for ReadWrite access because the constructor reads the header before writing.
        /// </summary>
        internal static TransactionWriter Update(string path, bool obfuscate)
        {
            return new TransactionWriter(
                FileHelper.CreateFileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None, 131072),
                obfuscate,
                true
            );
        }
		#endregion // Construction

		#region Public methods
        /// <summary>
        /// Conditional("DEBUG") removes calls to this method in other builds, so the order check
        /// runs only in debug.
        /// </summary>
        [Conditional("DEBUG")]
		internal void PrepareTransactionMailWrite()
		{
			// Sanity check that we haven't already written data..
            if (_transactionInfoOffset != INVALID_TRANSACTION_INFO_OFFSET)
                throw new InvalidOperationException("Need to write e-mail before transaction info");
		}

        [Conditional("DEBUG")]
		internal void PrepareTransactionInfoWrite()
		{
            if (_transactionInfoOffset == INVALID_TRANSACTION_INFO_OFFSET)
				throw new InvalidOperationException("Need to write e-mail first");
		}

        #region Mail / TransactionInfo
        internal void Write(IMail mail)
		{
			// The mail is written straight to the base stream, and the position afterwards becomes
			// the info offset.
			mail.WriteToStream(this._writer.BaseStream);
			_transactionInfoOffset = _writer.BaseStream.Position;
		}
        #endregion // Mail / TransactionInfo

		internal void Write(byte data)
		{
            _writer.Write(data);
		}

		internal void Write(Guid data)
		{
            // The 16 GUID bytes are written with no length prefix.
            var guidBytes = data.ToByteArray();
			_writer.Write(guidBytes);
		}

        internal void Write(string data)
        {
            WriteString(data);
        }

		internal void Write(int data)
		{
            _writer.Write(data);
		}

		internal void Write(long data)
		{
            _writer.Write(data);
		}

        internal void Write(IPAddress data)
        {
            // The prefix is 4 for IPv4 and 16 for IPv6.
            var buffer = data.GetAddressBytes();
            _writer.Write(buffer.Length);
            WriteBytes(buffer);
        }

        internal void Write(IPEndPoint data)
        {
            // Length as a safeguard
            var addressBytes = data.Address.GetAddressBytes();
            _writer.Write(addressBytes.Length);
            WriteBytes(addressBytes);
            // Port follows the address as a plain int.
            _writer.Write(data.Port);
        }

		internal void Write(List<string> data)
		{
			// The items are joined with ';' into one UTF-8 string: ["a","b"] gives "a;b" with
			// prefix 3.
			if ( data.Count > 0 ) {
				var sb = new StringBuilder(256);
				for ( int i = 0; i < data.Count; i++ ) {
					if ( i > 0 ) {
						sb.Append(';');
					}
                    sb.Append(data[i]);
				}
				var buffer = StorageEncoding.GetBytes(sb.ToString());;
				_writer.Write(buffer.Length);	// For allocation at the decoding side
				WriteBytes(buffer);
			} else {
				// An empty list is written as a bare 0 prefix with no bytes.
				_writer.Write(0);
			}
		}

		public void Dispose()
		{
			// Setting _writer to null below makes a second Dispose a no-op.
			if ( _writer != null )
			{
				if (_isUpdate == false)
				{
						// The real offset must replace the placeholder before Flush and Close.
						_writer.BaseStream.Position = 0;
					_writer.Write(_transactionInfoOffset);
				}

				_writer.Flush();
				_writer.Close();
				_writer = null;
			}
		}
		#endregion // Public methods

		#region Private methods
		private void WriteString(string data)
		{
            // The prefix counts the UTF-8 bytes that follow. For "é"
            // the prefix is 2 and 2 bytes follow.
            var buffer = StorageEncoding.GetBytes(data);
            _writer.Write(buffer.Length);
            WriteBytes(buffer);
		}

		private void WriteBytes(byte[] data)
		{
            _writer.Write(data);
		}
		#endregion // Private methods
	}
}
