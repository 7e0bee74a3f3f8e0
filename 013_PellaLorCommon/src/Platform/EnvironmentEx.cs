/*
 * Exposes processor facts read once at type initialization. Also decides whether the loopback fast
 * path socket option may be used.
 */
using System;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Platform
{
    public static class EnvironmentEx
    {
        #region Public Properties

        #region IsMultiProcessor
        public static bool IsMultiProcessor
        {
            get
            {
                return _isMultiprocessor;
            }
        }
        #endregion

        #endregion

        #region Private Methods

        #region InitializeSupports_SIO_LOOPBACK_FAST_PATH
        private static bool InitializeSupports_SIO_LOOPBACK_FAST_PATH()
        {
            // True only when the configuration switch is on and the detected system is one of
            // those listed. Windows 7, older systems and Unknown all give false.
            if (Configuration.Supports_SIO_LOOPBACK_FAST_PATH)
            {
                switch (OSInfoEx.GetOperatingSystemType())
                {
                    case OperatingSystemVersionEnum.Windows8:
                    case OperatingSystemVersionEnum.Windows8_1:
                    case OperatingSystemVersionEnum.Windows2012:
                    case OperatingSystemVersionEnum.Windows2012R2:
                    case OperatingSystemVersionEnum.Windows10:
                    case OperatingSystemVersionEnum.Windows2016:
                    case OperatingSystemVersionEnum.Windows2019:
                        return true;
                }
            }
            return false;
        }
        #endregion

        #endregion

        #region - Static Fields

        private static TriState _is64BitMachine = TriState.Unknown;

		private static readonly int _processorCount = Environment.ProcessorCount;

        /// <summary>
        /// ProcessorCount counts logical processors, so one core with two hardware threads already
        /// counts as multiprocessor.
        /// </summary>
        private static readonly bool _isMultiprocessor = Environment.ProcessorCount != 1;

        /// <summary>
        /// Evaluated at type initialization, so the first access to EnvironmentEx reads the
        /// configuration and queries the OS version through OSInfoEx.
        /// </summary>
        private static readonly bool _supports_SIO_LOOPBACK_FAST_PATH = InitializeSupports_SIO_LOOPBACK_FAST_PATH();
        
        #endregion
    }
}
