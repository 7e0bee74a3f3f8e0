/*
 * Byte-level helpers for parsing mail headers: testing for space, tab, CR and LF, finding the next
 * line break, and splitting a header line at its colon. Each string overload of IndexOfNewLine
 * encodes the string as ASCII and defers to the byte-array version, and the shorter overloads
 * default startPos to 0 and endPos to the buffer length.
 */
using System;

namespace PellaLor.Enterprise.Web.Mail
{
	public class MailStrategy
	{
		private MailStrategy() {}

        /// <summary>
        /// Checks whether the char is a whitesplace character.
        /// </summary>
        /// <param name="chr">char to be checked</param>
        /// <returns>True if the char is whitesplace, false otherwise</returns>
        public static bool IsWhitespace(byte chr)
        {
            return chr == 32 || chr == 9;
        }

        public static bool IsWhitespace(char chr)
        {
            return chr == ' '|| chr == '\t';
        }

        public static bool IsEndOfLineMarker(byte chr)
        {
            return chr == 13 || chr == 10;
        }

        public static bool IsEndOfLineMarker(char chr)
        {
            return chr == '\r' || chr == '\n';
        }

        /// <summary>
        /// Splits the range from startPos up to endPos at its first colon (byte 58): the name is
        /// everything before it, and the value starts after any spaces or tabs following the colon
        /// and runs to endPos. Returns false with both outputs null when the range holds no colon.
        /// For example, "To:  x" gives name "To" and value "x".
        /// </summary>
        public static bool SplitHeaderLine(byte[] buffer, int startPos, int endPos, out byte[] headerName, out byte[] headerValue)
        {
            headerName = null;
            headerValue = null;

            int i = startPos - 1;
            while (++i != endPos)
            {
                if (buffer[i] == 58)
                {
                    headerName = new byte[i - startPos];
                    Array.Copy(buffer, startPos, headerName, 0, headerName.Length);
                    while (IsWhitespace(buffer[++i]));
                    headerValue = new byte[endPos - i];
                    Array.Copy(buffer, i, headerValue, 0, headerValue.Length);

                    return true;
                }
            }

            return false;
        }

        #region Ascii string

        public static bool IndexOfNewLine(string buffer, out int index, out byte markerCount)
        {
            return IndexOfNewLine(buffer, 0, buffer.Length, out index, out markerCount);
        }
        public static bool IndexOfNewLine(string buffer, int startPos, out int index, out byte markerCount)
        {
            return IndexOfNewLine(buffer, startPos, buffer.Length, out index, out markerCount);
        }
        public static bool IndexOfNewLine(string buffer, int startPos, int endPos, out int index, out byte markerCount)
        {
            // ASCII encoding gives one byte per char, so positions in the string and in the array
            // line up.
            byte[] buf = System.Text.Encoding.ASCII.GetBytes(buffer);
            return IndexOfNewLine(buf, startPos, endPos, out index, out markerCount);
        }

        public static bool IndexOfNewLine(byte[] buffer, out int index, out byte markerCount)
        {
            return IndexOfNewLine(buffer, 0, buffer.Length, out index, out markerCount);
        }
        public static bool IndexOfNewLine(byte[] buffer, int startPos, out int index, out byte markerCount)
        {
            return IndexOfNewLine(buffer, startPos, buffer.Length, out index, out markerCount);
        }
        /// <summary>
        /// Finds the first CR or LF at or after startPos. index is its position. markerCount is 1,
        /// or 2 when a CR is followed by LF, so "\r\n" counts as one break while "\n\n" and "\r\r"
        /// are two breaks. Returns false, with index and markerCount 0, when no marker lies before endPos.
        /// </summary>
        public static bool IndexOfNewLine(byte[] buffer, int startPos, int endPos, out int index, out byte markerCount)
        {
            index = 0;
            markerCount = 0;

            bool isPrevEndOfLineMarker = false;
            bool isEol = false;

            index = startPos;
            while (index != endPos)
            {
                isEol = IsEndOfLineMarker(buffer[index]);
                // The first non-marker byte after a marker ends the search.
                if (isPrevEndOfLineMarker && !isEol)
                {
                    break;
                }

                if (isEol)
                {
                    // A second marker right after the first ends the search and is counted only
                    // when the pair is CR then LF. For example, "ab\r\ncd" from 0 yields index 2
                    // and markerCount 2, while "ab\n\ncd" yields index 2 and markerCount 1.
                    if (isPrevEndOfLineMarker)
                    {
                        if (buffer[index - 1] == 13 && buffer[index] == 10)
                        {
                            markerCount++;
                        }
                        break;
                    }

                    markerCount++;
                    isPrevEndOfLineMarker = true;
                }
                index++;
            }

            if (isPrevEndOfLineMarker)
            {
                // Every path that found a marker leaves index one past the first marker, so
                // stepping back lands on it.
                index--;
                return true;
            }
            else
            {
                index = 0;
                markerCount = 0;
                return false;
            }
        }

        #endregion
	}
}
