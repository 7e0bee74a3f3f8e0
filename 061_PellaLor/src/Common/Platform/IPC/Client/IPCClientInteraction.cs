using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

using System.Web;
using System.Threading;
using PellaLor.Common.IO.Compression;
using PellaLor.Common.IO.Compression.Sink;
using PellaLor.Common.Reflection;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Platform.IPC.Client
{
    [ComVisible(false)]
    sealed class IPCClientInteraction<T, C, W>
        where T : IIPCClientInteractionObject
        where C : IIPCClientInteractionConfiguration
        where W : IPCClientInteractionObjectWrapper<T>
    {
        // Critical section object 
        private static readonly Object SyncObject = new Object();

        /// <summary>
        /// C has no new() constraint, so a C without a public parameterless constructor fails in
        /// the constructor at run time; the instance supplies ChannelName and
        /// RemotingApplicationName.
        /// </summary>
        private readonly C _channelConfiguration;

        private bool isDisposed;
        private IChannel _channel;
        /// <summary>
        /// Optional overrides; when a delegate is null, the matching property reads its value from
        /// Configuration instead.
        /// </summary>
        private readonly GetIpcTcpServerAddressDelegate _getServerAddressDelegate;
        private readonly GetIpcTcpPortNumberDelegate _getServerPortDelegate;
        private readonly GetIpcTcpCompressionTypeDelegate _getServerCompressionType;

        internal IPCClientInteraction()
        {
            _channelConfiguration = (C)Activator.CreateInstance(typeof(C));
        }

        internal IPCClientInteraction(GetIpcTcpServerAddressDelegate getServerAddressDelegate, GetIpcTcpPortNumberDelegate getServerPortDelegate,
                                      GetIpcTcpCompressionTypeDelegate getServerCompressionType)
            : this()
        {
            _getServerAddressDelegate = getServerAddressDelegate;
            _getServerPortDelegate = getServerPortDelegate;
            _getServerCompressionType = getServerCompressionType;
        }


        /// <summary>
        /// The finalizer goes through the same once-only path and unregisters the channel if
        /// Dispose was never called.
        /// </summary>
        ~IPCClientInteraction()
        {
            Dispose();
        }

        private CompressionTypeEnum IpcTcpComressionType
        {
            get
            {
                return _getServerCompressionType == null ? Configuration.IpcTcpCompressionType : _getServerCompressionType();
            }
        }

        private string IpcTcpServerAddress
        {
            get
            {
                return _getServerAddressDelegate == null ? Configuration.IpcTcpServerAddress : _getServerAddressDelegate();
            }
        }

        private int IpcTcpPortNumber
        {
            get
            {
                return _getServerPortDelegate == null ? Configuration.IpcTcpPortNumber : _getServerPortDelegate();
            }
        }

        // Get the remoting object. 
        internal W InteractionObject
        {
            get
            {
                W interactionObject = default(W);

                object[] arguments =
                    new object[2] { typeof(T), string.Format("tcp://{0}:{1}/{2}", IpcTcpServerAddress, IpcTcpPortNumber, _channelConfiguration.RemotingApplicationName) };

                // Allows up to 20 attempts and stops early on the first non-default proxy. Each
                // attempt may wait up to the 60000 ms default of InvokeAndWait, so the worst case
                // is about 20 minutes.
                int tries = 20;
                do
                {
                    try
                    {
                        // Configuration.IpcType is read on every attempt. Any type other than
                        // Default yields no proxy, so all 20 attempts pass without an exception
                        // and the loop ends with no object.
                        IPCTypeEnum ipctype = Configuration.IpcType;
                        T remObject;
                        switch (ipctype)
                        {
                            case IPCTypeEnum.Default:
                                // Activator.GetObject runs on a background thread. A timeout
                                // raises PellaLorUnresponsiveException, and a failure in the call
                                // comes back rethrown; both land in the catch below.
                                remObject = (T)(InvokeAndWait.Invoke(false, new Func<Type, string, object>(Activator.GetObject), arguments));
                                break;

                            default:
                                remObject = default(T);
                                break;
                        }


                        if (!EqualityComparer<T>.Default.Equals(remObject, default(T)))
                        {
                            // W is created with its parameterless constructor and given the proxy
                            // before the loop exits.
                            interactionObject = Activator.CreateInstance<W>();
                            interactionObject.IPCClientInteractionRemoteObject = remObject;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only a failure on the last attempt escapes, wrapping that attempt's
                        // exception as its inner exception; earlier failures retry at once with no
                        // delay.
                        if (tries == 1)
                        {
                            throw new Exception(string.Format("Failed to connect to server ipc://{0}/{0}", _channelConfiguration.RemotingApplicationName), ex);
                        }

                        interactionObject = default(W);
                    }
                }
                while (--tries > 0);

                // With no object after all attempts, a web request has its buffered response
                // cleared and gets null back, while a call outside a web request gets a
                // RemotingException.
                if (interactionObject == null)
                {
                    if (HttpContext.Current != null)
                    {
                        // Clean response
                        HttpContext.Current.Response.Clear();
                    }
                    else
                    {
                        throw new RemotingException("Failed to connect to remote object");
                    }
                }

                return interactionObject;
            }
        }


        #region Registering and Unregistering Channel

        // Make sure no other code interferes. 
        internal void HookObject()
        {
            // SyncObject is static, so one lock is shared by every instance of the same closed
            // generic type. ReleaseObject takes the same lock again, and because Monitor locks are
            // re-entrant the nested lock does not block.
            lock (SyncObject)
            {
                // Release all resources and unregister channels by the same name 
                // if already registered. 
                ReleaseObject();

                // For this IPC Client to use the TCP channel, first of all 
                // register that channel. 
                try
                {
                    IPCTypeEnum ipctype = Configuration.IpcType;
                    switch (ipctype)
                    {
                        case IPCTypeEnum.Default:
                            _channel = HookObject_TCP(IpcTcpComressionType); break;
                    }


                    // Only RemotingException is caught; any other exception from building or
                    // registering the channel propagates out of the lock.
                    ChannelServices.RegisterChannel(_channel, false);
                }
                catch (RemotingException)
                {
                    // If there's an already registered channel by this name, 
                    // retrieve that channel through this call. 
                    _channel = ChannelServices.GetChannel(_channelConfiguration.ChannelName);
                }

                // Reached with null when the RemotingException path finds no channel under
                // ChannelName; the method then throws instead of returning with no channel hooked.
                if (_channel == null)
                {
                    throw new Exception("Failed to get remoting channel");
                }
            }
        }

        private static IChannel HookObject_TCP(CompressionTypeEnum compressionType)
        {
            IChannel channel;
            // Without compression, a plain TcpChannel is made with port 0, which lets the system
            // pick a free port. Otherwise a client-only channel is built whose sink chain runs the
            // binary formatter first and the compression sink after it, both given the same
            // CompressionType property.
            if (compressionType == CompressionTypeEnum.None)
            {
                channel = new TcpChannel(0);
            }
            else
            {
                IDictionary properties = new Hashtable();
                properties.Add("CompressionType", compressionType);

                var provider = new BinaryClientFormatterSinkProvider(properties, null);
                provider.Next = new CompressionClientSinkProvider(properties, null);

                channel = new TcpClientChannel(string.Empty, provider);
            }

            return channel;
        }

        // Called when our work is over and we do not need IPCClient anymore. 
        internal void ReleaseObject()
        {
            lock (SyncObject)
            {
                // Forcibly    remove the channel registered earlier, and   
                // remoting services no longer keep track of it. 
                if (_channel != null)
                {
                    // Unregistering errors are ignored, for example when the channel was never
                    // registered or was already removed.
                    try { ChannelServices.UnregisterChannel(_channel); }
                    catch (Exception) { }
                }

                try
                {
                    // Also removes any channel still registered under the configured name,
                    // including one from another instance or one picked up by HookObject's
                    // fallback.
                    IChannel lostChannelRef = ChannelServices.GetChannel(_channelConfiguration.ChannelName);
                    if (lostChannelRef != null)
                    {
                        ChannelServices.UnregisterChannel(lostChannelRef);
                    }
                }
                catch (Exception) { }

                // remove the reference to the channel as well 
                _channel = null;
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Passes false, but Dispose(bool) ignores its argument, so this call and the finalizer
            // behave the same.
            Dispose(false);
        }

        /// <summary>
        /// Only the first call releases the channel; later calls, the finalizer's among them, do
        /// nothing.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                isDisposed = true;
                ReleaseObject();
            }
        }
        #endregion

        [ComVisible(false)]
        static class InvokeAndWait
        {

            /// <summary>
            /// Immutable bundle of the delegate, its arguments and whether its return value is
            /// discarded.
            /// </summary>
            [ComVisible(false)]
            struct CallInfo
            {
                public readonly bool IsVoid;
                public readonly Delegate D;
                public readonly object[] arguments;

                public CallInfo(bool isVoid, Delegate d, object[] args)
                {
                    IsVoid = isVoid;
                    D = d;
                    arguments = args;
                }
            }

            /// <summary>
            /// Result of one guarded call: either the return value or the exception to rethrow.
            /// </summary>
            [ComVisible(false)]
            struct ReturnInfo
            {
                public object Retval;
                public Exception ExceptionThrown;

                public ReturnInfo(object retval, Exception exceptionThrown)
                {
                    Retval = retval;
                    ExceptionThrown = exceptionThrown;
                }
            }

            /// <summary>
            /// State shared between the waiting caller and the worker thread: the worker writes
            /// Retval or Ex before setting the event, and the caller reads them only after the wait
            /// succeeds.
            /// </summary>
            [ComVisible(false)]
            private sealed class TargetInfo
            {
                readonly Delegate Target;
                readonly object[] Args;
                readonly bool IsVoid;
                public object Retval;
                public Exception Ex;
                ManualResetEvent ResetEvent;

                public TargetInfo(bool isVoid, Delegate d, object[] args, ManualResetEvent resetEvent)
                {
                    Target = d;
                    Args = args;
                    IsVoid = isVoid;
                    Retval = null;
                    Ex = null;
                    ResetEvent = resetEvent;
                }

                public void CallService()
                {
                    try
                    {
                        if (IsVoid)
                        {
                            Target.DynamicInvoke(Args);
                        }
                        else
                        {
                            Retval = Target.DynamicInvoke(Args);
                        }
                    }
                    catch (Exception e)
                    {
                        // DynamicInvoke wraps an exception thrown by the target in
                        // TargetInvocationException, so that wrapper is what gets stored and later
                        // rethrown.
                        Ex = e;
                    }
                    finally
                    {
                        // The event is signalled on every path. When the target failed, this
                        // thread also closes the event, and the caller's finally, seeing a stored
                        // exception, does not close it again.
                        if (ResetEvent != null)
                        {
                            ResetEvent.Set();
                            if (Ex != null)
                            {
                                ResetEvent.Close();
                            }
                            ResetEvent = null;
                        }
                    }
                }
            }

            private static void InvokeTargetInfo(object data)
            {
                (data as TargetInfo).CallService();
            }

            private static ReturnInfo Invoke(CallInfo callInfo, int callAndWaitSleepTimeMilliseconds)
            {
                ReturnInfo returnInfo = new ReturnInfo(null, null);
                ManualResetEvent resetEvent = null;
                Thread t = null;
                try
                {
                    resetEvent = new ManualResetEvent(false);
                    TargetInfo info = new TargetInfo(callInfo.IsVoid, callInfo.D, callInfo.arguments, resetEvent);

                    // The target runs on a new background thread, so a hung call does not keep the
                    // process alive and can be abandoned after the timeout.
                    t = new Thread(new ParameterizedThreadStart(InvokeTargetInfo));
                    t.IsBackground = true;
                    t.Start(info);
                    // A signal on time passes on the target's result or exception. A timeout
                    // aborts the thread and raises PellaLorUnresponsiveException.
                    if (resetEvent.WaitOne(callAndWaitSleepTimeMilliseconds, true))
                    {
                        if (info.Ex != null)
                        {
                            throw info.Ex;
                        }

                        returnInfo.Retval = info.Retval;
                    }
                    else
                    {
                        ThreadHelper.AbortThread(t);
                        throw new PellaLorUnresponsiveException();
                    }
                }
                catch (Exception ex)
                {
                    // Every failure is stored rather than thrown: the target's own exception, the
                    // timeout, or an error starting the thread. The worker thread is then aborted.
                    returnInfo.ExceptionThrown = ex;
                    if (t != null)
                    {
                        ThreadHelper.AbortThread(t);
                    }
                }
                finally
                {
                    t = null;
                    if (returnInfo.ExceptionThrown == null && resetEvent != null)
                    {
                        resetEvent.Close();
                        resetEvent = null;
                    }
                }

                return returnInfo;
            }

            public static object Invoke(bool isVoid, Delegate d, object[] args)
            {
                // Default timeout of 60000 ms, one minute per call.
                return Invoke(isVoid, d, args, 60000);
            }

            public static object Invoke(bool isVoid, Delegate d, object[] args, int callAndWaitSleepTimeMilliseconds)
            {
                ReturnInfo returnInfo = Invoke(new CallInfo(isVoid, d, args), callAndWaitSleepTimeMilliseconds);
                if (returnInfo.ExceptionThrown == null)
                {
                    return returnInfo.Retval;
                }
                else
                {
                    // A stored exception, including PellaLorUnresponsiveException from a timeout,
                    // is rethrown to the caller.
                    throw returnInfo.ExceptionThrown;
                }
            }
        }
    }
}
