/*
 * Product update engine that narrows the offered files to one platform-specific engine DLL and
 * decides from its last-seen number whether an update exists. GetUpdateInformationCallback filters
 * the caller's list in place and sets updateAvailable. PrepareCallback filters the same way and
 * runs the base preparation. Only when that succeeds does it hand the downloaded DLL to
 * EngineCore.Update, disposing the engine reference afterwards.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Platform;
using PellaLor.Common.Update;

namespace PellaLor.Common.Core.Update
{
    /// <summary>
    /// Publicly not in use.<BR/>
    /// Product update engine for the core engine library.
    /// </summary>
    [ComVisible(false)]
    internal sealed class CoreEngineProductUpdateEngine : ProductUpdateEngine
    {
        private readonly string _expectedFileName;
        /// <summary>
        /// An update counts only when a file's LastSeenNumber is strictly greater: with _lsn 5, a
        /// file at 7 qualifies and one at 5 does not.
        /// </summary>
        private readonly long _lsn = long.MinValue;


        private CoreEngineProductUpdateEngine()
        {
            // Bitness picks the name: in 64-bit mode this gives "trunk_x64_release_srtl.dll".
            _expectedFileName = "trunk_" + (EnvironmentEx.Is64BitMode ? "x64" : "x86") + "_release_srtl.dll";
        }

        internal CoreEngineProductUpdateEngine(long lsn) : this()
        {
            _lsn = lsn;
        }

        public override void GetUpdateInformationCallback(List<ProductUpdateFileInfo> fileList, ref bool updateAvailable, ref string updateDescription)
        {
            // Removals act on fileList while the loop walks the IterationIsolate wrapper, so the
            // caller sees only files matching the expected name, compared ignoring case.
            foreach (ProductUpdateFileInfo fileInfo in new IterationIsolate<ProductUpdateFileInfo>(fileList))
            {
                if (!Functions.StringCompareIgnoreCase(fileInfo.Filename, _expectedFileName))
                {
                    fileList.Remove(fileInfo);
                }
            }
            // Reset first, so an empty filtered list or one with no newer number reports no
            // update.
            updateAvailable = false;
            foreach (ProductUpdateFileInfo fileInfo in fileList)
            {
                if (fileInfo.LastSeenNumber > _lsn)
                {
                    updateAvailable = true;
                    break;
                }
            }
        }

        public override void PrepareCallback(List<ProductUpdateFileInfo> fileList, out bool success)
        {
            foreach (ProductUpdateFileInfo fileInfo in new IterationIsolate<ProductUpdateFileInfo>(fileList))
            {
                if (!Functions.StringCompareIgnoreCase(fileInfo.Filename, _expectedFileName))
                {
                    fileList.Remove(fileInfo);
                }
            }
            // With no matching file left, preparation fails without calling the base.
            if (fileList.Count <= 0)
            {
                success = false;
                return;
            }
            // The engine update runs only after base preparation succeeds, using the DLL found
            // under DownloadPath.
            base.PrepareCallback(fileList, out success);
            if (success)
            {
                EngineCore eng = null;
                try
                {
                    eng = EngineCore.Current;
                    success = eng.Update(Path.Combine(DownloadPath, _expectedFileName));
                }
                catch (Exception ex)
                {
                    // Any exception from getting or updating the engine is logged and turned into
                    // a failed preparation.
                    PublishToErrorLog(ex);
                    success = false;
                }
                finally
                {
                    // The engine reference is disposed whether the update succeeded, failed or
                    // threw.
                    if (eng != null)
                    {
                        eng.Dispose();
                        eng = null;
                    }
                }
            }
        }
    }
}
