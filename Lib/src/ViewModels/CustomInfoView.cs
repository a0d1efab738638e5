/*
 * Pairs an Info with its category for display. The category supplies Bezeichnung, and Info reads
 * and writes Original.Inhalt directly, raising a notification only when the text actually changes.
 */
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels
{
    public class CustomInfoView : BaseViewModel
    {
        [NotNull]
        public Info Original { get; }
     
        [NotNull]
        public InfoKategorie Categorie { get; }

        public CustomInfoView([NotNull] Info info, [NotNull] InfoKategorie categorie)
        {
            Original = info;
            Categorie = categorie;
        }

        public string Bezeichnung => Categorie.Bezeichnung;

        public string Info
        {
            get => Original.Inhalt;
            set
            {
                if(value == Original.Inhalt)
                {
                    return;
                }
                Original.Inhalt = value;
                OnPropertyChanged();
            }
        }
    }
}
