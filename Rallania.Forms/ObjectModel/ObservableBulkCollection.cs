using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Rallania.Forms.ObjectModel {
  /// <summary>
  /// An observable collection that takes a whole range in one change: one reset instead of an
  /// event per item.
  /// </summary>
  public class ObservableBulkCollection<T> : ObservableCollection<T> {
    public void AddRange(IEnumerable<T> collection) {
      CheckReentrancy();
      foreach (var item in collection) Items.Add(item);
      OnReset();
    }

    public void ReplaceRange(IEnumerable<T> collection) {
      CheckReentrancy();
      Items.Clear();
      foreach (var item in collection) Items.Add(item);
      OnReset();
    }

    private void OnReset() {
      OnPropertyChanged(new PropertyChangedEventArgs("Count"));
      OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
  }
}
