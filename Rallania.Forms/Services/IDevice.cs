/*
 * Declares a device contract: display access, app restart, restart depending on an exception, and
 * opening email.
 */
using System;

namespace Rallania.Forms.Services {
  public interface IDevice {
    IDisplay Display { get; }
    void RestartApp();
    void RestartAppIfNeededForException(Exception ex);
    void OpenEmailApp(string title);
  }
}
