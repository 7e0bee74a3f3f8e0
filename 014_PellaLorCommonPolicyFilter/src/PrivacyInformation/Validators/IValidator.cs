using System;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators
{
    /// <summary>
    /// A personal-data validator that checks matches found by a regular expression.
    /// </summary>
    internal interface IValidator
    {
        #region PROPERTIES
        /// <summary>
        /// Unique validator GUID.
        /// </summary>
        Guid ValidatorGuid { get; }
        /// <summary>
        /// The validator parser.
        /// </summary>
        IValidatorParser Parser { get; }
        /// <summary>
        /// The validation precision.
        /// </summary>
        ValidationPrecisionEnum ValidationPrecision { get; }
        /// <summary>
        /// String containing CSS icon classnames which specifies the details icons for the validator.
        /// </summary>
        string IconCss { get; }
        #endregion

        #region LANGUAGE SPECIFIC METHODS
        /// <summary>
        /// Returns the validator title.
        /// </summary>
        /// <param name="languageID">Language ID</param>
        /// <returns></returns>
        string GetTitle(int languageID);
        #endregion

        #region METHODS
        /// <summary>
        /// Validates a match found with the regular expresion.
        /// </summary>
        /// <param name="match">The match</param>
        /// <returns></returns>
        bool Validate(string match);
        #endregion
    }
}
