using System;
using System.Collections.Generic;
using System.IO;

namespace PellaLor.Common.Algorithms.Bayesian
{
    /// <summary>
    /// Hands out the classifiers of the Bayesian databases (e.g. "Stock.bin") that the update
    /// modules keep in the folder db\Bayesian of the installation. A classifier is read once for
    /// each database and pair of multipliers, and read again when its file changes.
    /// </summary>
    public static class BayesianClassifierManager
    {
        private static readonly object _syncObject = new object();
        private static readonly Dictionary<string, KeyValuePair<DateTime, BayesianClassifier>> _classifiers = new Dictionary<string, KeyValuePair<DateTime, BayesianClassifier>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The folder of the Bayesian databases.
        /// </summary>
        private static string DatabasePath
        {
            get { return Path.Combine(Path.Combine(Configuration.InstallationPath, "db"), "Bayesian"); }
        }

        /// <summary>
        /// The classifier of the named database, or null while the database is not there.
        /// </summary>
        public static BayesianClassifier GetClassifier(string dbName, int spamMultiplier, int hamMultiplier)
        {
            string path = Path.Combine(DatabasePath, dbName);
            if (!File.Exists(path))
            {
                return null;
            }

            DateTime written = File.GetLastWriteTimeUtc(path);
            string key = path + "|" + spamMultiplier + "|" + hamMultiplier;
            lock (_syncObject)
            {
                KeyValuePair<DateTime, BayesianClassifier> loaded;
                if (_classifiers.TryGetValue(key, out loaded) && loaded.Key == written)
                {
                    return loaded.Value;
                }
                BayesianClassifier classifier = new BayesianClassifier(path, spamMultiplier, hamMultiplier);
                _classifiers[key] = new KeyValuePair<DateTime, BayesianClassifier>(written, classifier);
                return classifier;
            }
        }
    }
}
