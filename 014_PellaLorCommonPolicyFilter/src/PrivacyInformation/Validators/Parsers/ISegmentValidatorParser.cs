using System;
using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers
{
    /// <summary>
    /// Parses one segment of a value, with Min and Max bounding its length. Comparable so that
    /// segment parsers can be ordered.
    /// </summary>
    internal interface ISegmentValidatorParser :
        IComparable<ISegmentValidatorParser>
    {
        #region PROPERTIES
        /// <summary>
        /// Gets the minimum length of this segment.
        /// </summary>
        int Min { get; }
        /// <summary>
        /// Gets the maximum length of this segment.
        /// </summary>
        int Max { get; }
        /// <summary>
        /// Sets wether this is the last segment parser in the validator parser.
        /// </summary>
        bool IsEndParser { set; }
        #endregion

        #region METHODS
        /// <summary>
        /// Parses the scanner input.
        /// </summary>
        /// <param name="scanner">The scanner</param>
        /// <returns>True, if parsing successful; otherwise, false.</returns>
        bool Parse(IScanner<char, string> scanner);
        /// <summary>
        /// Checks if the character is valid in this segment
        /// </summary>
        /// <param name="character">The character.</param>
        /// <returns>True, if character is valid; otherwise, false.</returns>
        bool CheckCharacter(char character);
        /// <summary>
        /// Checks if the character is an valid separator (last character) in the scanner.
        /// This is used to determine if the scanned segment has the correct width.
        /// </summary>
        /// <param name="character">The character.</param>
        /// <returns>True, if character is valid; otherwise, false.</returns>
        bool CheckSeparator(char character);
        #endregion
    }
}
