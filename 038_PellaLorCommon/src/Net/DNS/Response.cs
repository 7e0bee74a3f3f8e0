using System;
using System.Collections.Generic;

namespace PellaLor.Common.Net.DNS
{
    /// <summary>
    /// The answer of a DNS server to one query. Error is empty when the server answered without
    /// an error code; it names the response code or the failure (time-out, unreadable message)
    /// otherwise.
    /// </summary>
    public sealed class Response
    {
        public readonly List<AnswerRR> Answers = new List<AnswerRR>();

        private string _error = String.Empty;
        private RCode _rcode;
        private bool _truncated;
        private ushort _id;

        /// <summary>
        /// A response that carries only a failure: no server answered or the answer could not
        /// be read.
        /// </summary>
        internal Response(string error)
        {
            _error = error;
            _rcode = RCode.ServFail;
        }

        /// <summary>
        /// Reads a DNS message: the header, the question section (skipped) and the answer
        /// section; the authority and additional sections are not needed.
        /// </summary>
        internal Response(byte[] message)
        {
            RecordReader reader = new RecordReader(message);
            _id = reader.ReadUInt16();
            ushort flags = reader.ReadUInt16();
            _truncated = (flags & 0x0200) != 0;
            _rcode = (RCode)(flags & 0x000F);
            int questionCount = reader.ReadUInt16();
            int answerCount = reader.ReadUInt16();
            reader.ReadUInt16(); // authority records
            reader.ReadUInt16(); // additional records

            for (int i = 0; i != questionCount; i++)
            {
                reader.ReadDomainName();
                reader.ReadUInt16(); // type
                reader.ReadUInt16(); // class
            }
            // A truncated answer may break off in the middle of a record; it is asked again
            // over TCP, so its records are not read.
            if (!_truncated)
            {
                for (int i = 0; i != answerCount; i++)
                {
                    Answers.Add(new AnswerRR(reader));
                }
            }

            if (_rcode != RCode.NoError)
            {
                _error = _rcode.ToString();
            }
        }

        public string Error
        {
            get { return _error; }
        }

        public RCode RCode
        {
            get { return _rcode; }
        }

        /// <summary>
        /// The server cut the answer to fit a UDP datagram (the TC bit).
        /// </summary>
        internal bool Truncated
        {
            get { return _truncated; }
        }

        internal ushort ID
        {
            get { return _id; }
        }
    }
}
