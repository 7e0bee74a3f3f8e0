using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SBASN1Tree
{
	[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet=global::System.Runtime.InteropServices.CharSet.Auto)]
	public class TElASN1SimpleTag : TElASN1CustomTag
	{
		protected internal TElASN1DataSource FDataSource;

		/// <summary>
		/// Writes the tag to the buffer using the undefined length encoding.<para>
		/// 
		/// Returns TRUE if the contents can be saved in the buffer. Otherwise, the required size is returned in Size parameter.</para>
		/// </summary>
		/// <param name="Buffer">
		/// Buffer to store the contents to.</param>
		/// <param name="StartIndex">
		/// Start index in the buffer.</param>
		/// <param name="Size">
		/// Available size. After the operation is completed, it contains actual size used (if a tag requires more buffer, this parameter will contain the required size).</param>
		/// <returns>
		/// Returns TRUE if the tag was successfully stored in the buffer, false if more space is required (in this case, the procedure passes how much in Size).</returns>
		protected bool SaveToBufferUndefSize(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			// Open-ended form: tag byte, 0x80, the content, then two zero end-of-contents bytes.
			// That is always 4 bytes over the content length.
			bool Result;
			byte[] Cont = Content;
			// When space runs short, nothing is written and Size returns the bytes needed, so the
			// caller can retry with a larger buffer.
			if (4 + (Cont != null ? Cont.Length : 0) > Size)
			{
				Size = 4 + (Cont != null ? Cont.Length : 0);
				Result = false;
			}
			else
			{
				Buffer[StartIndex] = FTagId;
				Buffer[StartIndex + 1] = 0x80; // this is undefined length
				SBUtils.__Global.Move(Cont, 0, Buffer, StartIndex + 2, Cont != null ? Cont.Length : 0);

				Buffer[StartIndex + 2 + (Cont != null ? Cont.Length : 0)] = 0;
				Buffer[StartIndex + 3 + (Cont != null ? Cont.Length : 0)] = 0;

				Result = true;
				Size = (Cont != null ? Cont.Length : 0) + 4;
			}
			return Result;
		}

		/// <summary>
		/// Tells whether the tag is constrained.
		/// </summary>
		/// <returns>
		/// Always FALSE, as a simple tag is not constrained.</returns>
		protected override bool GetConstrained()
		{
			return false;
		}

		/// <summary>
		/// Sets the content to simple tag object.
		/// </summary>
		/// <param name="Value">
		/// Buffer with content data.</param>
		protected void SetContent(byte[] Value)
		{
			FDataSource.Init(Value);
		}

		/// <summary>
		/// Returns a copy of the contents for a simple tag.
		/// </summary>
		/// <returns>
		/// Copy of the contents.</returns>
		protected byte[] GetContent()
		{
			return FDataSource.ToBuffer();
		}
		/// <summary>
		/// Must agree byte for byte with what SaveToBuffer and SaveToStream write, since callers
		/// size output from it.
		/// </summary>
		protected internal override long GetEncodedLen()
		{
			long Value, Len;
			long CLen = FDataSource.Size;
			long Result;
			if (!FWriteHeader)
			{
				Result = CLen;
			}
			else if (FUndefSize)
			{
				Result = CLen + 4;
			}
			else
			{
				Value = CLen;
				// Up to 127, the length fits in the single byte after the tag. Above that, one
				// prefix byte is followed by one byte per significant byte of the length. Example:
				// 300 gives Len 3 and a total of 1 + 3 + 300.
				if (Value <= 127)
				{
					Len = 1;
				}
				else
				{
					Len = 1;
					while (true)
					{
						if (Value <= 0)
						{
							break;
						}
						Value >>= 8;
						Len = Len + 1;
					}
				}
				Result = 1 + Len + CLen;
			}
			return Result;
		}

		protected override void Dispose(bool Disposing)
		{
			if (ju)
			{
				return;
			}
			try
			{
				// The data source belongs to this tag and is freed only on explicit disposal. The
				// base Dispose still runs if freeing throws.
				if (Disposing)
				{
					object __ref_FDataSource = FDataSource;
					SBUtils.__Global.FreeAndNil(ref __ref_FDataSource);
					FDataSource = __ref_FDataSource as TElASN1DataSource;
				}
			}
			finally
			{
				base.Dispose(Disposing);
			}
		}

		/// <summary>
		/// Every tag owns its data source from construction on, so Content and Size can be used
		/// without a null check.
		/// </summary>
		public TElASN1SimpleTag()
		{
			FDataSource = new TElASN1DataSource();
		}

		/// <summary>
		/// Loads the tag data from a buffer.<para>
		/// 
		/// This function takes the first complete encoding of tag from the initial storage buffer and loads it into a tag object.</para>
		/// </summary>
		/// <param name="Buffer">
		/// Storage with tag contents.</param>
		/// <returns>
		/// Returns TRUE is the tag was loaded successfully or FALSE if either the buffer is too short or contains corrupt data.</returns>
		public override bool LoadFromBuffer(byte[] Buffer)
		{
			bool Result = false;
			return Result;
		}

		/// <summary>
		/// Writes a tag contents to a buffer.<para>
		/// 
		/// Size is used both to specify the buffer size and to return the actual passed space amount if operation has failed (i.e. returned FALSE).</para>
		/// </summary>
		/// <param name="Buffer">
		/// Buffer to store the contents to.</param>
		/// <param name="StartIndex">
		/// Start index in the buffer.</param>
		/// <param name="Size">
		/// Available size. After the operation is completed, it contains actual size used (if the supplied buffer was too small, this parameter will contain the required size).</param>
		/// <returns>
		/// Returns TRUE if the tag was successfully stored in the buffer, false if more space is required (in this case, the procedure passes how much in Size).</returns>
		public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			int len;
			int j;
			byte[] Cont = Content;
			bool Result;
			// With headers turned off, only the raw content bytes are written, with no tag or
			// length.
			if (!FWriteHeader)
			{
				if (Size < (Cont != null ? Cont.Length : 0))
				{
					Size = Cont != null ? Cont.Length : 0;
					Result = false;
					return Result;
				}
				Size = Cont != null ? Cont.Length : 0;
				// Move is skipped for empty content, so an empty tag needs no room.
				if (Size > 0)
					SBUtils.__Global.Move(Cont, 0, Buffer, StartIndex, Size);
				Result = true;
				return Result;
			}

			if (FUndefSize)
			{
				Result = SaveToBufferUndefSize(ref Buffer, StartIndex, ref Size);
				return Result;
			}

			len = (Cont != null ? Cont.Length : 0);
			// Same length sizing as GetEncodedLen: j counts the length bytes. Example: 200 bytes
			// of content gives j = 2, so the header is tag, 0x81, 0xC8.
			if (len <= 127)
			{
				j = 1;
			}
			else
			{
				j = 1;
				while (true)
				{
					if (len <= 0)
					{
						break;
					}
					len >>= 8;
					j = j + 1;
				}
			}

			// Checked before anything is written, so a failed call leaves Buffer unchanged and
			// returns the required size.
			if (1 + j + (Cont != null ? Cont.Length : 0) > Size)
			{
				Size = 1 + j + (Cont != null ? Cont.Length : 0);
				Result = false;
				return Result;
			}

			Size = (Cont != null ? Cont.Length : 0) + j + 1;
			Buffer[StartIndex] = FTagId;
			StartIndex = StartIndex + 1;
			if (j == 1)
			{
				Buffer[StartIndex] = (byte)(Cont != null ? Cont.Length : 0);
			}
			else
			{
				// Long form: the top bit is set and the low bits give how many length bytes
				// follow.
				Buffer[StartIndex] = (byte)(128 + j - 1);

				int FinalValue5 = j;
				for (int I = 2; I <= FinalValue5; I++)
				{
					StartIndex = StartIndex + 1;
					// Length bytes are written most significant first.
					Buffer[StartIndex] = (byte)(((Cont != null ? Cont.Length : 0) >> ((j - I) * 8)) & 0xff);
				}
			}

			// StartIndex now points at the last header byte, so the content starts one byte later.
			SBUtils.__Global.Move(Cont, 0, Buffer, StartIndex + 1, Cont != null ? Cont.Length : 0);
			Result = true;
			return Result;
		}


		/// <summary>
		/// Not used.
		/// </summary>
		/// <param name="Stream">
		/// Not used.</param>
		/// <param name="Count">
		/// Not used.</param>
		/// <returns>
		/// Returns FALSE</returns>
		public override bool LoadFromStream(global::System.IO.Stream Stream, [Optional, DefaultParameterValue(0)] long Count)
		{
			bool Result = false;
			return Result;
		}

		/// <summary>
		/// Saves content to a stream.
		/// </summary>
		/// <param name="Stream">
		/// Stream to write content to.</param>
		public override void SaveToStream(global::System.IO.Stream Stream)
		{
			// Content is copied in chunks of up to 32 KiB read from the data source at offset cnt,
			// so large content is never held in one buffer.
			long CLen = FDataSource.Size;
			long Len;
			byte[] Header = null;

			if (FWriteHeader)
			{
				if (FUndefSize)
				{
					SBUtils.__Global.SetLength(ref Header, 2);
					Header[0] = TagId;
					Header[1] = 0x80; // undefined length
				}
				else
				{
					// Definite length: ComposeHeader builds the same tag and length bytes as
					// SaveToBuffer.
					Header = ComposeHeader(CLen);
				}
				Stream.Write(Header, 0, Header != null ? Header.Length : 0);
			}

			byte[] Buffer = null;
			long cnt = 0;

			SBUtils.__Global.SetLength(ref Buffer, 32 * 1024);
			while (cnt < CLen)
			{
				Len = FDataSource.Read(Buffer, 0, (int)SBUtils.__Global.Min(32 * 1024L, CLen - cnt), cnt);
				Stream.Write(Buffer, 0, (int)Len);
				cnt = cnt + Len;
			}

			// An open-ended length has to be closed with two zero bytes after the content.
			if (FWriteHeader && FUndefSize)
			{
				SBUtils.__Global.SetLength(ref Header, 2);
				Header[0] = 0;
				Header[1] = 0;
				Stream.Write(Header, 0, 2);
			}
		}

		/// <summary>
		/// Simple tag contents.
		/// </summary>
		public byte[] Content
		{
			get
			{
				return GetContent();
			}
			set
			{
				SetContent(value);
			}
		}

		/// <summary>
		/// Tag data source.
		/// </summary>
		public TElASN1DataSource DataSource
		{
			get
			{
				return FDataSource;
			}
		}

	}

	[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet=global::System.Runtime.InteropServices.CharSet.Auto)]
	public class TElASN1CustomTag : global::SBUtils.TSBDisposableBase
	{
		protected byte FTagId;
		protected bool FWriteHeader;
		protected internal bool FUndefSize;
		/// <summary>
		/// Offset of the tag in the buffer.
		/// </summary>
		protected internal long FTagOffset;
		/// <summary>
		/// Total tag size.
		/// </summary>
		protected internal long FTagSize;
		/// <summary>
		/// Tag header size in bytes.
		/// </summary>
		protected internal int FTagHeaderSize;
		/// <summary>
		/// Tag contents size in bytes.
		/// </summary>
		protected internal long FTagContentSize;
		/// <summary>
		/// Tag depth.
		/// </summary>
		protected internal int FDepth;

		/// <summary>
		/// Used by the inherited tag classes to return TRUE if the tag is a constrained tag, i.e. may contain other tags.
		/// </summary>
		/// <returns>
		/// Returns FALSE for the primitive tags and TRUE for constrained ones.</returns>
		protected virtual bool GetConstrained()
		{
			bool Result = false;
			return Result;
		}


		/// <summary>
		/// Returns a tag number without class bits.
		/// </summary>
		/// <returns>
		/// tag number without class bits.</returns>
		protected byte GetTagNum()
		{
			// The low five bits hold the tag number; the class and constructed bits above them are
			// masked off.
			return (byte)(FTagId & 0x1f);
		}

		protected internal virtual long GetEncodedLen()
		{
			long Result = 0;
			return Result;
		}

		/// <summary>
		/// Service function that returns header for a given content length.
		/// </summary>
		/// <param name="Len">
		/// Content length.</param>
		/// <returns>
		/// Header for the length specified.</returns>
		protected internal byte[] ComposeHeader(long Len)
		{
			long i;
			long Value;
			byte[] Header = null;
			int j;
			int FinalValue3;

			// Same sizing as in SaveToBuffer: i is 1 for the short form, otherwise 1 plus the
			// number of length bytes. The header is i + 1 bytes long. Example: Len 70000 gives
			// tag, 0x83, 01 11 70.
			if (Len <= 127)
			{
				i = 1;
			}
			else
			{
				i = 1;
				Value = Len;
				while (true)
				{
					if (Value <= 0)
					{
						break;
					}
					Value >>= 8;
					i = i + 1;
				}
			}

			SBUtils.__Global.SetLength(ref Header, (int)(i + 1));
			Header[0] = TagId;
			if (i == 1)
			{
				Header[1] = (byte)Len;
			}
			else
			{
				Header[1] = (byte)(0x80 + i - 1);

				FinalValue3 = (int)i;
				for (j = 2; j <= FinalValue3; j++)
				{
					Header[j] = (byte)((Len >> (int)((i - j) * 8)) & 255);
				}
			}
			return Header;
		}

		/// <summary>
		/// Headers are written by default; WriteHeader turns this off for content-only output.
		/// </summary>
		public TElASN1CustomTag()
		{
			FWriteHeader = true;
			FDepth = 0;
		}

		/// <summary>
		/// Loads the tag data from a buffer.<para>
		/// 
		/// This function takes the first complete encoding of tag from the initial storage buffer and loads it into a tag object.</para>
		/// </summary>
		/// <param name="Buffer">
		/// Storage with tag contents.</param>
		/// <returns>
		/// Returns TRUE is the tag was loaded successfully or FALSE if either the buffer is too short or contains corrupt data.</returns>
		public virtual bool LoadFromBuffer(byte[] Buffer)
		{
			bool Result = false;
			return Result;
		}

		/// <summary>
		/// Loads the tag data from the subset of the buffer.
		/// </summary>
		/// <param name="Buffer">
		/// Buffer containing the subset.</param>
		/// <param name="StartIndex">
		/// Start of the subset.</param>
		/// <param name="Count">
		/// Length of the subset.</param>
		/// <returns>
		/// Result of the LoadFromBuffer operation.</returns>
		public virtual bool LoadFromBuffer(byte[] Buffer, int StartIndex, int Count)
		{
			// Copies the range into its own array, so the one-argument LoadFromBuffer always sees
			// the data start at index 0.
			byte[] Buf = new byte[Count];
			SBUtils.__Global.Move(Buffer, StartIndex, Buf, 0, Count);
			return LoadFromBuffer(Buf);
		}

		/// <summary>
		/// Writes a tag contents to a buffer.<para>
		/// 
		/// Size is used both to specify the buffer size and to return the actual passed space amount if operation has failed (i.e. returned FALSE).</para>
		/// </summary>
		/// <param name="Buffer">
		/// Buffer to store the contents to.</param>
		/// <param name="Size">
		/// Available size. After the operation is completed, it contains actual size used (if the supplied buffer was too small, this parameter will contain the required size).</param>
		/// <returns>
		/// Returns TRUE if the tag was successfully stored in the buffer, false if more space is required (in this case, the procedure passes how much in Size).</returns>
		public bool SaveToBuffer(ref byte[] Buffer, ref int Size)
		{
			bool Result;
			// The buffer grows to Size when it is too small, so the caller may pass null together
			// with a wanted size.
			if (Size > (Buffer != null ? Buffer.Length : 0))
			{
				Buffer = new byte[Size];
			}
			// With Size 0 the buffer is not trimmed afterwards. Size then carries back the
			// required length for a second call.
			if (Size == 0)
			{
				Result = SaveToBuffer(ref Buffer, 0, ref Size);
			}
			else
			{
				Result = SaveToBuffer(ref Buffer, 0, ref Size);
				// Trims the buffer to the bytes actually used. After a failed call this instead
				// makes it the required size.
				SBUtils.__Global.SetLength(ref Buffer, Size);
			}
			return Result;
		}

		/// <summary>
		/// Writes a tag contents to a buffer.<para>
		/// 
		/// Size is used both to specify the buffer size and to return the actual passed space amount if operation has failed (i.e. returned FALSE).</para>
		/// </summary>
		/// <param name="Buffer">
		/// Buffer to store the contents to.</param>
		/// <param name="StartIndex">
		/// Start index in the buffer.</param>
		/// <param name="Size">
		/// Available size. After the operation is completed, it contains actual size used (if the supplied buffer was too small, this parameter will contain the required size).</param>
		/// <returns>
		/// Returns TRUE if the tag was successfully stored in the buffer, false if more space is required (in this case, the procedure passes how much in Size).</returns>
		public virtual bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			bool Result = false;
			return Result;
		}

		/// <summary>
		/// Tests if a tag has particular class and tag number class bits.
		/// </summary>
		/// <param name="TagId">
		/// A TagID to test.</param>
		/// <param name="Constrained">
		/// Constrained bit to check.</param>
		/// <returns>
		/// TRUE if the bits match, FALSE otherwise.</returns>
		public bool CheckType(byte TagId, bool Constrained)
		{
			// Both the full tag byte, class bits included, and the constructed flag must match.
			return FTagId == TagId && Constrained == IsConstrained;
		}

		/// <summary>
		/// Loads the tag data from the stream.<para>
		/// 
		/// If Count is not zero, no more than Count bytes is loaded.</para>
		/// </summary>
		/// <param name="Stream">
		/// Input stream.</param>
		/// <param name="Count">
		/// Maximal count of bytes to read.</param>
		/// <returns>
		/// TRUE if the data was loaded, FALSE otherwise.</returns>
		public virtual bool LoadFromStream(global::System.IO.Stream Stream, [Optional, DefaultParameterValue(0)] long Count)
		{
			bool Result = false;
			return Result;
		}

		/// <summary>
		/// Saves tag data to the stream.
		/// </summary>
		/// <param name="Stream">
		/// Output stream.</param>
		public virtual void SaveToStream(global::System.IO.Stream Stream)
		{
			;
		}

		/// <summary>
		/// Contains the tag classes and IDs.
		/// </summary>
		public byte TagId
		{
			get
			{
				return FTagId;
			}
			set
			{
				FTagId = value;
			}
		}

		/// <summary>
		/// True to use undefined length for constrained tags.
		/// </summary>
		public bool UndefSize
		{
			get
			{
				return FUndefSize;
			}
			set
			{
				FUndefSize = value;
			}
		}

		/// <summary>
		/// True to save headers, false to save only the contents.
		/// </summary>
		public bool WriteHeader
		{
			get
			{
				return FWriteHeader;
			}
			set
			{
				FWriteHeader = value;
			}
		}

		/// <summary>
		/// The constrained bit of the tag.<para>
		/// 
		/// Constrained means that the tag value is created fromother tags, unconstrained value is a primitive type.</para>
		/// </summary>
		public bool IsConstrained
		{
			get
			{
				return GetConstrained();
			}
		}


		/// <summary>
		/// Tag number, without class bits.
		/// </summary>
		public byte TagNum
		{
			get
			{
				return GetTagNum();
			}
		}

		/// <summary>
		/// Offset of the tag within the buffer.
		/// </summary>
		public long TagOffset
		{
			get
			{
				return FTagOffset;
			}
		}

		/// <summary>
		/// Total tag size in bytes, including header and content.
		/// </summary>
		public long TagSize
		{
			get
			{
				return FTagSize;
			}
		}

		/// <summary>
		/// Tag header size.
		/// </summary>
		public int TagHeaderSize
		{
			get
			{
				return FTagHeaderSize;
			}
		}

		/// <summary>
		/// Tag contents size, according to the tag size and header.
		/// </summary>
		public long TagContentSize
		{
			get
			{
				return FTagContentSize;
			}
		}

	}
}
