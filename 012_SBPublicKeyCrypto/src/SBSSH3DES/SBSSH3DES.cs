/*
 * Implements triple DES as three separate DES-CBC stages, each with its own DES context, 8-byte
 * key slice and 8-byte IV slice taken from 24-byte Key and IV arrays. Encryption runs stage one
 * encrypting, stage two decrypting and stage three encrypting, each chaining on its own, and
 * decryption undoes this from the last stage to the first. The two Initialize functions give each
 * context the direction its stage uses, so EncryptCBC expects a context from
 * InitializeEncryptionCBC and DecryptCBC one from InitializeDecryptionCBC. Intermediate results
 * pass through a scratch buffer sized to the input.
 */
namespace SBSSH3DES {
	/// <summary>
	/// Holds the three stage contexts: Context1 uses key and IV bytes 0-7, Context2 bytes 8-15 and
	/// Context3 bytes 16-23.
	/// </summary>
	public struct TSSH3DESContext {
		public SBDES.TDESContext Context1;
		public SBDES.TDESContext Context2;
		public SBDES.TDESContext Context3;

		public void Initialize() {
			Context1.Initialize();
			Context2.Initialize();
			Context3.Initialize();
		}
	}

	public class __Global {
		/// <summary>
		/// Key and IV must each hold at least 24 bytes; the middle context is set up for
		/// decryption, so encryption follows an encrypt-decrypt-encrypt pattern.
		/// </summary>
		public static void InitializeEncryptionCBC(ref TSSH3DESContext Context, byte[] Key, byte[] IV) {
			byte[] Key1 = new byte[8];
			byte[] IV1 = new byte[8];
			SBUtils.__Global.Move(Key, 0, Key1, 0, 8);
			SBUtils.__Global.Move(IV, 0, IV1, 0, 8);
			SBDES.__Global.InitializeEncryptionCBC(ref Context.Context1, Key1, IV1);
			SBUtils.__Global.Move(Key, 8, Key1, 0, 8);
			SBUtils.__Global.Move(IV, 8, IV1, 0, 8);
			SBDES.__Global.InitializeDecryptionCBC(ref Context.Context2, Key1, IV1);
			SBUtils.__Global.Move(Key, 16, Key1, 0, 8);
			SBUtils.__Global.Move(IV, 16, IV1, 0, 8);
			SBDES.__Global.InitializeEncryptionCBC(ref Context.Context3, Key1, IV1);
		}

		/// <summary>
		/// Mirrors the encryption setup with every stage's direction inverted: Context3 and
		/// Context1 decrypt while Context2 encrypts, so DecryptCBC can peel the stages off from
		/// last to first.
		/// </summary>
		public static void InitializeDecryptionCBC(ref TSSH3DESContext Context, byte[] Key, byte[] IV) {
			byte[] Key1 = new byte[8];
			byte[] IV1 = new byte[8];
			SBUtils.__Global.Move(Key, 16, Key1, 0, 8);
			SBUtils.__Global.Move(IV, 16, IV1, 0, 8);
			SBDES.__Global.InitializeDecryptionCBC(ref Context.Context3, Key1, IV1);
			SBUtils.__Global.Move(Key, 8, Key1, 0, 8);
			SBUtils.__Global.Move(IV, 8, IV1, 0, 8);
			SBDES.__Global.InitializeEncryptionCBC(ref Context.Context2, Key1, IV1);
			SBUtils.__Global.Move(Key, 0, Key1, 0, 8);
			SBUtils.__Global.Move(IV, 0, IV1, 0, 8);
			SBDES.__Global.InitializeDecryptionCBC(ref Context.Context1, Key1, IV1);
		}

		public static bool EncryptCBC(ref TSSH3DESContext Context, byte[] InBuffer, byte[] OutBuffer, uint OutSize) {
			bool Result = true;
			// The output length starts as the input length, with a null input counted as zero
			// bytes.
			OutSize = (uint)(InBuffer == null ? 0 : InBuffer.Length);
			byte[] TempA = new byte[(int)OutSize];
			// A failing stage ends the chain at once with false; later stages don't run.
			if (!SBDES.__Global.EncryptCBC(ref Context.Context1, InBuffer, ref OutBuffer, ref OutSize)) {
				Result = false;
				return Result;
			}
			// The middle stage writes into a scratch buffer, so the caller's input array is
			// left untouched.
			if (!SBDES.__Global.DecryptCBC(ref Context.Context2, OutBuffer, ref TempA, ref OutSize)) {
				Result = false;
				return Result;
			}
			if (!SBDES.__Global.EncryptCBC(ref Context.Context3, TempA, ref OutBuffer, ref OutSize)) {
				Result = false;
				return Result;
			}
			return Result;
		}

		/// <summary>
		/// Same three-stage chain, but the caller passes the input length and gets the output
		/// buffer and length back by reference.
		/// </summary>
		public static bool EncryptCBC(ref TSSH3DESContext Context, byte[] InBuffer, uint InSize, ref byte[] OutBuffer, ref uint OutSize) {
			bool Result = true;
			OutSize = InSize;
			byte[] TempA = new byte[(int)OutSize];
			if (!SBDES.__Global.EncryptCBC(ref Context.Context1, InBuffer, InSize, ref OutBuffer, ref OutSize)) {
				Result = false;
				return Result;
			}
			if (!SBDES.__Global.DecryptCBC(ref Context.Context2, OutBuffer, InSize, ref TempA, ref OutSize)) {
				Result = false;
				return Result;
			}
			if (!SBDES.__Global.EncryptCBC(ref Context.Context3, TempA, InSize, ref OutBuffer, ref OutSize)) {
				Result = false;
				return Result;
			}
			return Result;
		}

		public static bool DecryptCBC(ref TSSH3DESContext Context, byte[] InBuffer, byte[] OutBuffer, uint OutSize) {
			byte[] TempA;
			bool Result = true;
			OutSize = (uint)(InBuffer == null ? 0 : InBuffer.Length);
			TempA = new byte[(int)OutSize];
			// Stages run in reverse: Context3 decrypts the input into TempA, Context2 re-encrypts
			// that into OutBuffer, and Context1 decrypts it back into TempA.
			if (!SBDES.__Global.DecryptCBC(ref Context.Context3, InBuffer, ref TempA, ref OutSize)) {
				Result = false;
				return Result;
			}
			if (!SBDES.__Global.EncryptCBC(ref Context.Context2, TempA, ref OutBuffer, ref OutSize)) {
				Result = false;
				return Result;
			}
			if (!SBDES.__Global.DecryptCBC(ref Context.Context1, OutBuffer, ref TempA, ref OutSize)) {
				Result = false;
				return Result;
			}
			// The last stage reads from OutBuffer, so its result goes to TempA and is copied over
			// OutBuffer only after that stage has finished.
			SBUtils.__Global.Move(TempA, 0, OutBuffer, 0, (int)OutSize);
			return Result;
		}

		public static bool DecryptCBC(ref TSSH3DESContext Context, byte[] InBuffer, uint InSize, ref byte[] OutBuffer, ref uint OutSize) {
			byte[] TempA;
			bool Result = true;
			OutSize = InSize;
			TempA = new byte[(int)OutSize];
			if (!SBDES.__Global.DecryptCBC(ref Context.Context3, InBuffer, InSize, ref TempA, ref OutSize)) {
				Result = false;
				return Result;
			}
			if (!SBDES.__Global.EncryptCBC(ref Context.Context2, TempA, InSize, ref OutBuffer, ref OutSize)) {
				Result = false;
				return Result;
			}
			if (!SBDES.__Global.DecryptCBC(ref Context.Context1, OutBuffer, InSize, ref TempA, ref OutSize)) {
				Result = false;
				return Result;
			}
			SBUtils.__Global.Move(TempA, 0, OutBuffer, 0, (int)OutSize);
			return Result;
		}
	}
}
