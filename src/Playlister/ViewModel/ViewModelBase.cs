using System.ComponentModel;

namespace Playlister.ViewModel
{
    /// <summary>
    /// Base of the view models: tells the view which property changed
    /// </summary>
    class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Changed(string propertyName)
        {
            // Skipped when nothing is subscribed; the name must match the property exactly.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
