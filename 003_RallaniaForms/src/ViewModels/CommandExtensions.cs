using System.Threading.Tasks;
using System.Windows.Input;

namespace Rallania.Forms.ViewModels {
  public static class CommandExtensions {
    /// <summary>
    /// Runs the command with no parameter.
    /// </summary>
    public static void Execute(this ICommand command) {
      command.Execute(null);
    }

    /// <summary>
    /// Runs the command with no parameter; the task is done once Execute returns, so work the
    /// command itself starts in the background is not awaited.
    /// </summary>
    public static Task ExecuteAsync(this ICommand command) {
      command.Execute(null);
      return Task.CompletedTask;
    }
  }
}
