/*
 * Delegate type for handlers that take a sender object and LoadFinishedEventArgs.
 */
namespace Rallania.Forms.ViewModels {
  public delegate void LoadFinishedEventHandler(object sender, LoadFinishedEventArgs e);
}
