/*
 * Base for view models: calling OnPropertyChanged with a property name raises PropertyChanged for
 * bindings; setting User raises nothing.
 */
using PelteTo.Models;
using System.ComponentModel;

namespace PelteTo
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public UserData User { get; set; }

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
