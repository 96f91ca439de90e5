/*
 * Counts the running loads by kind and derives each busy flag from its count, so overlapping or
 * nested loads stay visible until the last one ends. Every load goes through RunAsync, which
 * raises the counters and flags and fires LoadStarted. It then awaits the caller's delegate,
 * lowers the counters, and fires LoadFinished, or LoadFailed with the caught exception. Only a
 * successful load sets hasLoaded, and hasLoaded decides whether a plain load counts as a first
 * load; Invalidate clears it. CanLoadMore has no field, so the setters of IsLoading and
 * NextPageUri raise its change.
 */
using System;
using System.Threading.Tasks;

namespace Rallania.Forms.ViewModels {
  /// <summary>
  /// A view model that loads through LoadAsync, LoadMoreAsync and RefreshAsync and publishes the
  /// state of its loads for spinners, pull-to-refresh and paging. Loads may nest: one started
  /// inside another runs, and the flags stay set until the outermost of their kind ends.
  /// </summary>
  public class LoadableViewModel : BaseViewModel {
    public event LoadStartedEventHandler LoadStarted;
    public event LoadFinishedEventHandler LoadFinished;
    public event LoadFailedEventHandler LoadFailed;

    /// <summary>
    /// These counts are in-progress loads, in total and per kind; UpdateFlags makes each flag true
    /// while its count is above zero.
    /// </summary>
    private int runningLoads;
    private int runningFirstLoads;
    private int runningMoreLoads;
    private int runningRefreshes;
    /// <summary>
    /// Set only by a successful load; a failed load leaves it as it was.
    /// </summary>
    private bool hasLoaded;

    public const string IsLoadingPropertyName = "IsLoading";
    private bool isLoading;
    public virtual bool IsLoading {
      get { return isLoading; }
      // CanLoadMore reads IsLoading, so its change is raised as well, and only when IsLoading
      // really changes.
      set { SetProperty(ref isLoading, value, IsLoadingPropertyName, newValue => OnPropertyChanged(CanLoadMorePropertyName)); }
    }

    public const string IsLoadingFirstTimePropertyName = "IsLoadingFirstTime";
    private bool isLoadingFirstTime;
    public bool IsLoadingFirstTime {
      get { return isLoadingFirstTime; }
      private set { SetProperty(ref isLoadingFirstTime, value, IsLoadingFirstTimePropertyName); }
    }

    public const string IsLoadingMorePropertyName = "IsLoadingMore";
    private bool isLoadingMore;
    public bool IsLoadingMore {
      get { return isLoadingMore; }
      private set { SetProperty(ref isLoadingMore, value, IsLoadingMorePropertyName); }
    }

    public const string IsRefreshingPropertyName = "IsRefreshing";
    private bool isRefreshing;
    public bool IsRefreshing {
      get { return isRefreshing; }
      private set { SetProperty(ref isRefreshing, value, IsRefreshingPropertyName); }
    }

    public const string NextPageUriPropertyName = "NextPageUri";
    private Uri nextPageUri;
    public Uri NextPageUri {
      get { return nextPageUri; }
      set { SetProperty(ref nextPageUri, value, NextPageUriPropertyName, newValue => OnPropertyChanged(CanLoadMorePropertyName)); }
    }

    public const string CanLoadMorePropertyName = "CanLoadMore";
    public bool CanLoadMore {
      get { return NextPageUri != null && !IsLoading; }
    }

    /// <summary>
    /// Forgets that anything was loaded, so the next LoadAsync counts as a first load again.
    /// </summary>
    public void Invalidate() {
      hasLoaded = false;
    }

    public Task LoadAsync(Func<object, bool, bool, Task> go, object context = null) {
      return RunAsync(go, context, false, false);
    }

    public Task LoadMoreAsync(Func<object, bool, bool, Task> go) {
      return RunAsync(go, null, true, false);
    }

    public Task RefreshAsync(Func<object, bool, bool, Task> go) {
      return RunAsync(go, null, false, true);
    }

    private async Task RunAsync(Func<object, bool, bool, Task> go, object context, bool more, bool refresh) {
      // A plain load is a first load only before any load has succeeded. For example, after a
      // failed first LoadAsync, the next LoadAsync counts as first again.
      var firstTime = !more && !refresh && !hasLoaded;
      runningLoads++;
      if (firstTime) runningFirstLoads++;
      if (more) runningMoreLoads++;
      if (refresh) runningRefreshes++;
      // The flags are updated before LoadStarted fires, so handlers already see the new state.
      UpdateFlags();
      OnLoadStarted(context, more, refresh);

      Exception failure = null;
      try {
        await go(context, more, refresh);
        hasLoaded = true;
      } catch (Exception e) {
        failure = e;
      }

      // The counters drop on success and failure alike, so no flag stays set. With two overlapping
      // refreshes the count goes 2, 1, 0, and IsRefreshing stays true until both have ended.
      runningLoads--;
      if (firstTime) runningFirstLoads--;
      if (more) runningMoreLoads--;
      if (refresh) runningRefreshes--;
      UpdateFlags();
      if (failure == null) {
        OnLoadFinished(context, more, refresh);
      } else {
        OnLoadFailed(context, more, refresh, failure);
      }
    }

    private void UpdateFlags() {
      IsLoading = runningLoads > 0;
      IsLoadingFirstTime = runningFirstLoads > 0;
      IsLoadingMore = runningMoreLoads > 0;
      IsRefreshing = runningRefreshes > 0;
    }

    protected virtual void OnLoadStarted(object context, bool more, bool refresh) {
      LoadStarted?.Invoke(this, new LoadStartedEventArgs(context, more, refresh));
    }

    protected virtual void OnLoadFinished(object context, bool more, bool refresh) {
      LoadFinished?.Invoke(this, new LoadFinishedEventArgs(context, more, refresh));
    }

    protected virtual void OnLoadFailed(object context, bool more, bool refresh, Exception failure) {
      LoadFailed?.Invoke(this, new LoadFailedEventArgs(context, more, refresh, failure));
    }
  }
}
