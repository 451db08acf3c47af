/*
 * Base that raises PropertyChanged; a subclass passes the changed property's name to
 * OnPropertyChanged so bound views refresh.
 */
using System.ComponentModel;

namespace FileRecovery.Controls
{
    public class BaseService : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
