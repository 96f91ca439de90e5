using System.Threading.Tasks;
using Rallania.Forms.ViewModels;
using Xamarin.Forms;

namespace Rallania.Forms.Views {
  /// <summary>
  /// A page bound to its loadable view model; it listens to the view model's load events only
  /// while it is on screen.
  /// </summary>
  public class LoadablePage<TViewModel> : ContentPage where TViewModel : LoadableViewModel {
    public LoadablePage(TViewModel viewModel) {
      ViewModel = viewModel;
      BindingContext = viewModel;
    }

    public TViewModel ViewModel { get; }

    protected override void OnAppearing() {
      base.OnAppearing();
      AttachEventHandlers();
    }

    protected override void OnDisappearing() {
      DetachEventHandlers();
      base.OnDisappearing();
    }

    protected virtual void AttachEventHandlers() { }

    protected virtual void DetachEventHandlers() { }

    /// <summary>
    /// Scrolls the nearest enclosing ScrollView until entry is visible; without one it does nothing.
    /// </summary>
    protected async Task ScrollToEntry(VisualElement entry) {
      var parent = entry.Parent;
      while (parent != null && !(parent is ScrollView)) parent = parent.Parent;
      if (parent != null) await ((ScrollView)parent).ScrollToAsync(entry, ScrollToPosition.MakeVisible, false);
    }
  }
}
