/*
 * Declares DES state holders whose arrays stay null until Initialize runs: one 16 by 48 key table
 * plus a 192-word array, or three such tables for triple DES, each with 8-byte Vector and Tail.
 */
using SBUtils;
using SBCryptoProv;

namespace SBDES {
    public struct TDESContext {
        public byte[,] ExpandedKey;
        public uint[] ExpandedKeyEx;
        public byte[] Vector, Tail;
        public uint TailLen;

        public void Initialize() {
            ExpandedKey = new byte[16, 48];
            ExpandedKeyEx = new uint[192];
            Vector = new byte [8];
            Tail = new byte [8];
        }
    }

    /// <summary>
    /// Has no members of its own and inherits the shared constants.
    /// </summary>
    public class Unit : SBCryptoProv.__Global {

    }

    public struct T3DESContext {
        public byte[][,] ExpandedKey;
        public byte[] Vector, Tail;
        public uint TailLen;

        public void Initialize() {
            ExpandedKey = new byte[3][,];
            for (int i = 0; i <= 2; ++i) {
                ExpandedKey[i] = new byte[16, 48];
            }
            Vector = new byte[8];
            Tail = new byte[8];
        }
    }
}
