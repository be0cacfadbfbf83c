using System;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace Utilities
{
    /// <summary>
    /// What <see cref="ThreadSafeObservableCollection{T}"/> keeps for one subscriber: the
    /// dispatcher of the thread that subscribed (null if that thread has none) and the action that
    /// calls the subscriber's handler.
    /// </summary>
    public class CollectionChangedWrapperEventData
    {
        public CollectionChangedWrapperEventData(Dispatcher dispatcher, Action<NotifyCollectionChangedEventArgs> action)
        {
            Dispatcher = dispatcher;
            Action = action;
        }

        public Dispatcher Dispatcher { get; private set; }

        public Action<NotifyCollectionChangedEventArgs> Action { get; private set; }
    }
}
