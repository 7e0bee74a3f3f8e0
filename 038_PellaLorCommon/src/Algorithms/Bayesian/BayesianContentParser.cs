using System;
using System.Collections.Generic;
using System.Text;

namespace PellaLor.Common.Algorithms.Bayesian
{
    /// <summary>
    /// Turns content into the tokens that a BayesianClassifier weighs. A token is a run of
    /// letters, digits, dashes, apostrophes and dollar signs of 3 to 40 characters that is not a
    /// number; each is counted once per content, under the prefix of the part it was found in
    /// (e.g. "Subject*"), so the same word weighs apart by where it appears.
    /// </summary>
    public abstract class BayesianContentParser : IDisposable
    {
        private const int MIN_TOKEN_LENGTH = 3;
        private const int MAX_TOKEN_LENGTH = 40;

        private readonly HashSet<string> _tokens = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Parses the content holder; false when it is of a kind this parser does not read.
        /// </summary>
        public abstract bool Parse<T>(T contentHolder);

        /// <summary>
        /// The distinct tokens of the content parsed last.
        /// </summary>
        public ICollection<string> Tokens
        {
            get { return _tokens; }
        }

        /// <summary>
        /// Forgets the tokens of the content parsed before.
        /// </summary>
        protected void PrepareForParsing()
        {
            _tokens.Clear();
        }

        protected void ParseContent(string content)
        {
            ParseContent(content, string.Empty);
        }

        protected void ParseContent(string content, string prefix)
        {
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            StringBuilder token = new StringBuilder(MAX_TOKEN_LENGTH);
            for (int i = 0; i <= content.Length; i++)
            {
                char c = i < content.Length ? content[i] : ' ';
                if (char.IsLetterOrDigit(c) || c == '-' || c == '\'' || c == '$')
                {
                    token.Append(c);
                    continue;
                }
                AddToken(token, prefix);
                token.Length = 0;
            }
        }

        private void AddToken(StringBuilder token, string prefix)
        {
            // Dashes and apostrophes at the ends belong to the punctuation around the word.
            string word = token.ToString().Trim('-', '\'');
            if (word.Length < MIN_TOKEN_LENGTH || word.Length > MAX_TOKEN_LENGTH)
            {
                return;
            }
            bool number = true;
            for (int i = 0; i != word.Length && number; i++)
            {
                number = char.IsDigit(word[i]);
            }
            if (!number)
            {
                _tokens.Add(prefix + word);
            }
        }

        public void Dispose()
        {
            _tokens.Clear();
        }
    }
}
