using System.Collections.Specialized;
using Utilities;
using Xunit;

namespace Tests.Utilities
{
    public class ThreadSafeObservableCollectionTests
    {
        /// <summary>
        /// The test thread has no dispatcher, so the handler runs on the adding thread. (Mono's
        /// Dispatcher.Invoke is not implemented, so the dispatcher branch is checked by reading.)
        /// </summary>
        [Fact]
        public void ASubscriberIsToldOfAnAddAndNotAfterUnsubscribing()
        {
            var collection = new ThreadSafeObservableCollection<string>();
            var calls = 0;
            NotifyCollectionChangedEventArgs args = null;
            NotifyCollectionChangedEventHandler handler = (s, e) => { calls++; args = e; };
            collection.CollectionChanged += handler;

            collection.Add("device");
            collection.CollectionChanged -= handler;
            collection.Add("other");

            Assert.Equal(1, calls);
            Assert.Equal(NotifyCollectionChangedAction.Add, args.Action);
            Assert.Equal("device", args.NewItems[0]);
        }
    }
}
