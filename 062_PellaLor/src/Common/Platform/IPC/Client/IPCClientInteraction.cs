using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.InteropServices;
using System.Web;
using PellaLor.Common.Threading;
using PellaLor.Common.Reflection;
using PellaLor.Common.IO.Compression;
using PellaLor.Common.IO.Compression.Sink;

namespace PellaLor.Common.Platform.IPC.Client
{
    /// <summary>
    /// Interaction between IIS, ASP.NET or any other 3rd party and PellaLor agent feature is kept with this class. The class uses IPC protocol to manage these connections.
    /// </summary>
    /// <typeparam name="T">Callee of the IPC interaction between MS Exchange EM and PellaLor</typeparam>
    /// <typeparam name="C">Configuration of the IPC interaction between MS Exchange EM and PellaLor</typeparam>
    /// <typeparam name="W">Caller of the IPC interaction between MS Exchange EM and PellaLor</typeparam>
    [ComVisible(false)]
    internal sealed class IPCClientInteraction<T, C, W>
        where T : IIPCClientInteractionObject
        where C : IIPCClientInteractionConfiguration
        where W : IPCClientInteractionObjectWrapper<T>
    {
        /// <summary>
        /// A protection to ensure only one thread is accessing 'HookObject' and 'ReleaseObject' methods at any given time.
        /// </summary>
        private static readonly object SyncObject = new object();
    
        private readonly C _channelConfiguration;
        private bool isDisposed = false;
        private IChannel _channel = null;
        private readonly GetIpcTcpServerAddressDelegate _getServerAddressDelegate;
        private readonly GetIpcTcpPortNumberDelegate _getServerPortDelegate;
        private readonly GetIpcTcpCompressionTypeDelegate _getServerCompressionType;

        internal IPCClientInteraction()
        {
            // C must have a public parameterless constructor, or this throws at run time.
            this._channelConfiguration = (C)Activator.CreateInstance(typeof(C));
        }

        internal IPCClientInteraction(
            GetIpcTcpServerAddressDelegate getServerAddressDelegate,
            GetIpcTcpPortNumberDelegate getServerPortDelegate,
            GetIpcTcpCompressionTypeDelegate getServerCompressionType)
            : this()
        {
            this._getServerAddressDelegate = getServerAddressDelegate;
            this._getServerPortDelegate = getServerPortDelegate;
            this._getServerCompressionType = getServerCompressionType;
        }

        /// <summary>
        /// Finaliser
        /// </summary>
        ~IPCClientInteraction()
        {
            // Dispose releases the channel only on its first call, so after an earlier Dispose
            // the finaliser does nothing.
            this.Dispose();
        }

        private CompressionTypeEnum IpcTcpComressionType
        {
            get
            {
                // With no delegate, the shared configuration value is used; the same rule holds
                // for address and port.
                if (this._getServerCompressionType == null)
                {
                    return Configuration.IpcTcpCompressionType;
                }

                return this._getServerCompressionType();
            }
        }

        private string IpcTcpServerAddress
        {
            get
            {
                if (this._getServerAddressDelegate == null)
                {
                    return Configuration.IpcTcpServerAddress;
                }

                return this._getServerAddressDelegate();
            }
        }

        private int IpcTcpPortNumber
        {
            get
            {
                if (this._getServerPortDelegate == null)
                {
                    return Configuration.IpcTcpPortNumber;
                }

                return this._getServerPortDelegate();
            }
        }

        /// <summary>
        /// Create a 'IPCClientInteractionObject' instance co-located into caller's application domain.
        /// </summary>
        /// <returns>Caller</returns>
        internal W InteractionObject
        {
            get
            {
                W retVal = default(W);
                

                object[] arguments = new object[]
                {
                    typeof(T),
                    string.Format("tcp://{0}:{1}/{2}", this.IpcTcpServerAddress, this.IpcTcpPortNumber, this._channelConfiguration.RemotingApplicationName)
                };

                // Up to 20 tries with no pause between them; each try can wait up to 60 s in
                // InvokeAndWait.
                int attempts = 20;
                do
                {
                    try
                    {
                        T reffObject;

                        IPCTypeEnum ipcType = Configuration.IpcType;
                        if (ipcType == IPCTypeEnum.Default)
                        {
                            reffObject = (T)InvokeAndWait.Invoke(false, new Func<Type, String, Object>(Activator.GetObject), arguments);
                        }
                        else
                        {
                            // A non-default IPC type never gets a proxy, so every try fails and
                            // the property falls through to the null handling below.
                            reffObject = default(T);
                        }

                        // A null proxy is not an error here: the loop just tries again without
                        // throwing.
                        if (!EqualityComparer<T>.Default.Equals(reffObject, default(T)))
                        {
                            retVal = Activator.CreateInstance<W>();
                            ((IPCClientInteractionObjectWrapper<T>)retVal).IPCClientInteractionRemoteObject = reffObject;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the last failed try rethrows; earlier exceptions are dropped.
                        if (attempts == 1)
                        {
                            throw new Exception(string.Format("Failed to connect to server ipc://{0}/{0}", this._channelConfiguration.RemotingApplicationName), ex);
                        }
                        else
                        {
                            retVal = default(W);
                        }
                    }
                } while (--attempts != 0);

                // Inside a web request the response is cleared and null is returned; outside one,
                // the failure throws.
                if (retVal == null)
                {
                    if (HttpContext.Current != null)
                    {
                        HttpContext.Current.Response.Clear();
                    }
                    else
                    {
                        throw new RemotingException("Failed to connect to remote object");
                    }
                }

                return retVal;
            }
        }

        /// <summary>
        /// Call once to ensure IPC connection between PellaLor and Microsoft Exchange Event Module.
        /// Further calls to this method, will release the hook and re-hook to the Microsoft Exchange Event Module.
        /// 
        /// You must release the connection by calling 'ReleaseObject'. Once connection between PellaLor and Microsoft Exchange is established,
        /// 'InteractionObject' can be called to obtain interaction wrapper callee to call and exit remote methods.
        /// </summary>
        internal void HookObject()
        {
            lock (SyncObject)
            {
                // Any earlier channel is released first, so calling this again re-hooks from
                // scratch.
                this.ReleaseObject();
                try
                {
                    IPCTypeEnum ipcType = Configuration.IpcType;
                    if (ipcType == IPCTypeEnum.Default)
                    {
                        _channel = HookObject_TCP(this.IpcTcpComressionType, this._channelConfiguration.ChannelName);
                    }

                    // The channel is registered without security.
                    ChannelServices.RegisterChannel(_channel, false);
                }
                catch (RemotingException)
                {
                    // Registering fails if a channel of this name already exists; that channel is
                    // then taken instead.
                    this._channel = ChannelServices.GetChannel(this._channelConfiguration.ChannelName);
                }

                // Also covers a non-default IPC type, where no channel is built.
                if (this._channel == null)
                {
                    throw new Exception("Failed to get remoting channel");
                }
            }
        }

        [ComVisible(false)]
        private static class InvokeAndWait
        {
            /// <summary>
            /// A structure to pass call parameters to another thread
            /// </summary>
            [ComVisible(false)]
            private struct CallInfo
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
            /// A structure to hold return parameters from the other thread
            /// </summary>
            [ComVisible(false)]
            private struct ReturnInfo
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
            /// arguments to the target function from calling thread to function execution thread
            /// </summary>
            [ComVisible(false)]
            private sealed class TargetInfo
            {
                private readonly Delegate Target;
                private readonly object[] Args;
                private readonly bool IsVoid;
                public object Retval;
                public Exception Ex;
                private ManualResetEvent ResetEvent;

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
                    catch (Exception ex)
                    {
                        Ex = ex;
                    }
                    finally
                    {
                        // The event is set so the waiting caller wakes up, and is then dropped
                        // here so it is closed at most once.
                        if (ResetEvent != null)
                        {
                            ResetEvent.Set();
                            if (Ex != null)
                            {
                                ResetEvent.Close(); // close only if thread is not aborted.
                            }
                            ResetEvent = null;
                        }
                    }
                }
            }

            private static void InvokeTargetInfo(object data)
            {
                ((TargetInfo)data).CallService();
            }

            private static ReturnInfo Invoke(CallInfo callInfo, int callAndWaitSleepTimeMilliseconds)
            {
                ReturnInfo returnInfo = new ReturnInfo(null, null);

                // The call runs on its own background thread so a hung remote call cannot block
                // the caller past the timeout.
                ManualResetEvent callWaitCompleteEvent = null;
                Thread invokedThread = null;
                try
                {
                    callWaitCompleteEvent = new ManualResetEvent(false);

                    TargetInfo ti = new TargetInfo(callInfo.IsVoid, callInfo.D, callInfo.arguments, callWaitCompleteEvent);
                    invokedThread = new Thread(new ParameterizedThreadStart(InvokeTargetInfo));
                    invokedThread.IsBackground = true;
                    invokedThread.Start(ti);

                    // On timeout the worker thread is aborted and the caller gets
                    // PellaLorUnresponsiveException.
                    if (!callWaitCompleteEvent.WaitOne(callAndWaitSleepTimeMilliseconds, true))
                    {
                        // remote app domain is not responding, abort the thread
                        ThreadHelper.AbortThread(invokedThread);
						throw new PellaLorUnresponsiveException();
                    }

                    if (ti.Ex != null)
                    {
                        // An exception from the target is rethrown on the caller's thread through
                        // ReturnInfo.
                        throw ti.Ex;
                    }
                    returnInfo.Retval = ti.Retval;
                }
                catch (Exception ex)
                {
                    returnInfo.ExceptionThrown = ex;
                    if (invokedThread != null)
                    {
                        ThreadHelper.AbortThread(invokedThread);
                    }
                }
                finally
                {
                    invokedThread = null;
                    // The event is closed here only on success; on failure the worker may still
                    // hold it.
                    if (returnInfo.ExceptionThrown == null)
                    {
                        if (callWaitCompleteEvent != null)
                        {
                            callWaitCompleteEvent.Close();
                            callWaitCompleteEvent = null;
                        }
                    }
                }

                return returnInfo;
            }

            public static object Invoke(bool isVoid, Delegate d, object[] args)
            {
                // The default wait is 60000 ms, i.e. 60 s.
                return Invoke(isVoid, d, args, 60000);
            }

            /// <summary>
            /// A service needs to call other methods, which may be time consuming,
            /// so run the method with a timeout. If the method is unable to finish
            /// its job within the time period, mark the result as a failure and return
            /// </summary>
            /// <param name="isVoid">true for void</param>
            /// <param name="d">Delegate of the method to be called in parallel thread</param>
            /// <param name="args">Argument(s) for the delegated method</param>
            /// <param name="callAndWaitSleepTimeMilliseconds">Out time in milliseconds</param>
            /// <returns>Return value of the delegated method</returns>
            public static object Invoke(bool isVoid, Delegate d, object[] args, int callAndWaitSleepTimeMilliseconds)
            {
                // Exceptions are carried back in ReturnInfo and rethrown here, so the caller sees
                // the original one.
                ReturnInfo returnInfo = Invoke(new CallInfo(isVoid, d, args), callAndWaitSleepTimeMilliseconds);
                if (returnInfo.ExceptionThrown != null)
                {
                    throw returnInfo.ExceptionThrown;
                }

                return returnInfo.Retval;
            }
        }

        private static IChannel HookObject_TCP(CompressionTypeEnum compressionType, string channelName)
        {
            IChannel channel;
            // The channel is registered under the configuration's channel name, the name that
            // HookObject and ReleaseObject look it up by.
            // With no compression a plain TCP channel is used; port 0 lets the system pick a free
            // port.
            if (compressionType == CompressionTypeEnum.None)
            {
                IDictionary channelProps = new Hashtable();
                channelProps.Add("name", channelName);
                channelProps.Add("port", 0);
                channel = new TcpChannel(channelProps, null, null);
            }
            else
            {
                IDictionary props = new Hashtable();
                props.Add("CompressionType", compressionType);

                // The formatter gets no properties: Mono's refuses the ones it does not know.
                BinaryClientFormatterSinkProvider binaryClientFormatterSinkProvider = new BinaryClientFormatterSinkProvider();
                // Compression sits after the binary formatter, so messages are serialised first
                // and then compressed.
                binaryClientFormatterSinkProvider.Next = new CompressionClientSinkProvider(props, null);

                channel = new TcpClientChannel(channelName, binaryClientFormatterSinkProvider);
            }

            return channel;
        }

        /// <summary>
        /// Must call if HookObject methods were called previously. Ensures IPC removes the communication bridge with PellaLor.
        /// </summary>
        internal void ReleaseObject()
        {
            lock (SyncObject)
            {
                // Errors on unregistering are ignored so release always finishes and clears the
                // field.
                if (_channel != null)
                {
                    try
                    {
                        ChannelServices.UnregisterChannel(_channel);
                    }
                    catch (Exception)
                    {
                    }
                }

                try
                {
                    // A channel of this name registered elsewhere is also removed, so a later
                    // HookObject can register a fresh one.
                    IChannel channel = ChannelServices.GetChannel(this._channelConfiguration.ChannelName);
                    if (channel != null)
                    {
                        ChannelServices.UnregisterChannel(channel);
                    }
                }
                catch (Exception)
                {
                }

                this._channel = null;
            }
        }

        #region Dispose Members

        /// <summary>
        ///Do not make this method virtual. A derived class should not be able to override this method.
        /// </summary>
        public void Dispose()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                this.isDisposed = true;
                this.ReleaseObject();
            }
        }
        #endregion
    }
}
