/*
 * Checks the loading lifecycle of LoadableViewModel. Events logged by the constructor and a Flags
 * string of IsLoading, IsLoadingFirstTime, IsLoadingMore and IsRefreshing show the order of start,
 * work, and finish or failure. Each load passes its context and its more and refresh kind to the
 * work delegate; a failure is raised as LoadFailed instead of being thrown; a nested load leaves
 * the outer flags in place after it ends. CanLoadMore follows NextPageUri and whether a load is
 * running.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rallania.Forms.ViewModels;
using Xunit;

namespace ElnoRex.Tests.Forms
{
    public class LoadableViewModelTests
    {
        private readonly LoadableViewModel viewModel = new LoadableViewModel();
        private readonly List<string> log = new List<string>();

        public LoadableViewModelTests()
        {
            // Each handler appends one line, so log holds events and work lines in the order they
            // happened.
            viewModel.LoadStarted += (sender, e) => log.Add($"started {e.Context} {e.More} {e.Refresh}");
            viewModel.LoadFinished += (sender, e) => log.Add($"finished {e.Context} {e.More} {e.Refresh}");
            viewModel.LoadFailed += (sender, e) => log.Add($"failed {e.Context} {e.Failure.Message}");
        }

        private string Flags()
        {
            // Four booleans in a fixed order, so "True True False False" means a running first
            // load that is neither a load-more nor a refresh.
            return $"{viewModel.IsLoading} {viewModel.IsLoadingFirstTime} {viewModel.IsLoadingMore} {viewModel.IsRefreshing}";
        }

        [Fact]
        public async Task FirstLoadSetsItsFlagsAndReportsStartedThenFinished()
        {
            var changed = new List<string>();
            viewModel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            await viewModel.LoadAsync(async (context, more, refresh) =>
            {
                log.Add($"go {context} {more} {refresh} {Flags()}");
                await Task.Yield();
            }, "ctx");

            // Inside the first load, IsLoading and IsLoadingFirstTime are true; after it finishes,
            // all four are false again.
            Assert.Equal(new[] { "started ctx False False", "go ctx False False True True False False", "finished ctx False False" }, log);
            Assert.Equal("False False False False", Flags());
            Assert.Contains("IsLoading", changed);
            Assert.Contains("IsLoadingFirstTime", changed);

            // Once a load has finished, the next is no first load until Invalidate.
            await viewModel.LoadAsync((context, more, refresh) => { log.Add(Flags()); return Task.CompletedTask; });
            viewModel.Invalidate();
            await viewModel.LoadAsync((context, more, refresh) => { log.Add(Flags()); return Task.CompletedTask; });
            // log[4] is the second load's work line, after its started entry at index 3; log[7] is
            // the same line for the load after Invalidate.
            Assert.Equal("True False False False", log[4]);
            Assert.Equal("True True False False", log[7]);
        }

        [Fact]
        public async Task FailedLoadIsReportedNotThrownAndStillCountsAsFirst()
        {
            // The delegate throws; the view model reports this through LoadFailed and returns
            // normally.
            await viewModel.LoadAsync((context, more, refresh) => throw new InvalidOperationException("boom"), "ctx");

            Assert.Equal(new[] { "started ctx False False", "failed ctx boom" }, log);
            Assert.Equal("False False False False", Flags());

            await viewModel.LoadAsync((context, more, refresh) => { log.Add(Flags()); return Task.CompletedTask; });
            // A failed load never finished, so the next load is still a first one: log[2] is its
            // started entry and log[3] its work line.
            Assert.Equal("True True False False", log[3]);
        }

        [Fact]
        public async Task MoreAndRefreshPassTheirKindAndSetTheirFlag()
        {
            // Context is left null, which gives the double space in the started and finished lines
            // below.
            await viewModel.LoadMoreAsync((context, more, refresh) => { log.Add($"go {more} {refresh} {Flags()}"); return Task.CompletedTask; });
            await viewModel.RefreshAsync((context, more, refresh) => { log.Add($"go {more} {refresh} {Flags()}"); return Task.CompletedTask; });

            Assert.Equal(new[]
            {
                "started  True False", "go True False True False True False", "finished  True False",
                "started  False True", "go False True True False False True", "finished  False True"
            }, log);
        }

        [Fact]
        public async Task LoadStartedInsideAnotherRunsAndFlagsLastUntilTheOuterEnds()
        {
            await viewModel.RefreshAsync(async (context, more, refresh) =>
            {
                await viewModel.LoadAsync((c, m, r) => { log.Add("inner " + Flags()); return Task.CompletedTask; }, "inner");
                log.Add("after inner " + Flags());
            });

            // The inner load runs as a first plain load while IsRefreshing stays true; once it
            // finishes, IsLoading stays true because the outer refresh has not ended.
            Assert.Equal(new[]
            {
                "started  False True", "started inner False False", "inner True True False True",
                "finished inner False False", "after inner True False False True", "finished  False True"
            }, log);
            // Everything clears only when the outer refresh ends.
            Assert.Equal("False False False False", Flags());
        }

        [Fact]
        public async Task CanLoadMoreWhileANextPageIsKnownAndNoLoadRuns()
        {
            var changed = new List<string>();
            viewModel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // Without a next page there is nothing more to load.
            Assert.False(viewModel.CanLoadMore);

            viewModel.NextPageUri = new Uri("http://127.0.0.1/next");
            Assert.True(viewModel.CanLoadMore);
            Assert.Contains("CanLoadMore", changed);

            await viewModel.LoadMoreAsync((context, more, refresh) =>
            {
                // While a load runs, CanLoadMore is false even though NextPageUri is still set.
                log.Add("during " + viewModel.CanLoadMore);
                // Clearing the URI marks the last page, so CanLoadMore stays false afterwards.
                viewModel.NextPageUri = null;
                return Task.CompletedTask;
            });
            Assert.Contains("during False", log);
            Assert.False(viewModel.CanLoadMore);
        }
    }
}
