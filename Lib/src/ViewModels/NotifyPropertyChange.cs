/*
 * Minimal INotifyPropertyChanged base. CallerMemberName supplies the calling property's name when
 * a setter omits the argument.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lib.ViewModels
{
    public class NotifyPropertyChange : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
