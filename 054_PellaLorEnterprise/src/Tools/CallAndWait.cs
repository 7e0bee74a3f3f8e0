/*
 * Runs a delegate on a new thread and, unless told to return at once, waits for it up to a timeout
 * in milliseconds, aborting the thread and reporting PellaLorUnresponsiveException when the wait
 * runs out. Invoke(CallInfo) puts the result or any caught exception into a ReturnInfo, while the
 * other Invoke overloads build the CallInfo and rethrow. Each thread sits in _threadList under a
 * number from an interlocked counter while its Invoke is in progress, so Dispose can abort threads
 * still being waited on. After disposal, calls start no thread and return an empty result.
 */
using System;
using System.Threading;
using System.Collections.Specialized;

namespace PellaLor.Enterprise.Tools
{
    public class CallAndWait : IDisposable
    {
        private bool _disposed = false;
        private const int DEFAULT_CALLANDWAIT_SLEEPTIME = 1000 * 60; //60 seconds
        /// <summary>
        /// Incremented with Interlocked so concurrent calls get distinct keys; the first key is 1.
        /// </summary>
        private long _threadIDCounter = 0;
        private int _callAndWaitSleepTime = DEFAULT_CALLANDWAIT_SLEEPTIME;
        private HybridDictionary _threadList = new HybridDictionary();

        public class PellaLorUnresponsiveException: System.ApplicationException
        {
            public PellaLorUnresponsiveException() : this("Service did not respond in a timely fashion") {}
            public PellaLorUnresponsiveException(string message) : base(message) {}
            public PellaLorUnresponsiveException(string message, System.Exception cause) : base(message, cause) {}
        }

        /// <summary>
        /// Carries the call to the worker thread and its outcome back; Invoke reads Retval and Ex
        /// only after Join has returned true.
        /// </summary>
        private class TargetInfo  
        {
            public readonly Delegate Target;
            public readonly object[] Args;
            public readonly bool IsVoid;
            public object Retval;
            public Exception Ex;

            public TargetInfo(bool isVoid, Delegate d, object[] args)
            {
                Target = d;
                Args = args;
                IsVoid = isVoid;
                Retval = null;
                Ex = null;
            }

            /// <summary>
            /// Exceptions from the call are stored in Ex instead of escaping the thread;
            /// DynamicInvoke delivers the target's exceptions wrapped in TargetInvocationException.
            /// </summary>
            public void CallService()
            {
                try
                {
                    // For void targets Retval stays null.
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
            }
        }


        public CallAndWait() : this(DEFAULT_CALLANDWAIT_SLEEPTIME)
        {
        }

        public CallAndWait(int callAndWaitSleepTime)
        {
            _callAndWaitSleepTime = callAndWaitSleepTime;
        }


        ~CallAndWait()
        {
            Dispose();
        }

        public int DefaultCallAndWaitSleepTime
        {
            get { return _callAndWaitSleepTime; }
        }

        /// <summary>
        /// Async true skips the wait; CallAndWaitSleepTime is the Join timeout in milliseconds.
        /// </summary>
        public struct CallInfo 
        {
            public bool Async;
            public bool IsVoid;
            public Delegate D;
            public object[] arguments;
            public int CallAndWaitSleepTime;            

            public CallInfo(bool async, bool isVoid, Delegate d, object[] args, int callAndWaitSleepTime)
            {
                Async = async;
                IsVoid = isVoid;
                D = d;
                arguments = args;
                CallAndWaitSleepTime = callAndWaitSleepTime; 
            }
        }

        public struct ReturnInfo 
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
        /// This function will only throw exceptions in case of problems with this method and will pass
        /// relevants information back to the caller.
        /// </summary>
        public ReturnInfo Invoke(CallInfo callInfo)
        {
            ReturnInfo returnInfo = new ReturnInfo(null, null);
            
            long threadID = Interlocked.Increment(ref _threadIDCounter);
            try
            {
                // Once disposed, nothing runs and the empty ReturnInfo is returned without an
                // error.
                if (!this._disposed)
                {        
                    TargetInfo ti = new TargetInfo(callInfo.IsVoid, callInfo.D, callInfo.arguments);
                    Thread thread = new Thread(new ThreadStart(ti.CallService));
                    // The thread is registered before it starts so Dispose can find it.
                    lock (_threadList)
                    {
                        _threadList.Add(threadID, thread);
                    }
                    thread.Start(); 
                    Thread.Sleep(0);
                    
                    // Async calls return at once with a null Retval, and their thread is removed
                    // from the list below while it may still be running.
                    if (!callInfo.Async)
                    {
                        // With the default 60000 ms, a call that finishes in 2 seconds makes Join
                        // return true; one still running after 60 seconds is aborted, and the
                        // exception thrown lands in the catch below.
                        if (!thread.Join(callInfo.CallAndWaitSleepTime))
                        {
                            //time out 
                            thread.Abort();
                            throw new PellaLorUnresponsiveException();
                        }
                        if (ti.Ex != null)
                        {   //PellaLor service has thrown an exception
                            // The target's exception goes through the catch below, so it ends up
                            // in ExceptionThrown rather than leaving this method.
                            throw ti.Ex;
                        } 
                        returnInfo.Retval = ti.Retval;  
                    } // else return control straight away                
                }
            }
            catch (Exception ex)
            {                
                returnInfo.ExceptionThrown = ex;    
            }
                 
            // Skipped after disposal because Dispose has already cleared the list.
            if (!_disposed)
            {
                lock (_threadList)
                {
                    _threadList.Remove(threadID);
                }
            }

            return returnInfo;
        }      

        /// <summary>
        /// Uses the timeout given to the constructor.
        /// </summary>
        public object Invoke(bool async, bool isVoid, Delegate d, params object[] args)
        {
            return Invoke(async, isVoid, d, args, _callAndWaitSleepTime);
        }

        /// <summary>
        /// Unlike Invoke(CallInfo), this rethrows any captured error, including
        /// PellaLorUnresponsiveException on timeout.
        /// </summary>
        public object Invoke(bool async, bool isVoid, Delegate d, object[] args, int callAndWaitSleepTime)
        {
            ReturnInfo returnInfo = Invoke(new CallInfo(async, isVoid, d, args, callAndWaitSleepTime));
               
            if (returnInfo.ExceptionThrown != null)
            {
                throw returnInfo.ExceptionThrown;
            }            
            
            return returnInfo.Retval; 
        }

        /// <summary>
        /// Aborts every thread still registered and sets the flag checked by Invoke, so later calls
        /// do nothing.
        /// </summary>
        public void Dispose()
        {
            //flag
            if (!_disposed)
            {
                _disposed = true;
                
                //clean up threads   
                lock (_threadList)
                {
                    foreach (Thread t in _threadList.Values)
                    {
                        t.Abort();
                    }

                    _threadList.Clear();
                }

                //let the GC know that this has been disposed explicitly 
                GC.SuppressFinalize(this);
            }
        }
    }
}
