/*
 * Delegate type for handlers that take a sender object and LoadFailedEventArgs.
 */
namespace Rallania.Forms.ViewModels {
  public delegate void LoadFailedEventHandler(object sender, LoadFailedEventArgs e);
}
