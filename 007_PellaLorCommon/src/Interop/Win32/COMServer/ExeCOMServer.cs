using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Interop.Win32.COMServer
{
    /// <summary>
    /// An out-of-process COM server (a program that COM starts for its clients): the one server of the program, the
    /// class it serves with its class factory, how often it checks whether its clients are gone, and whether it was
    /// forced to shut down.
    /// </summary>
    [ComVisible(false)]
    public abstract class ExeCOMServer<TClassFactory>
        where TClassFactory : class
    {
        private static ExeCOMServer<TClassFactory> _instance;

        private readonly Guid _classID;
        private readonly TClassFactory _classFactory;
        private readonly int _shutdownCheckMillisecondsInterval;
        private volatile bool _isShutdown;

        protected ExeCOMServer(Guid classID, TClassFactory classFactory, int shutdownCheckMillisecondsInterval)
        {
            _classID = classID;
            _classFactory = classFactory;
            _shutdownCheckMillisecondsInterval = shutdownCheckMillisecondsInterval;
            _instance = this;
        }

        /// <summary>
        /// The server of this program; null before it is created.
        /// </summary>
        public static ExeCOMServer<TClassFactory> Instance
        {
            get { return _instance; }
        }

        public Guid ClassID
        {
            get { return _classID; }
        }

        public TClassFactory ClassFactory
        {
            get { return _classFactory; }
        }

        public int ShutdownCheckMillisecondsInterval
        {
            get { return _shutdownCheckMillisecondsInterval; }
        }

        public bool IsShutdown
        {
            get { return _isShutdown; }
        }

        /// <summary>
        /// Shuts the server down at once (its client process ended).
        /// </summary>
        public void ForceShutdown()
        {
            _isShutdown = true;
        }
    }
}
