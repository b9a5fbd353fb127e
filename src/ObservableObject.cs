using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Launcher
{
    /// <summary>
    /// Raises PropertyChanged when a property set through SetAndNotify takes a new value; setting
    /// the same value again raises nothing.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetAndNotify<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
