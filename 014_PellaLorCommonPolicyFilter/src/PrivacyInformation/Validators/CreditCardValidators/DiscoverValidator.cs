using System;
using System.Collections.Generic;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.CreditCardValidators
{
    /// <summary>
    /// Discover credit card validator.
    /// </summary>
    internal sealed class DiscoverValidator : CreditCardValidatorBase
    {
        /// <summary>
        /// Minimumal length of the credit card number.
        /// </summary>
        private const int MIN_LENGTH = 16;

        /// <summary>
        /// Maximum length of the credit card number.
        /// </summary>
        private const int MAX_LENGTH = 16;

        /// <summary>
        /// First prefix of the continuous 6-digit prefix range.
        /// </summary>
        private const int RANGE_FIRST = 622126;

        /// <summary>
        /// Last prefix of the continuous 6-digit prefix range.
        /// </summary>
        private const int RANGE_LAST = 622925;

        /// <summary>
        /// Digit prefixes a Discover card number may start with.
        /// </summary>
        private static readonly int[][] _starts = BuildStarts();

        /// <summary>
        /// Creates and returns new instance of <see cref="DiscoverValidator"/>.
        /// </summary>
        public DiscoverValidator()
            : base(new Guid("{25D24350-8C23-44D3-B7D5-A22E63060723}"), MIN_LENGTH, MAX_LENGTH, _starts, "discover.png", "site-icon-creditcard-discover", "Discover", ValidationPrecisionEnum.Precision_8)
        {
        }

        /// <summary>
        /// Builds the list of digit prefixes.
        /// </summary>
        private static int[][] BuildStarts()
        {
            // The short prefixes come first and the range entries follow in ascending order.
            List<int[]> starts = new List<int[]>
            {
                new int[] { 6, 0, 1, 1 },
                new int[] { 6, 4, 4 },
                new int[] { 6, 4, 5 },
                new int[] { 6, 4, 6 },
                new int[] { 6, 4, 7 },
                new int[] { 6, 4, 8 },
                new int[] { 6, 4, 9 },
                new int[] { 6, 5 }
            };

            // Adds one 6-digit entry per prefix in the inclusive range, 622925 - 622126 + 1 = 800
            // entries, so the result holds 808 prefixes in all.
            for (int prefix = RANGE_FIRST; prefix <= RANGE_LAST; prefix++)
            {
                starts.Add(ToDigits(prefix));
            }

            // Built once into the static field, so every instance shares the same array.
            return starts.ToArray();
        }

        /// <summary>
        /// Splits a non-negative number into its decimal digits.
        /// </summary>
        private static int[] ToDigits(int value)
        {
            // Invariant culture keeps the text to plain ASCII digits, so the subtraction below
            // yields values 0 to 9. A negative value would add a '-' and break that.
            string text = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            int[] digits = new int[text.Length];
            for (int i = 0; i < text.Length; i++)
            {
                // For example, 622126 becomes { 6, 2, 2, 1, 2, 6 }, the same shape as the entries
                // listed by hand.
                digits[i] = text[i] - '0';
            }

            return digits;
        }
    }
}
