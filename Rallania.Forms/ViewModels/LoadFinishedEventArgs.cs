/*
 * Load-finished arguments add nothing of their own and pass context, more and refresh to
 * LoadEventArgs.
 */
namespace Rallania.Forms.ViewModels {
  public class LoadFinishedEventArgs : LoadEventArgs {
    public LoadFinishedEventArgs(object context, bool more, bool refresh) : base(context, more, refresh) { }
  }
}
