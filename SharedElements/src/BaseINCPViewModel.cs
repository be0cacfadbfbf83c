/*
 * Abstract base for view models: derived classes call OnPropertyChanged from a property setter,
 * where CallerMemberName supplies that property's name, and must implement DisposeObject.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SharedElements.Annotations;

namespace SharedElements
{
  public abstract class BaseINCPViewModel : INotifyPropertyChanged
  {
    public abstract void DisposeObject();

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
