/*
 * Holds the text of an info entry of one category, linked to an address, apartment or building.
 * Only Inhalt raises change notifications; the ids are plain properties.
 */
using Lib.ViewModels;

namespace Lib.Model
{
    public class Info : EditableViewModel
    {
        private string _inhalt;

        public int InfokategorieId { get; set; }
        public int? AdresseId { get; set; }
        public int? WohnungId { get; set; }
        public int? GebäudeId { get; set; }

        public string Inhalt
        {
            get => _inhalt;
            set
            {
                if (value == _inhalt)
                    return;
                _inhalt = value;
                OnPropertyChanged();
            }
        }
    }
}
