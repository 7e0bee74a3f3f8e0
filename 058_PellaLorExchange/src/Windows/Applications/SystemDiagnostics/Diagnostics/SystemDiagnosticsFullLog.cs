/*
 * Owns one StringLogger for its lifetime and exposes it as DataLogger. The activity and exception
 * logs resolve this class as a singleton and write through that logger.
 */
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;

namespace PellaLor.Exchange.Windows.Applications.SystemDiagnostics.Diagnostics
{
    public sealed class SystemDiagnosticsFullLog : ISingleton
    {
        readonly StringLogger _dataLogger = new StringLogger();

        #region Interface

        public StringLogger DataLogger
        {
            get { return _dataLogger; }
        }

        #endregion

        #region ISingleton Members

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.Synchronous | SingletonDisposeStrategyEnum.UserSpecified; }
        }

        /// <summary>
        /// This does nothing, so the StringLogger is not released here.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
