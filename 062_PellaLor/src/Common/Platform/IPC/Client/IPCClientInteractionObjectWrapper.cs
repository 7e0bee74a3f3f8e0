using System;
using PellaLor.Common.Reflection;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Platform.IPC.Client
{
    /// <summary>
    /// IPC interaction implementation pass 'IIPCClientInteractionObject' callee in to the constructor of the implementation.
    /// </summary>
    [ComVisible(false)]
    public class IPCClientInteractionObjectWrapper<TInteraction>
        where TInteraction : IIPCClientInteractionObject
    {
        private TInteraction _wrappedObject;

        /// <summary>
        /// An empty constructor is required to dynamically create an instance at runtime.
        /// </summary>
        public IPCClientInteractionObjectWrapper()
        {
        }

        public TInteraction IPCClientInteractionRemoteObject
        {
            get
            {
                return this._wrappedObject;
            }
            set
            {
                this._wrappedObject = value;
            }
        }

        protected TRETVAL RemoteInvoke<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL>
            (Func<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL> del
            , PARAM1 p1, PARAM2 p2, PARAM3 p3, PARAM4 p4)
        {
            // Remote calls wait at most 120000 ms, i.e. 2 minutes.
            return SynchroniousInvoke.Invoke<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL>(del, p1, p2, p3, p4, 120000);
        }
    }
}
