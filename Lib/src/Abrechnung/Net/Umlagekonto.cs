/*
 * Wraps a model cost account for distribution, with most members reading the model live. The two
 * distribution types are computed once in the constructor from each allocation key and the
 * heating-cost flag. When a type is Kein, the matching key id and percentage read as 0, whatever
 * the model holds.
 */
using System.Collections.Generic;
using Lib.Annotations;
using Lib.Helpers;
using Lib.Model;

namespace Lib.Abrechnung.Net
{
    public class Umlagekonto
    {
        #region initialisieren

        [NotNull] private readonly Model.Umlagekonto _umlagekonto;

        public Umlagekonto([NotNull] Model.Umlagekonto umlagekonto)
        {
            _umlagekonto = umlagekonto;

            // Computed only here, so later changes to the model's keys or IstHeizkosten do not
            // reach these two types.
            Verteilungstyp1 = UmlagekontoHelper.GetVerteilungstyp(umlagekonto.Umlageschlüssel1, umlagekonto.IstHeizkosten);
            Verteilungstyp2 = UmlagekontoHelper.GetVerteilungstyp(umlagekonto.Umlageschlüssel2, umlagekonto.IstHeizkosten);
        }

        #endregion

        public Model.Umlagekonto Original => _umlagekonto;

        public int Id => _umlagekonto.Id;

        public string BezeichnungMitNummer => _umlagekonto.BezeichnungMitNummer;
        public LagerberechnungHelper Lagerhelper1 => _umlagekonto.Lagerhelper1;
        public LagerberechnungHelper Lagerhelper2 => _umlagekonto.Lagerhelper2;

        public Verteilungstyp Verteilungstyp1 { get; }

        public Verteilungstyp Verteilungstyp2 { get; }

        /// <summary>
        /// With Verteilungstyp1 Kein and a model key id of 7, UmlageschluesselId1 is 0. Otherwise
        /// the model's nullable id passes through.
        /// </summary>
        public int? UmlageschluesselId1 => Verteilungstyp1 == Verteilungstyp.Kein ? (int?)0 : Original.UmlageschlüsselId1;
        public int? UmlageschluesselId2 => Verteilungstyp2 == Verteilungstyp.Kein ? (int?)0 : Original.UmlageschlüsselId2;
        
        /// <summary>
        /// Likewise, a model Umlageprozent1 of 60 reads as 0 when the type is Kein.
        /// </summary>
        public int UmlagekeyProzent1 => Verteilungstyp1 == Verteilungstyp.Kein ? 0 : Original.Umlageprozent1;
        public int UmlagekeyProzent2 => Verteilungstyp2 == Verteilungstyp.Kein ? 0 : Original.Umlageprozent2;

        public double Saldo => _umlagekonto.SaldoAktJahr;

        public List<Buchung> Buchungen => _umlagekonto.Buchungen;
        public override string ToString() => $"id={Id},nr={_umlagekonto.BezeichnungMitNummer}, us1={UmlageschluesselId1}, us2={UmlageschluesselId2}, v1={Verteilungstyp1}, v2={Verteilungstyp2}, saldo={Saldo}";
    }
}
