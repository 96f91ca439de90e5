/*
 * Binds a page to the app service's current event. Joining, leaving and refreshing run through
 * commands that call the service or the event model, and each change of EventModel rebuilds the
 * title, the joined flag and the banner, description, website and performance properties derived
 * from it. Performances are paged twenty at a time through NextPageUri, which is cleared before a
 * first load or refresh and carried forward by load-more. Command availability is re-queried
 * whenever the join code, the joined state or the loading state changes.
 */
using Rallania.Forms;
using Rallania.Forms.ObjectModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ElnoRex.Common;
using ElnoRex.Common.Models;
using ElnoRex.Common.Resx;
using Xamarin.Forms;

namespace ElnoRex.Common.ViewModels
{
  public class EventViewModel : EventBaseViewModel
  {
    /// <summary>
    /// Page size passed to EventModel.LoadPerformancesAsync by all three loaders below.
    /// </summary>
    public const int PERFORMANCES_PER_PAGE = 20;

    public EventViewModel()
    {
      Title = AppResources.EventPageTitle;  // Initial value

      var appService = (Application.Current as App).Service;

      // Join is offered only while not joined and once a non-blank code is entered; the JoinCode
      // and HasJoinedEvent setters call ChangeCanExecute so the button tracks both.
      JoinEventCommand = new Command(
        async nothing => await JoinEventAsync(),
        nothing => !HasJoinedEvent && !String.IsNullOrWhiteSpace(JoinCode));

      LeaveEventCommand = new Command(
        nothing => LeaveEvent(),
        nothing => HasJoinedEvent);

      // Unavailable while a load runs; the OnLoad overrides at the end re-query it as loading
      // starts and stops.
      RefreshEventCommand = new Command(
        async nothing => await RefreshEventAsync(),
        nothing => !IsLoading);

      // Assigned after the commands exist, since the setter's change path reaches HasJoinedEvent,
      // whose callback casts and calls the join and leave commands.
      EventModel = appService.CurrentEventModel;

      UpdateBalanceInfo();
      // Senders publish the old and the fetched instance; when ReplacePerformance reports false
      // the whole event is refreshed instead, unless a load is already running.
      MessagingCenter.Subscribe<PerformanceModel, PerformanceModel>(
        this,
        "Fetched",
        (oldPerformance, newPerformance) => {
          // A "Fetched" message arriving after the event was left finds no EventModel and is
          // dropped.
          if (EventModel != null &&
              !EventModel.ReplacePerformance(oldPerformance, newPerformance) &&
              RefreshEventCommand.CanExecute(null))
          {
            RefreshEventCommand.Execute(null);
          }
        });
    }

    public ICommand JoinEventCommand { get; protected set; }

    public async Task JoinEventAsync()
    {
      // The join command is handed to LoadAsync as its context.
      await LoadAsync(go: go, context: JoinEventCommand);

      async Task go(object context, bool more, bool refresh)
      {
        var appService = (Application.Current as App).Service;
        // Trimmed so surrounding whitespace is not sent; the CanExecute check already rejects an
        // all-blank code.
        await appService.JoinEventAsync(JoinCode.Trim());
        // Read back from the service after joining, which sets the title and joined flag. User
        // details and the first page then load in that order, both relying on EventModel being
        // set.
        EventModel = appService.CurrentEventModel;
        await RefreshEventUserDetailsAsync();
        await LoadPerformancesAsync();
      }
    }

    public ICommand LeaveEventCommand { get; protected set; }

    public void LeaveEvent()
    {
      var appService = (Application.Current as App).Service;
      appService.LeaveEvent();
      // Reading the service's current model back, rather than assigning a value here, keeps this
      // view model in step with what the service now holds.
      EventModel = appService.CurrentEventModel;
    }

    public const string JoinCodePropertyName = "JoinCode";
    private string joinCode = String.Empty;
    public string JoinCode
    {
      get
      {
        return joinCode;
      }

      set
      {
        SetProperty(ref joinCode, value,
            JoinCodePropertyName,
            newValue =>
            {
              ((Command)JoinEventCommand).ChangeCanExecute();
            });
      }
    }

    public const string EventModelPropertyName = "EventModel";
    private EventModel eventModel;
    public EventModel EventModel
    {
      get
      {
        return eventModel;
      }

      set
      {
        SetProperty(ref eventModel, value,
            EventModelPropertyName,
            newValue =>
            {
              UpdateEvent(newValue);
            });
      }
    }

    /// <summary>
    /// Null means no event: the joined flag drops and the resource title returns; otherwise the
    /// event's name becomes the title.
    /// </summary>
    protected void UpdateEvent(EventModel newValue)
    {
      if (newValue != null)
      {
        HasJoinedEvent = true;
        Title = newValue.Name;
      }
      else
      {
        HasJoinedEvent = false;
        Title = AppResources.EventPageTitle;  // Restore initial value
      }

      Invalidate();

      // The computed properties below read EventModel and have no setters, so their change
      // notifications must be raised here.
      OnPropertyChanged(PerformancesPropertyName);

      OnPropertyChanged(BannerSourcePropertyName);
      OnPropertyChanged(HasCustomBannerPropertyName);
      OnPropertyChanged(HasDescriptionPropertyName);
      OnPropertyChanged(HasWebsitePropertyName);
      OnPropertyChanged(WebsitePropertyName);
    }

    public const string HasJoinedEventPropertyName = "HasJoinedEvent";
    private bool hasJoinedEvent = false;
    public bool HasJoinedEvent
    {
      get
      {
        return hasJoinedEvent;
      }

      protected set
      {
        SetProperty(ref hasJoinedEvent, value,
            HasJoinedEventPropertyName,
            newValue =>
            {
              ((Command)JoinEventCommand).ChangeCanExecute();
              ((Command)LeaveEventCommand).ChangeCanExecute();
              // ShouldJoinEvent is computed from HasJoinedEvent and needs its own notification.
              OnPropertyChanged(ShouldJoinEventPropertyName);
            });
      }
    }

    public const string ShouldJoinEventPropertyName = "ShouldJoinEvent";
    public bool ShouldJoinEvent
    {
      get
      {
        return !HasJoinedEvent;
      }

      protected set
      {
        // Writes the inverse, so ShouldJoinEvent and HasJoinedEvent can never disagree.
        HasJoinedEvent = !value;
      }
    }

    public const string HasCustomBannerPropertyName = "HasCustomBanner";
    public bool HasCustomBanner
    {
      get
      {
        return EventModel != null && null != EventModel.BannerUrl;
      }
    }

    public const string BannerSourcePropertyName = "BannerSource";
    public string BannerSource
    {
      get
      {
        // With a BannerUrl the absolute URI string is returned; otherwise, including when no event
        // is joined, AppStyle.DefaultBannerSource.
        return HasCustomBanner ? EventModel.BannerUrl.AbsoluteUri : AppStyle.DefaultBannerSource;
      }
    }

    public const string HasDescriptionPropertyName = "HasDescription";
    public bool HasDescription
    {
      get
      {
        // An empty description counts as none.
        return EventModel != null && !string.IsNullOrEmpty(EventModel.Description);
      }
    }

    public const string HasWebsitePropertyName = "HasWebsite";
    public bool HasWebsite
    {
      get
      {
        return EventModel != null && null != EventModel.Website;
      }
    }

    public const string WebsitePropertyName = "Website";
    public string Website
    {
      get { return EventModel == null ? null : EventModel.Website; }
    }

    public const string PerformancesPropertyName = "Performances";
    public ObservableCollection<ObservableGroupCollection<PerformanceModel>> Performances
    {
      get
      {
        // Null while no event is joined.
        return EventModel == null ? null : EventModel.GroupedPerformances;
      }
    }

    /// <summary>
    /// Compares against the last item of the last group; with groups [A, B] and [C], only C gives
    /// true. A null or empty list gives false.
    /// </summary>
    public bool IsLastPerformance(PerformanceModel performanceModel)
    {
      var performances = Performances;
      if (null == performances || performances.Count == 0)
      {
        return false;
      }
      var lastGroup = performances.Last();
      return lastGroup.Last() == performanceModel;
    }

    public async Task LoadPerformancesAsync()
    {
      // Cleared so the first page is requested rather than continuing an earlier cursor; the
      // returned next-page URI is kept for LoadMorePerformancesAsync.
      NextPageUri = null;
      await LoadAsync(go: go);

      async Task go(object context, bool more, bool refresh)
      {
        NextPageUri = await EventModel.LoadPerformancesAsync(NextPageUri, PERFORMANCES_PER_PAGE);
      }
    }

    public async Task LoadMorePerformancesAsync()
    {
      // NextPageUri is left as is, so the request continues after the last page loaded.
      await LoadMoreAsync(go: go);

      async Task go(object context, bool more, bool refresh)
      {
        NextPageUri = await EventModel.LoadPerformancesAsync(NextPageUri, PERFORMANCES_PER_PAGE);
      }
    }

    public ICommand RefreshEventCommand { get; protected set; }

    public async Task RefreshEventAsync()
    {
      // A refresh restarts paging from the first page.
      NextPageUri = null;
      await RefreshAsync(go: go);

      async Task go(object context, bool more, bool refresh)
      {
        // The fetched event replaces the current one, raising all derived notifications, before
        // details and the first page load from the new instance.
        EventModel = await EventModel.FetchAsync<EventModel>();
        await RefreshEventUserDetailsAsync();
        NextPageUri = await EventModel.LoadPerformancesAsync(NextPageUri, PERFORMANCES_PER_PAGE);
      }
    }

    protected override void OnLoadStarted(object context, bool more, bool refresh)
    {
      // The base handler runs first, then the refresh command is re-queried because its CanExecute
      // reads IsLoading.
      base.OnLoadStarted(context, more, refresh);

      ((Command)RefreshEventCommand).ChangeCanExecute();
    }

    protected override void OnLoadFinished(object context, bool more, bool refresh)
    {
      // Re-queried so refresh becomes available again once loading ends.
      base.OnLoadFinished(context, more, refresh);

      ((Command)RefreshEventCommand).ChangeCanExecute();
    }

    protected override void OnLoadFailed(object context, bool more, bool refresh, Exception failure)
    {
      // A failed load must also re-enable refresh, or the command would stay unavailable.
      base.OnLoadFailed(context, more, refresh, failure);

      ((Command)RefreshEventCommand).ChangeCanExecute();
    }
  }
}
