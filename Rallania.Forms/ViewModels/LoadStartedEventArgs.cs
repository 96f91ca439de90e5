/*
 * Load-started arguments add nothing of their own and pass context, more and refresh to
 * LoadEventArgs.
 */
namespace Rallania.Forms.ViewModels {
  public class LoadStartedEventArgs : LoadEventArgs {
    public LoadStartedEventArgs(object context, bool more, bool refresh) : base(context, more, refresh) { }
  }
}
