using System;
using PellaLor.Common.Parser.Spart.Scanners;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers
{
    /// <summary>
    /// Parses a whole value by combining its segment parsers; comparable so that parsers can be
    /// ordered.
    /// </summary>
    internal interface IValidatorParser :
        IComparable<IValidatorParser>
    {
        #region PROPERTIES
        /// <summary>
        /// Gets the validator.
        /// </summary>
        IValidator Validator { get; }
        /// <summary>
        /// Gets the segment validator parsers.
        /// </summary>
        ISegmentValidatorParser[] SegmentValidatorParsers { get; }
        #endregion

        #region METHODS
        /// <summary>
        /// Parses the scanner input.
        /// </summary>
        /// <param name="scanner">The scanner</param>
        /// <returns>True, if parsing successful; otherwise, false.</returns>
        bool Parse(IScanner<char, string> scanner);
        #endregion
    }
}
