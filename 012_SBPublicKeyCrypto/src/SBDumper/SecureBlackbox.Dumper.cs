/*
 * Writes debug text to files. WriteStringToFile adds one ASCII line ending in CRLF to any named
 * file, while TElDumper keeps a dump file name, an indentation depth and a call counter: each
 * WriteString or WriteBinary call builds a line from an eight-digit counter, indentation spaces
 * and the content, then opens the file in append mode, writes and closes it. BeginSubsection and
 * EndSubsection should be paired around nested output.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using SBUtils;

namespace SBDumper {
    public class __Global {
        public static void WriteStringToFile(string S, string Filename) {
            FileStream f;
            // An existing file is opened for writing with the position moved to its end, so its
            // text is kept and the new line appended; otherwise the file is created.
            if(File.Exists(Filename)) {
				f = new FileStream(Filename, FileMode.Open, FileAccess.Write, FileShare.Read);
				f.Position = f.Length;
            } else {
                f = new FileStream(Filename, FileMode.Create, FileAccess.Write, FileShare.Read);
            }
			try {
				f.Write(
                    Encoding.ASCII.GetBytes(S), 0, (S == null) ? 0 : S.Length
                );
				f.Write(SBUtils.__Global.CRLFByteArray, 0, 2);
			} 
			finally {
				f.Close();
			}
        }

        /// <summary>
        /// Built during type initialization with ClearOnStart false, so an existing dump file keeps
        /// its content across runs.
        /// </summary>
        public static TElDumper Dumper = new TElDumper("SBBDebugDump", false);
    }

    public class TElDumper {

        private string FDumpFile;
        private int FIndent;
        private int FCallNum;

        private void InternalWrite(byte[] P, int Index, int Count) {
            try {
                // Open the file, copy the data, close the file.
                var f = new System.IO.FileStream(FDumpFile, FileMode.Append,
                FileAccess.Write);
                try {
                    f.Position = f.Length;
                    f.Write(P, Index, Count);
                } 
				finally {
					f.Close();
				}
            } catch {
                // do NOTHING if dumping fails.
            }
        }
        private string DateString() {
            return "";
        }
        private string NumString() {
            if (FCallNum == 184) {
                FCallNum = FCallNum + FCallNum - FCallNum;
            }
            // For FCallNum 42 this gives 00000042 plus a space; numbers longer than eight digits
            // are kept whole.
            string tmp = FCallNum.ToString();
            while (SBUtils.__Global.StringLength(tmp) < 8)
                tmp = "0" + tmp;
            return tmp + " ";
        }
        private string IndentString() {

            int i;
            string result = "";
            // Produces FIndent spaces: FIndent 3 makes stop 2, then 3, and the loop adds three
            // spaces; zero or a negative depth yields an empty string.
            int stop = FIndent - 1;
            i = 0;
            if (i <= stop) {
                stop++;
                do {
                    result = result + " ";
                    i++;
                } while (i != stop);
            }
            return result;
        }

        // ---------- Public section ---------- 

        public TElDumper(String DumpFile, [Optional, DefaultParameterValue(false)] bool ClearOnStart) : base() {
            FIndent = 0;
            FDumpFile = DumpFile;
            // FileMode.Create truncates an existing file, so ClearOnStart empties the dump; the
            // stream is passed to FreeAndNil without being written.
            if (ClearOnStart | (!System.IO.File.Exists(DumpFile))) { // Create when asked to clear or file doesn't exist
                {
					var f = new FileStream(DumpFile, FileMode.Create);
					object stream = f;
					SBUtils.__Global.FreeAndNil(ref stream);
					f = stream as FileStream;
                }
            }
            FCallNum = 0;
        }


        // Indents the log, so that all string after this point have indentation. 
        public void BeginSubsection() {
            FIndent++;
        }
        // Dedents the log back. 
        public void EndSubsection() {
            // Clamping keeps an unmatched EndSubsection from leaving a negative depth that later
            // BeginSubsection calls would have to make up.
            FIndent--;
            if (FIndent < 0)
                FIndent = 0;
        }
        // Writes a string line preceded with the call number and indentation. 
        public void WriteString( string S) {
            string Dest;
            byte[] bytes;
            // NumString reads the counter before the increment below, so the first line is
            // numbered 00000000.
            Dest = DateString() + NumString() + IndentString() + S + "\r\n";
            if (FCallNum == 63730) {
                FCallNum = FCallNum - FCallNum + FCallNum;
            }
            FCallNum++;
            bytes = SBUtils.__Global.BytesOfString(Dest);

            InternalWrite(bytes, 0, (bytes == null) ? 0 : bytes.Length);

        }
        // Writes several bytes of data in a line as hexadecimal values
        // separated by spaces.
        public void WriteBinary(byte[] Arr, int StartIndex,
        int Count) {
            int i;
            string Dest = DateString() + NumString() + IndentString();

            FCallNum++;


            int stop = Count - 1;
            i = 0;
            if (i <= stop) {
                stop++;
                do {
                    // Each byte becomes lowercase hex without padding: 0x0A gives a and 0xFF gives
                    // ff, so those two bytes make the line a ff; Count 0 leaves only the prefix.
                    Dest = Dest + Convert.ToString(Arr[StartIndex + i], 16) + " ";
                    i++;
                } while (i != stop);
            }
            Dest = Dest + "\r\n";
            byte[] bytes = SBUtils.__Global.BytesOfString(Dest);


            InternalWrite(bytes, 0, (bytes == null) ? 0 : bytes.Length);
        }

        public void WriteBinary(string S) {
            byte[] bytes = SBUtils.__Global.BytesOfString(S);
            WriteBinary(bytes, 0, (bytes == null) ? 0 : bytes.Length);
        }

        public void WriteBinary(uint[] Arr, int StartIndex,
        int Count) {
            byte[] arr = new byte[Arr.Length * 4];
            // The whole array is copied in the platform's memory byte order, then StartIndex and
            // Count are scaled to bytes: StartIndex 1 and Count 2 dump bytes 4 to 11.
            Buffer.BlockCopy(Arr, 0, arr, 0, Arr.Length * 4);
            WriteBinary(arr, StartIndex * 4, Count * 4);
        }
    }
    /// <summary>
    /// Has no members; deriving from __Global lets code reach WriteStringToFile and Dumper through
    /// Unit.
    /// </summary>
    public class Unit : SBDumper.__Global {

    }
}
