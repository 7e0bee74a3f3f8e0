/*
 * Owns the single FileLogger shared by the solution configuration activity and exception logs. It
 * writes files prefixed "ExchangeIntegrator_" in an "ExchangeIntegrator" folder under
 * Configuration.LogPath. Its dispose strategy is Manual, and Dispose does nothing.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;

namespace PellaLor.Exchange.Windows.Applications.SolutionConfiguration.Diagnostics
{
    public sealed class SolutionConfigurationFullLog : ISingleton, IDisposable
    {
        private readonly FileLogger _dataLogger;

        public SolutionConfigurationFullLog()
        {
            // The folder is fixed from Configuration.LogPath at construction time, so LogPath must
            // already be set before the first resolve.
            _dataLogger = new FileLogger(System.IO.Path.Combine(Configuration.LogPath, "ExchangeIntegrator"));
            _dataLogger.FilePrefix = "ExchangeIntegrator_";
        }

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.Manual; }
        }

        public FileLogger DataLogger
        {
            get { return _dataLogger; }
        }

        public void Dispose()
        {
        }
    }
}
