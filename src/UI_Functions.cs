using System.ComponentModel;

namespace UI_Functions
{
    public class base_vm : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        // Tell the bindings that a property has a new value
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
