using System;

namespace Rallania.Forms.ViewModels {
  /// <summary>
  /// What a load was started with: the caller's context and whether it loads more or refreshes.
  /// </summary>
  public class LoadEventArgs : EventArgs {
    public LoadEventArgs(object context, bool more, bool refresh) {
      Context = context;
      More = more;
      Refresh = refresh;
    }

    public object Context { get; }
    public bool More { get; }
    public bool Refresh { get; }
  }
}
