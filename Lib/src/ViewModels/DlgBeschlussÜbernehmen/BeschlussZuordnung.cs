/*
 * Holds one row of the assignment table: an Umlagekonto, identified by UmlagekontoId and labelled
 * by Bezeichnung, linked to the chosen Rücklage account in GebäudekontoId. BeschlussViewModel
 * treats a GebäudekontoId of 0 as not yet assigned. The two ids raise PropertyChanged only when
 * their value really changes, and Bezeichnung raises nothing.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Lib.Annotations;

namespace Lib.ViewModels.DlgBeschlussÜbernehmen
{
    public class BeschlussZuordnung : INotifyPropertyChanged
    {
        private int _gebäudekontoId;
        private int _umlagekontoId;

        public string Bezeichnung { get; set; }

        public int UmlagekontoId
        {
            get { return _umlagekontoId; }
            set
            {
                if (value == _umlagekontoId) return;
                _umlagekontoId = value;
                OnPropertyChanged();
            }
        }

        public int GebäudekontoId
        {
            get { return _gebäudekontoId; }
            set
            {
                if (value == _gebäudekontoId) return;
                _gebäudekontoId = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
