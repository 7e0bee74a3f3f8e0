namespace PellaLor.Common
{
   using System.Collections.Generic;
   using System.Globalization;

   /// <summary>
   /// A library of small static functions.
   /// </summary>
   public static class Functions
   {
      /// <summary>
      /// The selector variants.
      /// </summary>
      private static readonly string[] _selectorVariants = InitializeSelectorVariants();

      /// <summary>
      /// The invariant culture info.
      /// </summary>
      private static readonly CultureInfo _invariantCultureInfo =
         CultureInfo.InvariantCulture;

      /// <summary>
      /// The invariant compare info.
      /// </summary>
      private static readonly CompareInfo _invariantCompareInfo =
         _invariantCultureInfo.CompareInfo;

      /// <summary>
      /// Test two strings of equality ignoring case.
      /// </summary>
      /// <param name="s1">
      /// String one.
      /// </param>
      /// <param name="s2">
      /// String two.
      /// </param>
      /// <returns>
      /// True if the strings are equal.False otherwise.
      /// </returns>
      public static bool StringCompareIgnoreCase(string s1, string s2)
      {
         return _invariantCompareInfo.Compare(
            s1, s2, CompareOptions.IgnoreCase) == 0;
      }

      /// <summary>
      /// Initialize selector variants.
      /// </summary>
      /// <returns>
      /// Selector variants.
      /// </returns>
      private static string[] InitializeSelectorVariants()
      {
         string[] tempTags =
            {
               "body", "html", "a", "div", "span", "td", "tr", "table"
            };

         HashSet<string> selectorVariants = new HashSet<string>();

         foreach (string tag in tempTags)
         {
            for (int position = 0, length = tag.Length; position != length; position++)
            {
               // len starting at position includes the empty run, which yields the all-lowercase
               // form.
               for (int len = position; len != length + 1; len++)
               {
                  string tempVar = tag.Substring(0, position).ToLowerInvariant() +
                        tag.Substring(position, len - position).ToUpperInvariant()
                        + tag.Substring(len, length - len).ToLowerInvariant();

                  // Different runs can give the same string, such as empty runs at any position,
                  // so duplicates are dropped.
                  if (!selectorVariants.Contains(tempVar))
                     selectorVariants.Add(tempVar);
               }
            }
         }

         string[] variants = new string[selectorVariants.Count];

         int arrPosition = 0;

         foreach (string selectorVariant in selectorVariants)
         {
            variants[arrPosition++] = selectorVariant;
         }

         return variants;
      }
   }
}
