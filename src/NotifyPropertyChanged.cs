/*
 * Raises PropertyChanged when a setter stores a new value, naming the calling property.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DaldeNor
{
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyOfPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual bool Set<T>(ref T oldValue, T newValue, [CallerMemberName] string propertyName = null)
        {
            // A null old value never compares equal, so storing into a null field always assigns
            // and raises the event, even when the new value is also null.
            if (oldValue?.Equals(newValue) ?? false)
                return false;

            oldValue = newValue;

            if (propertyName != null)
                NotifyOfPropertyChange(propertyName);

            return true;
        }
    }
}
