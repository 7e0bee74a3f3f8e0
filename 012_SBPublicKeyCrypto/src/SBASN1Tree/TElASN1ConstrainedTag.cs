/*
 * Builds and serializes a tree of ASN.1 nodes, where a constructed node holds an ordered list of
 * children that are themselves constructed or primitive nodes. Loading creates a TElASN1Parser and
 * wires its read, header, tag and (for streams) skip events to the handlers here, which append
 * children as tags arrive. Definite-length constructed children load their own content
 * recursively, while indefinite-length ones are pushed on FStack and collect later tags until an
 * end-of-contents event pops them. The header event must come before each tag event, because the
 * tag handler uses the header length it records. Saving walks the children in order, measuring
 * first and then writing.
 */
namespace SBASN1Tree
{
	using System;
	using System.IO;
	using SBUtils;
	using SBASN1;
	using System.Collections;
	using System.Runtime.InteropServices;

	#region Class TElASN1ConstrainedTag

	public class TElASN1ConstrainedTag : TElASN1CustomTag
	{
		/// <summary>
		/// Child nodes in document order; encoding and saving emit them in this order.
		/// </summary>
		protected ArrayList FList;
		/// <summary>
		/// Indefinite-length constructed children still open during a parse; the top entry receives
		/// new tags, and an end-of-contents event removes it.
		/// </summary>
		protected ArrayList FStack;

		/// <summary>
		/// Private copy of the input used during a buffer parse, reset to an empty buffer
		/// afterwards.
		/// </summary>
		protected byte[] FBuffer;
		/// <summary>
		/// Read position: an index into FBuffer in buffer mode, or an absolute stream position in
		/// stream mode.
		/// </summary>
		protected long FCurrBufferIndex;
		/// <summary>
		/// FSingleLoad, FDataProcessed and FSizeLeft together stop a single-element load: once the
		/// first top-level element is complete, reads continue only for the FSizeLeft bytes still
		/// owed and then report zero bytes.
		/// </summary>
		protected bool FSingleLoad;
		protected bool FDataProcessed;
		protected long FSizeLeft;
		/// <summary>
		/// Header length of the most recent tag, set by the header event and consumed by the next
		/// tag event.
		/// </summary>
		protected int FLastHeaderLen;
		/// <summary>
		/// Null in buffer mode; the tag handler uses this to choose between buffer and stream
		/// behaviour.
		/// </summary>
		protected Stream FInputStream;
		/// <summary>
		/// Exclusive upper bound for stream reads and skips.
		/// </summary>
		protected long FMaxStreamPos;
		protected int FMaxSimpleTagLength;
		protected TSBASN1StreamAccess FStreamAccess;

		#region Internal event handlers

		protected void ClearList()
		{
			FList.Clear();
		}

		/// <summary>
		/// Serves the parser from FBuffer, handing over at most the bytes left after
		/// FCurrBufferIndex and lowering Size to what was copied; with 10 bytes in FBuffer, index 8
		/// and Size 4, two bytes are copied and Size becomes 2.
		/// </summary>
		protected void HandleASN1Read(Object Sender, byte[] Buffer, ref int Size)
		{
			// After a single-element load has finished and no owed bytes remain, reporting zero
			// bytes ends the parse.
			if ((FSingleLoad) && (FDataProcessed) && (FSizeLeft <= 0))
			{
				Size = 0;
				return;
			}

			// filling buffer
			if (Size < (SBUtils.__Global.LengthAsByteArray(FBuffer) - FCurrBufferIndex))
			{
				SBUtils.__Global.Move(FBuffer, (int)FCurrBufferIndex, Buffer, 0, Size);
				FCurrBufferIndex += Size;
			}
			else
			{
				Size = (int)(SBUtils.__Global.LengthAsByteArray(FBuffer) - FCurrBufferIndex);
				SBUtils.__Global.Move(FBuffer, (int)FCurrBufferIndex, Buffer, 0, Size);
				FCurrBufferIndex += Size;
			}

			// Bytes still owed to the parser for the finished top-level element are counted down
			// so the check at the top can end reading.
			if ((FSingleLoad) && (FDataProcessed) && (FSizeLeft > 0))
			{
				FSizeLeft -= Size;
			}
		}

		/// <summary>
		/// Stream counterpart of HandleASN1Read; it sets the stream position on every call because
		/// nested LoadFromStream calls on child nodes move the shared stream, clamps the request to
		/// FMaxStreamPos, and advances FCurrBufferIndex by the count Read actually returned.
		/// </summary>
		protected void HandleASN1ReadStream(Object Sender, byte[] Buffer, ref int Size)
		{
			if ((FSingleLoad) && (FDataProcessed) && (FSizeLeft <= 0))
			{
				Size = 0;
				return;
			}
			FInputStream.Position = FCurrBufferIndex;
			Size = (int)SBUtils.__Global.Min(FMaxStreamPos - FCurrBufferIndex, (long)Size);
			Size = FInputStream.Read(Buffer, 0, Size);
			FCurrBufferIndex += Size;
			if ((FSingleLoad) && (FDataProcessed) && (FSizeLeft > 0))
			{
				FSizeLeft -= Size;
			}
		}

		/// <summary>
		/// Turns each parsed tag into a child of the innermost open indefinite-length node, or of
		/// this node when none is open. Constructed tags either become open nodes or load their
		/// content at once; primitive tags get their bytes, or a stream range, as their data
		/// source. An exceeded depth limit throws, which the Load methods turn into a failed
		/// result.
		/// </summary>
		protected void HandleASN1Tag(Object Sender, short TagType, bool TagConstrained, byte[] Tag
                , int TagSize, long Size, byte[] Data, int BitRest, ref bool Valid)
		{
			TElASN1CustomTag xField;
			TElASN1ConstrainedTag ConstrParent;
			int tsz, j, i;
			byte[] TmpBuf;
			byte[] Shifted;
			byte C;

			// An end-of-contents event closes the innermost open node; closing the last one
			// completes a single-element load.
			if (TagType == 4) // end of contents
			{
				if (FStack.Count > 0)
				{
					FStack.RemoveAt(FStack.Count - 1);
					if ((FStack.Count == 0) && (FSingleLoad))
					{
                        FDataProcessed = true;
						FSizeLeft = 0;
					}
				}
				return;
			}

			if (FStack.Count > 0)
			{
				ConstrParent = (TElASN1ConstrainedTag) FStack[FStack.Count - 1];
			}
			else
			{
				ConstrParent = this;
			}
			if (TagConstrained)
			{
				// Each child is one level deeper than this node, so deeply nested input is
				// rejected once G_MaxASN1TreeDepth is reached.
				if (FDepth >= __Global.G_MaxASN1TreeDepth)
					throw new EElASN1Error("Max ASN.1 tree depth exceeded");
				xField = ConstrParent.GetField(ConstrParent.AddField(true));
				xField.FDepth = FDepth + 1;
                ((TElASN1ConstrainedTag) xField).FMaxSimpleTagLength = FMaxSimpleTagLength;

				// TagId packs the class from TagType into bits 7-6, the constructed flag into bit
				// 5 and the tag number from Tag[0]; class 0, constructed, number 0x10 gives 0x30.
				xField.TagId = (byte)(((TagType - 0) << 6) | ((TagConstrained ? 1 : 0) << 5) | Tag[0]);
				// The header has just been read, so content starts at FCurrBufferIndex and the tag
				// starts FLastHeaderLen bytes earlier.
				xField.FTagOffset = FCurrBufferIndex - FLastHeaderLen;
				xField.FTagSize = Size + FLastHeaderLen;
				xField.FTagHeaderSize = FLastHeaderLen;
				xField.FTagContentSize = Size;

				// In buffer mode FCurrBufferIndex counts from the start of the buffer being
				// parsed, so the parent's content start is added; in stream mode it is already a
				// stream position.
				if ((ConstrParent != null) && (FInputStream == null))
				{
					xField.FTagOffset = xField.FTagOffset + (ConstrParent.FTagOffset
                        + ConstrParent.FTagHeaderSize);
				}

				// C is the last header byte; a zero length with 0x80 there marks the
				// indefinite-length form.
				if (FInputStream != null)
				{
					C = GetByteFromStream(FInputStream, FCurrBufferIndex - 1);
				}
				else
				{
					C = FBuffer[(int)(FCurrBufferIndex - 1)];
				}
				if ((Size == 0) && (C == 128)) // some encoders do not specify undef length
				{
					// The node stays open on FStack so the following tags become its children.
					xField.FUndefSize = true;
					FStack.Add(xField);
				}
				else
				if (FInputStream == null)
				{
					// loading complete buffer
					TmpBuf = new byte[Size];
					// The child parses its own content from a copy of these bytes.
					SBUtils.__Global.Move(FBuffer, (int)FCurrBufferIndex, TmpBuf, 0, (int)Size);
					// load from buffer
					xField.LoadFromBuffer(TmpBuf);
					// we don't want to change internal buffer - move back data
					SBUtils.__Global.Move(TmpBuf, 0, FBuffer, (int)FCurrBufferIndex, (int)Size);
					// The outer parser still reads this content, so a single load sets FSizeLeft
					// to the content size and stops only after those bytes.
					if ((FSingleLoad) && (FStack.Count == 0))
					{
						FDataProcessed = true;
						FSizeLeft = Size;
					}
				}
				else
				{
                    // A definite zero length leaves the child without children.
                    if (Size > 0)
                        xField.LoadFromStream((System.IO.Stream)FInputStream, (long) Size);
					if ((FSingleLoad) && (FStack.Count == 0))
					{
						FDataProcessed = true;
						FSizeLeft = Size;
					}
                }
				Valid = false;
			}
			else
			{
				if (FDepth >= __Global.G_MaxASN1TreeDepth)
					throw new EElASN1Error("Max ASN.1 tree depth exceeded");
				xField = ConstrParent.GetField(ConstrParent.AddField(false));
				// A primitive tag's content has already been read, so its start lies Size bytes
				// before the current position in addition to the header.
				xField.FTagOffset = FCurrBufferIndex - FLastHeaderLen - Size;
				xField.FTagSize = Size + FLastHeaderLen;
				xField.FDepth = FDepth + 1;
				// For tag number 3 (BIT STRING in the universal class) outside class 2, the stored
				// content gains a leading 0x00 byte below, so the recorded span is widened by one
				// byte.
				if ((Tag[0] == 3) && (TagType != 2))
				{
					xField.FTagOffset = xField.FTagOffset - 1;
					xField.FTagSize = xField.FTagSize + 1;
				}

				if ((ConstrParent != null) && (FInputStream == null))
				{
					xField.FTagOffset = xField.FTagOffset + (ConstrParent.FTagOffset
                        + ConstrParent.FTagHeaderSize);
				}

				xField.TagId = (byte)(((TagType - 0) << 6) | ((TagConstrained ? 1 : 0) << 5) | Tag[0]);
				// Data is copied when the parser delivered it and an empty tag gets an empty
				// buffer; otherwise the data source is bound to the content's range in the stream.
				if (Data != null || Size == 0)
				{
					TmpBuf = new byte[Size];
					// INTEGER content is stored with the byte order of Data reversed, so 01 02 03
					// becomes 03 02 01, and an empty INTEGER becomes a single zero byte.
					if (xField.TagId == 2) // INTEGER
					{
						if (Size == 0)
						{
							TmpBuf = new byte[1];
							TmpBuf[0] = 0;
						}
						else
						{
							tsz = (int)Size - 1;
							i = 0;
							if (i <= tsz)
							{
								tsz = tsz + 1;
								do
								{
									TmpBuf[i] = Data[(int)(Size - 1 - i)];
									i++;
								}
								while (i != tsz);
							}
						}
					}
					else
					{
						if (Data != null)
                            SBUtils.__Global.Move(Data, 0, TmpBuf, 0, (int)Size);
					}
					// prepend a zero byte
					if ((Tag[0] == 3) && (TagType != 2))
					{
						// Shifted is one byte longer, so copying LengthAsByteArray(Shifted) - 1
						// bytes to index 1 moves all of TmpBuf up by one.
						Shifted = new byte[SBUtils.__Global.LengthAsByteArray(TmpBuf) + 1];
						SBUtils.__Global.Move(TmpBuf, 0, Shifted, 1, SBUtils.__Global.LengthAsByteArray(Shifted) - 1);
						Shifted[0] = 0x00;
						TmpBuf = Shifted;
					}

					((TElASN1SimpleTag)xField).DataSource.Init(TmpBuf);
				}
				else
				{
					((TElASN1SimpleTag)xField).FDataSource.Init(FInputStream,
						((TElASN1SimpleTag)xField).FTagOffset + FLastHeaderLen,
						((TElASN1SimpleTag)xField).FTagSize - FLastHeaderLen);
				}
				// A top-level primitive tag owes no further bytes, so a single load ends at the
				// next read.
				if ((FSingleLoad) && (FStack.Count == 0))
				{
					FDataProcessed = true;
					FSizeLeft = 0;
				}
			}
		}

		/// <summary>
		/// Only the header length is kept; the tag event that follows uses it for offsets and
		/// sizes.
		/// </summary>
		protected void HandleASN1TagHeader(Object Sender, byte TagID, long TagLen, int HeaderLen, bool UndefLen)
		{
			FLastHeaderLen = HeaderLen;
		}
		/// <summary>
		/// Moves past Count bytes without reading them, clamped to FMaxStreamPos, and reports the
		/// distance actually skipped back through Count.
		/// </summary>
		protected void HandleASN1Skip(Object Sender, ref long Count)
		{
			if ((FSingleLoad) && (FDataProcessed) && (FSizeLeft <= 0))
			{
				Count = 0;
				return;
			}
			Count = SBUtils.__Global.Min(FMaxStreamPos - FCurrBufferIndex, Count);
			FInputStream.Position = FCurrBufferIndex + Count;
			FCurrBufferIndex += Count;
			if ((FSingleLoad) && (FDataProcessed) && (FSizeLeft > 0))
			{
				FSizeLeft -= Count;
			}
		}
        #endregion

		protected int GetCount()
		{
			return FList.Count;
		}

		/// <summary>
		/// Measures each child by saving it into a null buffer with Size 0, which yields its
		/// required size, then writes the tag byte, 0x80, the children and two zero end-of-contents
		/// bytes. When Size is too small it returns false with Size set to TotalSize + 4.
		/// </summary>
		protected bool SaveToBufferUndefSize(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			int i = 0;
			int TotalSize = 0;
			int sz, j;
			byte[] TmpBuf = null;
			bool yy;

			j = FList.Count - 1;
			i = 0;
			if (i <= j)
			{
				j = j + 1;
				do
				{
					sz = 0;
					((TElASN1CustomTag)FList[i]).SaveToBuffer(ref TmpBuf, 0, ref sz);
					TotalSize = TotalSize + sz;
					i++;
				}
				while (i != j);
			}

			if (TotalSize + 4 > Size)
			{
				Size = TotalSize + 4;
				yy = false;
			}
			else
			{
				Size = TotalSize + 4;
				Buffer[StartIndex] = FTagId;
				Buffer[StartIndex + 1] = 0x80; // undef length

				sz = 2;
				j = FList.Count - 1;
				i = 0;
				if (i <= j)
				{
					j = j + 1;
					do
					{
						// Each child gets the room left and reports how much it wrote, which
						// advances sz.
						TotalSize = Size - sz;
						((TElASN1CustomTag)FList[i]).SaveToBuffer(ref Buffer, StartIndex + sz, ref TotalSize);
						sz = sz + TotalSize;
						i++;
					}
					while (i != j);
				}

				// Size becomes the bytes written, sz + 2, which equals TotalSize + 4 when every
				// child wrote its measured size.
				Buffer[StartIndex + sz] = 0x00;
				Buffer[StartIndex + sz + 1] = 0x00;
				Size = sz + 2;
				yy = true;
			}
			return yy;
		}

		protected override bool GetConstrained()
		{
			return true;
		}

        /// <summary>
        /// Reads the byte at Offset and restores the stream position even when the read fails; end
        /// of stream throws.
        /// </summary>
        protected byte GetByteFromStream(Stream Stream, long Offset)
        {
            long OldPos;
            byte[] B = null;
            byte Result = 0;
            long R;

            OldPos = Stream.Position;
            try
            {
                Stream.Position = Offset;
                SBUtils.__Global.SetLength(ref B, 1);
                R = Stream.Read(B, 0, 1);
                if (R == 0)
                    throw new EElASN1Error("End of stream reached");
                Result = B[0];
            }
            finally
            {
                Stream.Position = OldPos;
            }
            return Result;
        }

		/// <summary>
		/// Sums the children's encoded lengths, then adds header bytes unless FWriteHeader is off:
		/// 4 for indefinite length (tag, 0x80 and two end-of-contents bytes), otherwise one tag
		/// byte plus the length field. For 300 content bytes r becomes 3 (0x82 and two bytes),
		/// giving 304; for 127 the result is 129.
		/// </summary>
		internal protected override long GetEncodedLen()
		{
			long Result = 0, r;
            int i;

			int sz = FList.Count - 1;
			i = 0;
			if (i <= sz)
			{
				sz = sz + 1;
				do
				{
					Result += ((TElASN1CustomTag)FList[i]).GetEncodedLen();
					i++;
				}
				while (i != sz);
			}

			if (FWriteHeader == false)
			{
				return Result;
			}

			if (FUndefSize == true)
			{
				return Result += 2 + 2;
			}
			else
			{
				if (Result <= 127)
				{
					r = 1;
				}
				else
				{
					// r starts at 1 for the long-form prefix byte and gains one per significant
					// byte of Result.
					long ttt = Result;
					r = 1;
					while (ttt > 0)
					{
						ttt >>= 8;
						r++;
					}
				}
				return Result + r + 1;
			}
		}

        /// <summary>
        /// Frees the child list and the open-node stack only when Disposing is true, and lets the
        /// base class finish in the finally block.
        /// </summary>
        protected override void Dispose(Boolean Disposing)
		{
            if (!FDisposed)
            {
                try
                {
                    if (Disposing)
                    {
                        ClearList();
                        {
                            object @__ref = FList;
                            SBUtils.__Global.FreeAndNil(ref @__ref);
                            FList = (ArrayList)@__ref;
                        }
                        {
                            object @__ref = FStack;
                            SBUtils.__Global.FreeAndNil(ref @__ref);
                            FStack = (ArrayList)@__ref;
                        }
                    }
                }
                finally { base.Dispose(Disposing); }
            }
		}

		/// <summary>
		/// Starts with no children and no open nodes; StreamAccess defaults to saStoreStream.
		/// </summary>
		public TElASN1ConstrainedTag() : base()
		{
			FList = new ArrayList();
			FStack = new ArrayList();
            FStreamAccess = TSBASN1StreamAccess.saStoreStream;
		}

		/// <summary>
		/// Parses a whole buffer into children of this node, appending to any children already
		/// present; any exception during parsing, including a depth-limit error, makes it return
		/// false. MaxDataLength limits the parser to the input length.
		/// </summary>
		public override bool LoadFromBuffer(byte[] Buffer)
		{
			FSingleLoad = false;
			FDataProcessed = false;
			TElASN1Parser P = new TElASN1Parser();
			FInputStream = null;
			P.OnRead += new TSBASN1ReadEvent(HandleASN1Read);
			P.OnTag += new TSBASN1TagEvent(HandleASN1Tag);
			P.OnTagHeader += new TSBASN1TagHeaderEvent(HandleASN1TagHeader);
			P.RaiseOnEOC = true;
			P.MaxSimpleTagLength = FMaxSimpleTagLength;

			FBuffer = new byte[SBUtils.__Global.LengthAsByteArray(Buffer)];
			SBUtils.__Global.Move(Buffer, 0, FBuffer, 0, SBUtils.__Global.LengthAsByteArray(Buffer));
            P.MaxDataLength = SBUtils.__Global.LengthAsByteArray(Buffer);
			FCurrBufferIndex = 0;

			bool Result = true;
			try
			{
				P.Parse();
			}
			catch (Exception)
			{
				Result = false;
			}
			// The working copy is dropped after every parse, whether it succeeded or not.
			FBuffer = SBUtils.__Global.EmptyBuffer;
			return Result;
		}

		/// <summary>
		/// Like LoadFromBuffer but stops after the first complete top-level element; returns the
		/// read position where parsing stopped as the bytes consumed, or -1 on any exception.
		/// </summary>
		public int LoadFromBufferSingle(byte[] Buffer)
		{
			FSingleLoad = true;
			FDataProcessed = false;
			FInputStream = null;
			TElASN1Parser P = new TElASN1Parser();
			P.OnRead += new TSBASN1ReadEvent(HandleASN1Read);
			P.OnTag += new TSBASN1TagEvent(HandleASN1Tag);
			P.OnTagHeader += new TSBASN1TagHeaderEvent(HandleASN1TagHeader);

			P.RaiseOnEOC = true;
			P.MaxSimpleTagLength = FMaxSimpleTagLength;

			FBuffer = new byte[SBUtils.__Global.LengthAsByteArray(Buffer)];
			SBUtils.__Global.Move(Buffer, 0, FBuffer, 0, SBUtils.__Global.LengthAsByteArray(Buffer));
			P.MaxDataLength = SBUtils.__Global.LengthAsByteArray(Buffer);
			FCurrBufferIndex = 0;
			int Result;
			try
			{
				P.Parse();
				Result = (int)FCurrBufferIndex;
			}
			catch
			{
				Result = -1;
			}
			FBuffer = SBUtils.__Global.EmptyBuffer;
			return Result;
		}

		/// <summary>
		/// Writes this node in one of three forms: indefinite length via SaveToBufferUndefSize,
		/// definite length with a computed header, or only the concatenated children when
		/// FWriteHeader is off. Each form measures first and, if Size is too small, returns false
		/// with Size set to the needed count, so a caller can size the buffer and then call again.
		/// </summary>
		public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			bool yy;

			if (FWriteHeader == true)
			{
				if (FUndefSize == true)
				{
					yy = SaveToBufferUndefSize(ref Buffer, StartIndex, ref Size);
					return yy;
				}
				else
				{
					int TotalSize = 0;
					// Fill pseudobuffer

					int i, j, sz, HSize, sz1;
					byte[] TmpBuf = null;

					j = FList.Count - 1;
					i = 0;
					if (i <= j)
					{
						j = j + 1;
						do
						{
							sz = 0;
							((TElASN1CustomTag)FList[i]).SaveToBuffer(ref TmpBuf, 0, ref sz);
							TotalSize = TotalSize + sz;
							i++;
						}
						while (i != j);
					}
					// recalculating the size of header
					if (TotalSize <= 127)
					{
						// HSize counts the length field: 1 for the short form, otherwise 1 plus
						// the bytes of TotalSize, so 300 gives 3.
						HSize = 1;
					}
					else
					{
						sz = TotalSize;
						HSize = 1;
						while (sz > 0)
						{
							sz = sz >> 8;
							HSize++;
						}
					}

					// One tag byte is added to the header and content.
					if (TotalSize + HSize + 1 > Size)
					{
						Size = TotalSize + HSize + 1;
						yy = false;
					}
					else
					{
						Buffer[StartIndex] = FTagId;
						if (TotalSize <= 127)
						{
							Buffer[StartIndex + 1] = (byte)TotalSize;
						}
						else
						{
							// Long form: the first length byte is 0x80 plus the count of length
							// bytes, followed by TotalSize big-endian, so 300 is written as 82 01
							// 2C.
							Buffer[StartIndex + 1] = (byte)(128 + HSize - 1);
							sz1 = HSize;
							sz = 2;
							if (sz <= sz1)
							{
								sz1 = sz1 + 1;
								do
								{
									Buffer[StartIndex + sz] = (byte)((TotalSize >> ((HSize - sz) * 8)) & 0xff);
									sz++;
								}
								while (sz != sz1);
							}
						}

						// Children are written right after the header, each into the room left.
						sz = HSize + 1;
						j = FList.Count - 1;
						i = 0;
						if (i <= j)
						{
							j = j + 1;
							do
							{
								TotalSize = Size - sz;
								((TElASN1CustomTag)FList[i]).SaveToBuffer(ref Buffer, StartIndex + sz, ref TotalSize);
								sz = sz + TotalSize;
								i++;
							}
							while (i != j);
						}
						Size = sz;
						yy = true;
					}
					return yy;
				}
			}
			else
			{
				int TotalSize = 0;

				// Fill pseudobuffer
				int i, j, sz;
				byte[] TmpBuf = null;

				j = FList.Count - 1;
				i = 0;
				if (i <= j)
				{
					j = j + 1;
					do
					{
						sz = 0;
						((TElASN1CustomTag)FList[i]).SaveToBuffer(ref TmpBuf, 0, ref sz);
						TotalSize = TotalSize + sz;
						i++;
					}
					while (i != j);
				}

				// Without a header the children are written back to back from StartIndex.
				if (Size < TotalSize)
				{
					Size = TotalSize;
					yy = false;
				}
				else
				{
					sz = 0;
					j = FList.Count - 1;
					i = 0;
					if (i <= j)
					{
						j = j + 1;
						do
						{
							TotalSize = Size - sz;
							((TElASN1CustomTag)FList[i]).SaveToBuffer(ref Buffer, StartIndex + sz, ref TotalSize);
							sz = sz + TotalSize;
							i++;
						}
						while (i != j);
					}
					Size = sz;
					yy = true;
				}
				return yy;
			}
		}

		/// <summary>
		/// Concatenates the Content of every child into Buffer, which the caller allocates. It
		/// returns false with Size unchanged as soon as a constructed child is found, and false
		/// with Size set to the needed total when Size is smaller than that total; on success Size
		/// is the bytes written.
		/// </summary>
		public bool SaveContentToBuffer(ref byte[] Buffer, ref int Size)
		{
			int i;
			int tsz = 0;
			int sz, j, len;
			bool yy = false;

			j = Count - 1;
			i = 0;
			if (i <= j)
			{
				j = j + 1;
				do
				{
					if (GetField(i).IsConstrained)
					{
						return yy;
					}
					tsz += SBUtils.__Global.LengthAsByteArray(((TElASN1SimpleTag)GetField(i)).Content);
					i++;
				}
				while (i != j);
			}

			if (tsz <= Size)
			{
				sz = 0;
				j = Count - 1;
				i = 0;
				if (i <= j)
				{
					j = j + 1;
					do
					{
						len = SBUtils.__Global.LengthAsByteArray(((TElASN1SimpleTag)GetField(i)).Content);
						SBUtils.__Global.Move(((TElASN1SimpleTag)GetField(i)).Content, 0, Buffer, sz, len);
						sz = sz + len;
						i++;
					}
					while (i != j);
				}
				yy = true;
			}

			Size = tsz;
			return yy;
		}

		/// <summary>
		/// Parses Count bytes from the stream's current position, or up to the stream's end when
		/// Count is 0, appending children; offsets are recorded as stream positions and any
		/// exception makes it return false.
		/// </summary>
		public override bool LoadFromStream(Stream Stream, [DefaultParameterValue(0)] long Count)
		{
			FSingleLoad = false;
			FDataProcessed = false;
			TElASN1Parser P = new TElASN1Parser();
			FInputStream = Stream;
			P.OnRead += new TSBASN1ReadEvent(HandleASN1ReadStream);
			P.OnTag += new TSBASN1TagEvent(HandleASN1Tag);
			P.OnTagHeader += new TSBASN1TagHeaderEvent(HandleASN1TagHeader);
			P.OnSkip += new TSBASN1SkipEvent(HandleASN1Skip);

			P.RaiseOnEOC = true;
			P.MaxSimpleTagLength = FMaxSimpleTagLength;

			FCurrBufferIndex = FInputStream.Position;
			if (Count == 0)
			{
				FMaxStreamPos = FInputStream.Length;
				P.MaxDataLength = (int)FMaxStreamPos;
			}
			else
			{
				FMaxStreamPos = FCurrBufferIndex + Count;
				P.MaxDataLength = (int)Count;
			}

			bool Result = true;
			try
			{
				P.Parse();
			}
			catch (Exception)
			{
				Result = false;
			}
			return Result;
		}

		/// <summary>
		/// Single-element variant of LoadFromStream that returns only success or failure, not the
		/// length consumed.
		/// </summary>
		public bool LoadFromStreamSingle(Stream Stream, [DefaultParameterValue(0)] long Count)
		{
			FSingleLoad = true;
			FDataProcessed = false;
			TElASN1Parser P = new TElASN1Parser();
			FInputStream = Stream;
			P.OnRead += new TSBASN1ReadEvent(HandleASN1ReadStream);
			P.OnTag += new TSBASN1TagEvent(HandleASN1Tag);
			P.OnTagHeader += new TSBASN1TagHeaderEvent(HandleASN1TagHeader);
			P.OnSkip += new TSBASN1SkipEvent(HandleASN1Skip);

			P.RaiseOnEOC = true;
			P.MaxSimpleTagLength = FMaxSimpleTagLength;

			FCurrBufferIndex = FInputStream.Position;
			if (Count == 0)
			{
				FMaxStreamPos = FInputStream.Length;
				P.MaxDataLength = (int)FMaxStreamPos;
			}
			else
			{
				FMaxStreamPos = FCurrBufferIndex + Count;
				P.MaxDataLength = (int)Count;
			}

			bool Result = true;
			try
			{
				P.Parse();
			}
			catch
			{
				Result = false;
			}
			return Result;
		}

		/// <summary>
		/// Writes the header from the children's summed GetEncodedLen (or tag and 0x80 for
		/// indefinite length), then each child, then two zero end-of-contents bytes for indefinite
		/// length; with FWriteHeader off only the children are written.
		/// </summary>
		public override void SaveToStream(Stream Stream)
		{
			int i;
			long sz = 0;
			byte[] Tmp = null;

			int xx = FList.Count - 1;
			i = 0;
			if (i <= xx)
			{
				xx = xx + 1;
				do
				{
					sz += ((TElASN1CustomTag)FList[i]).GetEncodedLen();
					i++;
				}
				while (i != xx);
			}

			if (FWriteHeader == true)
			{
				if (FUndefSize == true)
				{
					SBUtils.__Global.SetLength(ref Tmp, 2);
					Tmp[0] = TagId;
					Tmp[1] = 0x80;
				}
				else
				{
					Tmp = ComposeHeader(sz);
				}

				Stream.Write(Tmp, 0, SBUtils.__Global.LengthAsByteArray(Tmp));
			}

			xx = FList.Count - 1;
			i = 0;
			if (i <= xx)
			{
				xx = xx + 1;
				do
				{
					((TElASN1CustomTag)FList[i]).SaveToStream(Stream);
					i++;
				}
				while (i != xx);
			}

			if ((FWriteHeader) && (FUndefSize))
			{
				SBUtils.__Global.SetLength(ref Tmp, 2);
				Tmp[0] = 0x00;
				Tmp[1] = 0x00;
				Stream.Write(Tmp, 0, 2);
			}
		}

		/// <summary>
		/// Appends a new empty child, constructed or primitive, and returns its index in the list.
		/// </summary>
		public int AddField(bool Constrained)
		{
			TElASN1CustomTag P;
			if (Constrained)
			{
				P = new TElASN1ConstrainedTag();
			}
			else
			{
				P = new TElASN1SimpleTag();
			}

			return FList.Add(P);
		}

		/// <summary>
		/// Out-of-range indexes return false and leave the list unchanged.
		/// </summary>
		public bool RemoveField(int Index)
		{
			bool Result;
			if ((Index < FList.Count) && (Index >= 0))
			{
				FList.RemoveAt(Index);
				Result = true;
			}
			else
				Result = false;
			return Result;
		}

		/// <summary>
		/// Returns null for an out-of-range index.
		/// </summary>
		public TElASN1CustomTag GetField(int Index)
		{
			TElASN1CustomTag Result;
			if ((Index < FList.Count) && (Index >= 0))
			{
				Result = (TElASN1CustomTag)FList[Index];
			}
			else
				Result = null;
			return Result;
		}

		/// <summary>
		/// Removes the children and any nodes left open on FStack by an earlier parse.
		/// </summary>
		public void Clear()
		{
			ClearList();
			FStack.Clear();
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}

		public int MaxSimpleTagLength
		{
			get { return FMaxSimpleTagLength; }
			set { FMaxSimpleTagLength = value; }
		}

		public TSBASN1StreamAccess StreamAccess
		{
			get { return FStreamAccess; }
			set { FStreamAccess = value; }
		}
	}

	#endregion
}
