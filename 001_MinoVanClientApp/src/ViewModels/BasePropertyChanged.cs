/*
 * Base for view models that raise PropertyChanged; SetProperty assigns a field and notifies only
 * when the value differs.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MinoVan.Client.App.ViewModels
{
    public class BasePropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // The static Equals handles null on either side, so assigning null over null raises
            // nothing and returns false.
            if (Equals(storage, value))
                return false;

            storage = value;
            OnPropertyChanged(propertyName);

            return true;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
