// Stand-in for the Syncfusion.DataSource package: a base class for view models that notify
// property changes.
using System.ComponentModel;

namespace Syncfusion.DataSource
{
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
