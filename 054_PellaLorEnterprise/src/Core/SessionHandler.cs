using System;
using System.Threading;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;

namespace PellaLor.Enterprise.Core {
    /// <summary>
    /// Handles and remotes the content messages
    /// </summary>
    public class SessionHandler:IDisposable {
        /// <summary>
        /// Registry root for diagnostics settings
        /// </summary>
        const string SW_REGISTRY_ROOT = @"Software\PellaLor\Settings\CoreLog";

        /// <summary>
        /// SessionHandler instance reference
        /// </summary>
        static SessionHandler _instance = null;

        /// <summary>
        /// Sync object for MT use
        /// </summary>
        readonly object SyncObject = new object();

        /// <summary>
        /// Should we log the trace or not
        /// </summary>
        bool _doLogTrace = false;

        #region ctor for the Message Handler
        /// <summary>
        /// Private constructor in line with Singleton
        /// </summary>
        SessionHandler() {
            _engine = EngineCore.Current;

            LoadSettings();

            //catch events of update
            PellaLor.Enterprise.Diagnostics.CoreLogManager.Current.OnUpdateSettings += new PellaLor.Enterprise.Diagnostics.CoreLogManager.UpdateSettingsHandler(OnUpdateSettings);
        }//ctor of SessionHandler

        ~SessionHandler() {
            Dispose();
        }//dtor

        /// <summary>
        /// Simply loads the setting, calls the target handler function
        /// </summary>
        void LoadSettings() {
            LoadSettings(PellaLor.Enterprise.Diagnostics.CoreLogManager.Current.GetSettings());
        }//LoadSettings

        /// <summary>
        /// Reloads the settings...
        /// </summary>
        /// <param name="newSettings">New settings retrieved via remoting connection from server side</param>
        void LoadSettings(DataSet newSettings) {
            // A null or empty set keeps the current tracing flag unchanged.
            if((newSettings == null) || (newSettings.Tables.Count == 0) || (newSettings.Tables[0].Rows.Count == 0)) {
                //empty set, invalid set
                return;
            }//if no proper content arrived

            lock (SyncObject) {
                DataRow r = newSettings.Tables[0].Rows[0];
                // Only the first row of the first table is read. A value Convert.ToBoolean cannot
                // convert throws to the caller.
                _doLogTrace = Convert.ToBoolean(r["enablestatus"]);
            }
        }//LoadSettings

        /// <summary>
        /// We are going to load and re-configure the thread settings
        /// </summary>
        /// <param name="sender">Object sending the event</param>
        /// <param name="newSettings">New settings</param>
        void OnUpdateSettings(object sender, DataSet newSettings) {
            LoadSettings(newSettings);
        }//OnUpdateSettings
        #endregion

        #region High level functions
        /// <summary>
        /// Returns with an instance reference in line using Singleton pattern
        /// </summary>
        public static SessionHandler Current {
            get {
                lock (typeof(SessionHandler)) {
                //in line with Singleton
                if (_instance == null) {
                    // After the last Dispose, _instance is null, so the next read builds a new
                    // instance with a fresh engine reference and settings.
                    _instance = new SessionHandler();
                }//if uninitialized/disposed

                //add ref to track usage
                if (_instance != null) {
                    // Every read of Current counts as one reference, including the read that
                    // creates the instance.
                    Interlocked.Increment(ref _instance._referenceCounter);
                }//if check to tracking

                return _instance;
                }//locking on the type
            }//get
        }//_instance, singleton

        /// <summary>
        /// Creating an engine session from a memory blob
        /// </summary>
        /// <param name="content">One blob of message content (header body)</param>
        /// <param name="handle">Returning session handle</param>
        /// <returns>true if success, false otherwise</returns>
        public bool CreateFromMemory(byte[] content, out uint handle) {
            bool success = false;
            // The handle stays 0 on every failure path, including a null content array.
            handle = 0;

            try {
                uint contentLen = Convert.ToUInt32(content.Length);
                
                // Any nonzero engine code, or any exception such as a failed native load, yields
                // false.
                success = (CoreCreateFromMemory(content, contentLen, ref handle) == NO_ERROR);
            } catch (Exception) {
            }

            return success;
        }//CreateFromMemory
        #endregion

        #region DLL import
        /// <summary>
        /// Import to calling for opening a content from a memory region
        /// </summary>
        /// <param name="content">Content to scan</param>
        /// <param name="contentLen">Length of the scanned content</param>
        /// <param name="handle">Returning with the generated session handle</param>
        /// <returns>Zero (0) if success, non-null on failures</returns>
        [DllImport("sfsg.dll", EntryPoint = "SFSG_Session_CreateFromMemory", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern UInt32 CoreCreateFromMemory(byte[] content, UInt32 contentLen, ref UInt32 handle);

        /// <summary>
        /// Calling session destroy
        /// </summary>
        /// <param name="handle">Session handle to destroy</param>
        /// <returns>0 (zero) if success, some error codes otherwise</returns>
        [DllImport("sfsg.dll", EntryPoint = "SFSG_Session_Destroy", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern UInt32 CoreSessionDestroy(UInt32 handle);

        /// <summary>
        /// Export to calling recently added tracking info to session
        /// </summary>
        /// <param name="handle">Session handle to query</param>
        /// <param name="record">Record to query</param>
        /// <param name="indentation">Returning with indentation number</param>
        /// <param name="recordPtr">Returning with the record content</param>
        /// <param name="recordSize">Size of the record content to retrieve</param>
        /// <returns>0 (zero) if success, some error codes otherwise</returns>
        [DllImport("sfsg.dll", EntryPoint = "SFSG_Session_GetLastTrace", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 CoreSessionGetLastTrace(UInt32 handle, UInt32 record, ref UInt32 indentation, StringBuilder recordPtr, ref UInt32 recordSize);
        #endregion

        #region Session handling capabilities
        /// <summary>
        /// Memory releasing by the far end
        /// </summary>
        /// <param name="handle">Session handle allocated before</param>
        /// <returns>true if success, false otherwise</returns>
        public bool Release(UInt32 handle) {
            bool success = false;

            try {
                // Nonzero engine codes and exceptions both yield false; the handle should not be
                // treated as released then.
                success = (CoreSessionDestroy(handle) == NO_ERROR);
            } catch (Exception) { }

            return success;
        }//Release

        /// <summary>
        /// Logging out the very last trace info of engine at far end
        /// </summary>
        /// <param name="handle">Handle to query</param>
        /// <param name="messageID">Relevant handle of the message</param>
        /// <param name="header">Relevant process ID and process name</param>
        internal void LogLastTrace(UInt32 handle, string messageID, string header) {
            //no need to query the engine console, if no one is listening
            if (!_doLogTrace) {
                return;
            }//if no need for information
            
            try {
                UInt32 record = 0;
                UInt32 indentation = 0;
                UInt32 recordSize = 0;
                StringBuilder recordData = new StringBuilder(512);
                StringBuilder content = new StringBuilder(8192);
                // Built once, so every record of this call shares one timestamp and the same
                // tab-separated header, handle and message ID.
                string prefix = DateTime.Now.ToString("yyyyMMdd HH:mm:ss") + "\t" + header + "\t" + Convert.ToString(handle) + "\t" + messageID;
                for (;;) {
                    recordData.Length = 0;
                    recordSize = Convert.ToUInt32(recordData.Capacity);

                    // On entry recordSize holds the buffer capacity. The engine writes back either
                    // the record's size or, with ERROR_MORE_DATA, the size it needs.
                    UInt32 result = CoreSessionGetLastTrace(handle, record, ref indentation, recordData, ref recordSize);
                    // The buffer is grown and the same record index is asked again, since record
                    // is not advanced on this path.
                    if (result == ERROR_MORE_DATA) {
                        // A size above int.MaxValue makes Convert.ToInt32 throw; the outer catch
                        // then drops the whole trace and nothing is logged.
                        recordData.EnsureCapacity(Convert.ToInt32(recordSize));
                    } else if (result == NO_ERROR) {
                        // An empty record writes no line but still advances the index.
                        if (recordSize != 0) {
                            recordData.Length = Convert.ToInt32(recordSize);
                            content.Append(prefix);
                            // One tab separates the prefix from the text, and each indentation
                            // level adds one more. For example, indentation 2 gives 3 tabs.
                            content.Append('\t', Convert.ToInt32(indentation) + 1);
                            content.Append(recordData.ToString());
                            content.Append(Environment.NewLine);
                        }

                        ++record;
                        continue;
                    } else {
                        // Any other return code ends the loop. This is how the walk stops once the
                        // engine has no record at the current index.
                        break;
                    }
                }//for all records

                // Everything collected is written as one block. This call is still made when no
                // record produced text.
                PellaLor.Enterprise.Diagnostics.CoreLogManager.LogMessage(ref content);
            } catch (Exception) { }
        }//LogLastTrace
        #endregion

        #region IDisposable Members
        /// <summary>
        /// in line with Dispose pattern for unmanaged resource control
        /// </summary>
        public void Dispose() {
            Dispose(true);
        }//Dispose

        /// <summary>
        /// Clean-up function for the unmanaged resources
        /// </summary>
        /// <param name="disposing">managed/unmanaged transverse call</param>
        private void Dispose(bool disposing) {
            // Locks on the type rather than SyncObject because this clears the static _instance
            // shared by all callers.
            lock (typeof(SessionHandler)) {
                if (!_disposed) {
                    // The counter is lowered only while it is above zero, and teardown happens
                    // only when it reaches zero. Each read of Current must be matched by exactly
                    // one Dispose, or the engine is never released.
                    if (disposing && (_referenceCounter != 0)) {
                        if (Interlocked.Decrement(ref _referenceCounter) == 0) {
                            if (_engine != null) {
                                _engine.Dispose();
                            }

                            _instance = null;

                            // Finalization is suppressed only after teardown, so an instance still
                            // holding references keeps its finalizer.
                            GC.SuppressFinalize(this);

                            _disposed = true;
                        }
                    }
                }//if not disposed already
            }//locking on the type
        }//Dispose
        #endregion

        /// <summary>
        /// true if already destroyed
        /// </summary>
        private bool _disposed = false;
        /// <summary>
        /// External reference counter
        /// </summary>
        private long _referenceCounter = 0;

        /// <summary>
        /// Save the engine reference
        /// </summary>
        private EngineCore _engine;

        #region return codes
        private const uint NO_ERROR = 0;
        /// <summary>
        /// Engine code meaning the buffer was too small and recordSize now holds the size required.
        /// </summary>
        private const uint ERROR_MORE_DATA = 3;
        #endregion
    }
}
