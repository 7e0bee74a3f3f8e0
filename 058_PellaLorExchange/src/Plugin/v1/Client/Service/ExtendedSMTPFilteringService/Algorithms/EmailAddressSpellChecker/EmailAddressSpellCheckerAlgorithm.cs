using System.Collections.Generic;
using System.Text;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Algorithms.EmailAddressSpellChecker
{
    /// <summary>
    /// Algorithm in C# to implement a spelling corrector for email addresses.
    /// This implementation tries to resolve typos that matches a known list of email addresses.
    /// 
    /// The algorithm is inspired by a well-known Python spelling corrector, and is CPU friendly.
    /// </summary>
    internal sealed class EmailAddressSpellCheckerAlgorithm
    {
        /// <summary>
        /// Maps an address without its top-level domain to the full address it came from. Lookups
        /// and edits work on the key form only.
        /// </summary>
        private readonly Dictionary<string, string> NWORDS;

        public EmailAddressSpellCheckerAlgorithm()
        {
            this.NWORDS = new Dictionary<string, string>();
        }

        /// <summary>
        /// The first full address added for a key wins. Later duplicates of the same key are
        /// ignored rather than overwriting it.
        /// </summary>
        public void AddEmailAddressInfo(string emailAddressWithoutTopLevelDomain, string emailAddress)
        {
            if (!this.NWORDS.ContainsKey(emailAddressWithoutTopLevelDomain))
            {
                this.NWORDS.Add(emailAddressWithoutTopLevelDomain, emailAddress);
            }
        }

        /// <summary>
        /// For a string of length n this yields n deletions, n-1 transpositions, 26n replacements
        /// and 26(n+1) insertions, so 54n+25 entries in all. For example, n = 5 gives 295 entries.
        /// Duplicates are kept.
        /// </summary>
        private static List<string> Edits(string emailAddressWithoutTopLevelDomain)
        {
            // All lower-case, and no top-level domain

            var splits = new List<string>();

            var tempBuilder = new StringBuilder(emailAddressWithoutTopLevelDomain.Length); // Initial length for allocating the string builder buffer

            for (int i = 0, l = emailAddressWithoutTopLevelDomain.Length; i != l; ++i) // l loop characters in copy
            {
                tempBuilder.Length = 0;

                tempBuilder.Append(emailAddressWithoutTopLevelDomain.Substring(0, i)).Append(emailAddressWithoutTopLevelDomain.Substring(i + 1)); // Left part + Right part of separator char

                splits.Add(tempBuilder.ToString()); // Deletion, a one char shorter copy
            }

            for (int i = 0, l = emailAddressWithoutTopLevelDomain.Length - 1; i < l; ++i)
            {
                tempBuilder.Length = 0;

                tempBuilder.Append(emailAddressWithoutTopLevelDomain.Substring(0, i)).Append(emailAddressWithoutTopLevelDomain.Substring(i + 1, 1)).Append(emailAddressWithoutTopLevelDomain.Substring(i, 1)).Append(emailAddressWithoutTopLevelDomain.Substring(i + 2)); // Left part + second char + first char + Right part

                splits.Add(tempBuilder.ToString()); // Transposition, swapping two adjacent chars
            }

            for (int insertion = 0, l = emailAddressWithoutTopLevelDomain.Length; insertion != l; ++insertion)
            {
                // Only lower-case a to z are tried, so keys must already be lower-case to be
                // matched by a replacement or insertion.
                for (char c = 'a'; c != '{' /* i.e. 'z' + 1 */; ++c)
                {
                    tempBuilder.Length = 0;

                    tempBuilder.Append(emailAddressWithoutTopLevelDomain.Substring(0, insertion)).Append(c).Append(emailAddressWithoutTopLevelDomain.Substring(insertion + 1)); // Left part + alphabet char + Right part

                    splits.Add(tempBuilder.ToString()); // Replacement, same length as the original string, one char replaced in the original string!
                }
            }

            for (int insertion = 0, l = emailAddressWithoutTopLevelDomain.Length + 1; insertion != l; ++insertion)
            {
                for (char c = 'a'; c != '{' /* i.e. 'z' + 1 */; ++c)
                {
                    tempBuilder.Length = 0;

                    tempBuilder.Append(emailAddressWithoutTopLevelDomain.Substring(0, insertion)).Append(c).Append(emailAddressWithoutTopLevelDomain.Substring(insertion)); // Left part + inserted alphabet char + Right part

                    splits.Add(tempBuilder.ToString()); // Missing letter, adding a new letter in the string, that has 1 more length than the original string, just one inserted addition!
                }
            }

            return splits;
        }

        public string Correct(string emailAddressWithoutTopLevelDomain)
        {
            string originalEmail;

            // An exact match returns at once and skips the edit generation.
            if (this.NWORDS.TryGetValue(emailAddressWithoutTopLevelDomain, out originalEmail))
            {
                return originalEmail;
            }

            List<string> list = Edits(emailAddressWithoutTopLevelDomain);
            Dictionary<string, string> candidates = new Dictionary<string, string>();

            foreach (string currentAddress in list)
            {
                // Candidates are keyed by the full address, so several edits reaching the same
                // known address count once.
                if (this.NWORDS.TryGetValue(currentAddress, out originalEmail) && ! candidates.ContainsKey(originalEmail))
                {
                    candidates.Add(originalEmail, currentAddress);
                }
            }

            // The second pass edits every first-pass edit. For n = 5 that is about 295 × 300
            // lookups, so it only runs when no single edit matched.
            if (candidates.Count == 0)
            {
                foreach (string currentAddress1 in list)
                {
                    foreach (string currentAddress2 in Edits(currentAddress1))
                    {
                        if (this.NWORDS.TryGetValue(currentAddress2, out originalEmail) && ! candidates.ContainsKey(originalEmail))
                        {
                            candidates.Add(originalEmail, currentAddress2);
                        }
                    }
                }
            }

            // Only the first enumerated candidate is returned. There is no ranking among several
            // matches.
            foreach (var item in candidates)
            {
                return item.Key;
            }

            // No known address lies within two edits.
            return null;
        }
    }
}
