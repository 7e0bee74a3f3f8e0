/*
 * Parses the header block of an RFC 822-style message into MailHeader objects and looks headers
 * up. CreateHeaderCollection walks the bytes line by line with MailStrategy.IndexOfNewLine, stops
 * at the first empty line, folds continuation lines that begin with a space or tab into the header
 * above them, and splits each logical header at its first colon. A string input is first converted
 * to ASCII bytes. Any exception during parsing yields an empty collection rather than a partial
 * one. The lookup methods return new collections holding the matching headers in input order.
 */
using System;
using System.Collections;
using System.Text;

namespace PellaLor.Enterprise.Web.Mail
{
	public class MailHeaderCollection : ArrayList
	{
        public static MailHeaderCollection CreateHeaderCollection(string rfc822)
        {
            return CreateHeaderCollection(Encoding.ASCII.GetBytes(rfc822));
        }

        public static MailHeaderCollection CreateHeaderCollection(byte[] rfc822)
        {
            MailHeaderCollection headerCollection = new MailHeaderCollection();
            try 
            {
                int contentLength;
                byte[] header;
                byte[] value;
                int startPos = 0;
                int endPos   = 0;
                // length marks where the current logical header starts; it stays put across
                // continuation lines.
                int length   = startPos;
                bool wsPrev = false;
                int nextMarker;
                byte markerCount;
                contentLength = rfc822.Length;
                while (startPos != contentLength)
                {
                    if (MailStrategy.IndexOfNewLine(rfc822, startPos, contentLength, out nextMarker, out markerCount))
                    {
                        // A line break right at startPos is the empty line that ends the header
                        // block.
                        if (startPos == nextMarker)
                        {
                            break;
                        }
                        else
                        {
                            // endPos now holds the start of the next line.
                            endPos = nextMarker + markerCount;

                            // When the next line starts with a space or tab, this line continues
                            // into it and nothing is added yet. For example, "Subject: a\r\n
                            // b\r\nTo: x\r\n" gives a Subject header whose value runs from "a"
                            // through "b", keeping the inner CRLF and space, then a To header.
                            if (endPos != contentLength && MailStrategy.IsWhitespace(rfc822[endPos]))
                            {
                                // multiple line header
                                if (!wsPrev) 
                                { 
                                    length = startPos; 
                                    wsPrev = true; 
                                }
                            }
                            else
                            {
                                if (MailStrategy.SplitHeaderLine(rfc822, length, nextMarker, out header, out value))
                                {
                                    headerCollection.Add(new MailHeader(header, value));
                                }
                                else
                                {
                                    // if header line has not a valid format, only header name is calculated
                                    endPos = nextMarker - length;
                                    // endPos now holds the line's length without its break, and
                                    // the whole line becomes the header name with no value.
                                    header = new byte[endPos];
                                    Array.Copy(rfc822, length, header, 0, endPos);
                                    headerCollection.Add(new MailHeader(header));
                                }

                                // The next logical header starts after this line's break.
                                length = nextMarker + markerCount;
                                wsPrev = false;
                            }

                            startPos = nextMarker + markerCount;
                        }
                    }
                    else
                    {
                        // Without a further line break the rest is not parsed, so a final line
                        // lacking a break adds no header.
                        break;
                    }
                }
            }
            catch
            {
                // Any exception discards the headers parsed so far.
                headerCollection.Clear();
            }

            return headerCollection;
        }
        #region Parent
        /// <summary>
        /// Uses as, so an item that is not a MailHeader, added through the ArrayList base, reads as
        /// null.
        /// </summary>
        public MailHeader this[int index]
        {
            get { return base[index] as MailHeader; }
            set { base[index] = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Matches on the type computed when each header was built, so UNKNOWN gathers every header
        /// with an unrecognized name.
        /// </summary>
        public MailHeaderCollection GetMailHeaderByType(MailHeaderTypeEnum type)
        {
            MailHeaderCollection mh = new MailHeaderCollection();

            for (int i = 0, size = Count; i != size; i++)
            {
                MailHeader tmp = (MailHeader)this[i];
                if (tmp.MailHeaderType == type)
                {
                    mh.Add(tmp);
                }
            }
            return mh;
        }
        /// <summary>
        /// Compares against the raw Name, ignoring case by ordinal comparison, so "reply-to"
        /// matches "Reply-To".
        /// </summary>
        public MailHeaderCollection GetMailHeaderByType(string headerName)
        {
            MailHeaderCollection mh = new MailHeaderCollection();

            for (int i = 0, size = Count; i != size; i++)
            {
                MailHeader tmp = (MailHeader)this[i];
                if (String.Compare(tmp.Name, headerName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    mh.Add(tmp);
                }
            }

            return mh;
        }
        #endregion
    }
}
