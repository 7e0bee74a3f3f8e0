/*
 * Update engine for the antivirus engine that is set to download the LZMA mirror. Its callbacks
 * report no update available and fail preparation, whatever file list they receive. It keeps the
 * number given to its internal constructor in a read-only field.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace PellaLor.Common.Core.Update
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using Common.Update;

    [ComVisible(false)]
    internal sealed class AntivirusEngineProductUpdateEngine : ProductUpdateEngine
    {
        #region constructor

        AntivirusEngineProductUpdateEngine()
        {
        }

        /// <summary>
        /// Stays long.MinValue when an instance is built with the private parameterless
        /// constructor.
        /// </summary>
        readonly long _lsn = long.MinValue;
        internal AntivirusEngineProductUpdateEngine(long lsn)
        {
            _lsn = lsn;
        }
        #endregion

        #region property DownloadLZMAMirror
        /// <summary>
        /// Always true for this engine.
        /// </summary>
        protected override bool DownloadLZMAMirror
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region method GetUpdateInformationCallback
        public override void GetUpdateInformationCallback(List<ProductUpdateFileInfo> fileList, ref bool updateAvailable, ref string updateDescription)
        {
            // Always reports no update with an empty description, whatever fileList holds.
            updateAvailable = false;
            updateDescription = string.Empty;
        }
        #endregion

        #region method prepareCallback
        public override void PrepareCallback(List<ProductUpdateFileInfo> fileList, out bool success)
        {
            // Preparation always reports failure.
            success = false;
        }
        #endregion
    }

}
