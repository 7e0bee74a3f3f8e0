/*
 * Finds the first validated match in a scanned text by trying a set of validator parsers at each
 * position. The constructor sorts parsers by what their first segment accepts, so ParseMain only
 * tries those that can begin with the current character. At each position ParseMain runs the
 * matching group in order and hands each successful parse to the validator's Validate. The first
 * validator that accepts the text is returned; otherwise the scan moves on one character and
 * returns null at the end of input.
 */
using System.Collections.Generic;
using System;
using PellaLor.Common.Parser.Spart.Scanners;
namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers
{
    internal sealed class ValidatorParserCollection
    {
        #region Fields (3)

        private readonly IValidatorParser[] _parsersWhichBeginsWithNumeric;
        private readonly IValidatorParser[] _parsersWhichBeginWithAlpha;
        private readonly IValidatorParser[] _parsersOther;

        #endregion Fields

        #region Constructors (2)

        internal ValidatorParserCollection(List<IValidatorParser> parsers)
            : this(parsers.ToArray())
        {
        }

        internal ValidatorParserCollection(IValidatorParser[] parsers)
        {
            List<IValidatorParser> parsersBeginsWithNumeric = new List<IValidatorParser>();
            List<IValidatorParser> parsersBeginWithAlpha = new List<IValidatorParser>();
            List<IValidatorParser> parsersOther = new List<IValidatorParser>();

            // A parser is "numeric" only if its first segment accepts all ten digits, and "alpha"
            // only if it accepts all 52 ASCII letters. Everything else goes into other, including
            // alphanumeric segments and fixed sequences; those are also added to the numeric and
            // alpha groups so they are tried at every position.
            for (int i = 0; i != parsers.Length; i++)
            {
                // Classification uses only the first segment; later segments have no say in which
                // group a parser joins.
                ISegmentValidatorParser firstSegment = parsers[i].SegmentValidatorParsers[0];
                bool isNumericBegins = true;
                const string numericCharacters = "0123456789";
                for (int j = 0; j < numericCharacters.Length; j++)
                {
                    char numericChar = numericCharacters[j];
                    if (!firstSegment.CheckCharacter(numericChar))
                    {
                        isNumericBegins = false;
                        break;
                    }
                }
                bool isAlphaBegins = true;
                const string alphaCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
                for (int j = 0; j < alphaCharacters.Length; j++)
                {
                    char alphaChar = alphaCharacters[j];
                    if (!firstSegment.CheckCharacter(alphaChar))
                    {
                        isAlphaBegins = false;
                        break;
                    }
                }
                if (isNumericBegins && !isAlphaBegins)
                {
                    parsersBeginsWithNumeric.Add(parsers[i]);
                }
                else if (!isNumericBegins && isAlphaBegins)
                {
                    parsersBeginWithAlpha.Add(parsers[i]);
                }
                else
                {
                    parsersOther.Add(parsers[i]);
                    parsersBeginsWithNumeric.Add(parsers[i]);
                    parsersBeginWithAlpha.Add(parsers[i]);
                }
            }
            // Within each group, parsers keep the order they were passed in. ParseMain tries them
            // in that order, so an earlier parser wins when two could match.
            _parsersWhichBeginsWithNumeric = parsersBeginsWithNumeric.ToArray();
            _parsersWhichBeginWithAlpha = parsersBeginWithAlpha.ToArray();
            _parsersOther = parsersOther.ToArray();
        }

        #endregion Constructors

        internal IValidator ParseMain(IScanner<char, string> scanner)
        {
            while (!scanner.AtEnd)
            {
                char peek = scanner.Peek();
                bool isNumeric = ValidateNumeric(peek);
                bool isAlpha = ValidateAlpha(peek);
                IValidatorParser[] parsers;
                // Characters outside ASCII letters and digits, such as spaces, punctuation or
                // accented letters, select _parsersOther.
                if (isNumeric && !isAlpha)
                {
                    parsers = this._parsersWhichBeginsWithNumeric;
                }
                else if (!isNumeric && isAlpha)
                {
                    parsers = this._parsersWhichBeginWithAlpha;
                }
                else
                {
                    parsers = this._parsersOther;
                }

                for (int i = 0; i != parsers.Length; i++)
                {
                    long offset = scanner.Offset;
                    IValidatorParser parser = parsers[i];
                    if (parser.Parse(scanner))
                    {
                        // The matched text runs from the start offset to where the parser stopped
                        // and includes any separators it consumed, for example '20-12345678-9'.
                        string value = scanner.Subvalue(offset, (int)(scanner.Offset - offset));
                        IValidator resultValidator = parser.Validator;
                        // A parse that has the right shape but fails Validate does not end the
                        // search; the next parser in the group gets the same start.
                        if (resultValidator.Validate(value))
                        {
                            return resultValidator;
                        }
                    }
                    // The offset is reset both after a rejected Validate and after a failed parse,
                    // so each parser starts from the same position.
                    scanner.Offset = offset;
                }
                // Advances by one character. Because ValidatorParser checks the preceding
                // character, later positions inside a word or number cannot start a match.
                scanner.Read();
            }
            // Null means no parser and validator pair accepted anything in the remaining text.
            return null;
        }

        #region static methods
        internal static bool IsWhitespace(char character)
        {
            // Uses Unicode whitespace, so tabs, line breaks and non-breaking spaces all count.
            return char.IsWhiteSpace(character);
        }

        internal static bool CheckPrefixCharacter(char character)
        {
            return (IsWhitespace(character) || character == ':') && (character != '-');
        }

        /// <summary>
        /// ASCII only: other Unicode digits, such as full-width digits, are not numeric here.
        /// </summary>
        internal static bool ValidateNumeric(char character)
        {
            return character >= '0' && character <= '9';
        }

        internal static bool ValidateAlpha(char character)
        {
            // ASCII only; accented letters are not treated as alpha.
            return character >= 'A' && character <= 'Z' || character >= 'a' && character <= 'z';
        }

        #endregion
    }
}
