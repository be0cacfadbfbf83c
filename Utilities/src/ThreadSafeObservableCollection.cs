/*
 * Raises CollectionChanged on the thread of each subscriber's dispatcher. Adding a handler stores
 * it with the Dispatcher of the subscribing thread, or null if that thread has none.
 * OnCollectionChanged copies the handlers under a lock and calls each one synchronously, through
 * Dispatcher.Invoke at DataBind priority when a dispatcher was captured, so bound views get
 * notifications on their own thread when the collection changes elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace Utilities
{
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        private readonly Dictionary<NotifyCollectionChangedEventHandler, CollectionChangedWrapperEventData> collectionChangedHandlers;

        public ThreadSafeObservableCollection()
        {
            this.collectionChangedHandlers = new Dictionary<NotifyCollectionChangedEventHandler, CollectionChangedWrapperEventData>();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            KeyValuePair<NotifyCollectionChangedEventHandler, CollectionChangedWrapperEventData>[] handlers;
            // The snapshot lets handlers subscribe or unsubscribe during a notification without
            // changing the dictionary being iterated.
            lock (this.collectionChangedHandlers) handlers = this.collectionChangedHandlers.ToArray();

            if (handlers.Length > 0)
            {
                foreach (var handler in handlers)
                {
                    if (handler.Value.Dispatcher == null)
                    {
                        handler.Value.Action(e);
                    }
                    else
                    {
                        // Invoke blocks until the handler has run on its thread, so handlers run
                        // one after another in snapshot order.
                        handler.Value.Dispatcher.Invoke(handler.Value.Action, DispatcherPriority.DataBind, e);
                    }
                }
            }
        }

        public override event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                // Null when no dispatcher was ever created for this thread; such handlers are
                // called directly on the changing thread.
                var dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
                lock (this.collectionChangedHandlers)
                    this.collectionChangedHandlers.Add(value, new CollectionChangedWrapperEventData(dispatcher, args => value.Invoke(this, args)));
            }

            remove { lock (this.collectionChangedHandlers) this.collectionChangedHandlers.Remove(value); }
        }
    }
}
