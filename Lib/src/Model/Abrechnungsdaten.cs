/*
 * Holds one serializable set of billing figures, keyed by WohnungId, VertragId and UmlagekontoId.
 * It carries two allocation keys, each with a total (GesKostSchl) and a share (AntKostSchl), plus
 * a VAT flag and rate, an optional period and an optional GesamtBetrag. Every member is an
 * auto-property, so unlike the sibling models nothing here raises a change notification.
 */
using System;

namespace Lib.Model
{
    [Serializable]
    public class Abrechnungsdaten : ViewModels.EditableViewModel
    {
        public int WohnungId { get; set; }
        public int VertragId { get; set; }
        public int UmlagekontoId { get; set; }

        public string Bezeichnung { get; set; }

        public bool MieterUmsatzsteuer { get; set; }
        public double UmlageMwstProzent { get; set; }

        public double GesKostSchl1 { get; set; }

        public double GesKostSchl2 { get; set; }

        public double AntKostSchl1 { get; set; }

        public double AntKostSchl2 { get; set; }

        public double Ant1 { get; set; }
        
        public double Ant2 { get; set; }

        public double GesAnt1 { get; set; }

        public double GesAnt2 { get; set; }

        public int UmlageProzent { get; set; }

        public DateTime? AbrStart { get; set; }

        public DateTime? AbrEnde { get; set; }

        public int? Abrechnungsperiode { get; set; }

        public bool Second { get; set; }

        public int? Typ { get; set; }

        public string Alternativbezeichnung { get; set; }

        public double? GesamtBetrag { get; set; }

        public override string ToString()
        {
            // Debug text only: it lists the contract id, the account id and three key figures, so
            // AntKostSchl2, Ant1/Ant2, the dates and the amounts never appear.
            return $"mId={VertragId}, uId={UmlagekontoId}, ges1={GesKostSchl1}, ant1={AntKostSchl1}, ges2={GesKostSchl2}";
        }
    }
}
