using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Net.Mail.Mime
{
    /// <summary>
    /// A multipart entity (RFC 2046 5.1): the preamble, the parts (Siblings) each after a
    /// "--boundary" line, the closing "--boundary--" and the epilogue. The line break before a
    /// delimiter belongs to the delimiter, so a parsed multipart is written back unchanged.
    /// </summary>
    public class Multipart : Entity
    {
        /// <summary>
        /// Whether the closing delimiter is written.
        /// </summary>
        public enum EndBoundaryStateEnum
        {
            /// <summary>No closing delimiter (a cut-off mail): the last part runs to the end.</summary>
            NoEndBoundary = 0,
            /// <summary>The closing "--boundary--" follows the last part after a line break.</summary>
            PrefixEndBoundaryWithNewlinie = 1
        }

        private LinkedList<Entity> _siblings = new LinkedList<Entity>();
        private int _parsedSiblingCount = -1;
        private string _boundary;
        private Range _preamble;
        private EndBoundaryStateEnum _endBoundaryState = EndBoundaryStateEnum.NoEndBoundary;
        private string _lineBreak = DEFAULT_LINE_BREAK;
        /// <summary>
        /// What follows the closing delimiter; null for a created multipart, which ends the
        /// closing delimiter with a line break.
        /// </summary>
        private string _epilogue;

        /// <summary>
        /// body holds the preamble (see Preamble); the multipart takes over the caller's
        /// reference on it.
        /// </summary>
        public Multipart(MediaType mediaType, MailHeaderCollection headers, IASCIIStringBuffer body)
            : base(mediaType, headers, body)
        {
        }

        public LinkedList<Entity> Siblings
        {
            get { return _siblings; }
        }

        public string Boundary
        {
            get { return _boundary; }
            set { _boundary = value; }
        }

        /// <summary>
        /// The part of the body buffer written before the first part, its line break included.
        /// </summary>
        public Range Preamble
        {
            get { return _preamble; }
            set { _preamble = value; }
        }

        public EndBoundaryStateEnum EndBoundaryState
        {
            get { return _endBoundaryState; }
            set { _endBoundaryState = value; }
        }

        public override bool HasBodyBeenModified(bool recursive)
        {
            if (base.HasBodyBeenModified(recursive) || _siblings.Count != _parsedSiblingCount)
            {
                return true;
            }
            if (recursive)
            {
                foreach (Entity sibling in _siblings)
                {
                    if (sibling.Modified)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override void AppendDataToSignature(ICryptoTransform cryptoTransform)
        {
            base.AppendDataToSignature(cryptoTransform);
            foreach (Entity sibling in _siblings)
            {
                sibling.AppendDataToSignature(cryptoTransform);
            }
        }

        public override int CompareTo(Entity other)
        {
            Multipart multipart = other as Multipart;
            if (multipart == null || Headers.CompareTo(multipart.Headers) != 0 || _siblings.Count != multipart._siblings.Count)
            {
                return -1;
            }
            LinkedListNode<Entity> mine = _siblings.First;
            LinkedListNode<Entity> theirs = multipart._siblings.First;
            while (mine != null)
            {
                if (mine.Value.CompareTo(theirs.Value) != 0)
                {
                    return -1;
                }
                mine = mine.Next;
                theirs = theirs.Next;
            }
            return 0;
        }

        protected override void WriteBody(Stream stream)
        {
            IASCIIStringBuffer body = Body;
            if (body != null && _preamble.Length != 0)
            {
                stream.Write(body.InternalBuffer, _preamble.Start, _preamble.Length);
            }

            bool first = true;
            foreach (Entity sibling in _siblings)
            {
                WriteText(stream, (first ? String.Empty : _lineBreak) + "--" + _boundary + _lineBreak);
                sibling.Write(stream);
                first = false;
            }

            if (_endBoundaryState == EndBoundaryStateEnum.PrefixEndBoundaryWithNewlinie)
            {
                WriteText(stream, (first ? String.Empty : _lineBreak) + "--" + _boundary + "--" + (_epilogue ?? _lineBreak));
            }
        }

        protected override void CloneChildren(Entity clone)
        {
            Multipart multipart = (Multipart)clone;
            multipart._siblings = new LinkedList<Entity>();
            foreach (Entity sibling in _siblings)
            {
                multipart._siblings.AddLast(sibling.Clone());
            }
        }

        protected override void DisposeReference()
        {
            foreach (Entity sibling in _siblings)
            {
                sibling.Dispose();
            }
            _siblings.Clear();
            base.DisposeReference();
        }

        /// <summary>
        /// Splits the body (text from start to end) at the delimiter lines: a line of "--" and
        /// the boundary, "--" after it on the closing one, then nothing but spaces or tabs. Each
        /// part is parsed as an entity of its own.
        /// </summary>
        internal void ParseParts(string text, int start, int end)
        {
            string delimiter = "--" + _boundary;
            int position = FindDelimiter(text, delimiter, start, end);
            if (position == -1)
            {
                _preamble = new Range(0, end - start);
                _parsedSiblingCount = 0;
                return;
            }
            _preamble = new Range(0, position - start);

            while (true)
            {
                int lineEnd = text.IndexOf('\n', position, end - position);
                if (_siblings.Count == 0 && lineEnd > 0 && text[lineEnd - 1] != '\r')
                {
                    _lineBreak = "\n";
                }
                int contentStart = lineEnd == -1 ? end : lineEnd + 1;
                int next = FindDelimiter(text, delimiter, contentStart, end);
                int contentEnd = next == -1 ? end : next - _lineBreak.Length;
                _siblings.AddLast(Parse(text, contentStart, Math.Max(contentStart, contentEnd)));

                if (next == -1)
                {
                    break;
                }
                if (String.CompareOrdinal(text, next + delimiter.Length, "--", 0, 2) == 0)
                {
                    _endBoundaryState = EndBoundaryStateEnum.PrefixEndBoundaryWithNewlinie;
                    _epilogue = text.Substring(next + delimiter.Length + 2, end - next - delimiter.Length - 2);
                    break;
                }
                position = next;
            }
            _parsedSiblingCount = _siblings.Count;
        }

        private static int FindDelimiter(string text, string delimiter, int start, int end)
        {
            int position = start;
            while (position < end && (position = text.IndexOf(delimiter, position, end - position, StringComparison.Ordinal)) != -1)
            {
                int after = position + delimiter.Length;
                if (position == start || text[position - 1] == '\n')
                {
                    int lineEnd = after;
                    if (lineEnd + 1 < end && text[lineEnd] == '-' && text[lineEnd + 1] == '-')
                    {
                        lineEnd += 2;
                    }
                    while (lineEnd < end && (text[lineEnd] == ' ' || text[lineEnd] == '\t'))
                    {
                        lineEnd++;
                    }
                    if (lineEnd >= end || text[lineEnd] == '\r' || text[lineEnd] == '\n')
                    {
                        return position;
                    }
                }
                position = after;
            }
            return -1;
        }
    }
}
