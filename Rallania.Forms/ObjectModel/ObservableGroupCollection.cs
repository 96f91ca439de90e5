using System.Collections.ObjectModel;

namespace Rallania.Forms.ObjectModel {
  /// <summary>
  /// One group of a grouped list, with the header texts its template binds.
  /// </summary>
  public class ObservableGroupCollection<T> : ObservableCollection<T> {
    public ObservableGroupCollection(string groupName) : this(groupName, null) { }

    public ObservableGroupCollection(string groupName, string groupShortName) {
      GroupName = groupName;
      GroupShortName = groupShortName;
    }

    public string GroupName { get; }
    public string GroupShortName { get; }
    public bool HasGroupShortName {
      get { return !string.IsNullOrEmpty(GroupShortName); }
    }
  }
}
