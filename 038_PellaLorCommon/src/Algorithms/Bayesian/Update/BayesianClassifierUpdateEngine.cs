using System;
using System.Collections.Generic;
using PellaLor.Common.Update;

namespace PellaLor.Common.Algorithms.Bayesian.Update
{
    /// <summary>
    /// The update engine of a Bayesian classifier database: it downloads the files as every
    /// engine does, and installs the database file itself in place of the old one, so the update
    /// script gets no command to run.
    /// </summary>
    internal sealed class BayesianClassifierUpdateEngine : ProductUpdateEngine
    {
        private readonly string _bayesianClassifierIdentifier;

        internal BayesianClassifierUpdateEngine(string bayesianClassifierIdentifier)
        {
            _bayesianClassifierIdentifier = bayesianClassifierIdentifier;
        }

        /// <summary>
        /// Installs the newest prepared file of the database's name; success is false when no
        /// such file was prepared or it cannot be put in place.
        /// </summary>
        public override void CreateUpdateScriptCallback(UpdateScriptBuilder updateScript
            , List<ProductUpdateFileInfo> fileList, out bool success)
        {
            success = false;
            ProductUpdateFileInfo database = null;
            foreach (ProductUpdateFileInfo fileInfo in fileList)
            {
                if (!fileInfo.IsDeleted && fileInfo.FullPath != null
                    && string.Equals(fileInfo.Filename, _bayesianClassifierIdentifier, StringComparison.OrdinalIgnoreCase)
                    && (database == null || fileInfo.LastSeenNumber > database.LastSeenNumber))
                {
                    database = fileInfo;
                }
            }
            if (database == null)
            {
                return;
            }

            try
            {
                BayesianClassifierManager.InstallDatabase(_bayesianClassifierIdentifier, database.FullPath, database.LastSeenNumber);
                success = true;
            }
            catch (Exception ex)
            {
                PublishToErrorLog(ex);
            }
        }
    }
}
