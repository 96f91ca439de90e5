using System;

namespace Rallania.Forms.ViewModels {
  /// <summary>
  /// Raised when a load throws; Failure is the exception, which is not rethrown.
  /// </summary>
  public class LoadFailedEventArgs : LoadEventArgs {
    public LoadFailedEventArgs(object context, bool more, bool refresh, Exception failure) : base(context, more, refresh) {
      Failure = failure;
    }

    public Exception Failure { get; }
  }
}
