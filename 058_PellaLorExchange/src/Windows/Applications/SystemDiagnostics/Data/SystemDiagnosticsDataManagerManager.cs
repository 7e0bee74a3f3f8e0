#region Using

using System;
using System.IO;

using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Exchange.Data;

#endregion

namespace PellaLor.Exchange.Windows.Applications.SystemDiagnostics.Data
{
    /// <summary>
    /// Class <c>SystemDiagnosticsDataManagerManager</c>. Works on a temporary copy of the data context file.
    /// </summary>
    internal sealed class SystemDiagnosticsDataManagerManager : IDisposable
    {
        /// <summary>
        /// The Data Manager.
        /// </summary>
        private ExchangeDataManager _dataManager;

        /// <summary>
        /// The default database path.
        /// </summary>
        private readonly string _defaultDatabasePath;

        /// <summary>
        /// The path of the temporary database copy.
        /// </summary>
        private readonly string _newDatabasePath;

        
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemDiagnosticsDataManagerManager"/> class.
        /// </summary>
        internal SystemDiagnosticsDataManagerManager()
        {
            _defaultDatabasePath = PellaLor.Common.Configuration.DefaultDatabasePath;
            _newDatabasePath = string.Empty;

            // The source file is taken from the configured path before that setting is redirected.
            string defaultDatabaseFile = Path.Combine(PellaLor.Common.Configuration.DefaultDatabasePath, "sem.dat");
            _newDatabasePath = Path.Combine(_defaultDatabasePath, "SystemDiagnostics");

            // Up to ten attempts. If every one fails, the constructor still returns normally, with
            // _dataManager null and the shared database path unchanged.
            for (int tryCounter = 10; tryCounter != 0; tryCounter--)
            {
                bool isDirectoryExists = DirectoryHelper.DirectoryEnsureExists(_newDatabasePath);

                if (isDirectoryExists)
                {
                    var newFilePath = Path.Combine(_newDatabasePath, "sem.dat");

                    bool isFileCopied = FileHelper.FileCopy(defaultDatabaseFile, newFilePath);

                    if (isFileCopied)
                    {
                        // The shared path is redirected only after a successful copy, and
                        // ExchangeDataManager.Current is read after that.
                        PellaLor.Common.Configuration.DefaultDatabasePath = _newDatabasePath;
                        _dataManager = ExchangeDataManager.Current;

                        return;
                    }
                }
            }
        }
        
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources and optionally releases the managed resources
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The constructor always sets _newDatabasePath, so this block runs even when no
                // copy was made, and then the original path is written back.
                if (!string.IsNullOrEmpty(_newDatabasePath))
                {
                    DirectoryHelper.DirectoryDelete(_newDatabasePath);
                    PellaLor.Common.Configuration.DefaultDatabasePath = _defaultDatabasePath;
                }

                if (_dataManager != null)
                {
                    // This runs after the shared path has been restored.
                    _dataManager.Dispose();
                    _dataManager = null;
                }
            }
        }
    }
}
