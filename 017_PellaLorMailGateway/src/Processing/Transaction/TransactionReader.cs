/*
 * Reads one stored transaction file. An Int64 header holds the offset of the transaction-info
 * section, the mail bytes run from offset 8 up to that offset, and the info section follows. The
 * caller positions the stream with PrepareMailRead or PrepareTransactionInfoRead, then reads
 * fields in the order they were written.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.IO.MemoryMappedFiles;
using PellaLor.MailGateway.Net.Mail;
using PellaLor.Common.IO;
using PellaLor.Common.Datatypes;

namespace PellaLor.MailGateway.Processing.Transaction
{
	internal sealed class TransactionReader : IDisposable
	{
		#region Constructors
		/// <summary>
		/// When the flag is set, the file stream is read through a wrapping stream layer. The
		/// header offset is consumed immediately.
		/// </summary>
		private TransactionReader(FileStream fs, bool obfuscate)
		{
			_reader = obfuscate ?
					new BinaryReader(new ObfuscatorStream(fs, true, true), StorageEncoding) :
					new BinaryReader(fs, StorageEncoding);
			_transactionInfoOffset = _reader.ReadInt64();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns null for a missing or zero-length file. The read buffer is the file length,
		/// capped at 128 KiB.
		/// </summary>
		internal static TransactionReader Create(string path, bool obfuscate)
		{
			FileInfo fileInfo = new FileInfo(path);
			if (fileInfo.Exists) {
				int leng = (int)fileInfo.Length;
				if (leng != 0) {
					FileStream fs = FileHelper.CreateFileStream(
						path, FileMode.Open, FileAccess.Read, FileShare.Read, Math.Min(131072, leng));
					return new TransactionReader(fs, obfuscate);
				}
			}
			return null;
		}

		internal void PrepareMailRead()
		{
			_reader.BaseStream.Position = _mailOffset;
		}

		internal void PrepareTransactionInfoRead()
		{
			_reader.BaseStream.Position = _transactionInfoOffset;
		}

		internal ASCIIStringBuffer ReadEml()
		{
			return new ASCIIStringBuffer(_reader.BaseStream, Convert.ToInt32(MailLength));
		}

		/// <summary>
		/// Strings are an Int32 byte count followed by that many UTF-8 bytes.
		/// </summary>
		internal string ReadString()
		{
			int len = _reader.ReadInt32();
			return StorageEncoding.GetString(_reader.ReadBytes(len));
		}

		internal int ReadInt32()
		{
			return _reader.ReadInt32();
		}

		internal long ReadInt64()
		{
			return _reader.ReadInt64();
		}

		/// <summary>
		/// The address bytes are length-prefixed: 4 bytes for IPv4, 16 for IPv6.
		/// </summary>
		internal IPAddress ReadIPAddress()
		{
			int len = _reader.ReadInt32();
			return new IPAddress(_reader.ReadBytes(len));
		}

		internal IPEndPoint ReadIPEndPoint()
		{
			int len = _reader.ReadInt32();
			// The port is an Int32 read after the address bytes.
			return new IPEndPoint(new IPAddress(_reader.ReadBytes(len)), _reader.ReadInt32());
		}

		internal Guid ReadGuid()
		{
			return new Guid(_reader.ReadBytes(16));
		}

		internal byte ReadByte()
		{
			return _reader.ReadByte();
		}

		public void Dispose()
		{
			if (_reader != null) {
				_reader.Close();
				_reader = null;
			}
		}
		#endregion

		#region Properties

		internal long MailLength
		{
			// A header offset of 1008 gives 1008 − 8 = 1000 mail bytes.
			get { return _transactionInfoOffset - _mailOffset; }
		}
		#endregion

		#region Variables

		private static readonly Encoding StorageEncoding = Encoding.UTF8;
		private const long _mailOffset = 8;
		private BinaryReader _reader;
		private readonly long _transactionInfoOffset;
		#endregion
	}
}
