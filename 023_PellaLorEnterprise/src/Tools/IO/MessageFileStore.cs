/*
 * Moves mail message bodies between files and in-memory byte arrays, strings, .NET streams and
 * ADODB streams, passing the data through Obscurificator on the way. Load methods read a file and
 * hand the bytes read to DeObscurificate before returning them as bytes or ASCII text. Save
 * methods pass content through Obscurificate before writing it, unless a flag turns that off.
 * Every method catches exceptions and reports failure through its bool result rather than
 * throwing. The ADODB overloads that write into a stream first set its position to 0 and its
 * end-of-stream there, and close it after writing. The Obscurificator partial class at the end
 * adds string and whole-array overloads that forward to a length-taking Obscurificate.
 */
using System;
using System.IO;
using Microsoft.Win32;
using ADODB;
using System.Text;
using PellaLor.Enterprise.Web.Mail;
using PellaLor.Enterprise.Tools.IO;

namespace PellaLor.Enterprise.Tools.IO
{
	/// <summary>
	/// Class contains methods for handling a file content.
	/// </summary>
	public class MessageFileStore
	{
        /// <summary>
        /// Chunk size for block-wise reads and writes, 65,536 bytes; for example, a 150,000-byte
        /// message goes through in blocks of 65,536, 65,536 and 18,928.
        /// </summary>
        const int BLOCKSIZE = 64*1024;
        /// <summary>
        /// Internal buffer size given to every FileStream here, 131,072 bytes, twice BLOCKSIZE.
        /// </summary>
        const int BUFFERSIZE = 128*1024;

        private MessageFileStore() {}

        public static bool LoadMessageRaw(string filename, out byte[] content, bool deobscurificate)
        {
            bool retVal = true;
            content = null;
            // The result is FileUtilities.LoadFileRaw's own result, and deobscuring runs only when
            // it succeeded, over the whole array from offset 0.
            retVal = FileUtilities.LoadFileRaw(filename, out content);
            if (retVal)
	        {
                if (deobscurificate)
                {
                    Obscurificator.DeObscurificate(ref content, content.Length, 0);
                }
	        }
            return retVal;
        }

		/// <summary>
		/// Reads the whole file into one buffer sized from FileInfo.Length, deobscures the bytes
		/// read, and decodes the buffer as ASCII. A missing or empty file still returns true with
		/// content as the empty string; any exception returns false with content null.
		/// </summary>
		public static bool LoadMessage(string filename, out string content)
		{
			bool retVal = true;
			content = "";

			try
			{
				if (File.Exists(filename))
				{
					int offset = 0;
					long messageSize = new FileInfo(filename).Length;

					// avoid reading empty files
					if (messageSize != 0)
					{
						byte[] tempBuffer = new byte[messageSize];

						using (FileStream fsRawMessage = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read, BUFFERSIZE))
						{							
							// A single Read call; the count it returns, not the buffer length,
							// bounds the range handed to DeObscurificate.
							int readBytes = fsRawMessage.Read(tempBuffer, offset, tempBuffer.Length);
							Obscurificator.DeObscurificate(ref tempBuffer, readBytes, offset);							
							fsRawMessage.Close();
							content = System.Text.Encoding.ASCII.GetString(tempBuffer);
						}
					}
				}
			}
			catch
			{
				retVal = false;
				content = null;
			}

			return retVal;
		}

        /// <summary>
        /// Copies the file into an ADODB text stream in 64 KiB blocks, deobscuring each block
        /// before writing it as ASCII text. The length argument only decides whether anything
        /// happens: zero leaves the stream untouched, while any other value copies the file to its
        /// end. A missing file also returns true with the stream untouched.
        /// </summary>
        public static bool LoadMessage(ref ADODB.Stream stream, string filename, long length)
        {
			bool retVal = true;

			try
			{
				if (File.Exists(filename))
				{
					int offset = 0;
					long messageSize = length;

					if (messageSize != 0)
					{
						byte[] tempBuffer = new byte[BLOCKSIZE];
						// Position 0 followed by SetEOS truncates what the stream held, so the
						// file content replaces it rather than being appended.
						stream.Position = 0;
						stream.SetEOS();
						stream.Charset = "ascii";

						using (FileStream fsRawMessage = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read, BUFFERSIZE))
						{
							int readBytes = 0;
							// Loops until Read returns 0; the last block can be short, so only
							// readBytes bytes are deobscured and decoded.
							while ((readBytes = fsRawMessage.Read(tempBuffer, offset, tempBuffer.Length)) != 0)
							{
								Obscurificator.DeObscurificate(ref tempBuffer, readBytes, offset);
								stream.WriteText(System.Text.Encoding.ASCII.GetString(tempBuffer, 0, readBytes), ADODB.StreamWriteEnum.adWriteChar);
							}
							
							stream.Flush();
							// The stream is closed here, so the caller gets it back closed.
							stream.Close();

							fsRawMessage.Close();
						}
					}
				}
			}
			catch (Exception)
			{
				retVal = false;
			}

			return retVal;
        }

        /// <summary>
        /// Replaces a stream's content with a string, flushes it and closes it: binary streams
        /// receive the ASCII bytes through Write, text streams receive the text through WriteText
        /// with the ascii charset. Type is set first so the stream's mode matches the branch taken.
        /// </summary>
        public static bool LoadMessageContent(ref ADODB.Stream stream, string content, ADODB.StreamTypeEnum streamType)
        {
			bool retVal = true;

			try
			{
				stream.Type = streamType;
                if (streamType == ADODB.StreamTypeEnum.adTypeBinary)
                {
					stream.Position = 0;
					stream.SetEOS();
					stream.Write(System.Text.Encoding.ASCII.GetBytes(content));
                }
                else
                {
					stream.Position = 0;
					stream.SetEOS();
					stream.Charset = "ascii";
					stream.WriteText(content, ADODB.StreamWriteEnum.adWriteChar);
                }
				stream.Flush();
				stream.Close();
			}
			catch (Exception)
			{
				retVal = false;
			}

			return retVal;
        }
        
        /// <summary>
        /// Writes the array to a new or truncated file. With obscurificate set, the array is passed
        /// by ref to Obscurificate before writing, so the caller's array may come back changed.
        /// </summary>
        public static bool SaveMessageContent(ref byte[] content, string filename, bool obscurificate)
        {
			bool retVal = true;

			try
			{
                using (FileStream fsMessage = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Write, BUFFERSIZE))
				{
					if (obscurificate)
					{
						Obscurificator.Obscurificate(ref content);
					}

					fsMessage.Write(content, 0, content.Length);

					fsMessage.Flush();
					fsMessage.Close();
				}
			}
			catch (Exception)
			{
				retVal = false;
			}

			return retVal;
        }

		/// <summary>
		/// Writes the first length characters of message in 64 KiB slices, each slice turned into
		/// obscured ASCII bytes by the string overload of Obscurificate; this overload always
		/// obscures.
		/// </summary>
		public static bool SaveMessage(ref string message, string filename, long length)
		{
			bool retVal = true;

			try
			{
                using (FileStream fsMessage = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Write, BUFFERSIZE))
				{
					int axBlockSize = BLOCKSIZE;
                    byte[] obMessageBlock = null;

                    int position = 0;
                    int len = (int)length;

					while (len > 0)
					{
                        string s = message.Substring(position, (axBlockSize < len) ? axBlockSize : len);
                        Obscurificator.Obscurificate(s, ref obMessageBlock);
                        fsMessage.Write(obMessageBlock, 0, obMessageBlock.Length);
                        // len drops by a full block even when the slice was shorter; for example,
                        // length 70,000 gives slices of 65,536 and 4,464 characters, after which
                        // len is 4,464 minus 65,536, below zero, and the loop ends.
                        len -= axBlockSize;
                        position += s.Length;
					}

					fsMessage.Flush();
					fsMessage.Close();
				}
			}
			catch (Exception)
			{
				retVal = false;
			}

			return retVal;
		}

		/// <summary>
		/// Reads from the stream's current position. The file is pre-sized to messageSize, and the
		/// loop reads until messageSize bytes have arrived or the stream ends.
		/// </summary>
		public static bool SaveMessage(ref System.IO.Stream stream, string filename, long messageSize, bool doObscurificate)
		{
			bool retVal = true;

			try
			{
                // FileShare.None keeps other openers out of the file while it is written.
                using (FileStream fsMessage = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None, BUFFERSIZE))
				{
					int axBlockSize = BLOCKSIZE;
					int len = (int)messageSize;
					byte[] buffer = new byte[axBlockSize];
                    // Because of the pre-sizing, the file keeps the full length even if the stream
                    // ends before len bytes were written.
                    fsMessage.SetLength(len);

					while (len > 0)
					{
						int nRead = stream.Read(buffer, 0, axBlockSize);
						if (nRead <= 0)
						{
							break;
						}

						if (doObscurificate)
						{
							// Only the nRead bytes just read are passed on; the same buffer is
							// reused for every block.
							Obscurificator.Obscurificate(ref buffer, nRead);
						}

						fsMessage.Write(buffer, 0, nRead);
						len -= nRead;
					}

					fsMessage.Flush();
					fsMessage.Close();
				}
			}
			catch (Exception)
			{
				retVal = false;
			}

			return retVal;
		}

		/// <summary>
		/// Shorthand for binary mode with obscuring on.
		/// </summary>
		public static bool SaveMessage(ref ADODB.Stream stream, string filename, out long messageSize)
		{
			return SaveMessage(ref stream, filename, out messageSize, ADODB.StreamTypeEnum.adTypeBinary, true);
		}

		/// <summary>
		/// Saves an ADODB stream's content to a file. With obscuring, the stream is read from
		/// position 0 in 64 KiB blocks, text blocks through ReadText with the ascii charset and
		/// binary blocks through Read, and each block is obscured and written; messageSize is then
		/// the stream's Size. Without obscuring, SaveToFile writes the stream directly and
		/// messageSize stays -1. On any exception the file is deleted and messageSize is -1.
		/// </summary>
		public static bool SaveMessage(ref ADODB.Stream stream, string filename, out long messageSize, ADODB.StreamTypeEnum streamType, bool doObscurificate)
		{
			bool retVal = true;
			messageSize = -1;

			try
			{
                stream.Position = 0;
				stream.Type = streamType;
				if (streamType == ADODB.StreamTypeEnum.adTypeText)
				{
					stream.Charset = "ascii";
				}

                if (doObscurificate)
                {
                    using (FileStream fsMessage = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None, BUFFERSIZE))
                    {
                        messageSize = stream.Size;
                        int axBlockSize = BLOCKSIZE;
                        int len = (int)messageSize;
                        byte[] buffer = null;
                        fsMessage.SetLength(len);

                        while (len > 0)
                        {
                            if (streamType == ADODB.StreamTypeEnum.adTypeText)
                            {
                                Obscurificator.Obscurificate(stream.ReadText(axBlockSize), ref buffer);
                            }
                            else
                            {
                                // Read returns the block through COM as an object; the cast
                                // yields the byte array.
                                buffer = (byte[])stream.Read(axBlockSize);
                                Obscurificator.Obscurificate(ref buffer);
                            }

                            fsMessage.Write(buffer, 0, buffer.Length);
                            // Counts down by a full block regardless of how much was returned; the
                            // loop stops once len reaches zero or below.
                            len -= axBlockSize;
                        }

                        fsMessage.Flush();
                        fsMessage.Close();
                    }
                }
                else
                {
                    // With adSaveCreateNotExist, ADODB creates a new file and raises an error if
                    // the file already exists; that error is caught below.
                    stream.SaveToFile(filename, ADODB.SaveOptionsEnum.adSaveCreateNotExist);
                }
			}
            catch (Exception)
			{
                FileUtilities.DeleteFile(filename);
				messageSize = -1;
				retVal = false;
			}

			return retVal;
		}        
	}

    public partial class Obscurificator
    {
		private Obscurificator() {}

        /// <summary>
        /// Encodes the string as ASCII into a new array, which replaces whatever b referred to,
        /// then obscures all of it.
        /// </summary>
        public static void Obscurificate(string s, ref byte[] b)
        {
            b = Encoding.ASCII.GetBytes(s);
            Obscurificate(ref b, b.Length);
        }

        /// <summary>
        /// Obscures the array over its full length.
        /// </summary>
        public static void Obscurificate(ref byte[] b)
        {
            Obscurificate(ref b, b.Length);
        }
    }
}
