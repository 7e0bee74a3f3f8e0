using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PellaLor.Common.Algorithms.Bayesian
{
    /// <summary>
    /// A naive Bayesian classifier over a database of token counts learned from spam and ham
    /// (legitimate) mail. Each known token gets the probability that mail holding it is spam,
    /// with the ham counts weighed by the ham multiplier against the spam counts by the spam
    /// multiplier; the most telling tokens are combined into the probability of the whole
    /// content.
    /// The database file, as the update module delivers it (little-endian, strings as .NET's
    /// BinaryWriter writes them):
    ///   int32 format version (1), int32 number of spam mails learned, int32 number of ham mails
    ///   learned, int32 number of tokens, then for each token: string token, int32 times seen
    ///   in spam, int32 times seen in ham.
    /// </summary>
    public sealed class BayesianClassifier
    {
        private const int FORMAT_VERSION = 1;

        /// <summary>
        /// Larger mails are not classified.
        /// </summary>
        private const long MAX_MESSAGE_BYTE_SIZE = 512 * 1024;

        /// <summary>
        /// The probability of a token seen too seldom to tell, a little on the side of ham.
        /// </summary>
        private const double UNKNOWN_TOKEN_PROBABILITY = 0.4;

        /// <summary>
        /// Tokens seen fewer (weighed) times than this are taken as unknown.
        /// </summary>
        private const int MIN_TOKEN_OCCURRENCES = 5;

        private const double MIN_TOKEN_PROBABILITY = 0.01;
        private const double MAX_TOKEN_PROBABILITY = 0.99;

        /// <summary>
        /// The number of tokens, the furthest from neutral, that decide.
        /// </summary>
        private const int INTERESTING_TOKEN_COUNT = 15;

        private readonly Dictionary<string, double> _tokenProbabilities;

        /// <summary>
        /// Reads the database file and works out the probability of each token.
        /// </summary>
        internal BayesianClassifier(string path, int spamMultiplier, int hamMultiplier)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path), Encoding.UTF8))
            {
                int version = reader.ReadInt32();
                if (version != FORMAT_VERSION)
                {
                    throw new InvalidDataException("Unknown Bayesian database format " + version + ": " + path);
                }
                int spamMessages = reader.ReadInt32();
                int hamMessages = reader.ReadInt32();
                int tokenCount = reader.ReadInt32();
                _tokenProbabilities = new Dictionary<string, double>(tokenCount, StringComparer.Ordinal);

                for (int i = 0; i != tokenCount; i++)
                {
                    string token = reader.ReadString();
                    double spam = (double)reader.ReadInt32() * spamMultiplier;
                    double ham = (double)reader.ReadInt32() * hamMultiplier;
                    if (spam + ham < MIN_TOKEN_OCCURRENCES)
                    {
                        continue;
                    }
                    double spamFrequency = Math.Min(1.0, spamMessages == 0 ? 0.0 : spam / spamMessages);
                    double hamFrequency = Math.Min(1.0, hamMessages == 0 ? 0.0 : ham / hamMessages);
                    if (spamFrequency + hamFrequency == 0.0)
                    {
                        continue;
                    }
                    double probability = spamFrequency / (spamFrequency + hamFrequency);
                    _tokenProbabilities[token] = Math.Max(MIN_TOKEN_PROBABILITY, Math.Min(MAX_TOKEN_PROBABILITY, probability));
                }
            }
        }

        public long MaxMessageByteSize
        {
            get { return MAX_MESSAGE_BYTE_SIZE; }
        }

        /// <summary>
        /// The probability that the content the parser read is spam, from 0 to 1.
        /// </summary>
        public void Classify(BayesianContentParser parser, out double probability)
        {
            List<double> probabilities = new List<double>(parser.Tokens.Count);
            foreach (string token in parser.Tokens)
            {
                double tokenProbability;
                probabilities.Add(_tokenProbabilities.TryGetValue(token, out tokenProbability) ? tokenProbability : UNKNOWN_TOKEN_PROBABILITY);
            }
            probabilities.Sort(delegate(double first, double second)
            {
                return Math.Abs(second - 0.5).CompareTo(Math.Abs(first - 0.5));
            });

            double spam = 1.0;
            double ham = 1.0;
            for (int i = 0; i < probabilities.Count && i < INTERESTING_TOKEN_COUNT; i++)
            {
                spam *= probabilities[i];
                ham *= 1.0 - probabilities[i];
            }
            // No token at all leaves both at 1: an even chance.
            probability = spam / (spam + ham);
        }
    }
}
