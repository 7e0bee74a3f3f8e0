namespace PellaLor.Common.Core.CoreTest.TestCases {
    using System.Runtime.InteropServices;
    using PellaLor.Common.Core.Antivirus;
    using PellaLor.Common.Diagnostics;

    /// <summary>
    /// Antivirus engine core test class.
    /// </summary>
    [ComVisible(false)]
    internal sealed class AntivirusTestCore : AntivirusCoreInternal {
        /// <summary>
        /// Creates a new AntivirusTestCore instance.
        /// </summary>
        public AntivirusTestCore()
            : base(new AntivirusCoreNoLogger()) {
        }

        #region Overridden Method

        /// <summary>
        /// Overridden to perform no update.
        /// </summary>
        protected override void CreateUpdateSettingsAndRunUpdate() {
        }

        #endregion

        /// <summary>
        /// Updates the definiton files. Performs no update in the test core.
        /// </summary>
        /// <param name="silent">Indicates whether that is silent when updating
        /// the definitions.</param>
        public void UpdateDefinitonFiles(bool silent) {
        }
    }
}
