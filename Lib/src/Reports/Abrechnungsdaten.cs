/*
 * Exposes one Lib.Model.Abrechnungsdaten record to serializable report code as properties that
 * read straight from the wrapped instance on every access, so later changes to the model show up
 * in the report. Nullable model values are flattened to their default, so a missing Typ,
 * Abrechnungsperiode or GesamtBetrag reads as 0. Typ is the only property that writes back into
 * the model.
 */
using System;

namespace Lib.Reports
{
    [Serializable]
    public class Abrechnungsdaten
    {
        /// <summary>
        /// Public so callers can reach the wrapped model itself; the wrapper keeps no copies of its
        /// values.
        /// </summary>
        public readonly Lib.Model.Abrechnungsdaten Original;

        public Abrechnungsdaten(Lib.Model.Abrechnungsdaten abrechnungsdaten)
        {
            Original = abrechnungsdaten;
        }

        public int Typ
        {
            get { return Original.Typ.GetValueOrDefault(); }
            set { Original.Typ = value; }
        }

        public int WohnungId
        {
            get { return Original.WohnungId; }
        }

        public int MieterId
        {
            // Reads the model's VertragId; there is no separate tenant field behind this property.
            get { return Original.VertragId; }
        }

        public int UmlagekontoId
        {
            get { return Original.UmlagekontoId; }
        }

        public double GesKostSchl1
        {
            get { return Original.GesKostSchl1; }
        }

        public double GesKostSchl2
        {
            get { return Original.GesKostSchl2; }
        }

        public double AntKostSchl1
        {
            get { return Original.AntKostSchl1; }
        }

        public double AntKostSchl2
        {
            get { return Original.AntKostSchl2; }
        }

        public double Ant1
        {
            get { return Original.Ant1; }
        }

        public double Ant2
        {
            get { return Original.Ant2; }
        }

        public double GesAnt1
        {
            get { return Original.GesAnt1; }
        }

        public double GesAnt2
        {
            get { return Original.GesAnt2; }
        }

        public int UmlageProzent
        {
            get { return Original.UmlageProzent; }
        }

        public DateTime? AbrStart
        {
            get { return Original.AbrStart; }
        }

        public DateTime? AbrEnde
        {
            get { return Original.AbrEnde; }
        }

        public int Abrechnungsperiode
        {
            get { return Original.Abrechnungsperiode.GetValueOrDefault(); }
        }

        public bool Second
        {
            get { return Original.Second; }
        }

        public string Alternativbezeichnung
        {
            get { return Original.Alternativbezeichnung; }
        }

        public double GesamtBetrag
        {
            get { return Original.GesamtBetrag.GetValueOrDefault(); }
        }
    }
}
