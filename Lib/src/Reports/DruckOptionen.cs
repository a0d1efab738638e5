/*
 * Plain settings object that carries print choices into report generation. Its one factory method,
 * ConvertZuDruckOptionen, builds an instance from the billing-options view model plus a building
 * id and a list of apartment ids. The factory does not set WwFaktor, MieterDrucken,
 * EigentümerDrucken, MahnungenDruckAuswahl or DruckenOhneAbrechnungsoptionen, so those keep their
 * default values unless a caller sets them.
 */
namespace Lib.Reports
{
    using System;
    using System.Collections.Generic;
    using Lib.Annotations;
    using Lib.Enums;
    using Lib.Extensions;
    using Lib.Model;
    using Lib.ViewModels;

    public class DruckOptionen
    {
        public bool Archivieren { get; set; }

        public List<int> WohnungIdList { get; set; }

        public bool RechnungNrDrucken { get; set; }

        public bool KontenentwicklungDrucken { get; set; }

        public bool BankkontenMitNullAusblenden { get; set; }

        public bool AnlageDrucken { get; set; }

        public bool TitelblattDrucken { get; set; }

        public int? GebäudeId { get; set; }

        public bool IstBenutzerdefiniertePeriode { get; set; }

        public DateTime Von { get; set; }

        public DateTime Bis { get; set; }

        public bool IstHkPeriode { get; set; }

        public double WwFaktor { get; set; }

        public int AusweistypHnd { get; set; }

        public string AppName { get; set; }

        public bool MieterDrucken { get; set; }

        public bool EigentümerDrucken { get; set; }

        public bool TestDruck { get; set; }

        public bool BerechnungdetailsDrucken { get; set; }

        public DateTime Zahlungsziel { get; set; }

        public MahnungenDruckAuswahl MahnungenDruckAuswahl { get; set; }

        public SortierungUmlagekonten SortierungUmlagekonten { get; set; }

        public bool IstVerwalteradresse { get; set; }

        public bool IstZielgruppeMieter { get; set; }

        public Abrechnungsperiode Abrechnungsperiode { get; set; }
        
        public bool DruckenOhneAbrechnungsoptionen { get; set; }

        [NotNull]
        public static DruckOptionen ConvertZuDruckOptionen([NotNull] AbrechnungsoptionenViewModel opt, int gebäudeId, List<int> wohnungIdList)
        {
            // The apartment list is stored as the same reference the caller passed in, so later
            // changes to that list show up here. IstHkPeriode is the negation of the view model's
            // IstNkPeriode: an NK period gives false. HndAuswertungTyp is stored as its underlying
            // integer value.
            var druckOptionen = new DruckOptionen
            {
                Archivieren = opt.DokumentArchivieren,
                GebäudeId = gebäudeId,
                WohnungIdList = wohnungIdList,

                KontenentwicklungDrucken = opt.KontenentwicklungDrucken,
                BankkontenMitNullAusblenden = opt.BankkontenMitNullAusblenden,
                AnlageDrucken = opt.AnlageBeiträgeDrucken,
                RechnungNrDrucken = opt.RechnungNrDrucken,
                TitelblattDrucken = opt.TitelblattDrucken,
                BerechnungdetailsDrucken = opt.BerechnungdetailsDrucken,

                Zahlungsziel = opt.Zahlungsziel,

                IstBenutzerdefiniertePeriode = opt.IstBenutzerdefiniertePeriode,
                Von = opt.Von,
                Bis = opt.Bis,

                IstHkPeriode = !opt.IstNkPeriode,
                AusweistypHnd = (int)opt.HndAuswertungTyp,
                TestDruck = opt.Testdruck,
                SortierungUmlagekonten = opt.SortierungUmlagekonten,
                IstVerwalteradresse = opt.IstVerwalteradresse,
                Abrechnungsperiode = opt.Periode,
                IstZielgruppeMieter = opt.IstZielgruppeMieter
            };

            // AppName is assigned only when Settings.IsQuickimmo is true. Otherwise it stays null.
            if (Settings.IsQuickimmo)
                druckOptionen.AppName = Global.AppSettings.AppName;

            return druckOptionen;
        }
    }
}
