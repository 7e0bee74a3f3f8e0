// Stands in for ADO's Stream (ADODB): a stream of bytes or text in memory, which ADO opens without a provider, or over a
// record of the store (adOpenStreamFromRecord), which needs the Exchange OLE DB provider and so fails here (see
// Connection.cs). It reads and writes, saves to a file and is read through COM's IStream, as the Exchange edition (058)
// and its event sink use it.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace ADODB
{
	/// <summary>The stream's interface, through which the older Enterprise line's sinks (053's BaseEventHandler) use it.</summary>
	public interface _Stream
	{
		StreamTypeEnum Type { get; set; }
		int Position { get; set; }
		void Open(object Source, ConnectModeEnum Mode, StreamOpenOptionsEnum Options, string UserName, string Password);
		object Read(int NumBytes);
		void Write(object Buffer);
	}

	public class Stream : IStream, _Stream
	{
		private MemoryStream _data;

		public StreamTypeEnum Type { get; set; } = StreamTypeEnum.adTypeText;

		public string Charset { get; set; } = "Unicode";

		public ObjectStateEnum State
		{
			get { return _data != null ? ObjectStateEnum.adStateOpen : ObjectStateEnum.adStateClosed; }
		}

		public int Size
		{
			get { return (int)Data.Length; }
		}

		public int Position
		{
			get { return (int)Data.Position; }
			set { Data.Position = value; }
		}

		public bool EOS
		{
			get { return Data.Position >= Data.Length; }
		}

		private MemoryStream Data
		{
			get
			{
				if (_data == null)
				{
					throw Connection.NotOpen();
				}
				return _data;
			}
		}

		/// <summary>Opens an empty stream when no source is given; a record's stream needs the provider.</summary>
		public void Open(object Source, ConnectModeEnum Mode, StreamOpenOptionsEnum Options, string UserName = "", string Password = "")
		{
			if (Source != null && !(Source is System.Reflection.Missing) && !(Source is string && ((string)Source).Length == 0))
			{
				throw Connection.NotOpen();
			}
			_data = new MemoryStream();
		}

		/// <summary>The bytes asked for from the position on; -1 (adReadAll) for all the rest.</summary>
		public object Read(int NumBytes)
		{
			if (NumBytes == -1)
			{
				NumBytes = Size - Position;
			}
			byte[] buffer = new byte[Math.Max(0, Math.Min(NumBytes, Size - Position))];
			int read = Data.Read(buffer, 0, buffer.Length);
			return buffer.Length == read ? buffer : null;
		}

		public string ReadText(int NumChars)
		{
			long rest = Data.Length - Data.Position;
			byte[] bytes = new byte[rest];
			Data.Read(bytes, 0, bytes.Length);
			string text = Encoding.GetString(bytes);
			if (NumChars >= 0 && NumChars < text.Length)
			{
				Data.Position -= Encoding.GetByteCount(text.Substring(NumChars));
				text = text.Substring(0, NumChars);
			}
			return text;
		}

		public void Write(object Buffer)
		{
			byte[] bytes = (byte[])Buffer;
			Data.Write(bytes, 0, bytes.Length);
		}

		public void WriteText(string Data, StreamWriteEnum Options)
		{
			byte[] bytes = Encoding.GetBytes(Options == StreamWriteEnum.adWriteLine ? Data + "\r\n" : Data);
			this.Data.Write(bytes, 0, bytes.Length);
		}

		public void SaveToFile(string FileName, SaveOptionsEnum Options)
		{
			if (Options == SaveOptionsEnum.adSaveCreateNotExist && File.Exists(FileName))
			{
				throw new COMException("Write to file failed.", unchecked((int)0x800A0BBC));
			}
			File.WriteAllBytes(FileName, Data.ToArray());
		}

		public void SetEOS()
		{
			Data.SetLength(Data.Position);
		}

		public void Flush()
		{
		}

		public void Close()
		{
			_data = null;
		}

		private Encoding Encoding
		{
			get
			{
				switch ((Charset ?? String.Empty).ToLowerInvariant())
				{
					case "ascii":
					case "us-ascii":
						return Encoding.ASCII;
					case "utf-8":
						return Encoding.UTF8;
					default:
						return Encoding.Unicode;
				}
			}
		}

		#region IStream

		void IStream.Read(byte[] pv, int cb, IntPtr pcbRead)
		{
			int read = Data.Read(pv, 0, cb);
			if (pcbRead != IntPtr.Zero)
			{
				Marshal.WriteInt32(pcbRead, read);
			}
		}

		void IStream.Write(byte[] pv, int cb, IntPtr pcbWritten)
		{
			Data.Write(pv, 0, cb);
			if (pcbWritten != IntPtr.Zero)
			{
				Marshal.WriteInt32(pcbWritten, cb);
			}
		}

		void IStream.Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
		{
			long position = Data.Seek(dlibMove, (SeekOrigin)dwOrigin);
			if (plibNewPosition != IntPtr.Zero)
			{
				Marshal.WriteInt64(plibNewPosition, position);
			}
		}

		void IStream.SetSize(long libNewSize)
		{
			Data.SetLength(libNewSize);
		}

		void IStream.CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
		{
			throw new NotImplementedException();
		}

		void IStream.Commit(int grfCommitFlags)
		{
		}

		void IStream.Revert()
		{
		}

		void IStream.LockRegion(long libOffset, long cb, int dwLockType)
		{
		}

		void IStream.UnlockRegion(long libOffset, long cb, int dwLockType)
		{
		}

		void IStream.Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
		{
			pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG();
			pstatstg.cbSize = Data.Length;
			pstatstg.type = 2;
		}

		void IStream.Clone(out IStream ppstm)
		{
			throw new NotImplementedException();
		}

		#endregion
	}

	/// <summary>The stream's coclass, which the older Enterprise line (023's ADOHelper) creates.</summary>
	public class StreamClass : Stream
	{
	}
}
