namespace SBUtils
{
    using System.Text;
    using System.Runtime.CompilerServices;

	public struct TBufferTypeConst
	{
		/// <summary>
		/// Backing bytes; every member reads and writes this array directly.
		/// </summary>
		public byte[] Data;

		#region Read-Only properties / C#-only Indexers
		/// <summary>
		/// Reading widens a byte to a char; writing keeps the low 8 bits of the char.
		/// </summary>
		[IndexerName("Chars")]
		public char this[int index]
		{
			get
			{
				return (char)Data[index];
			}

			set
			{
				Data[index] = (byte)value;
			}
		}

        [SpecialName]
		public byte get_Bytes(int index)
		{
			return Data[index];
		}
        [SpecialName]
		public void set_Bytes(int index, byte value)
		{
			Data[index] = value;
		}

		private byte get_Byte(int index)
		{
			return Data[index];
		}

		private void set_Byte(int index, byte value)
		{
			Data[index] = value;
		}

		private byte get_AnsiChar(int index)
		{
			return Data[index];
		}

		private void set_AnsiChar(int index, byte value)
		{
			Data[index] = value;
		}

		private char get_Char(int index)
		{
			return (char)Data[index];
		}

		private void set_Char(int index, char value)
		{
			Data[index] = (byte)value;
		}
        #endregion

		public TBufferTypeConst(string AData)
		{
			// Like the implicit string conversion, this keeps the low 8 bits of each char.
			Data = ((TBufferTypeConst)AData).Data;
		}

		public TBufferTypeConst(byte[] AData)
		{
			Data = __Global.CloneBuffer(AData);
		}

		public TBufferTypeConst(int ALength)
		{
			Data = new byte[ALength];
		}

		/// <summary>
		/// Returns the length of buffer in bytes
		/// </summary>
		public int Length()
		{
			return __Global.LengthAsByteArray(Data);
		}

		#region Add operators' overloads
		/// <summary>
		/// Each char is narrowed to its low byte, so a 3-char string gives 3 bytes; a null string
		/// gives an empty buffer.
		/// </summary>
		public static implicit operator TBufferTypeConst(string Value)
		{
			int SrcLen;
			TBufferTypeConst Result;
			if (Value != null)
            {
                SrcLen = Value.Length;
				Result.Data = new byte[SrcLen];
				for (int i = SrcLen-1; i >= 0; i--)
					Result.Data[i] = (byte)Value[i];
			}
			else
				Result.Data = __Global.EmptyBuffer;
			return Result;
		}


		public static implicit operator TBufferTypeConst(byte Value)
		{
			TBufferTypeConst Result;
			Result.Data = new byte[1];
			Result.Data[0] = Value;
			return Result;
		}


		public static implicit operator TBufferTypeConst(char Value)
		{
			TBufferTypeConst Result;
			Result.Data = new byte[1];
            Result.Data[0] = (byte)Value;
			return Result;
		}


		/// <summary>
		/// Returns the Data array itself rather than a copy, so changes made through the result
		/// show in the struct; null Data gives an empty buffer.
		/// </summary>
		public static implicit operator byte[](TBufferTypeConst Value)
		{
			byte[] Result;
			if (Value.Data != null)
				Result = Value.Data;
			else
				Result = __Global.EmptyBuffer;
			return Result;
		}


		/// <summary>
		/// Each byte becomes one char of the resulting string.
		/// </summary>
		public static implicit operator string(TBufferTypeConst Value)
		{
			char[] Tmp;
			string Result;
			Tmp = __Global.ByteArrayToCharArray(Value.Data);
            Result = new string(Tmp);
			return Result;
		}


		public static implicit operator TBufferTypeConst(byte[] Value)
		{
			TBufferTypeConst Result;

			Result.Data = __Global.CloneBuffer(Value);
			return Result;
		}

		/// <summary>
		/// Builds a new array holding Left's bytes followed by Right's, so 2 bytes plus 1 byte
		/// gives 3; when both sides are empty the result is the empty buffer.
		/// </summary>
		public static TBufferTypeConst operator +(TBufferTypeConst Left, TBufferTypeConst Right)
		{
            int SrcLen1, SrcLen2;
			TBufferTypeConst Result = new TBufferTypeConst();
			Result.Data = __Global.EmptyBuffer;
			SrcLen1 = Left.Length();
			SrcLen2 = Right.Length();
			if ((SrcLen2 > 0) || (SrcLen1 > 0))
			{
				__Global.SetLength(ref Result.Data, SrcLen1 + SrcLen2);
				if (SrcLen1 > 0)
				{
					System.Array.Copy(Left.Data, 0, Result.Data, 0, SrcLen1);
				}
				if (SrcLen2 > 0)
				{
					System.Array.Copy(Right.Data, 0, Result.Data, SrcLen1, SrcLen2);
				}
			}
			return Result;
		}


		/// <summary>
		/// The string operand goes through the narrowing string conversion before joining.
		/// </summary>
		public static TBufferTypeConst operator +(TBufferTypeConst Left, string Right)
		{
			return Left + (TBufferTypeConst)Right;
		}


		public static TBufferTypeConst operator +(string Left, TBufferTypeConst Right)
		{
			return (TBufferTypeConst)Left + Right;
		}


		/// <summary>
		/// Appends the low byte of Right, so the result is one byte longer than Left.
		/// </summary>
		public static TBufferTypeConst operator +(TBufferTypeConst Left, char Right)
		{
			int SrcLen;
			TBufferTypeConst Result;
			SrcLen = Left.Length();
			Result.Data = new byte[SrcLen + 1];
			if (SrcLen > 0)
				System.Array.Copy(Left.Data, 0, Result.Data, 0, SrcLen);
            Result.Data[SrcLen] = (byte)Right;
			return Result;
		}


		public static TBufferTypeConst operator +(TBufferTypeConst Left, byte[] Right)
		{
			return Left + (TBufferTypeConst)Right;
		}


		public static TBufferTypeConst operator +(byte[] Left, TBufferTypeConst Right)
		{
			return (TBufferTypeConst)Left + Right;
		}
		#endregion
	}
}
