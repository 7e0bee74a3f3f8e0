/*
 * Compares strings case-insensitively with the invariant culture. At first use of the class it
 * also precomputes an array of upper- and lower-case spellings of a fixed set of HTML tag names.
 * The static fields are initialized in declaration order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PellaLor.Common
{
	public static class Functions
    {
	    #region Public Methods

        #region StringCompareIgnoreCase

        public static bool StringCompareIgnoreCase(string s1, string s2)
        {
            // Uses culture-invariant rules, so the result does not depend on the thread's current
            // culture. Two nulls compare equal; a null against a string does not.
            return _invariantCompareInfo.Compare(s1, s2, CompareOptions.IgnoreCase) == 0;
        }

        #endregion

        #endregion

        #region Private Methods

        #region InitializeSelectorVariants

        private static string[] InitializeSelectorVariants()
        {
            string[] baseSelectors = { "body", "html", "a", "div", "span", "td", "tr", "table" };

            var selectors = new HashSet<string>();

            // For each base selector, generate every possible variant where each letter has
            // possibly been capitalized.  This functions implements the rule that HTML tags
            // are case insensitive.
            foreach (string baseSelector in baseSelectors)
            {
                int length = baseSelector.Length;
                // Each (startPos, endPos) pair uppercases the letters from startPos up to endPos
                // and lowercases the rest. For "td" the pairs give td, Td, TD, td and tD, and the
                // set keeps the four distinct ones.
                for (int startPos = 0; startPos != length; ++startPos)
                {
                    for (int endPos = startPos; endPos != (length + 1); ++endPos)
                    {
                        string variant;
                        if (startPos == 0 && endPos == length)
                        {
                            variant = baseSelector.ToUpperInvariant();
                        }
                        else if (startPos == 0 && endPos == 0)
                        {
                            variant = baseSelector.ToLowerInvariant();
                        }
                        else
                        {
                            variant = baseSelector.Substring(0, startPos).ToLowerInvariant() +
                                baseSelector.Substring(startPos, endPos - startPos).ToUpperInvariant() +
                                baseSelector.Substring(endPos, length - endPos).ToLowerInvariant();
                        }

                        // Add the current variant to our selector variant lookup table if this
                        // lookup table doesn't already contain the variant.
                        if (!selectors.Contains(variant))
                        {
                            selectors.Add(variant);
                        }
                    }
                }
            }

            // The set is copied into an array sized by its count, so each distinct variant appears
            // exactly once.
            var variants = new string[selectors.Count];
            {
                int index = 0;
                foreach (string variant in selectors)
                {
                    variants[index++] = variant;
                }

                return variants;
            }
        }
        #endregion

        #endregion

        #region Static Fields

        private static readonly string[]        _selectorVariants           = InitializeSelectorVariants();
        private static readonly CultureInfo     _invariantCultureInfo       = CultureInfo.InvariantCulture;
        /// <summary>
        /// Must stay after _invariantCultureInfo. Static initializers run in textual order, and
        /// moving this line above would read a null field and fail the type initializer.
        /// </summary>
        private static readonly CompareInfo     _invariantCompareInfo       = _invariantCultureInfo.CompareInfo;

        #endregion
    }
}
