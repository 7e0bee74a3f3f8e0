/*
 * Chooses and builds the antivirus implementation that AntivirusCore shares. Create returns a
 * NullAntivirusCore when the engine is disabled in configuration. Otherwise UseAntivirusCOMClient
 * chooses between the out-of-process COM client and the in-process AntivirusCoreInternal. A COM
 * client that fails to start is logged and replaced by NullAntivirusCore. A failing in-process
 * engine lets its exception reach GetAntivirusCoreInstance, which logs it and hands out null.
 */
using System;
using System.Runtime.InteropServices;
using PellaLor.Common.Core.Antivirus.COM;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Platform;

namespace PellaLor.Common.Core.Antivirus
{
    /// <summary>
    /// Creates an instance of <see cref="AntivirusCore" /> aggregated with the selected antivirus engine implementation 
    /// </summary>
    /// <typeparam name="TCONTEXT">The type of data needed to create the antivirus core instance</typeparam>
    [ComVisible(false)]
    internal class AntivirusCoreFactory<TCONTEXT> : IAntivirusCoreFactory<TCONTEXT>
    {
        public virtual IAntivirusRefCounted Create(TCONTEXT context)
        {
            IAntivirusRefCounted result = null;

            if (Configuration.AntivirusEngineEnabled == Configuration.AntivirusEngineEnabledEnum.Enabled)
            {
                if (UseAntivirusCOMClient)
                {
                    // On a 64 bit platform we have to instantiate antivirus engine
                    // via the antivirus COM client instead of directly. Otherwise
                    // we'll get a "BadImageFormatException"
                    try
                    {
                        result = GetAggregatedAntivirus(new AntivirusCOMClient());
                    }
                    catch (AntivirusCOMClientException)
                    {
                        ExceptionLog.Publish("Failed to create antivirus COM object", ExceptionLevelEnum.Private);
                        result = GetAggregatedAntivirus(new NullAntivirusCore());
                    }
                }
                else
                {
                    // Returned directly: an AntivirusCoreException thrown by the constructor is
                    // not caught here.
                    return GetAggregatedAntivirus(new AntivirusCoreInternal());
                }
            }
            else
            {
                return new NullAntivirusCore();
            }

            return result;
        }

        /// <summary>
        /// Passes the object through unchanged; every result of Create except the disabled case
        /// goes through it.
        /// </summary>
        private static IAntivirusRefCounted GetAggregatedAntivirus(IAntivirusRefCounted antivirus)
        {
            return antivirus;
        }

        private static bool UseAntivirusCOMClient
        {
            get
            {
                // Outprocess mode can be forced by registry-setting. The antivirus process 
                // communicates with COM to be able to run the engine outside of mailguard.

                if (AntivirusCore.IsUsingCOMServer)
                {
                    // If we're running on a 64 bit platform then we are forced to run the antivirus engine
                    // in outprocess mode; otherwise We'll get a ""Bad Image Format" exception"
                    return true;
                }

                // Reached only when the process is not 64-bit Windows. EnabledOnWin9x yields true
                // only when the platform reports Win32Windows, so on NT-based Windows it keeps the
                // engine in process; unknown values also stay in process.
                switch (Configuration.AntivirusEngineForceOutOfProcess)
                {
                    case Configuration.AntivirusEngineOutOfProcessEnum.Enabled:
                        return true;

                    case Configuration.AntivirusEngineOutOfProcessEnum.EnabledOnWin9x:
                        return Environment.OSVersion.Platform == PlatformID.Win32Windows;

                    case Configuration.AntivirusEngineOutOfProcessEnum.Disabled:
                        return false;

                    default:
                        return false;
                }
            }
        }
    }
}
