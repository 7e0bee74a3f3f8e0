using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace PellaLor.Common.Algorithms.Bayesian
{
    /// <summary>
    /// Hands out the classifiers of the Bayesian databases (e.g. "Stock.bin") that the update
    /// modules keep in the folder db\Bayesian of the installation. A classifier is read once for
    /// each database and pair of multipliers, and read again when its file changes. Beside each
    /// database a file of the same name with ".lsn" appended holds the last-seen number of the
    /// update it came from.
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

        private const string LAST_SEEN_NUMBER_EXTENSION = ".lsn";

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

        /// <summary>
        /// The last-seen number of the update that the named database came from; 0 while none was
        /// installed.
        /// </summary>
        internal static long GetDatabaseLastSeenNumber(string dbName)
        {
            string path = Path.Combine(DatabasePath, dbName) + LAST_SEEN_NUMBER_EXTENSION;
            long lastSeenNumber;
            if (File.Exists(path) && long.TryParse(File.ReadAllText(path).Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out lastSeenNumber))
            {
                return lastSeenNumber;
            }
            return 0;
        }

        /// <summary>
        /// Puts a downloaded database in place of the named one (the classifiers read it anew on
        /// their next use) and notes the last-seen number of its update.
        /// </summary>
        internal static void InstallDatabase(string dbName, string downloadedPath, long lastSeenNumber)
        {
            string path = Path.Combine(DatabasePath, dbName);
            Directory.CreateDirectory(DatabasePath);
            lock (_syncObject)
            {
                // Copied beside the database first, so a classifier never reads a half-written file.
                string temporaryPath = path + ".new";
                File.Copy(downloadedPath, temporaryPath, true);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                File.Move(temporaryPath, path);
                File.WriteAllText(path + LAST_SEEN_NUMBER_EXTENSION, lastSeenNumber.ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}
