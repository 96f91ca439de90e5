using System.Windows.Input;

namespace Rallania.Forms.ViewModels {
  public static class CommandExtensions {
    /// <summary>
    /// Runs the command with no parameter.
    /// </summary>
    public static void Execute(this ICommand command) {
      command.Execute(null);
    }
  }
}
