/*
 * Builds the cost rows of per-owner statements. GetData takes the accounts kept by
 * GetRelevanteUmlagekonten and sorts them. For every account and non-null owner it asks the cost
 * distributor for that owner's share within its active period. GetList collapses that share to the
 * whole period, and GetZeilen turns each key into a row via GetZeile. Heating and hot water
 * accounts also get CO2 rows from the Co2Helper right after the owner's normal rows, and GetSummen
 * then appends the total row and optional hint rows for one owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Abrechnung;
using Lib.Enums;
using Lib.Extensions;
using Lib.Helpers;
using Lib.Helpers.Co2;
using Lib.Model;
using Lib.Parameters;

namespace Lib.Reports.Einzelabrechnung
{
    using Umlagekonto = Lib.Model.Umlagekonto;

    public static class EinzelabrechnungHelper
    {
        /// <summary>
        /// Balances whose absolute value is at most 0.005 count as zero, so such accounts are left
        /// out of the statement.
        /// </summary>
        private const double _Tolerance = 0.005;

        public static List<Slave> GetData(BwAbrechnung abrechnung, List<Eigentümer> eigentümers,
            SortierungUmlagekonten sortierung)
        {
            var retList = new List<Slave>();

            var umlagekonten = GetRelevanteUmlagekonten(abrechnung);
            var sorted = UmlagekontenSortHelper.GetSortiert(umlagekonten, sortierung);
            foreach (var umlagekonto in sorted)
            {
                // Accounts with a positive Id must have a first key other than 1; a missing key
                // counts as 1, and the whole report aborts with the message below.
                if (umlagekonto.Id > 0 && (umlagekonto.UmlageschlüsselId1 ?? 1) == 1)
                {
                    throw new ApplicationException(
                        $"Das Umlagekonto {umlagekonto.BezeichnungMitNummer} des Gebäudes {abrechnung.Gebäude.Bezeichnung} kann nicht korrekt umgelegt werden. Sie haben den ersten Umlageschlüssel nicht definiert.\n\nDie Auswertung wird abgebrochen!");
                }

                foreach (var eigentümer in eigentümers.Where(x => x != null))
                {
                    // Checked inside the loop, so it only fires once there is at least one account
                    // and one owner.
                    if (abrechnung.KostenVerteiler == null) throw new NullReferenceException("abrechnung.KostenVerteiler");
                    var kost = abrechnung.KostenVerteiler.GetAnteilKostenInPerioden(eigentümer.WohnungId, eigentümer.AktivePeriode, umlagekonto.Id, true);
                    retList.AddRange(GetList(umlagekonto, eigentümer, kost, abrechnung.Periode));

                    var helper = abrechnung.Co2Helper;
                    // CO2 rows are added only when a helper exists, the building's gross amount is
                    // not zero and the account is hot water or heating.
                    if (helper != null && !helper.BetragGebäudeBrutto.Equals(0) && umlagekonto.IstWwOderHk)
                    {
                        var slaves = GetCo2List(abrechnung.Co2Helper, kost, umlagekonto, eigentümer, abrechnung.Periode);
                        retList.AddRange(slaves);
                    }
                }
            }
            return retList;
        }

        private static List<Slave> GetCo2List(Co2Helper helper, KostenPerioden kost, Umlagekonto umlagekonto, Eigentümer eigentümer, Periode abrPeriode)
        {
            var retList = new List<Slave>();
            // The owner's normal share is converted into CO2 costs and shown under the CO2 account
            // the helper derives from this account.
            var co2Kost = helper.GetKosten(kost, umlagekonto, false);
            var co2Umlagekonto = helper.GetUmlagekontoCo2(umlagekonto);
            retList.AddRange(GetList(co2Umlagekonto, eigentümer, co2Kost, abrPeriode));
            return retList;
        }

        private static List<Slave> GetList(Umlagekonto umlagekonto, Eigentümer eigentümer, KostenPerioden kost, Periode abrPeriode)
        {
            // All sub-periods are merged into one, so each key yields at most one row per owner
            // and account.
            return GetZeilen(kost.GetGesamtePeriode(), eigentümer, umlagekonto, abrPeriode);
        }

        private static List<Slave> GetZeilen(KostenPeriode kost, Eigentümer eigentümer, Umlagekonto umlagekonto, Periode abrPeriode)
        {
            var retList = new List<Slave>();

            // A key yields a row only when its amount to distribute is not zero, so an account
            // gives zero, one or two rows.
            var k1Vorhanden = Math.Abs(kost.K1.BetragZuVerteilen) > 0.0;
            var k2Vorhanden = Math.Abs(kost.K2.BetragZuVerteilen) > 0.0;

            if (k1Vorhanden)
            {
                var zeileData = GetZeile(eigentümer, umlagekonto.Bezeichnung, umlagekonto.Umlageschlüssel1.Bezeichnung, umlagekonto.Umlageprozent, kost.K1, abrPeriode);
                var slave = new Slave
                {
                    Typ = 10,
                    Untertyp = 1,
                    Data = zeileData
                };
                retList.Add(slave);
            }
            if (k2Vorhanden)
            {
                // With both keys present, the second row leaves the account name blank so it is
                // shown once; with K1 empty, the K2 row carries the name.
                var bez = k1Vorhanden ? "" : umlagekonto.Bezeichnung;
                var zeileData = GetZeile(eigentümer, bez, umlagekonto.Umlageschlüssel2.Bezeichnung, umlagekonto.Umlageprozent, kost.K2, abrPeriode);
                var slave = new Slave
                {
                    Typ = 10,
                    Untertyp = 2,
                    Data = zeileData
                };
                retList.Add(slave);
            }
            return retList;
        }


        /// <summary>
        /// The total takes GesamtAusgaben from the owner, while the two split columns are summed
        /// over every row in data, so callers must pass only this owner's rows. Hint rows have
        /// Untertyp 4 and follow the total, the calibration hint before the change hint.
        /// </summary>
        public static List<Slave> GetSummen(Eigentümer eigentümer, List<Slave> data, bool eichfristHinweis, bool änderungHinweis)
        {
            var retList = new List<Slave>();
            var sumSlave = new Slave
            {
                Typ = 10,
                Untertyp = 3,
                Data = new ZeileData
                {
                    Bezeichnung = "Gesamtsumme",
                    Gesamtkosten = eigentümer.GesamtAusgaben,
                    NichtUmlegbar = data.Sum(x => x.Data.NichtUmlegbar),
                    Umlegbar = data.Sum(x => x.Data.Umlegbar),
                }
            };
            retList.Add(sumSlave);

            if (eichfristHinweis)
            {
                sumSlave = new Slave
                {
                    // Type 10 ist eine ZeileData
                    Typ = 10,
                    Untertyp = 4,
                    Data = new ZeileData
                    {
                        Bezeichnung = "Hinweis: Die dieser Abrechnung zugrunde liegenden Zählerwerte für die Kostenverteilung sind gemäß BGH Urteil VIII ZR 112/10 verarbeitet worden.",
                    }
                };
                retList.Add(sumSlave);
            }

            if (änderungHinweis)
            {
                sumSlave = new Slave
                {
                    // Type 10 ist eine ZeileData
                    Typ = 10,
                    Untertyp = 4,
                    Data = new ZeileData
                    {
                        Bezeichnung = "***) Die Gesamteinheit zu diesem Umlageschlüssel hat sich im Laufe des Abrechnungsjahres (bspw. durch Umbau- oder Ausbaumaßnahmen) verändert, wodurch ein Mittelwert ermittelt wurde." + Environment.NewLine
                        + "Rechenweg = Einheit : Gesamttage x Einheitentage" + Environment.NewLine
                        + " Beispiel = 1,0000 : 365 x 306 = 0,8383",
                    }
                };
                retList.Add(sumSlave);
            }


            return retList;
        }


        private static ZeileData GetZeile(Eigentümer eigentümer, string umlagekontoBezeichnung,
            string umlageschlüsselBezeichnung,
            double umlageprozent, KostenUmlageschlüssel kost, Periode abrPeriode)
        {
            // Units are taken for abrPeriode, and BetragVerteilt is split by umlageprozent with
            // each part rounded on its own; for example, 200 at 75 percent gives Umlegbar 150 and
            // NichtUmlegbar 50.
            var data = new ZeileData
            {
                EigentümerId = eigentümer.Id,
                Bezeichnung = umlagekontoBezeichnung,
                VeränderungAnteile = kost.VeränderungAnteileInPeriode,
                Umlageschlüssel = umlageschlüsselBezeichnung,
                // z.B. Gesamtfläche
                Gesamteinheiten = kost.GetAnteileSummeSchlüssel(abrPeriode),
                // z.B. Garage.Fläche
                IhreEinheiten = kost.GetAnteile(abrPeriode),
                // z.B. Betriebsstrom
                Gesamtkosten = kost.BetragZuVerteilen,
                SummeVerteilt = kost.BetragVerteilt,
                NichtUmlegbar = (kost.BetragVerteilt * (100 - umlageprozent) / 100).Round(),
                Umlegbar = (kost.BetragVerteilt * umlageprozent / 100).Round(),
                Prozent = kost.UmlageprozentKey
            };
            return data;
        }

        /// <summary>
        /// Keeps non-null accounts with a non-zero balance that belong neither to the heating plant
        /// nor to reserves and are not flagged AusnahmeEigentümer.
        /// </summary>
        private static List<Umlagekonto> GetRelevanteUmlagekonten(BwAbrechnung abrechnung)
        {
            var umlagekonten = abrechnung.Umlagekonten.FindAll(
                x => x != null && Math.Abs(x.SaldoAktJahr) > _Tolerance && !x.GehörtZuHeizanlage && !x.IstRücklage);
            return umlagekonten.FindAll(x => x != null && !x.AusnahmeEigentümer);
        }
    }
}
