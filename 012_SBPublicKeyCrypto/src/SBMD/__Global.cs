/*
 * Computes MD5-style and MD2-style 128-bit digests, either in one call over a whole array or
 * incrementally through a context the caller holds. The MD5 route runs InitializeMD5, then any
 * number of HashMD5(ref context, ...) updates, then FinalizeMD5. Each update keeps fewer than 64
 * bytes buffered and sends each full 64-byte block through InternalMD5, which changes the four
 * chaining words by reference. The MD2 route follows the same order with InitializeMD2, the
 * context overload of HashMD2 and FinalizeMD2, feeding 16-byte blocks to MD2ProcessBlock, which
 * updates both the state and a running checksum. Both MD2 routes share the substitution table S.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using SBUtils;

namespace SBMD
{
    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public partial class __Global
	{
        /// <summary>
        /// Byte substitution table indexed by byte values (a byte XOR a byte), used by the MD2
        /// checksum and mixing steps in both the one-shot and the context routes.
        /// </summary>
        internal static readonly byte[] S = new byte[] {41, 46, 67, 201, 162, 216, 124, 1, 61, 54, 84, 161, 236, 240, 6, 19, 98, 167, 5, 243, 192, 199, 115, 140, 152, 147, 43, 217, 188, 76, 130, 202, 30, 155, 87, 60, 253, 212, 224, 22, 103, 66, 111, 24, 138, 23, 229, 18, 190, 78, 196, 214, 218, 158, 222, 73, 160, 251, 245, 142, 187, 47, 238, 122, 169, 104, 121, 145, 21, 178, 7, 63, 148, 194, 16, 137, 11, 34, 95, 33, 128, 127, 93, 154, 90, 144, 50, 39, 53, 62, 204, 231, 191, 247, 151, 3, 255, 25, 48, 179, 72, 165, 181, 209, 215, 94, 146, 42, 172, 86, 170, 198, 79, 184, 56, 210, 150, 164, 125, 182, 118, 252, 107, 226, 156, 116, 4, 241, 69, 157, 112, 89, 100, 113, 135, 32, 134, 91, 207, 101, 230, 45, 168, 2, 27, 96, 37, 173, 174, 176, 185, 246, 28, 70, 97, 105, 52, 64, 126, 15, 85, 71, 163, 35, 221, 81, 175, 58, 195, 92, 249, 206, 186, 197, 234, 38, 44, 83, 13, 110, 133, 40, 132, 9, 211, 223, 205, 244, 65, 129, 77, 82, 106, 220, 55, 200, 108, 193, 171, 250, 36, 225, 123, 8, 12, 189, 177, 74, 120, 136, 149, 139, 227, 99, 232, 109, 233, 203, 213, 254, 59, 0, 29, 57, 242, 239, 183, 14, 102, 88, 208, 228, 166, 119, 114, 248, 235, 117, 75, 10, 49, 68, 80, 180, 143, 237, 31, 26, 219, 153, 141, 51, 159, 17, 131, 20};
        /// <summary>
        /// Resets a context for a new message. It clears the byte count and the buffered length,
        /// zeroes the buffer if it already has 64 bytes or allocates a new one, and loads the four
        /// starting chaining words. Call it before the first update, because updates write into
        /// Context.Buffer directly.
        /// </summary>
        public static void InitializeMD5(ref TMD5Context Context)
        {
            Context.Size = 0;
            if ((Context.Buffer != null ? Context.Buffer.Length : 0) != 64)
            {
                Context.Buffer = new byte[64];
            }
            else
            {
                SBUtils.__Global.ZeroMemory(Context.Buffer, 0, Context.Buffer.Length);
            }
            Context.BufSize = 0;
            Context.A = SBUtils.__Global.GetC1();
            Context.B = 0xefcdab89;
            Context.C = 0x98badcfe;
            Context.D = 0x10325476;
            return;
        }

        /// <summary>
        /// Pads the buffered tail and appends the message length to close the digest. The padding
        /// is built in a 128-byte scratch array: the tail bytes, a 0x80 marker, zeros, then the
        /// 8-byte bit count, ending at byte 64 or 128. The chaining words in Context are updated in
        /// place, so the context must be reinitialized before another message.
        /// </summary>
        public static TMessageDigest128 FinalizeMD5(ref TMD5Context Context)
        {
            uint len;
            long ms;
            byte[] padding = new byte[128];

            SBUtils.__Global.ZeroMemory(padding, 0, padding.Length);

            ms = Context.Size * 8;

            // len is the zero fill that brings the end to byte 56 (or 120), so the length fills
            // the last 8 bytes. Example: BufSize 10 gives len 46 and one block; BufSize 60 gives
            // len 60 and two blocks. BufSize 56 takes the first branch, because byte 56 is needed
            // for the marker.
            if (56 - (int)Context.BufSize <= 0)
            {
                len = 120 - Context.BufSize;
            }
            else
            {
                len = (56 - Context.BufSize);
            }

            if (Context.BufSize > 0)
            {
                SBUtils.__Global.Move(Context.Buffer, 0, padding, 0, (int)Context.BufSize);
            }

            // The marker goes right after the tail; with an empty buffer it lands at index 0.
            padding[Context.BufSize] = 128;
            
            var pLength = Context.BufSize + len;

            // BitConverter emits the bit count in the machine's byte order, and it is stored at
            // offset 56 or 120.
            var pMessageLength = BitConverter.GetBytes(ms);
            SBUtils.__Global.Move(pMessageLength, 0, padding, (int)(pLength), 8);
            pLength = pLength + 8;
            
            var Chunk = new uint[16];
            SBUtils.__Global.Move(padding, 0, Chunk, 0, 64);
            InternalMD5(Chunk, ref Context.A, ref Context.B, ref Context.C, ref Context.D);
            // pLength is 64 or 128, and the second compression runs only in the 128 case, when the
            // tail left no room for the length.
            if (pLength > 64)
            {
                SBUtils.__Global.Move(padding, 64, Chunk, 0, 64);
                InternalMD5(Chunk, ref Context.A, ref Context.B, ref Context.C, ref Context.D);
            }

            TMessageDigest128 res;
            res.A = Context.A;
            res.B = Context.B;
            res.C = Context.C;
            res.D = Context.D;
            return res;
        }
        
        /// <summary>
        /// Hashes the first Size bytes of Buffer in one pass, without a context. Full 64-byte
        /// blocks are compressed straight from Buffer. The last Size % 64 bytes, the 0x80 marker
        /// and the 8-byte bit count are laid out in the 128-byte array x2, whose first half, and
        /// second half when needed, are compressed last.
        /// </summary>
        public static TMessageDigest128 HashMD5(byte[] Buffer, uint Size)
        {
            long ms;
            uint p, p2, pc;
            byte[] x;
            byte[] x2;
            uint z;
            uint[] Chunk;
            TMessageDigest128 Hash;
            Hash.A = SBUtils.__Global.GetC1();
            Hash.B = 0xefcdab89;
            Hash.C = 0x98badcfe;
            Hash.D = 0x10325476;

            // The byte count is widened to long before it is converted to bits.
            ms = (long)Size * 8;

            x2 = new byte[128];
            SBUtils.__Global.ZeroMemory(x2, 0, x2.Length);

            // p is the tail length after the last full block, and pc is the zero fill that makes
            // tail, marker, fill and length total 64 or 128 bytes. Example: Size 100 gives p 36
            // and pc 20, so the loop ends at 128 after one full block and one x2 block. Size 120
            // gives p 56 and pc 64, so it ends at 192 and uses both halves of x2.
            p = Size % 64;

            if (56 - (int)p <= 0)
            {
                pc = 120 - p;
            }
            else
            {
                pc = (56 - p);
            }

            x2[p] = 128;
            
            // The tail is copied after the marker is written; the ranges do not overlap, since the
            // marker sits at index p, just past the copied bytes.
            SBUtils.__Global.Move(Buffer, (int)(Size - p), x2, 0, (int)p);

            x = BitConverter.GetBytes(ms);
            SBUtils.__Global.Move(x, 0, x2, (int)(pc + p), 8);

            Chunk = new uint[16];
            p2 = 0;
            // p2 walks the padded message in 64-byte steps. Its end, Size + pc + 8, equals Size -
            // p plus 64 or 128, an exact multiple of 64, so the != test is met. An empty input
            // runs once, on x2 alone.
            do
            {
                if (p2 + 64 <= Size)
                {
                    SBUtils.__Global.Move(Buffer, (int)p2, Chunk, 0, 64);
                }
                else
                {
                    // The first block past the full ones starts at or below Size and uses
                    // x2[0..63]; a block starting beyond Size can only be x2[64..127]. When p is
                    // 0, p2 equals Size there, so z stays 0.
                    if (p2 > Size)
                    {
                        z = 64;
                    }
                    else
                    {
                        z = 0;
                    }
                    SBUtils.__Global.Move(x2, (int)z, Chunk, 0, 64);
                }
                InternalMD5(Chunk, ref Hash.A, ref Hash.B, ref Hash.C, ref Hash.D);
                p2 = p2 + 64;
            }
            while (p2 != Size + pc + 8);
            return Hash;
        }
        
        public static TMessageDigest128 HashMD5(byte[] Buffer)
        {
            // A null array is passed on with Size 0.
            return HashMD5(Buffer, (uint)(Buffer != null ? Buffer.Length : 0));
        }

		/// <summary>
		/// Adds Size bytes of Chunk to a context, starting at Chunk[0]. Buffered bytes are first
		/// topped up to 64, then full blocks are compressed directly from Chunk, and any remainder
		/// is stored at the start of Context.Buffer, so BufSize stays below 64 between calls.
		/// Example: BufSize 40 and Size 100 take 24 bytes to finish the buffered block, compress
		/// Chunk[24..87], and buffer the last 12 bytes.
		/// </summary>
		public static void HashMD5(ref TMD5Context Context, byte[] Chunk, uint Size)
        {
            uint p1;
            uint[] L = null;
            uint p3 = 0;

            if (Size == 0)
            {
                return;
            }

            // The total is counted before any early return, because FinalizeMD5 derives the length
            // field from it.
            Context.Size = Context.Size + (int)Size;

            if (Context.BufSize > 0)
            {
                p1 = (64 - Context.BufSize);
                // New bytes that cannot fill the buffer are only appended. When they fill it
                // exactly, the block is compressed and Size drops to 0.
                if (p1 > Size)
                {
                    SBUtils.__Global.Move(Chunk, 0, Context.Buffer, (int)Context.BufSize, (int)Size);
                    Context.BufSize = Context.BufSize + Size;
                    return;
                }
                SBUtils.__Global.Move(Chunk, 0, Context.Buffer, (int)Context.BufSize, (int)p1);
                // p3 is the offset in Chunk where the unbuffered data resumes; x advances from
                // there.
                p3 = p1;
                Size = Size - p1;


                L = new uint[16];
                SBUtils.__Global.Move(Context.Buffer, 0, L, 0, 64);
                InternalMD5(L, ref Context.A, ref Context.B, ref Context.C, ref Context.D);
                Context.BufSize = 0;
            }

            uint x = 0;

            // The 16-word array from the buffer step is reused; otherwise one is allocated.
            if ((L != null ? L.Length : 0) != 16)
            {
                L = new uint[16];
            }

            while (!(Size < 64))
            {
                SBUtils.__Global.Move(Chunk, (int)(p3 + x), L, 0, 64);
                InternalMD5(L, ref Context.A, ref Context.B, ref Context.C, ref Context.D);
                x = x + 64;
                Size = Size - 64;
            }

            if (Size > 0)
            {
                SBUtils.__Global.Move(Chunk, (int)(p3 + x), Context.Buffer, 0, (int)Size);
                Context.BufSize = Size;
            }
        }

        /// <summary>
        /// Compresses one 16-word block into the four chaining words passed by reference, in four
        /// rounds of sixteen steps. Each step adds a boolean function of the other three words, one
        /// block word and a constant to the target, rotates it left, and adds the next word in
        /// cyclic A, B, C, D order. The target cycles A, D, C, B, so each step reads the value the
        /// previous step produced, and the order of steps must be kept. The uint sums wrap modulo
        /// 2^32 in the default unchecked context.
        /// </summary>
        public static void InternalMD5(uint[] Chunk, ref uint A, ref uint B, ref uint C, ref uint D)
        {
            uint fA;
            uint fB;
            uint fC;
            uint fD;

            // The incoming words are saved so they can be added back after the 64 steps.
            fA = A;
            fB = B;
            fC = C;
            fD = D;

            // Round one picks bits of C or D according to B and reads block words 0 to 15 in
            // order.
            A = A + ((B & C | ~B & D) + Chunk[0] + 0xd76aa478);
            A = (A << 7 | A >> 25) + B;

            D = D + ((A & B | ~A & C) + Chunk[1] + 0xe8c7b756);
            D = (D << 12 | D >> 20) + A;

            C = C + ((D & A | ~D & B) + Chunk[2] + 0x242070db);
            C = (C << 17 | C >> 15) + D;

            B = B + ((C & D | ~C & A) + Chunk[3] + 0xc1bdceee);
            B = (B << 22 | B >> 10) + C;

            A = A + ((B & C | ~B & D) + Chunk[4] + 0xf57c0faf);
            A = (A << 7 | A >> 25) + B;

            D = D + ((A & B | ~A & C) + Chunk[5] + 0x4787c62a);
            D = (D << 12 | D >> 20) + A;

            C = C + ((D & A | ~D & B) + Chunk[6] + 0xa8304613);
            C = (C << 17 | C >> 15) + D;

            B = B + ((C & D | ~C & A) + Chunk[7] + 0xfd469501);
            B = (B << 22 | B >> 10) + C;

            A = A + ((B & C | ~B & D) + Chunk[8] + 0x698098d8);
            A = (A << 7 | A >> 25) + B;

            D = D + ((A & B | ~A & C) + Chunk[9] + 0x8b44f7af);
            D = (D << 12 | D >> 20) + A;

            C = C + ((D & A | ~D & B) + Chunk[10] + 0xffff5bb1);
            C = (C << 17 | C >> 15) + D;

            B = B + ((C & D | ~C & A) + Chunk[11] + 0x895cd7be);
            B = (B << 22 | B >> 10) + C;

            A = A + ((B & C | ~B & D) + Chunk[12] + 0x6b901122);
            A = (A << 7 | A >> 25) + B;

            D = D + ((A & B | ~A & C) + Chunk[13] + 0xfd987193);
            D = (D << 12 | D >> 20) + A;

            C = C + ((D & A | ~D & B) + Chunk[14] + 0xa679438e);
            C = (C << 17 | C >> 15) + D;

            B = B + ((C & D | ~C & A) + Chunk[15] + 0x49b40821);
            B = (B << 22 | B >> 10) + C;

            // Round two picks by D instead and reads block words starting at 1, stepping by 5
            // modulo 16.
            A = A + ((B & D | C & ~D) + Chunk[1] + 0xf61e2562);
            A = (A << 5 | A >> 27) + B;

            D = D + ((A & C | B & ~C) + Chunk[6] + 0xc040b340);
            D = (D << 9 | D >> 23) + A;

            C = C + ((D & B | A & ~B) + Chunk[11] + 0x265e5a51);
            C = (C << 14 | C >> 18) + D;

            B = B + ((C & A | D & ~A) + Chunk[0] + 0xe9b6c7aa);
            B = (B << 20 | B >> 12) + C;

            A = A + ((B & D | C & ~D) + Chunk[5] + 0xd62f105d);
            A = (A << 5 | A >> 27) + B;

            D = D + ((A & C | B & ~C) + Chunk[10] + 0x02441453);
            D = (D << 9 | D >> 23) + A;

            C = C + ((D & B | A & ~B) + Chunk[15] + 0xd8a1e681);
            C = (C << 14 | C >> 18) + D;

            B = B + ((C & A | D & ~A) + Chunk[4] + 0xe7d3fbc8);
            B = (B << 20 | B >> 12) + C;

            A = A + ((B & D | C & ~D) + Chunk[9] + 0x21e1cde6);
            A = (A << 5 | A >> 27) + B;

            D = D + ((A & C | B & ~C) + Chunk[14] + 0xc33707d6);
            D = (D << 9 | D >> 23) + A;

            C = C + ((D & B | A & ~B) + Chunk[3] + 0xf4d50d87);
            C = (C << 14 | C >> 18) + D;

            B = B + ((C & A | D & ~A) + Chunk[8] + 0x455a14ed);
            B = (B << 20 | B >> 12) + C;

            A = A + ((B & D | C & ~D) + Chunk[13] + 0xa9e3e905);
            A = (A << 5 | A >> 27) + B;

            D = D + ((A & C | B & ~C) + Chunk[2] + 0xfcefa3f8);
            D = (D << 9 | D >> 23) + A;

            C = C + ((D & B | A & ~B) + Chunk[7] + 0x676f02d9);
            C = (C << 14 | C >> 18) + D;

            B = B + ((C & A | D & ~A) + Chunk[12] + 0x8d2a4c8a);
            B = (B << 20 | B >> 12) + C;

            // Round three XORs the other three words and reads block words starting at 5, stepping
            // by 3.
            A = A + ((B ^ C ^ D) + Chunk[5] + 0xfffa3942);
            A = (A << 4 | A >> 28) + B;

            D = D + ((A ^ B ^ C) + Chunk[8] + 0x8771f681);
            D = (D << 11 | D >> 21) + A;

            C = C + ((D ^ A ^ B) + Chunk[11] + 0x6d9d6122);
            C = (C << 16 | C >> 16) + D;

            B = B + ((C ^ D ^ A) + Chunk[14] + 0xfde5380c);
            B = (B << 23 | B >> 9) + C;

            A = A + ((B ^ C ^ D) + Chunk[1] + 0xa4beea44);
            A = (A << 4 | A >> 28) + B;

            D = D + ((A ^ B ^ C) + Chunk[4] + 0x4bdecfa9);
            D = (D << 11 | D >> 21) + A;

            C = C + ((D ^ A ^ B) + Chunk[7] + 0xf6bb4b60);
            C = (C << 16 | C >> 16) + D;

            B = B + ((C ^ D ^ A) + Chunk[10] + 0xbebfbc70);
            B = (B << 23 | B >> 9) + C;

            A = A + ((B ^ C ^ D) + Chunk[13] + 0x289b7ec6);
            A = (A << 4 | A >> 28) + B;

            D = D + ((A ^ B ^ C) + Chunk[0] + 0xeaa127fa);
            D = (D << 11 | D >> 21) + A;

            C = C + ((D ^ A ^ B) + Chunk[3] + 0xd4ef3085);
            C = (C << 16 | C >> 16) + D;

            B = B + ((C ^ D ^ A) + Chunk[6] + 0x04881d05);
            B = (B << 23 | B >> 9) + C;

            A = A + ((B ^ C ^ D) + Chunk[9] + 0xd9d4d039);
            A = (A << 4 | A >> 28) + B;

            D = D + ((A ^ B ^ C) + Chunk[12] + 0xe6db99e5);
            D = (D << 11 | D >> 21) + A;

            C = C + ((D ^ A ^ B) + Chunk[15] + 0x1fa27cf8);
            C = (C << 16 | C >> 16) + D;

            B = B + ((C ^ D ^ A) + Chunk[2] + 0xc4ac5665);
            B = (B << 23 | B >> 9) + C;

            // Round four uses C ^ (B | ~D) and reads block words starting at 0, stepping by 7.
            A = A + ((C ^ (B | ~D)) + Chunk[0] + 0xf4292244);
            A = (A << 6 | A >> 26) + B;

            D = D + ((B ^ (A | ~C)) + Chunk[7] + 0x432aff97);
            D = (D << 10 | D >> 22) + A;

            C = C + ((A ^ (D | ~B)) + Chunk[14] + 0xab9423a7);
            C = (C << 15 | C >> 17) + D;

            B = B + ((D ^ (C | ~A)) + Chunk[5] + 0xfc93a039);
            B = (B << 21 | B >> 11) + C;

            A = A + ((C ^ (B | ~D)) + Chunk[12] + 0x655b59c3);
            A = (A << 6 | A >> 26) + B;

            D = D + ((B ^ (A | ~C)) + Chunk[3] + 0x8f0ccc92);
            D = (D << 10 | D >> 22) + A;

            C = C + ((A ^ (D | ~B)) + Chunk[10] + 0xffeff47d);
            C = (C << 15 | C >> 17) + D;

            B = B + ((D ^ (C | ~A)) + Chunk[1] + 0x85845dd1);
            B = (B << 21 | B >> 11) + C;

            A = A + ((C ^ (B | ~D)) + Chunk[8] + 0x6fa87e4f);
            A = (A << 6 | A >> 26) + B;

            D = D + ((B ^ (A | ~C)) + Chunk[15] + 0xfe2ce6e0);
            D = (D << 10 | D >> 22) + A;

            C = C + ((A ^ (D | ~B)) + Chunk[6] + 0xa3014314);
            C = (C << 15 | C >> 17) + D;

            B = B + ((D ^ (C | ~A)) + Chunk[13] + 0x4e0811a1);
            B = (B << 21 | B >> 11) + C;

            A = A + ((C ^ (B | ~D)) + Chunk[4] + 0xf7537e82);
            A = (A << 6 | A >> 26) + B;

            D = D + ((B ^ (A | ~C)) + Chunk[11] + 0xbd3af235);
            D = (D << 10 | D >> 22) + A;

            C = C + ((A ^ (D | ~B)) + Chunk[2] + 0x2ad7d2bb);
            C = (C << 15 | C >> 17) + D;

            B = B + ((D ^ (C | ~A)) + Chunk[9] + 0xeb86d391);
            B = (B << 21 | B >> 11) + C;

            // Adding back the saved inputs makes the new chaining words combine the prior state
            // with this block's result.
            A = A + fA;
            B = B + fB;
            C = C + fC;
            D = D + fD;
        }

		/// <summary>
		/// Resets an MD2 context. The byte count and buffered length go to 0, and the 16-byte
		/// Checksum, Buffer and State arrays are zeroed when they already have 16 bytes or
		/// allocated otherwise. Call it before HashMD2 with the context, which writes into these
		/// arrays directly.
		/// </summary>
		public static void InitializeMD2(ref TMD2Context Context)
        {
            Context.Size = 0;

            if ((Context.Checksum != null ? Context.Checksum.Length : 0) != 16)
            {
                Context.Checksum = new byte[16];
            }
            else
            {
                SBUtils.__Global.FillChar(Context.Checksum, 16, System.Convert.ToByte(0), 0);
            }

            if ((Context.Buffer != null ? Context.Buffer.Length : 0) != 16)
            {
                Context.Buffer = new byte[16];
            }
            else
            {
                SBUtils.__Global.FillChar(Context.Buffer, 16, System.Convert.ToByte(0), 0);
            }

            if ((Context.State != null ? Context.State.Length : 0) != 16)
            {
                Context.State = new byte[16];
            }
            else
            {
                SBUtils.__Global.FillChar(Context.State, 16, System.Convert.ToByte(0), 0);
            }

            Context.BufSize = 0;
            return;
        }

		/// <summary>
		/// Completes the digest by streaming a padding entry and then the accumulated checksum
		/// through the context update, then packs the resulting State into four words. Context is
		/// left changed, so it needs InitializeMD2 before reuse.
		/// </summary>
		public static TMessageDigest128 FinalizeMD2(ref TMD2Context Context)
        {
            int pS;
            byte[] Hash = new byte[16];

            // pS is the room left in the current 16-byte block, from 1 when 15 bytes are buffered
            // to 16 when none are. It selects Padding[pS - 1], and the length of that entry is the
            // count hashed.
            pS = (16 - Context.BufSize);

            HashMD2(ref Context, Padding[pS - 1], 0, Padding[pS - 1] != null ? Padding[pS - 1].Length : 0);
            // The checksum is copied out before it is hashed, because processing that block also
            // rewrites Context.Checksum.
            SBUtils.__Global.Move(Context.Checksum, 0, Hash, 0, 16);
            HashMD2(ref Context, Hash, 0, 16);

            TMessageDigest128 result;
            // Bytes are packed little-endian with State[0] as the low byte of A, so State bytes 01
            // 02 03 04 give A = 0x04030201.
            result.A = (uint)Context.State[3] << 24 | (uint)Context.State[2] << 16 | (uint)Context.State[1] << 8 | Context.State[0];
            result.B = (uint)Context.State[7] << 24 | (uint)Context.State[6] << 16 | (uint)Context.State[5] << 8 | Context.State[4];
            result.C = (uint)Context.State[11] << 24 | (uint)Context.State[10] << 16 | (uint)Context.State[9] << 8 | Context.State[8];
            result.D = (uint)Context.State[15] << 24 | (uint)Context.State[14] << 16 | (uint)Context.State[13] << 8 | Context.State[12];

            return result;
        }
        
        /// <summary>
        /// Hashes the first Size bytes of Buffer without a context, in two passes. The first pass
        /// builds the checksum T over each full block and the padded last block L. The second mixes
        /// the full blocks, then L, and finally T into the 48-byte work area X, whose first 16
        /// bytes form the digest.
        /// </summary>
        public static TMessageDigest128 HashMD2(byte[] Buffer, uint Size)
        {
            byte[] L = new byte[16];
            byte[] T = new byte[16];

            byte[] X = new byte[48];
            SBUtils.__Global.ZeroMemory(X, 0, X.Length);
            SBUtils.__Global.ZeroMemory(T, 0, T.Length);

            // p1 counts the trailing bytes past the last full block. L gets those bytes followed
            // by the first 16 - p1 bytes of Padding[15 - p1], so when p1 is 0, L comes from
            // Padding[15] alone.
            var p1 = Size % 16;
            if (p1 > 0)
            {
                SBUtils.__Global.Move(Buffer, (int)(Size - p1), L, 0, (int)p1);
            }
            SBUtils.__Global.Move(Padding[((int)(16 - p1)) - 1], 0, L, (int)p1, (int)(16 - p1));

            uint c;
            // d carries the last checksum byte from one position to the next and across blocks,
            // starting at 0.
            int d = 0;

            uint i;
            byte[] pc;
            uint Index;
            int k;

            // The checksum pass covers Size - p1 + 16 bytes: the full blocks plus L. Example: Size
            // 0 gives one pass over L; Size 20 gives p1 4, one block from Buffer, then L.
            var checksumEnd = Size + 16 - p1;
            uint v = 0;
            do
            {
                if (v + 16 <= Size)
                {
                    var byteEnd = 15;
                    c = 0;
                    if (c <= byteEnd)
                    {
                        byteEnd = byteEnd + 1;
                        do
                        {
                            // Each checksum byte is XORed with S of the data byte XOR the previous
                            // checksum byte, chaining through all sixteen positions.
                            T[c] = (byte)(T[c] ^ S[Buffer[v + c] ^ d]);
                            d = T[c];
                            c = c + 1;
                        }
                        while (c != byteEnd);
                    }
                }
                else
                {
                    var byteEnd = 15;
                    c = 0;
                    if (c <= byteEnd)
                    {
                        byteEnd = byteEnd + 1;
                        do
                        {
                            T[c] = (byte)(T[c] ^ S[L[c] ^ d]);
                            d = T[c];
                            c = c + 1;
                        }
                        while (c != byteEnd);
                    }
                }
                v = v + 16;
            } while (v != checksumEnd);

            // The mixing pass runs one block further, so T itself is mixed in last. With p1 above
            // 0, the block at Size - p1 lies below Size and takes L. With p1 = 0, that block
            // starts exactly at Size, and the v <= Size test still sends it to L.
            var blocksEnd = Size + 32 - p1;
            v = 0;
            do
            {
                if (v + 16 <= Size)
                {
                    var byteEnd = 15;
                    c = 0;
                    if (c <= byteEnd)
                    {
                        byteEnd = byteEnd + 1;
                        do
                        {
                            // X[0..15] holds the running state, X[16..31] the block and X[32..47]
                            // their XOR.
                            X[16 + c] = Buffer[v + c];
                            X[32 + c] = (byte)(Buffer[v + c] ^ X[c]);
                            c = c + 1;
                        }
                        while (c != byteEnd);
                    }
                }
                else if (v <= Size)
                {
                    var byteEnd = 15;
                    c = 0;
                    if (c <= byteEnd)
                    {
                        byteEnd = byteEnd + 1;
                        do
                        {
                            X[16 + c] = L[c];
                            X[32 + c] = (byte)(L[c] ^ X[c]);
                            c = c + 1;
                        }
                        while (c != byteEnd);
                    }
                }
                else
                {
                    var byteEnd = 15;
                    c = 0;
                    if (c <= byteEnd)
                    {
                        byteEnd = byteEnd + 1;
                        do
                        {
                            X[16 + c] = T[c];
                            X[32 + c] = (byte)(T[c] ^ X[c]);
                            c = c + 1;
                        }
                        while (c != byteEnd);
                    }
                }

                // Eighteen passes over all 48 bytes follow, and each pass turns every byte into
                // itself XOR S[previous output]. i starts at 0 for each block and carries from
                // byte to byte and from pass to pass.
                i = 0;
                var rounds = 17;
                c = 0;
                if (c <= rounds)
                {
                    rounds = rounds + 1;
                    do
                    {
                        var blockEnd = 47;
                        // Outputs go to pc and are copied back after the pass; each X[k] is read
                        // once before its result is stored, so this matches updating in place.
                        pc = new byte[X.Length];
                        k = 0;
                        if (k <= blockEnd)
                        {
                            blockEnd = blockEnd + 1;
                            do
                            {
                                Index = (uint)(X[k] ^ S[i]);
                                i = Index;
                                pc[k] = System.Convert.ToByte(i);
                                k = k + 1;
                            }
                            while (k != blockEnd);
                        }
                        SBUtils.__Global.Move(pc, 0, X, 0, X.Length);

                        // After pass c, c is added to the carried value, modulo 256.
                        i = (i + c) & 0xff;
                        c = c + 1;
                    }
                    while (c != rounds);
                }

                v = v + 16;
            } while (v != blocksEnd);

            TMessageDigest128 result;
            // The digest is X[0..15] packed little-endian into four words, as in FinalizeMD2.
            result.A = (uint)X[3] << 24 | (uint)X[2] << 16 | (uint)X[1] << 8 | X[0];
            result.B = (uint)X[7] << 24 | (uint)X[6] << 16 | (uint)X[5] << 8 | X[4];
            result.C = (uint)X[11] << 24 | (uint)X[10] << 16 | (uint)X[9] << 8 | X[8];
            result.D = (uint)X[15] << 24 | (uint)X[14] << 16 | (uint)X[13] << 8 | X[12];

            return result;
        }

        /// <summary>
        /// Appends Size bytes of Buffer starting at StartIndex. The bytes first top up
        /// Context.Buffer; once it holds 16, it is processed, further full blocks are processed
        /// straight from Buffer, and the rest is buffered, so BufSize stays below 16 between calls.
        /// Example: BufSize 10 and Size 40 take 6 bytes to fill the buffer, process 32 more as two
        /// blocks, and keep 2. Size 0 changes nothing.
        /// </summary>
        public static void HashMD2(ref TMD2Context Context, byte[] Buffer, int StartIndex, int Size)
        {
            Context.Size = Context.Size + Size;
            var pSize = (int)SBUtils.__Global.Min(16 - Context.BufSize, Size);
            SBUtils.__Global.Move(Buffer, StartIndex, Context.Buffer, Context.BufSize, pSize);
            Context.BufSize = Context.BufSize + pSize;
            // Not yet a full block, so the bytes wait in the buffer.
            if (Context.BufSize < 16)
            {
                return;
            }

            MD2ProcessBlock(ref Context, Context.Buffer, 0);

            Context.BufSize = 0;
            StartIndex = StartIndex + pSize;
            Size = Size - pSize;
            while (!(Size < 16))
            {
                MD2ProcessBlock(ref Context, Buffer, StartIndex);
                StartIndex = StartIndex + 16;
                Size = Size - 16;
            }

            SBUtils.__Global.Move(Buffer, StartIndex, Context.Buffer, 0, Size);
            Context.BufSize = Size;
        }
        
        /// <summary>
        /// Mixes the 16 bytes at Buffer[StartIndex] into Context.State and Context.Checksum, with
        /// the same steps as one block of the one-shot HashMD2. X is laid out as state, block, and
        /// state XOR block, then put through eighteen 48-byte substitution passes, and its first 16
        /// bytes become the new state.
        /// </summary>
        internal static void MD2ProcessBlock(ref TMD2Context Context, byte[] Buffer, int StartIndex)
        {
            byte T;
            int i;
            int j;

            byte[] X = new byte[48];
            byte[] pX2 = new byte[48];
            
            SBUtils.__Global.Move(Context.State, 0, X, 0, 16);
            SBUtils.__Global.Move(Buffer, StartIndex, X, 16, 16);
            var stateEnd = 15;
            i = 0;
            if (i <= stateEnd)
            {
                stateEnd = stateEnd + 1;
                do
                {
                    X[32 + i] = (byte)(Context.State[i] ^ Buffer[i + StartIndex]);
                    i = i + 1;
                }
                while (i != stateEnd);
            }
            T = 0;
            var rounds = 17;
            i = 0;
            if (i <= rounds)
            {
                rounds = rounds + 1;
                do
                {
                    var blockEnd = 47;
                    j = 0;
                    if (j <= blockEnd)
                    {
                        blockEnd = blockEnd + 1;
                        do
                        {
                            pX2[j] = X[j];
                            pX2[j] = (byte)((uint)pX2[j] ^ S[(int)T]);
                            X[j] = pX2[j];
                            T = X[j];

                            j = j + 1;
                        }
                        while (j != blockEnd);
                    }
                    
                    // As in the one-shot route, the pass number is added to the carry before the
                    // next pass.
                    T = (byte)(((uint)T + (uint)i) & 0xff);
                    i = i + 1;
                }
                while (i != rounds);
            }
            // State is written only after all passes; until then the passes work on the copy in X.
            SBUtils.__Global.Move(X, 0, Context.State, 0, 16);
            // The checksum chain resumes from the last checksum byte of the previous block, which
            // plays the part of d in the one-shot HashMD2; it is 0 after InitializeMD2.
            T = Context.Checksum[15];
            var checksumEnd = 15;
            i = 0;
            if (i <= checksumEnd)
            {
                checksumEnd = checksumEnd + 1;
                do
                {
                    Context.Checksum[i] = (byte)(Context.Checksum[i] ^ S[Buffer[i + StartIndex] ^ T]);
                    T = Context.Checksum[i];
                    i = i + 1;
                }
                while (i != checksumEnd);
            }
        }
    }
}
