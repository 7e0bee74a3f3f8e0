/*
 * Wraps a file logger that writes files prefixed "InstallAware_" into the "OOP" subfolder of the
 * configured log path. It exposes that logger as a container singleton that asks never to be
 * disposed, and its own Dispose does nothing.
 */
#region Using Directives

using PellaLor.Common;

using System;
using System.IO;

using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;

#endregion

namespace PellaLor.Common.Windows.Applications.InstallAware.Diagnostics
{
    public sealed class InstallAwareFullLog : ISingleton, IDisposable
    {
        private readonly FileLogger _dataLogger;

        public InstallAwareFullLog()
        {
            this._dataLogger = new FileLogger(Path.Combine(Configuration.LogPath, "OOP"));
            this._dataLogger.FilePrefix = "InstallAware_";
        }

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get
            {
                return SingletonDisposeStrategyEnum.NeverDispose;
            }
        }

        public FileLogger DataLogger
        {
            get
            {
                return _dataLogger;
            }
        }

        public void Dispose()
        {
        }
    }
}
