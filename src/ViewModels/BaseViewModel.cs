using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace mivanor.ViewModels
{
    /// <summary>
    /// What every view model shares: PropertyChanged and the IsBusy flag that guards a running load.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _IsBusy;
        public bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                if (_IsBusy == value)
                    return;

                _IsBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
