/*
 * Wraps a Termin for display as formatted text, with building and flat labels resolved by GetList.
 * GetList left-joins entries to buildings by GebäudeId and to flats by WohnungId, keeping entries
 * that match neither, with empty labels. It builds one view model per joined row. Von and Bis are
 * formatted from the wrapped Termin on each read.
 */
using Lib.Enums;
using Lib.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lib.ViewModels.ctrlTerminplaner
{
    public class TerminViewModel
    {
        public TerminViewModel(Termin termin, string gebäudeBezeichnung, string wohnungBezeichnung)
        {
            Original = termin;
            Gebäude = gebäudeBezeichnung;
            // Collective entries show "siehe Details" instead of the flat label.
            Wohnung = termin.IsSammelTermin ? "siehe Details" : wohnungBezeichnung;
        }

        public Termin Original { get; }
        public string Von => DateToString(Original.Von);
        public string Bis => GetBis();
        public string Gebäude { get; }
        public string Wohnung { get; }
        public string Betreff => Original.Betreff;
        public string Details => Original.Details;
        public string Art => Original.Art.GetDescription();
        public string Ort => Original.Ort;
        public bool IstPrio => Original.IstPrio;
        public bool IstErledigt => Original.ErledigtAm != null;
        public DateTime? ErledigtAm => Original.ErledigtAm;

        private string DateToString(DateTime? dateTime)
        {
            if (dateTime == null)
                return "";
            // The time is shown only when hour or minute is non-zero: a value at 14:30 prints with
            // HH:mm, while one at 00:00 prints the date alone. Seconds play no part in this
            // choice.
            var format = dateTime.Value.Hour != 0 || dateTime.Value.Minute !=0 ? "dd.MM.yyyy HH:mm" : "dd.MM.yyyy";
            return dateTime.Value.ToString(format);
        }

        private string GetBis()
        {
            if (Original.Ganztägig)
            { //wenn ganztaegig, dann sind anfang und ende immer 0:0 uhr, und es soll der 00:00 uhr vom nächsten tag angezeigt werden, oder das datum von bis muss selbst eingesetzt werden
                // For all-day entries, the default end set by the helpers, exactly one day after
                // Von, is shown as empty. Any other end is printed.
                if (Original.Bis == Original.Von.AddDays(1))
                    return "";
                return DateToString(Original.Bis);
            }
            // For timed entries, an end equal to Von is shown as empty.
            if (Original.Bis == Original.Von)
                return "";
            return DateToString(Original.Bis);
        }

        public static List<TerminViewModel> GetList(List<Termin> termine, List<Gebäude> gebäuden, List<Wohnung> wohnungen)
        {
            var result = new List<TerminViewModel>();

            // Duplicate building or flat ids would produce one view model per matching pair.
            var termingebäude = termine.GroupJoin(gebäuden,
                termin => termin.GebäudeId,
                gebäude => gebäude.Id,
                (termin, tg) => (termin, tg)).SelectMany(a => a.tg.DefaultIfEmpty(), (a, geb) => (a, geb));

            var termineGebäudeWohnungen = termingebäude.GroupJoin(wohnungen,
                a => a.a.termin.WohnungId,
                wohnung => wohnung.Id,
                (a, tw) => (a, tw)).SelectMany(a => a.tw.DefaultIfEmpty(), (a, wng) => (a, wng));

            foreach (var termin in termineGebäudeWohnungen)
            {
                // A missing building or flat leaves an empty label.
                var geb = termin.a.a.geb == null ? "" : termin.a.a.geb.BezeichnungMitNummer;
                var whg = termin.wng == null ? "" : termin.wng.BezeichnungMitNummer;
                result.Add(new TerminViewModel(termin.a.a.a.termin, geb, whg));
            }

            return result;
        }
    }
}
