using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Rallania.Forms.ViewModels {
  public class BaseViewModel : INotifyPropertyChanged {
    public event PropertyChangedEventHandler PropertyChanged;

    public const string TitlePropertyName = "Title";
    private string title = string.Empty;
    public string Title {
      get { return title; }
      set { SetProperty(ref title, value, TitlePropertyName); }
    }

    /// <summary>
    /// Stores value and, only when it differs from the field, raises the change and then calls
    /// onChanged with the new value.
    /// </summary>
    protected void SetProperty<T>(ref T field, T value, string propertyName, Action<T> onChanged = null) {
      if (EqualityComparer<T>.Default.Equals(field, value)) return;
      field = value;
      OnPropertyChanged(propertyName);
      onChanged?.Invoke(value);
    }

    protected virtual void OnPropertyChanged(string propertyName) {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
