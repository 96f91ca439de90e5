namespace Rallania.Forms.ViewModels {
  /// <summary>
  /// A list row: the title of its base plus an icon source.
  /// </summary>
  public class CellViewModel : BaseViewModel {
    public const string IconPropertyName = "Icon";
    private string icon;
    public string Icon {
      get { return icon; }
      set { SetProperty(ref icon, value, IconPropertyName); }
    }
  }
}
