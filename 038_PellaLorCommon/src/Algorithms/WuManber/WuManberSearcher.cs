using System;
using System.Collections.Generic;

namespace PellaLor.Common.Algorithms.WuManber
{
    /// <summary>
    /// Searches a text for many patterns at once with the Wu-Manber algorithm: a window as long as
    /// the shortest pattern slides over the text, a shift table on the window's last block of
    /// characters tells how far it may jump, and only the patterns whose block ends the window are
    /// compared. The first (leftmost) occurrence is found; of patterns that start at the same
    /// place, the one given first wins.
    /// </summary>
    public sealed class WuManberSearcher
    {
        private readonly string[] _patterns;
        private readonly string[] _searchPatterns;
        private readonly bool _caseInsensitive;
        private readonly int _minLength;
        private readonly int _blockSize;
        private readonly int _defaultShift;
        private readonly Dictionary<uint, int> _shiftTable = new Dictionary<uint, int>();
        private readonly Dictionary<uint, List<int>> _hashTable = new Dictionary<uint, List<int>>();

        /// <summary>
        /// Prepares the tables for the patterns. Empty patterns are never found.
        /// </summary>
        /// <param name="patterns">Patterns to search for</param>
        /// <param name="caseInsensitive">True to compare without regard to case</param>
        public WuManberSearcher(string[] patterns, bool caseInsensitive)
        {
            if (patterns == null)
            {
                throw new ArgumentNullException("patterns");
            }

            _patterns = patterns;
            _caseInsensitive = caseInsensitive;
            _searchPatterns = new string[patterns.Length];
            _minLength = int.MaxValue;
            for (int index = 0; index != patterns.Length; index++)
            {
                string pattern = patterns[index] ?? string.Empty;
                _searchPatterns[index] = caseInsensitive ? pattern.ToLowerInvariant() : pattern;
                if (pattern.Length != 0 && pattern.Length < _minLength)
                {
                    _minLength = pattern.Length;
                }
            }
            if (_minLength == int.MaxValue)
            {
                _minLength = 0;
                return;
            }

            _blockSize = _minLength >= 2 ? 2 : 1;
            _defaultShift = _minLength - _blockSize + 1;

            for (int index = 0; index != _searchPatterns.Length; index++)
            {
                string pattern = _searchPatterns[index];
                if (pattern.Length == 0)
                {
                    continue;
                }
                // Every block of the pattern's first _minLength characters: a window that ends with
                // this block may move on by the distance of the block to that end.
                for (int end = _blockSize; end <= _minLength; end++)
                {
                    uint block = Block(pattern, end - 1);
                    int shift = _minLength - end;
                    int current;
                    if (!_shiftTable.TryGetValue(block, out current) || shift < current)
                    {
                        _shiftTable[block] = shift;
                    }
                }

                uint lastBlock = Block(pattern, _minLength - 1);
                List<int> candidates;
                if (!_hashTable.TryGetValue(lastBlock, out candidates))
                {
                    candidates = new List<int>();
                    _hashTable.Add(lastBlock, candidates);
                }
                candidates.Add(index);
            }
        }

        /// <summary>
        /// The patterns as given.
        /// </summary>
        public string[] Patterns
        {
            get { return _patterns; }
        }

        /// <summary>
        /// Searches the text from a position on for the first occurrence of any pattern.
        /// </summary>
        /// <param name="text">Text to search</param>
        /// <param name="startIndex">Position to start at</param>
        /// <param name="foundIndex">Position of the occurrence, or -1</param>
        /// <param name="foundPatternIndex">Index of the pattern found, or -1</param>
        /// <returns>True if a pattern was found</returns>
        public bool Search(string text, int startIndex, out int foundIndex, out int foundPatternIndex)
        {
            foundIndex = -1;
            foundPatternIndex = -1;

            if (text == null || _minLength == 0)
            {
                return false;
            }

            string searchText = _caseInsensitive ? text.ToLowerInvariant() : text;
            int textLength = searchText.Length;

            for (int position = startIndex + _minLength - 1; position < textLength; )
            {
                uint block = Block(searchText, position);
                int shift;
                if (!_shiftTable.TryGetValue(block, out shift))
                {
                    shift = _defaultShift;
                }

                if (shift != 0)
                {
                    position += shift;
                    continue;
                }

                int start = position - _minLength + 1;
                List<int> candidates;
                if (_hashTable.TryGetValue(block, out candidates))
                {
                    foreach (int index in candidates)
                    {
                        string pattern = _searchPatterns[index];
                        if (start + pattern.Length <= textLength && string.CompareOrdinal(searchText, start, pattern, 0, pattern.Length) == 0)
                        {
                            foundIndex = start;
                            foundPatternIndex = index;
                            return true;
                        }
                    }
                }
                position++;
            }

            return false;
        }

        private uint Block(string text, int end)
        {
            return _blockSize == 2 ? ((uint)text[end - 1] << 16) | text[end] : text[end];
        }
    }
}
