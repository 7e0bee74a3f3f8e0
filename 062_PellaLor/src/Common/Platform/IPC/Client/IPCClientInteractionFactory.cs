using System;
using System.Runtime.Remoting;
using System.Threading;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Platform.IPC.Client
{
    /// <summary>
    /// IPC Client implementation based on IPCClientInteraction
    /// </summary>
    [ComVisible(false)]
    public sealed class IPCClientInteractionFactory<T, C, W>
        where T : IIPCClientInteractionObject
        where C : IIPCClientInteractionConfiguration
        where W : IPCClientInteractionObjectWrapper<T>
    {
        /// <summary>
        /// Reference to the IPC client implementation instance
        /// </summary>
        private static IPCClientInteraction<T, C, W> _refObject = null;
        /// <summary>
        /// A protection to ensure only one thread is accessing 'refObject' at any given time.
        /// </summary>
        private static readonly object SyncObject = new object();

        /// <summary>
        /// Static Constructor
        /// </summary>
        static IPCClientInteractionFactory()
        {
            // Releases the shared channel when the process exits, even if ReleaseObject was never
            // called.
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);
        }

        /// <summary>
        /// Hook to <see cref="AppDomain.ProcessExit"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            if (IPCClientInteractionFactory<T, C, W>._refObject != null)
            {
                IPCClientInteractionFactory<T, C, W>._refObject.Dispose();
                IPCClientInteractionFactory<T, C, W>._refObject = null;
            }
        }

        /// <summary>
        /// Thread safe - get interaction object
        /// </summary>
        private static W GetCurrent(GetIpcTcpCompressionTypeDelegate getServerCompressionType, GetIpcTcpServerAddressDelegate getServerAddress, GetIpcTcpPortNumberDelegate getServerPort, bool addressAndPortDefined)
        {
            // Up to 10 tries, 500 ms apart. Each try can take up to 20 connection attempts.
            int attempts = 10;
            do
            {
                try
                {
                    lock (SyncObject)
                    {
                        // Reading InteractionObject opens a remote connection, so a healthy path
                        // connects twice per call.
                        if (IPCClientInteractionFactory<T, C, W>._refObject == null || IPCClientInteractionFactory<T, C, W>._refObject.InteractionObject == null)
                        {
                            if (IPCClientInteractionFactory<T, C, W>._refObject != null)
                            {
                                IPCClientInteractionFactory<T, C, W>._refObject.Dispose();
                                IPCClientInteractionFactory<T, C, W>._refObject = null;
                            }

                            // Any earlier instance is released first, so only one shared client
                            // exists per T, C, W.
                            IPCClientInteractionFactory<T, C, W>._refObject = addressAndPortDefined ? new IPCClientInteraction<T, C, W>(getServerAddress, getServerPort, getServerCompressionType) : new IPCClientInteraction<T, C, W>();
                            IPCClientInteractionFactory<T, C, W>._refObject.HookObject();
                        }
                        return IPCClientInteractionFactory<T, C, W>._refObject.InteractionObject;
                    }
                }
                catch (Exception)
                {
                    // On the last try the shared client is fully disposed and the original
                    // exception is rethrown.
                    if (attempts == 1)
                    {
                        lock (SyncObject)
                        {
                            if (IPCClientInteractionFactory<T, C, W>._refObject != null)
                            {
                                IPCClientInteractionFactory<T, C, W>._refObject.ReleaseObject();
                                IPCClientInteractionFactory<T, C, W>._refObject.Dispose();
                                IPCClientInteractionFactory<T, C, W>._refObject = null;
                            }
                        }
                        throw;
                    }
                    else
                    {
                        Thread.Sleep(500);
                    }
                }
            } while (--attempts != 0);

            return IPCClientInteractionFactory<T, C, W>._refObject.InteractionObject;
        }

        /// <summary>
        /// Get the current connection to the agent, at the address, port and compression of the configuration
        /// </summary>
        public static W Current
        {
            get
            {
                return GetCurrent(null, null, null, false);
            }
        }

        /// <summary>
        /// Get the current connection to the agent
        /// </summary>
        public static W GetCurrent(GetIpcTcpCompressionTypeDelegate getCompressionTypeDelegate, GetIpcTcpServerAddressDelegate getServerAddress, GetIpcTcpPortNumberDelegate getServerPort)
        {
            return GetCurrent(getCompressionTypeDelegate, getServerAddress, getServerPort, true);
        }

        /// <summary>
        /// Call to release the current IPC connection to agent. After this method, you may either call 'GetCurrent' or stop using IPC feature from this class.
        /// </summary>
        public static void ReleaseObject()
        {
            // GetCurrent takes the same lock.
            lock (SyncObject)
            {
                if (IPCClientInteractionFactory<T, C, W>._refObject != null)
                {
                    IPCClientInteractionFactory<T, C, W>._refObject.Dispose();
                    IPCClientInteractionFactory<T, C, W>._refObject = null;
                }
            }
        }
    }
}
