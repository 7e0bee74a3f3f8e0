using System;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// A run of Length positions from Start, e.g. a part of a buffer.
    /// </summary>
    [Serializable]
    public struct Range
    {
        private readonly int _start;
        private readonly int _length;

        public Range(int start, int length)
        {
            _start = start;
            _length = length;
        }

        public int Start
        {
            get { return _start; }
        }

        public int Length
        {
            get { return _length; }
        }
    }
}
