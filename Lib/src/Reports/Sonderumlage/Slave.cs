/*
 * Copies the displayed values of one special-levy view model into a serializable row when it is
 * constructed; all values are strings or numbers, so later changes to the view model's properties
 * do not reach the row.
 */
using System;

namespace Lib.Reports.Sonderumlage
{
    [Serializable]
    public class Slave
    {
        public Slave(Lib.ViewModels.FrmSonderumlagen.SonderumlageViewModel sonderumlage)
        {
            WohnungBezeichnung = sonderumlage.Wohnung;
            // Builds a two-line owner label: the name without the date, then the period in
            // parentheses on the next line.
            EigentümerBezeichnung = sonderumlage.Original.BezeichnungOhneDatum + Environment.NewLine + "(" + sonderumlage.Original.PeriodeString + ")";
            Tage = sonderumlage.Tage;
            Anteile = sonderumlage.Anteil;
            ManuelleKorrektur = sonderumlage.ManuelleKorrektur;
            Betrag = sonderumlage.Betrag;
        }

        public string WohnungBezeichnung { get; }
        public string EigentümerBezeichnung { get; }
        public long Tage { get; }
        public double Anteile { get; }
        public double ManuelleKorrektur { get; }
        public double Betrag { get; }
    }
}
