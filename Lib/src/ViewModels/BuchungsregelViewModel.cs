/*
 * Read-only display wrapper around a booking rule that exposes its name, account and building
 * texts as columns. Browsable(false) hides the wrapped model from property-based column
 * generation. GetCollection wraps each non-null rule of a list, keeping their order.
 */
using System.Linq;
using Lib.Annotations;
using Lib.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Lib.Enums;

namespace Lib.ViewModels
{
    public class BuchungsregelViewModel
    {
        [NotNull]
        private readonly Buchungsregel _original;

        public BuchungsregelViewModel([NotNull]Buchungsregel buchungsregel)
        {
            _original = buchungsregel;
        }

        [Browsable(false)]
        [NotNull]
        public Buchungsregel Original
        {
            get
            {
                return _original;
            }
        }

        public string Name
        {
            get
            {
                return _original.Bezeichnung;
            }
        }

        public string Buchungskonto
        {
            get
            {
                // Formatted as type, a colon, a space, then the label. A null label leaves only
                // the type followed by ": ".
                return $"{_original.BuchungskontoType}: {_original.Kontobezeichnung}";
            }
        }

        public string Gebäude
        {
            get
            {
                return _original.Gebäudebezeichnung;
            }
        }

        public static ObservableCollection<BuchungsregelViewModel> GetCollection([NotNull] List<Buchungsregel> data)
        {
            var result = new ObservableCollection<BuchungsregelViewModel>();
            // Null entries are skipped, so the result can hold fewer items than the input.
            foreach (var regel in data.Where(x => x != null))
            {
                result.Add(new BuchungsregelViewModel(regel));
            }

            return result;
        }
    }
}
