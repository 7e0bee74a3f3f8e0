using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using PellaLor.Common.Reflection;

namespace PellaLor.Common.Threading
{
    /// <summary>
    /// Maps each event tag to one multicast delegate. A published tag with no handlers maps to
    /// null, and every access to the map goes through _syncObject.
    /// </summary>
    public class EventPool : IEventPool, IDisposable
    {
        private bool _disposed;
        protected Hashtable eventTagToDelegateMap;
        /// <summary>
        /// Each method polls this lock with a random 50–150 ms timeout and yields between tries, so
        /// waiting threads retry at staggered times. Dispose sets it to null, so no locking method
        /// may be called after disposal.
        /// </summary>
        private IReaderWriterLock _syncObject = new ReaderWriterLock();

        /// <summary>
        /// Constructor
        /// </summary>
        public EventPool()
        {
            // Hashtable compares keys with Equals and GetHashCode, so two equal strings used as
            // tags share one entry.
            eventTagToDelegateMap = new Hashtable();
        }

        ~EventPool()
        {
            // Runs only when Dispose was never called, because Dispose suppresses finalization.
            Dispose(false);
        }

        /// <summary>
        /// An object to lock to get exlusive access like, reader/writer access to the properties of the current EventPool instance. 
        /// </summary>
        /// <remarks>
        /// If you use the class deriving you can expect this to be populated by a <see cref="PellaLor.Common.Threading.ReaderWriterLock"/>. 
        /// In that case it is ok to make read access on external threads as long as you are not allocating new memory. 
        /// But for example if it is IList or ICollection and you are iterating it is necessary to clone or globally lock the object.
        /// </remarks>
        public IReaderWriterLock SyncObject
        {
            get { return _syncObject; }
        }

        /// <summary>
        /// Publishes an event tag that has not yet been initiated
        /// </summary>
        /// <param name="tag">The tag for the event</param>
        public void Publish(object tag)
        {
            // Wait to get write lock access of the object
            while (!_syncObject.TryAcquireWriterLock(GlobalRandomNumber.Next(50, 150)))
            {
                // Release current thread timeslice
                System.Threading.Thread.Sleep(0);
            }
            try
            {
                // Publishing a tag that already exists leaves its subscribers untouched.
                if (!eventTagToDelegateMap.ContainsKey(tag))
                {
                    eventTagToDelegateMap.Add(tag, null);
                }
            }
            finally
            {
                _syncObject.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Publishes the event tag as registrated tags
        /// </summary>
        /// <param name="tags">An Array of registerable event tags that should be used to Fire events</param>
        public virtual void Publish(params object[] tags)
        {
            // Wait to get write lock access of the object
            while (!_syncObject.TryAcquireWriterLock(GlobalRandomNumber.Next(50, 150)))
            {
                // Release current thread timeslice
                System.Threading.Thread.Sleep(0);
            }
            try
            {
                // Duplicate tags in the array are harmless because of the ContainsKey check. A
                // null array throws here, and the finally block still releases the lock.
                foreach (object tag in tags)
                {
                    if (!eventTagToDelegateMap.ContainsKey(tag))
                    {
                        eventTagToDelegateMap.Add(tag, null);
                    }
                }
            }
            finally
            {
                _syncObject.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Unpublish the event tag
        /// </summary>
        /// <param name="tag">The tag for the event</param>
        public void UnPublish(object tag)
        {
            // Wait to get write lock access of the object
            while (!_syncObject.TryAcquireWriterLock(GlobalRandomNumber.Next(50, 150)))
            {
                // Release current thread timeslice
                System.Threading.Thread.Sleep(0);
            }
            try
            {
                // Removing a tag drops all of its subscribers too. Unknown tags are ignored.
                if (eventTagToDelegateMap.ContainsKey(tag))
                {
                    eventTagToDelegateMap.Remove(tag);
                }
            }
            finally
            {
                _syncObject.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Unpublish one or more event tag
        /// </summary>
        /// <param name="tags">An Array of registeral event tags that should be removed</param>
        public virtual void UnPublish(params object[] tags)
        {
            // Wait to get write lock access of the object
            while (!_syncObject.TryAcquireWriterLock(GlobalRandomNumber.Next(50, 150)))
            {
                // Release current thread timeslice
                System.Threading.Thread.Sleep(0);
            }
            try
            {
                foreach (object tag in tags)
                {
                    if (eventTagToDelegateMap.ContainsKey(tag))
                    {
                        eventTagToDelegateMap.Remove(tag);
                    }
                }
            }
            finally
            {
                _syncObject.ReleaseWriterLock();
            }

        }

        /// <summary>
        /// Subscribe to event
        /// </summary>
        /// <param name="tag">The tag of the event that should be subscribed on</param>
        /// <param name="eventHandler">The event handler for the event</param>
        /// <remarks>
        /// For ASP.Net you MUST NOT hok up the <see cref="Subscribe"/> to any Page or UserControl events since this can create memory leaks. 
        /// <para/>
        /// At least just make it non static or mark the object as a singleton with <see cref="PellaLor.Common.Datatypes.ISingleton"/> to avoid memory-leaks.
        /// You can use the <see cref="SubscribeStatic(object, EventHandler, Type)"/> or mark the eventhandler method with a different attribute name using <see cref="EventWatcherAttribute"/> and hook it up using <see cref="EventWatcherManager"/> to avoid this problem.
        /// </remarks>
        public virtual void Subscribe(object tag, EventHandler eventHandler)
        {
            Subscribe(tag, eventHandler, false, null);
        }

        /// <summary>
        /// Subscribe a static event handler to event
        /// </summary>
        /// <param name="tag">The tag of the event that should be subscribed on</param>
        /// <param name="eventHandler">The event handler for the event</param>
        /// <param name="staticMethodClassType">The type of the class the method is tagged in. Likely obtained by using typeof(XXX)</param>
        public virtual void SubscribeStatic(object tag, EventHandler eventHandler, Type staticMethodClassType)
        {
            Subscribe(tag, eventHandler, false, staticMethodClassType);
        }

        /// <summary>
        /// Subscribe to event
        /// </summary>
        /// <param name="tag">The tag of the event that should be subscribed on</param>
        /// <param name="eventHandler">The event handler for the event</param>
        /// <param name="loose">True if arguments may differ, else false</param>
        public virtual void Subscribe(object tag, EventHandler eventHandler, bool loose)
        {
            Subscribe(tag, eventHandler, loose, null);
        }

        /// <summary>
        /// Subscribe to event
        /// </summary>
        /// <param name="tag">The tag of the event that should be subscribed on</param>
        /// <param name="eventHandler">The event handler for the event</param>
        /// <param name="loose">True if arguments may differ, else false</param>
        /// <param name="staticMethodClassType">If set as not null then the pointer in the call CreateDelegate(Eventhandler.GetType(), XXX(staticMethodClassType), null) will point to statictype</param>
        private void Subscribe(object tag, EventHandler eventHandler, bool loose, Type staticMethodClassType)
        {
            // Wait to get write lock access of the object
            while (!_syncObject.TryAcquireWriterLock(GlobalRandomNumber.Next(50, 150)))
            {
                // Release current thread timeslice
                System.Threading.Thread.Sleep(0);
            }
            try
            {
                // The handler is rebuilt from its target and method name instead of being stored
                // as passed. When staticMethodClassType is set, the name is bound as a static
                // method of that type. If no matching method exists, CreateDelegate throws inside
                // the try, so the lock is still released.
                Delegate del = staticMethodClassType == null ? Delegate.CreateDelegate(eventHandler.GetType(), eventHandler.Target, eventHandler.Method.Name) : Delegate.CreateDelegate(eventHandler.GetType(), staticMethodClassType, eventHandler.Method.Name);
                // Subscribing to a tag that was never published publishes it implicitly.
                if (!eventTagToDelegateMap.Contains(tag))
                {
                    eventTagToDelegateMap.Add(tag, del);
                }
                else
                {
                    Delegate sum = (Delegate)eventTagToDelegateMap[tag];
                    // A null entry means the tag is published but has no handlers yet.
                    if (sum != null)
                    {
                        // Delegates are immutable, so Combine returns a new delegate that must be
                        // written back. Subscribing the same handler twice makes it run twice per
                        // fire.
                        sum = Delegate.Combine(sum, del);
                        eventTagToDelegateMap[tag] = sum;
                    }
                    else
                    {
                        eventTagToDelegateMap[tag] = del;
                    }
                }
            }
            finally
            {
                _syncObject.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Unsubscribe event
        /// </summary>
        /// <param name="tag">The tag of the event that should be unsubscribeed</param>
        /// <param name="eventHandler">The event handler</param>
        public virtual void Unsubscribe(object tag, EventHandler eventHandler)
        {
            // Wait to get write lock access of the object
            while (!_syncObject.TryAcquireWriterLock(GlobalRandomNumber.Next(50, 150)))
            {
                // Release current thread timeslice
                System.Threading.Thread.Sleep(0);
            }
            try
            {
                if (eventTagToDelegateMap.Contains(tag))
                {
                    Delegate del = (Delegate)eventTagToDelegateMap[tag];
                    // Instance handlers are rebuilt the same way as in Subscribe, and static ones
                    // are used as passed, so the two delegates compare equal.
                    // Removing the last handler leaves null in the map and the tag stays
                    // published.
                    Delegate remove = eventHandler.Target == null ? eventHandler : Delegate.CreateDelegate(eventHandler.GetType(), eventHandler.Target, eventHandler.Method.Name);
                    eventTagToDelegateMap[tag] = Delegate.Remove(del, remove);
                }
            }
            finally
            {
                _syncObject.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Fire event with specified tag, with no event arguments and no event sender
        /// </summary>
        /// <param name="tag">The event tag that should be fired</param>
        public virtual void FireEventAsync(object tag)
        {
            // The caller does not wait for the handlers and gets no exception from them.
            AsynchroniousInvoke.FireAndForget<object>(this.FireEvent, tag);
        }

        /// <summary>
        /// Fire event with specified tag, with no event arguments and no event sender
        /// </summary>
        /// <param name="tag">The event tag that should be fired</param>
        public virtual void FireEvent(object tag)
        {
            FireEvent(tag, null, null);
        }

        /// <summary>
        /// Fire event by specified tag, with event arguments and no event sender
        /// </summary>
        /// <param name="tag">The event tag that should be fired</param>
        public virtual void FireEvent(object tag, EventArgs args)
        {
            FireEvent(tag, null, args);
        }

        /// <summary>
        /// Fire event by specified tag, with no event arguments and with event sender.
        /// </summary>
        /// <param name="tag">The event tag that should be fired</param>
        public virtual void FireEvent(object tag, object sender)
        {
            FireEvent(tag, sender, null);
        }

        /// <summary>
        /// Fire event by specified tag, with event arguments and with event sender.
        /// </summary>
        /// <param name="tag">The event tag that should be fired</param>
        public virtual void FireEvent(object tag, object sender, System.EventArgs args)
        {
            // Wait to get read lock access of the object
            while (!_syncObject.TryAcquireReaderLock(GlobalRandomNumber.Next(50, 150)))
            {
                // Release current thread timeslice
                System.Threading.Thread.Sleep(0);
            }
            // Only the delegate reference is read under the read lock, and handlers run after it
            // is released. A handler can therefore subscribe or publish on this pool without
            // waiting on the lock its own fire holds. Subscriptions made meanwhile do not change
            // the snapshot being fired.
            Delegate eventMethods = null;
            try
            {
                // A tag that was never published yields null and nothing fires. A null tag makes
                // Hashtable throw, which the empty catch absorbs.
                eventMethods = (Delegate)eventTagToDelegateMap[tag];
            }
            catch (Exception)
            {
            }
            finally
            {
                _syncObject.ReleaseReaderLock();
            }
            // Fire event
            try
            {
                // Handlers run in invocation order. The first one that throws stops the rest, and
                // the exception is not passed on to the caller.
                EventsHelper.Fire(eventMethods, sender, args);
            }
            //Exceptions thrown by the event handlers are not passed on to the caller
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fire all events in current EventPool, with no event arguments and no event senders
        /// </summary>
        public virtual void FireAll()
        {
            FireAll(null, null);
        }

        /// <summary>
        /// Fire all events in current EventPool, with no event arguments and with event senders
        /// </summary>
        public virtual void FireAll(object sender)
        {
            FireAll(sender, null);
        }

        /// <summary>
        /// Fire all events in current EventPool, with event arguments and no event senders
        /// </summary>
        public virtual void FireAll(EventArgs args)
        {
            FireAll(null, args);
        }

        /// <summary>
        /// Fire all events in current EventPool, with event arguments and with event senders
        /// </summary>
        public virtual void FireAll(object sender, EventArgs args)
        {
            // Wait to get read lock access of the object
            while (!_syncObject.TryAcquireReaderLock(GlobalRandomNumber.Next(50, 150)))
            {
                // Release current thread timeslice
                System.Threading.Thread.Sleep(0);
            }
            // The snapshot holds one entry per tag, including nulls for tags without handlers,
            // which Fire skips.
            List<Delegate> eventsCopy = new List<Delegate>(eventTagToDelegateMap.Count);
            //Copy the delegates which have to be fired (to make sure that no unpublishing or unsubscribing will change the eventTagToDelegateMap when we loop through it)
            try
            {
                foreach (DictionaryEntry entry in eventTagToDelegateMap)
                {
                    eventsCopy.Add(entry.Value as Delegate);
                }
            }
            finally
            {
                _syncObject.ReleaseReaderLock();
            }
            // Unlike FireEvent, a handler exception propagates to the caller and the remaining
            // tags are not fired.
            foreach (Delegate currDelegate in eventsCopy)
            {
                try
                {
                    EventsHelper.Fire(currDelegate, sender, args);
                }
                catch (Exception t)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Implementation according to IDisposable
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Implementation according to IDisposable
        /// </summary>
        /// <param name="disposing">True if called from Dispose, false if called from the finalizer</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the lock is released and the map is left as it is. The null check makes a
            // second Dispose a no-op.
            _disposed = true;
            if (_syncObject != null)
            {
                _syncObject.Dispose();
                _syncObject = null;
            }
        }

        /// <summary>
        /// Specifies whether this object is disposed or not
        /// </summary>
        protected bool IsDisposed
        {
            get { return _disposed; }
        }

        private static class EventsHelper
        {
            public static void Fire(Delegate del, params object[] args)
            {
                if (del != null)
                {
                    // DynamicInvoke receives (sender, args) as the params array. An exception
                    // thrown by a handler arrives wrapped in a TargetInvocationException.
                    foreach (Delegate tempDel in del.GetInvocationList())
                    {
                        try
                        {
                            tempDel.DynamicInvoke(args);
                        }
                        catch (Exception ex)
                        {
                            throw;
                        }
                    }
                }
            }
        }

    }

} // namespace PellaLor.Common.Threading
