/*
 * Wraps a building for display. ToString returns BezeichnungMitNummer, so list controls show that
 * text. Original is hidden from property grids, and GetList wraps a list of buildings while
 * skipping null entries.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels
{
    public class GebäudeViewModel
    {
        [NotNull]
        private readonly Gebäude _gebäude;

        public GebäudeViewModel([NotNull] Gebäude gebäude)
        {
            _gebäude = gebäude;
        }

        [Browsable(false)]
        [NotNull]
        public Gebäude Original => _gebäude;

        public int Id => _gebäude.Id;

        [NotNull]
        public string Bezeichnung => _gebäude.BezeichnungMitNummer;

        public override string ToString()
        {
            return Bezeichnung;
        }

        [NotNull]
        public static List<GebäudeViewModel> GetList([NotNull] List<Gebäude> list)
        {
            List<GebäudeViewModel> ret = new List<GebäudeViewModel>();
            foreach (var g in list)
            {
                // Null entries are dropped, so the result can be shorter than the input.
                if(g!=null) ret.Add(new GebäudeViewModel(g));
            }
            return ret;
        }
    }
}
