/*
 * Delegate type for handlers that take a sender object and LoadStartedEventArgs.
 */
namespace Rallania.Forms.ViewModels {
  public delegate void LoadStartedEventHandler(object sender, LoadStartedEventArgs e);
}
