/*
 * These tests check that the bulk range methods of ObservableBulkCollection change the contents as
 * expected and that each call raises exactly one Reset notification.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Rallania.Forms.ObjectModel;
using Xunit;

namespace ElnoRex.Tests.Forms
{
    public class ObservableBulkCollectionTests
    {
        [Fact]
        public void RangesRaiseOneResetEach()
        {
            // The item added by the initializer is added before the handler subscribes, so the
            // list only sees events from the range calls.
            var collection = new ObservableBulkCollection<int> { 1 };
            var actions = new List<NotifyCollectionChangedAction>();
            collection.CollectionChanged += (sender, e) => actions.Add(e.Action);

            collection.AddRange(new[] { 2, 3, 4 });
            Assert.Equal(new[] { 1, 2, 3, 4 }, collection);
            Assert.Equal(new[] { NotifyCollectionChangedAction.Reset }, actions);

            // ReplaceRange drops the old items first, so only 7 and 8 remain, and it adds a second
            // Reset.
            collection.ReplaceRange(new[] { 7, 8 });
            Assert.Equal(new[] { 7, 8 }, collection);
            Assert.Equal(new[] { NotifyCollectionChangedAction.Reset, NotifyCollectionChangedAction.Reset }, actions);
        }
    }
}
