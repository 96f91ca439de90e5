/*
 * Exposes a display scale factor as a read-only double through the interface.
 */
namespace Rallania.Forms.Services {
  public interface IDisplay {
    double Scale { get; }
  }
}
