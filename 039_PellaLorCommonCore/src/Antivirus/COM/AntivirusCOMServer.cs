/*
 * Out-of-process COM server that hosts the antivirus class, built on ExeCOMServer with a fresh
 * class factory and a shutdown-check interval. Every constructor chains down to the
 * Guid-and-interval one. The parameterless one uses the fixed class ID shared with the class
 * factory and server object, and an interval left out defaults to 10000 ms. The server can also
 * tie its lifetime to a parent process: once a parent ID is set, that process exiting forces the
 * server to shut down.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using PellaLor.Common.Interop.Win32.COMServer;

namespace PellaLor.Common.Core.Antivirus.COM
{
    [ComVisible(false)]
    public sealed class AntivirusCOMServer : ExeCOMServer<AntivirusCOMServerClassFactory>
    {
        #region Constructors

        #region String constructors

        public AntivirusCOMServer() : this(new Guid("{12E27B42-17C9-43B9-B143-1AD721DE8CC7}"))
        {
        }

        /// <summary>
        /// new Guid(string) throws FormatException when classID is not a valid GUID string, and
        /// ArgumentNullException when it is null.
        /// </summary>
        public AntivirusCOMServer(string classID) : this(new Guid(classID))
        {
        }

        public AntivirusCOMServer(string classID, int shutdownCheckMillisecondsInterval) : this(new Guid(classID)
            , shutdownCheckMillisecondsInterval)
        {
        }

        #endregion
        
        #region Guid constructors
        
        public AntivirusCOMServer(Guid classID) : this(classID, 10000)
        {
        }
        
        public AntivirusCOMServer(Guid classID, int shutdownCheckMillisecondsInterval) 
            : base(classID, CreateClassFactory(), shutdownCheckMillisecondsInterval)
        {
        }

        #endregion
        
        #endregion
        
        #region Methods

        private static AntivirusCOMServerClassFactory CreateClassFactory()
        {
            return new AntivirusCOMServerClassFactory();
        }

        #region ParentProcess

        private Process _parentProcess;

        public void SetParentProcessID(int processID)
        {
            // Only the first call takes effect, so at most one parent is watched; later IDs are
            // ignored.
            if(_parentProcess == null)
            {
                // Process.GetProcessById throws ArgumentException when no running process has that
                // ID.
                _parentProcess = Process.GetProcessById(processID);
                if(_parentProcess != null)
                {
                    // Exited is raised only when EnableRaisingEvents is true, so without this line
                    // the handler below would never run.
                    _parentProcess.EnableRaisingEvents = true;
                    _parentProcess.Exited += _parentProcess_Exited;
                }
            }
        }

        private void _parentProcess_Exited(object sender, EventArgs e)
        {
            ForceShutdown();
        }
        #endregion
        #endregion
    }
}
