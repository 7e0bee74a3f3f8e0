/*
 * Holds culture-invariant string helpers and a table of mixed-case spellings of a few HTML tag
 * names, built once when the class is first used. StringCompareIgnoreCase compares by the
 * invariant culture's rules, ignoring case. For each tag, the selector table holds the spellings
 * in which one contiguous run of letters is upper case and the rest lower case.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Web;
using System.Net.Sockets;
using PellaLor.Common.Collections;
using PellaLor.Common.Data;
using PellaLor.Common.Windows;

namespace PellaLor.Common
{
    public static class Functions
    {
        /// <summary>
        /// Filled by the field initializer. Its order follows HashSet enumeration, which is not
        /// sorted.
        /// </summary>
        private static readonly string[]        _selectorVariants                   = InitializeSelectorVariants();
        private static readonly CultureInfo     _invariantCultureInfo               = CultureInfo.InvariantCulture;
        private static readonly CompareInfo     _invariantCompareInfo               = _invariantCultureInfo.CompareInfo;

        #region INVARIANT-CULTURE string comparisons

        public static bool StringCompareIgnoreCase(string s1, string s2)
        {
            return (_invariantCompareInfo.Compare(s1, s2, CompareOptions.IgnoreCase) == 0);
        }

        #endregion

        #region Selector variants

        private static string[] InitializeSelectorVariants()
        {
            var raw = new[]
            {
                "body", "html",
                "a", "div", "span", "td", "tr", "table",
            };

            var selectorSet = new HashSet<string>();
            foreach (string item in raw)
            {
                // x is where the upper-case run starts and y where it ends (exclusive); y == x
                // gives the all-lower spelling. For "td": (0,0) "td", (0,1) "Td", (0,2) "TD",
                // (1,1) "td", (1,2) "tD", so four distinct entries. A tag of length n gives
                // n(n+1)/2 + 1 spellings, e.g. 7 for "div". A spelling with two separate
                // upper-case runs, like "DiV", is never produced.
                for (int x = 0, count = item.Length ; x != count ; ++ x)
                {
                    for (int y = x ; y != count + 1 ; ++ y)
                    {
                        var variant = item.Substring(0, x).ToLowerInvariant() +
                                      item.Substring(x, y - x).ToUpperInvariant() +
                                      item.Substring(y, count - y).ToLowerInvariant();

                        if (!selectorSet.Contains(variant))
                        {
                            selectorSet.Add(variant);
                        }
                    }
                }
            }
            
            var selectors = new string[selectorSet.Count];
            {
                int index = 0;
                foreach (string item in selectorSet)
                {
                    selectors[index ++] = item;
                }
                return selectors;
            }
        }

        #endregion
    }
}
