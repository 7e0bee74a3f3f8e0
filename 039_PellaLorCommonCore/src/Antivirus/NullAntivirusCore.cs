/*
 * Stands in for an antivirus engine that does no work. Every IAntivirusRefCounted method returns
 * true at once and fills its out values with fixed empty results. Callers can therefore run the
 * full prepare, handle, scan, release and update sequence without anything being scanned.
 */
using System;

using PellaLor.Common.Datatypes;


namespace PellaLor.Common.Core.Antivirus
{
    [System.Runtime.InteropServices.ComVisible(false)]
    sealed class NullAntivirusCore: ReferenceCounter, IAntivirusRefCounted
    {

        #region IAntivirusRefCounted Members

        public void PrepareScan()
        {
        }

        public void FinishScan()
        {
        }

        public bool GetScanHandle(
            bool detectSpyware,
            bool detectViruses,
            AntivirusCore.AVE_Scan_type_t scanType,
            AntivirusCore.AVE_Heu_level_t heuristicLevel,
            out nint scannerHandle)
        {
            // The result is true but the handle is zero. A caller that tests the handle against
            // IntPtr.Zero, as CoreTest.RunTest does with its own engine, treats this as no handle.
            scannerHandle = IntPtr.Zero;
            return true;
        }
        
        public bool ReleaseHandle(nint scannerHandle)
        {
            return true;
        }
        
        public bool Scan(
            byte[] buffer,
            uint length,
            nint scannerHandle,
            out String infectionInfo)
        {
            // RunTest reads a true result with a null infectionInfo as a scan that found nothing.
            infectionInfo = null;
            return true;
        }
        
        public bool GetEngineInformation(
            out String engineVersion,
            out String definitionVersion,
            out DateTime definitionDate)
        {
            engineVersion = "0.0.0.0";
            definitionVersion = "0.0.0.0";
            definitionDate = DateTime.MinValue;
            return true;
        }
        
        public bool UpdateDefinitions(
            bool automaticUpdate)
        {
            return true;
        }
        
        public bool UpdateDefinitionsGetEngineInformation(
            bool automaticUpdate,
            out String engineVersion,
            out String definitionVersion,
            out DateTime definitionDate)
        {
            // The bool from GetEngineInformation is ignored, so only UpdateDefinitions decides the
            // result, which is always true here.
            GetEngineInformation(
                out engineVersion,
                out definitionVersion,
                out definitionDate);

            return UpdateDefinitions(automaticUpdate);
        }

        #endregion IAntivirusRefCounted Members

        #region Disposal methods

        /// <summary>
        /// There is nothing to free, because this type holds no handles or buffers.
        /// </summary>
        protected override void DisposeReference(bool disposing)
        {
        }

        #endregion Disposal methods
    }
}
