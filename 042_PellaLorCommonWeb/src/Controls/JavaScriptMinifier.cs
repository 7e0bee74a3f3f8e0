/*
 * Strips comments and insignificant whitespace from a JavaScript byte buffer and returns the
 * shortened bytes. Each static Minify call creates a new instance, wraps the input slice in a
 * read-only stream, creates an output stream, and runs jsmin. jsmin keeps a two-character window
 * in theA and theB and, for each pair, calls action to emit A, drop A or drop B. action reads
 * through next, which skips comments, and next reads through Get, which normalizes control
 * characters and returns the single character that peek pushed back. An unterminated string,
 * regular expression or block comment throws an Exception.
 */
using System;
using System.IO;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// A C# port of jsmin.c.
    /// </summary>
    public sealed class JavaScriptMinifier
    {
        /// <summary>
        /// Marks end of input and matches the -1 that MemoryStream.ReadByte returns once the stream
        /// is exhausted.
        /// </summary>
        private const int EOF = -1;
        /// <summary>
        /// Holds one character pushed back by peek for the next Get to consume; EOF here means
        /// nothing is pending.
        /// </summary>
        private int theLookahead = EOF;
        /// <summary>
        /// theA is the character that may be written next, and theB is the character after it, with
        /// comments already removed.
        /// </summary>
        private int theA;
        private int theB;

        /// <summary>
        /// Set in MinifyInternal and used by Get and put, so one instance must not run two
        /// minifications at once; the static Minify methods create a new instance for each call.
        /// </summary>
        MemoryStream inBuffer;
        MemoryStream outBuffer;

        public static byte[] Minify(byte[] src)
        {
            return Minify(src, 0, src.Length);
        }

        /// <summary>
        /// Minifies length bytes starting at offset and returns a new array of at most length
        /// bytes.
        /// </summary>
        public static byte[] Minify(byte[] src, int offset, int length)
        {
            JavaScriptMinifier minifier = new JavaScriptMinifier();
            return minifier.MinifyInternal(src, offset, length);
        }

        byte[] MinifyInternal(byte[] src, int offset, int length)
        {

            // The stream is read-only over the caller's array, so the source bytes are not
            // modified.
            inBuffer= new MemoryStream(src, offset, length, false);
            using (inBuffer)
            {

                // Minified output never grows, so length is enough as the starting capacity.
                outBuffer = new MemoryStream(length);
                using (outBuffer)
                {
                    jsmin();
                    // ToArray copies the written bytes before the using blocks dispose both
                    // streams.
                    return outBuffer.ToArray();
                }
            }
        }

        /// <summary>
        /// jsmin -- Copy the input to the output, deleting the characters which are
        /// insignificant to JavaScript. Comments will be removed. Tabs will be
        /// replaced with spaces. Carriage returns will be replaced with linefeeds.
        /// Most spaces and linefeeds will be removed.
        /// </summary>
        void jsmin()
        {
            // Treating the start as if a linefeed came first makes leading whitespace get dropped
            // and lets a leading slash be read as a regular expression.
            theA = '\n';
            // Loads the first real character into theB without emitting anything.
            action(3);

            while (theA != EOF)
            {
                switch (theA)
                {
                    // A space is kept only before an identifier character. For "x = 1", x is
                    // output and A becomes the space; because '=' is not alphanumeric, action(2)
                    // drops that space, then action(3) drops the second space, giving "x=1".
                    case ' ':
                        {
                            if (isAlphanum(theB))
                            {
                                action(1);
                            }
                            else
                            {
                                action(2);
                            }
                            break;
                        }
                    // A linefeed is kept before an identifier character or before one of { [ ( +
                    // -, where removing it could join two statements differently; any other
                    // linefeed is dropped.
                    case '\n':
                        {
                            switch (theB)
                            {
                                case '{':
                                case '[':
                                case '(':
                                case '+':
                                case '-':
                                    action(1);
                                    break;
                                // A space after the linefeed is skipped, so the linefeed is tested
                                // again against the character that follows.
                                case ' ':
                                    action(3);
                                    break;
                                default:
                                    {
                                        if (isAlphanum(theB))
                                        {
                                            action(1);
                                        }
                                        else
                                        {
                                            action(2);
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    default:
                        {
                            switch (theB)
                            {
                                // A space after A survives only if A is an identifier character;
                                // for example "a b" stays "a b", but the space in "a; b" is
                                // removed.
                                case ' ':
                                    {
                                        if (isAlphanum(theA))
                                        {
                                            action(1);
                                            break;
                                        }
                                        action(3);
                                        break;
                                    }
                                // A linefeed after A is kept when A is an identifier character or
                                // closes a group, expression or string; otherwise it is skipped.
                                case '\n':
                                    {
                                        switch (theA)
                                        {
                                            case '}':
                                            case ']':
                                            case ')':
                                            case '+':
                                            case '-':
                                            case '"':
                                            case '\'':
                                                action(1);
                                                break;
                                            default:
                                                {
                                                    if (isAlphanum(theA))
                                                    {
                                                        action(1);
                                                    }
                                                    else
                                                    {
                                                        action(3);
                                                    }
                                                    break;
                                                }
                                        }
                                        break;
                                    }
                                // Any non-whitespace B means A is emitted as is.
                                default:
                                    action(1);
                                    break;
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// action -- do something! What you do is determined by the argument:
        ///   1   Output A. Copy B to A. Get the next B.
        ///   2   Copy B to A. Get the next B. (Delete A).
        ///   3   Get the next B. (Delete B).
        /// action treats a string as a single character. Wow!
        /// action recognizes a regular expression if it is preceded by ( or , or =.
        /// </summary>
        /// <param name="d"></param>
        private void action(int d)
        {
            // The steps cascade: d of 1 runs all three steps, 2 skips writing A, and 3 only
            // advances B.
            if (d <= 1)
            {
                put(theA);
            }
            if (d <= 2)
            {
                theA = theB;

                // A quote moved into A starts a string literal that is copied unchanged up to the
                // matching quote. theB still holds the opening quote, which the loop uses for the
                // match. The closing quote stays in theA to be written later.
                if (theA == '\'' || theA == '"')
                {
                    for (; ; )
                    {
                        put(theA);
                        theA = Get();
                        if (theA == theB)
                        {
                            break;
                        }
                        // After Get's translation, only a linefeed or EOF falls at or below '\n',
                        // so reaching one before the closing quote means the string is
                        // unterminated.
                        if (theA <= '\n')
                        {
                            throw new Exception(
                                string.Format("Error: JSMIN unterminated string literal: {0}\n", theA));
                        }
                        // A backslash and the character after it are copied together, so an
                        // escaped quote does not end the string.
                        if (theA == '\\')
                        {
                            put(theA);
                            theA = Get();
                        }
                    }
                }
            }
            if (d <= 3)
            {
                theB = next();
                // A slash counts as the start of a regular expression only after one of these
                // characters, where a division operator cannot appear. After any other character
                // it is treated as division.
                if (theB == '/' && (theA == '(' || theA == ',' || theA == '=' ||
                                    theA == '[' || theA == '!' || theA == ':' ||
                                    theA == '&' || theA == '|' || theA == '?' ||
                                    theA == '{' || theA == '}' || theA == ';' ||
                                    theA == '\n'))
                {
                    put(theA);
                    put(theB);
                    // Copies the expression body unchanged up to the closing slash. That slash
                    // stays in theA for the next output step, and a new B is read after it.
                    for (; ; )
                    {
                        theA = Get();
                        if (theA == '/')
                        {
                            break;
                        }
                        // Escaped characters, including an escaped slash, are copied in pairs so
                        // they cannot end the literal.
                        if (theA == '\\')
                        {
                            put(theA);
                            theA = Get();
                        }
                        else if (theA <= '\n')
                        {
                            throw new Exception(
                                string.Format(
                                    "Error: JSMIN unterminated Regular Expression literal : {0}.\n", theA));
                        }
                        put(theA);
                    }
                    theB = next();
                }
            }
        }

        /// <summary>
        /// next -- Get the next character, excluding comments. peek() is used to see
        /// if a '/' is followed by a '/' or '*'.
        /// </summary>
        /// <returns></returns>
        private int next()
        {
            // Returns the next character with comments replaced. A line comment yields the
            // linefeed or EOF that ends it, and a block comment yields one space. A lone slash is
            // returned as is, and the peeked character is left pending.
            int c = Get();
            if (c == '/')
            {
                switch (peek())
                {
                    // The comment text is thrown away, and returning the ending linefeed leaves
                    // jsmin to decide whether the line break matters.
                    case '/':
                        {
                            for (; ; )
                            {
                                c = Get();
                                if (c <= '\n')
                                {
                                    return c;
                                }
                            }
                        }
                    case '*':
                        {
                            Get();
                            for (; ; )
                            {
                                switch (Get())
                                {
                                    case '*':
                                        {
                                            if (peek() == '/')
                                            {
                                                Get();
                                                return ' ';
                                            }
                                            break;
                                        }
                                    case EOF:
                                        {
                                            throw new Exception("Error: JSMIN Unterminated comment.\n");
                                        }
                                }
                            }
                        }
                    default:
                        {
                            return c;
                        }
                }
            }
            return c;
        }

        /// <summary>
        /// peek -- get the next character without getting it.
        /// </summary>
        /// <returns></returns>
        private int peek()
        {
            // Reads one character and pushes it back, so the next Get returns the same character
            // again.
            theLookahead = Get();
            return theLookahead;
        }

        /// <summary>
        /// get -- return the next character from stdin. Watch out for lookahead. If
        /// the character is a control character, translate it to a space or
        /// linefeed.
        /// </summary>
        /// <returns></returns>
        private int Get()
        {
            // A pending peeked character is returned before anything more is read from the stream.
            int c = theLookahead;
            theLookahead = EOF;
            if (c == EOF)
            {
                c = inBuffer.ReadByte();
            }
            // Printable characters, linefeeds and EOF pass through unchanged, including bytes
            // above 126, so UTF-8 multibyte sequences are not altered.
            if (c >= ' ' || c == '\n' || c == EOF)
            {
                return c;
            }
            // A carriage return becomes a linefeed and any other control character, such as a tab,
            // becomes a space, so later code only has to handle space and linefeed as whitespace.
            if (c == '\r')
            {
                return '\n';
            }
            return ' ';
        }

        /// <summary>
        /// Writes one character as a single byte to the output stream.
        /// </summary>
        private void put(int c)
        {
            outBuffer.WriteByte(Convert.ToByte(c));
        }

        /// <summary>
        /// Return true if the character is a letter, digit, underscore,
        /// dollar sign, or non-ASCII character.
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        static bool isAlphanum(int c)
        {
            // Besides letters, digits, underscore and dollar sign, this also counts a backslash
            // and every byte above 126, so spaces next to escape sequences or non-ASCII bytes are
            // kept.
            return ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || c == '_' || c == '$' || c == '\\' || c > 126);
        }
    }
}
