namespace PellaLor.Common.Core.CoreTest.TestCases {
    using System;
    using System.Runtime.InteropServices;
    using PellaLor.Common.Core.Antivirus;
    using PellaLor.Common.Diagnostics;

    /// <summary>
    /// AntivirusTestCoreManager.
    /// </summary>
    [ComVisible(false)]
    public sealed class AntivirusTestCoreManager : IDisposable {
        /// <summary>
        /// This stays null if getting the core failed. Dispose allows for that case.
        /// </summary>
        private IAntivirus _antivirusCore;

        /// <summary>
        /// Initializes a new instance of the <see cref="AntivirusTestCoreManager"/> class.
        /// </summary>
        public AntivirusTestCoreManager() {
            try {
                // Failure is logged and swallowed, so the manager can always be constructed even
                // without a working antivirus core.
                _antivirusCore = AntivirusCore.Current;
            } catch (Exception ex) {
                if (ExceptionLog.Enabled) {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Critical, false);
                }
            }
        }

        #region IDisposable Members
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c>.</param>
        private void Dispose(bool disposing) {
            if (disposing && _antivirusCore != null) {
                // The shared core instance is disposed, so other users of AntivirusCore.Current
                // are affected by disposing this manager.
                _antivirusCore.Dispose();
                _antivirusCore = null;
            }
        }
        #endregion
    }
}
