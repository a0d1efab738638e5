/*
 * Spreads the consumption of storable cost accounts over the days of a period and then prices it.
 * For each pair of consecutive measurements, the consumption is the earlier stock plus purchases
 * in between minus the later stock. It is spread over the days by degree-days or evenly, and the
 * purchases' amounts are then assigned to those days first-in-first-out at each purchase's unit
 * price. Days are tagged with the Id of the MwstMaxPerioden entry they fall in and appended to one
 * shared list. Every Add call extends that list, and the GetBestand methods sum all entries that
 * match a date range or an Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.Parameters;

namespace Lib.Helpers
{
    /// <summary>
    /// Klasse zum Verteilen der Bestände zw. den Tagen
    /// </summary>
    [Serializable]
    public class LagerberechnungHelper
    {
        /// <summary>
        /// Its Bis decides whether the day of the last measurement itself still carries
        /// consumption.
        /// </summary>
        [NotNull]
        private readonly Periode _gesamtPeriode;

        /// <summary>
        /// Supplies the days with their Gradtage and the MwstMaxPerioden used for tagging.
        /// </summary>
        [NotNull]
        private readonly GradtagePeriodeHelper _gradHelper;

        /// <summary>
        /// The class only appends to this list, so entries from several accounts for the same date
        /// coexist and are summed by the queries.
        /// </summary>
        [NotNull]
        private readonly List<VerbrauchTag> _verbrauchTage;

        /// <summary>
        /// When true, days are weighted by their Gradtage; otherwise each day weighs 1.
        /// </summary>
        private readonly bool _nachGradtagen;

        /// <summary>
        /// Used only to name the account in the negative-consumption error message.
        /// </summary>
        [NotNull]
        private List<Model.Umlagekonto> _umlagekonten;

        public LagerberechnungHelper([NotNull] GradtagePeriodeHelper gradtagePeriodeHelper, bool nachGradtagen)
        {
            _umlagekonten = new List<Model.Umlagekonto>();
            _nachGradtagen = nachGradtagen;
            _gesamtPeriode = gradtagePeriodeHelper.Periode;
            _gradHelper = gradtagePeriodeHelper;
            _verbrauchTage = new List<VerbrauchTag>();
        }

        /// <summary>
        /// Zeitabhängig
        /// </summary>
        public bool Zeitabhängig { get; set; }

        /// <summary>
        /// Ermittelter Verbrauch pro Tag
        /// 
        /// </summary>
        public List<VerbrauchTag> Verbrauchtage
        {
            // Returns the live list itself, so later Add calls show up in it.
            get { return _verbrauchTage; }
        }

        /// <summary>
        /// Fügt Lagerkonto zum Helper hinzu
        /// </summary>
        /// <param name="umlagekonto"></param>
        /// <param name="anteil"> </param>
        public void AddLagerKonto(Model.Umlagekonto umlagekonto, double anteil)
        {
            Logger.Log(string.Format("LagerberechnungHelper.AddLagerKonto(uml={0}, anteil={1})", umlagekonto.Nummer, anteil));
            Logger.IndentLevel++;

            // The account is registered even when anteil is 0 or less, but then nothing is
            // distributed for it.
            _umlagekonten.Add(umlagekonto);

            if (anteil > 0)
            {
                var messungen = umlagekonto.Messungen;
                var käufe = KonvertiereZuBestände(umlagekonto.Buchungen);
                AddLagerKonto(messungen, käufe, anteil);
            }

            Logger.IndentLevel--;
            Logger.Log("LagerberechnungHelper.AddLagerKonto-finisch");
        }

        /// <summary>
        /// Fügt Messungen und Käufe hinzu
        /// </summary>
        /// <param name="messungen"></param>
        /// <param name="käufe"></param>
        /// <param name="anteil"> </param>
        public void AddLagerKonto([NotNull] List<Model.UmlagekontoBestand> messungen, [NotNull] List<Bestand> käufe, double anteil = 1.0)
        {
            Logger.Log(string.Format("LagerberechnungHelper.AddLagerKonto(messungen:{0}, käufe:{1}, anteil:{2})", messungen.Count, käufe.Count, anteil));
            Logger.IndentLevel++;
            // Works on GetCopy(anteil) results of the non-null entries instead of the passed
            // lists.
            var mess = GetMessungenAnteil(messungen, anteil);
            var kauf = GetKäufeAnteil(käufe, anteil);

            // Quantities must be distributed first, because VerteileBetrag prices exactly the
            // per-day Menge set here.
            var verbrauchtage = GetVerbrauchstage(mess, kauf);
            VerteileBetrag(verbrauchtage, kauf);

            // Tags each day by its own date. Days outside every period keep their default
            // MwstMaxId, and where periods overlap the one listed last wins.
            foreach (var mwst in _gradHelper.MwstMaxPerioden)
            {
                // ReSharper disable once AccessToForEachVariableInClosure
                // ReSharper disable once ImplicitlyCapturedClosure
                verbrauchtage
                    .FindAll(x => x != null && x.Datum >= mwst.Von && x.Datum <= mwst.Bis)
                    .ForEach(x => x.MwstMaxId = mwst.Id);
            }

            _verbrauchTage.AddRange(verbrauchtage);
            Logger.IndentLevel--;
            Logger.Log("LagerberechnungHelper.AddLagerKonto()-finisch");
        }

        /// <summary>
        /// hinzufügen von Beständen ohne Messungen
        /// </summary>
        /// <param name="bestände"></param>
        /// <param name="anteil"></param>
        public void AddBestände([NotNull] List<Bestand> bestände, double anteil)
        {
            foreach (var bestand in bestände.Where(x => x != null))
            {
                AddBestand(bestand, anteil);
            }
        }

        /// <summary>
        /// hinzufügen des Bestandes ohne Messungen
        /// </summary>
        /// <param name="bestand"></param>
        /// <param name="anteil"></param>
        public void AddBestand([NotNull] Bestand bestand, double anteil = 1.0)
        {
            // All days of the period get bestand.Datum as Buchungsdatum. The stock is split by
            // Koeffizient: for three days with Gradtage 10, 20 and 30, a Menge of 600 with anteil
            // 1 gives 100, 200 and 300.
            var verbrauchTage = GetVerbrauchstage(bestand.Datum);
            var sum = verbrauchTage.Sum(x => x?.Koeffizient ?? 0);
            foreach (var x in verbrauchTage)
            {
                var tmp = x.Koeffizient / sum;
                x.Menge = bestand.Menge * anteil * tmp;
                x.Betrag = bestand.Betrag * anteil * tmp;
                x.GesamtBetrag = bestand.GesamtBetrag * anteil * tmp;
            }
            // The period is chosen by the stock's date, not by each day's date, so all these days
            // share one MwstMaxId; a throw follows when no period contains that date.
            var mwst = _gradHelper.MwstMaxPerioden.Find(x => x?.Periode != null && x.Periode.IstInPeriode(bestand.Datum));

            if (mwst == null)
            {
                throw new NullReferenceException("mwst");
            }

            foreach (var x in verbrauchTage)
            {
                x.MwstMaxId = mwst.Id;
            }

            _verbrauchTage.AddRange(verbrauchTage);
        }

        [NotNull]
        public static List<Bestand> KonvertiereZuBestände([NotNull] List<Model.Buchung> buchungen)
        {
            var bestände = new List<Bestand>();
            // Sorts the passed list in place with UmlageComparer, which fixes the
            // first-in-first-out order used later; a missing Gesamtbetrag becomes 0.
            buchungen.Sort(new Model.Buchung.UmlageComparer());

            foreach (var buchung in buchungen.Where(x => x != null))
            {
                bestände.Add(new Bestand(buchung.Buchungsdatum, buchung.Menge, buchung.Betrag, buchung.Gesamtbetrag ?? 0));
            }
            return bestände;
        }

        [NotNull]
        private static List<Model.UmlagekontoBestand> GetMessungenAnteil([NotNull] List<Model.UmlagekontoBestand> messungen, double anteil)
        {
            var list = new List<Model.UmlagekontoBestand>();
            foreach (var x in messungen.Where(x => x != null))
            {
                list.Add(x.GetCopy(anteil));
            }

            return list;
        }

        [NotNull]
        private static List<Bestand> GetKäufeAnteil([NotNull] List<Bestand> käufe, double anteil)
        {
            var list = new List<Bestand>();
            foreach (var x in käufe.Where(x => x != null))
            {
                list.Add(x.GetCopy(anteil));
            }

            return list;
        }

        /// <summary>
        /// Teilt die Messung in die Tage auf
        /// </summary>
        /// <param name="messungen"></param>
        /// <param name="käufe"></param>
        /// <returns></returns>
        [NotNull]
        private List<VerbrauchTag> GetVerbrauchstage([NotNull] List<Model.UmlagekontoBestand> messungen, [NotNull] List<Bestand> käufe)
        {
            Logger.Log(string.Format("LagerberechnungsHelper.GetVerbrauchstage(messungen:{0}, käufe:{1})", messungen.Count, käufe.Count));
            Logger.IndentLevel++;
            // With null, each day's Buchungsdatum is its own Datum.
            var verbrauchTage = GetVerbrauchstage(null);

            // Consumption is only defined between two measurements, so fewer than two is rejected.
            if (messungen.Count < 2) throw new ApplicationException("Es müssen mindestens 2 Messungen existieren!");
            // Measurements are paired in list order; they are not sorted here.
            for (var i = 0; i < messungen.Count - 1; i++)
            {
                var vorMessung = messungen[i];
                var nachMessung = messungen[i + 1];
                VerteileMenge(verbrauchTage, vorMessung, nachMessung, käufe);
            }
            Logger.IndentLevel--;
            Logger.Log("LagerberechnungsHelper.GetVerbrauchstage()-finisch");
            return verbrauchTage;
        }

        [NotNull]
        private List<VerbrauchTag> GetVerbrauchstage(DateTime? buchungsdatum)
        {
            var verbrauchTage = new List<VerbrauchTag>();
            foreach (var x in _gradHelper.GetCollection())
            {
                // Without a date each day books on itself; with one, every day books on that date.
                var b = buchungsdatum ?? x.Datum;
                var verbrauchTag = new VerbrauchTag
                {
                    Datum = x.Datum,
                    Buchungsdatum = b,
                    Koeffizient = _nachGradtagen ? x.Gradtage : 1d,
                };
                verbrauchTage.Add(verbrauchTag);
            }
            return verbrauchTage;
        }

        /// <summary>
        /// Aktuelle Bestände, Periode
        /// </summary>
        /// <param name="periode"></param>
        /// <returns></returns>
        [NotNull]
        public Bestand GetBestandFürPeriode([NotNull] Periode periode)
        {
            // Filters on the consumption day, both ends inclusive; it differs from the
            // Buchungsperiode variant only for entries added by AddBestand.
            var list = _verbrauchTage.FindAll(x => x != null && x.Datum >= periode.Von && x.Datum <= periode.Bis);
            return GetBestandAusListe(list);
        }

        /// <summary>
        /// Aktuelle Bestände, Periode
        /// </summary>
        /// <param name="periode"></param>
        /// <returns></returns>
        [NotNull]
        public Bestand GetBestandFürBuchungsperiode([NotNull] Periode periode)
        {
            var list = _verbrauchTage.FindAll(x => x != null && x.Buchungsdatum >= periode.Von && x.Buchungsdatum <= periode.Bis);
            return GetBestandAusListe(list);
        }

        [NotNull]
        public Bestand GetBestandMieterMwst([NotNull] Periode mieterPeriode, int mwstMaxId)
        {
            var list1 = _verbrauchTage.FindAll(x => x != null && x.Datum >= mieterPeriode.Von && x.Datum <= mieterPeriode.Bis && x.MwstMaxId == mwstMaxId);
            return GetBestandAusListe(list1);
        }

        [NotNull]
        public Bestand GetBestandMwst(int mwstMaxId)
        {
            var list = _verbrauchTage.FindAll(x => x != null && x.MwstMaxId == mwstMaxId);
            return GetBestandAusListe(list);
        }

        [NotNull]
        private Bestand GetBestandAusListe([NotNull] List<VerbrauchTag> list)
        {
            double sumMenge = 0;
            double sumBetrag = 0;
            double sumGesamtBetrag = 0;
            foreach (var x in list.Where(x => x != null))
            {
                sumMenge += x.Menge;
                sumBetrag += x.Betrag;
                sumGesamtBetrag += x.GesamtBetrag;
            }
            // DateTime.MinValue stands in for the date because the result is a sum over many days.
            return new Bestand(DateTime.MinValue, sumMenge, sumBetrag, sumGesamtBetrag);
        }

        /// <summary>
        /// Verteile mengen
        /// </summary>
        /// <param name="tage"></param>
        /// <param name="vorMessung"></param>
        /// <param name="nachMessung"></param>
        /// <param name="käufe"></param>
        private void VerteileMenge([NotNull] List<VerbrauchTag> tage, [NotNull] Model.UmlagekontoBestand vorMessung, [NotNull] Model.UmlagekontoBestand nachMessung, [NotNull] List<Bestand> käufe)
        {
            Logger.Log("LagerberechnungHelper.VerteileMenge()");
            Logger.IndentLevel++;

            // bei der letzten Messung (also am 'Bis' der Periode) kommt der Tag der Messung mit dazu...
            DateTime bis = nachMessung.Datum == _gesamtPeriode.Bis ? nachMessung.Datum : nachMessung.Datum.AddDays(-1);
            // Purchases on the day of the earlier measurement are excluded and those on the day of
            // the later one included, since they are taken to be in that measurement's stock.
            double mengeKäufe = käufe.FindAll(x => x != null && x.Datum > vorMessung.Datum && x.Datum <= nachMessung.Datum).Sum(x => x.Menge);
            // For example, 1000 l at the earlier measurement, 200 l bought in between and 600 l at
            // the later one give a consumption of 600 l.
            double verbrauch = vorMessung.Bestand + mengeKäufe - nachMessung.Bestand;

            if (verbrauch < 0)
            {
                // Lists passed directly to the list overload of AddLagerKonto are not registered,
                // so the message then says "unbekannt".
                var umlagekonto = _umlagekonten.Find(x => x?.Id == vorMessung.UmlagekontoId);
                string bezeichnung = umlagekonto == null ? "unbekannt" : umlagekonto.BezeichnungMitNummer;
                throw new ApplicationException(string.Format("In der Periode zwischen {0:d} und {1:d} ist für das lagerfähige Umlagekonto '{2}' ", vorMessung.Datum, nachMessung.Datum, bezeichnung) +
                    string.Format("ein negativer Verbrauch '{0}' eingetragen.", verbrauch) + Environment.NewLine +
                    "Die Verarbeitung ist nicht möglich!" + Environment.NewLine + "Prüfen Sie bitte die Messungen und Käufe in der oben genannten Periode!");
            }

            // Covers the earlier measurement's day up to the day before the later one, so
            // consecutive pairs do not overlap. For measurements on Jan 1 and Feb 1 this is 31
            // days, and with even weights the 600 l above gives about 19.35 l per day.
            var subtage = tage.FindAll(x => x != null && x.Datum >= vorMessung.Datum && x.Datum <= bis);
            var sum = subtage.Sum(x => x.Koeffizient);
            foreach (var verbrauchTag in subtage)
            {
                // Assigns rather than adds, so each day holds the share of the one pair covering
                // it; days outside every pair keep their initial Menge.
                verbrauchTag.Menge = verbrauch * verbrauchTag.Koeffizient / sum;
            }

            Logger.IndentLevel--;
            Logger.Log("LagerberechnungHelper.VerteileMenge()-finisch");
        }

        /// <summary>
        /// Verteilen der Käufe (Betrag)
        /// </summary>
        /// <param name="tage"></param>
        /// <param name="käufe"></param>
        private static void VerteileBetrag([NotNull] List<VerbrauchTag> tage, [NotNull] List<Bestand> käufe)
        {
            // Purchases are consumed in list order against days in list order. par carries the day
            // cursor and the quantity still to price across purchases, so each purchase continues
            // where the previous one stopped.
            var maxTagNr = tage.Count - 1;
            double summe = tage.Sum(x => x?.Menge ?? 0);
            var par = new MyParameter
            {
                AktuelleNr = 0,
                Restmenge = summe
            };

            foreach (var kauf in käufe.Where(x => x != null))
            {
                VerteileKauf(tage, kauf, par, maxTagNr);
                // Exact comparison; a leftover below the tolerance in VerteileKauf ends its loop
                // instead.
                if (par.Restmenge.Equals(0))
                {
                    break;
                }
                // Once the cursor sits on the last day and that day has no open MöglichMenge, no
                // further purchase can be placed.
                if (par.AktuelleNr >= maxTagNr && !(tage[maxTagNr]?.MöglichMenge > 0))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// A reference type, so changes made in VerteileKauf persist for the next purchase.
        /// </summary>
        private class MyParameter
        {
            public int AktuelleNr { get; set; }

            public double Restmenge { get; set; }
        }

        private static void VerteileKauf([NotNull] List<VerbrauchTag> tage, [NotNull] Bestand kauf, [NotNull] MyParameter par, int maxTagNr)
        {
            // Tolerance that lets floating-point remainders end the loop.
            const double delta = 0.00001;

            var verbrauchTag = tage[par.AktuelleNr];
            if (verbrauchTag == null)
            {
                throw new NullReferenceException("verbrauchTag");
            }

            // Unit prices carry the amount along with the quantity: a purchase of 1000 l for 900
            // costs 0.90 per l, so a day taking 20 l from it gains 18.
            double stückpreis = kauf.Betrag / kauf.Menge;
            double stückGesamtpreis = kauf.GesamtBetrag / kauf.Menge;
            double restmenge = kauf.Menge;

            while (par.Restmenge > delta && restmenge > delta)
            {
                // A day takes no more than its MöglichMenge and no more than what is left of this
                // purchase.
                var v = Math.Min(verbrauchTag.MöglichMenge, restmenge);
                verbrauchTag.Betrag += v * stückpreis;
                verbrauchTag.GesamtBetrag += v * stückGesamtpreis;

                verbrauchTag.MengeVerteilt += v;

                par.Restmenge -= v;
                restmenge -= v;

                // The cursor moves only after the current day reads zero MöglichMenge, and never
                // past the last day.
                if (verbrauchTag.MöglichMenge.Equals(0) && par.AktuelleNr < maxTagNr)
                {
                    verbrauchTag = tage[++par.AktuelleNr];
                }
            }
        }
    }
}
