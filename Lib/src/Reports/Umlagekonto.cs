/*
 * Report view of one allocation account, wrapping a model account passed to the constructor. Its
 * properties read that model on each access and rename some flags, for example Lagerfähig comes
 * from IstBrennstoffkosten and IstHeizanlage from IstWwOderHk. Missing allocation keys or VAT give
 * empty strings, false or zero instead of null.
 */
#nullable enable
namespace Lib.Reports
{
    using System;
    using System.ComponentModel;
    using Annotations;

    [Serializable]
    public class Umlagekonto
    {
        [NotNull]
        private readonly Model.Umlagekonto _umlagekonto;

        public Umlagekonto([NotNull] Model.Umlagekonto umlagekonto)
        {
            _umlagekonto = umlagekonto;
        }

        [Browsable(false)]
        [NotNull]
        public Model.Umlagekonto Original => _umlagekonto;

        public int Id => _umlagekonto.Id;

        public string Nummer => _umlagekonto.Nummer;

        public string Bezeichnung => _umlagekonto.Bezeichnung;

        public int? GebäudeId => _umlagekonto.GebäudeId;

        public bool Lagerfähig => _umlagekonto.IstBrennstoffkosten;

        /// <summary>
        /// Gives the fixed string "4597" for sub-accounts and an empty string for all other
        /// accounts.
        /// </summary>
        public string Oberkonto => _umlagekonto.IstUnterkonto ? "4597" : "";

        public int Umlagekey1Prozent => _umlagekonto.Umlageprozent1;

        public int Umlagekey2Prozent => _umlagekonto.Umlageprozent2;

        public string Umlagekey1Bezeichnung => _umlagekonto.Umlageschlüssel1 != null ? _umlagekonto.Umlageschlüssel1.Bezeichnung : "";

        public string Umlagekey2Bezeichnung => _umlagekonto.Umlageschlüssel2 != null ? _umlagekonto.Umlageschlüssel2.Bezeichnung : "";

        /// <summary>
        /// Gives 0 when the account has no VAT entry.
        /// </summary>
        public double Mwst => _umlagekonto.Mwst?.Prozent ?? 0;

        /// <summary>
        /// False when the first key is null or is not time-dependent. Zeitabh2 follows the same
        /// rule for the second key.
        /// </summary>
        public bool Zeitabh1 => _umlagekonto.Umlageschlüssel1 is { IstZeitabhängig: true };

        public bool Zeitabh2 => _umlagekonto.Umlageschlüssel2 is { IstZeitabhängig: true };

        public double SaldoVorjahr => _umlagekonto.SaldoVorjahr;

        public double WpAktJahr => _umlagekonto.WpAktJahr;

        public double WpVorjahr => _umlagekonto.WpVorjahr;

        public int UmlageProzent => _umlagekonto.Umlageprozent;

        public bool IstHeizanlage => _umlagekonto.IstWwOderHk;

        /// <summary>
        /// For example, Nummer "12" and Bezeichnung "Wasser" give "12-Wasser".
        /// </summary>
        public override string ToString()
        {
            return Nummer + "-" + Bezeichnung;
        }
    }
}
