/*
 * Report view of an apartment, tied to one billing period. Area, heated area, co-ownership share,
 * enclosed volume, room count and water meters are computed by the model for that period on each
 * access. Objekttyp and Etage are not taken from the model and stay null until a caller sets them.
 */
namespace Lib.Reports
{
    using System;
    using System.ComponentModel;
    using Lib.Annotations;

    [Serializable]
    public class Wohnung([NotNull] Model.Wohnung wohnung, Periode periode = null)
    {
        [NotNull]
        private readonly Model.Wohnung _wohnung = wohnung;

        /// <summary>
        /// Without a period, a one-day period covering only today is used, so values depend on the
        /// day the report runs.
        /// </summary>
        private readonly Periode _periode = periode ?? new Periode(DateTime.Today, DateTime.Today);

        public int Id => _wohnung.Id;

        [Browsable(false)]
        [NotNull]
        public Model.Wohnung Original => _wohnung;

        [Browsable(false)]
        public int GebäudeId => _wohnung.GebäudeId;

        /// <summary>
        /// Uses the model's current lift value and ignores the period.
        /// </summary>
        public double Aufzug => _wohnung.GetAufzugAktuell();

        public string Bezeichnung => _wohnung.Bezeichnung;

        public string Nummer => _wohnung.Nummer;

        public double Beheizt => _wohnung.GetFlächeBeheizt(_periode);

        public double Fläche => _wohnung.GetFläche(_periode);

        public double Miteigentumsanteil => _wohnung.GetMiteigentumsanteil(_periode);

        public double QmPreis => _wohnung.MeterPreis;

        public double UmbauterRaum => _wohnung.GetUmbauterRaum(_periode);

        public double Zimmer => _wohnung.GetAnzahlZimmer(_periode);

        public string Ort => _wohnung.Ort;

        public string Plz => _wohnung.Plz;

        public string Strasse => _wohnung.Strasse;

        public double AnzahlWasserzähler => _wohnung.GetAnzahlWasserzähler(_periode);

        public string Notiz => _wohnung.Notiz;

        public string BezeichnungMitNummer => _wohnung.BezeichnungMitNummer;

        public string Objekttyp { get; set; }

        public string Etage { get; set; }
    }
}
