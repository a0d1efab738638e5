/*
 * Builds the report rows of one owner's individual statement: income and advance payments, the
 * result determination, and the variant that deducts the tenant's share. Every row is a Slave
 * wrapping a RücklageZeile, made by ToDetails with a Typ and an Untertyp. Get20 and
 * GetErgebnisermittlung read the owner's totals and the special-levy targets from the
 * SonderumlagenHelper. GetServiceInfos combines owner totals with type-10 cost rows and VAT
 * amounts that GetMietersData collects from tenants subject to VAT. The owner's GesamtAusgaben,
 * AnteilGesamtAusgaben, GesamtEinnahmen and AnteilGesamtEinnahmen must be filled in before
 * GetErgebnisermittlung or GetServiceInfos is called, as EinzelabrechnungTask does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Abrechnung;
using Lib.Annotations;
using Lib.Extensions;
using Lib.Helpers;
using Lib.Model;
using Lib.Parameters;
using Lib.Reports.Gesamtabrechnung;

namespace Lib.Reports.Einzelabrechnung
{
    public class EinnahmenHelper
    {
        [NotNull]
        public static List<Slave> Get20([NotNull] Eigentümer eigentümer, [NotNull] List<ZeileData> originals,
            SonderumlagenHelper sonderumlagenHelper)
        {
            // Rows are added in print order: actual advances (type 20, Untertyp 1), income lines
            // (Untertyp 2), a total (Untertyp 3), then target advances as type 21.
            var resultList = new List<Slave>();
            var typ = 20;

            // Actual-advance rows put the building total in Summe3 and the owner's share in
            // Summe4, which are the columns the total below adds up.
            var ziel = new RücklageZeile("Ist-Vorschuss Hausgeld")
            {
                Summe3 = eigentümer.HausgeldzahlungenGesamt,
                Summe4 = eigentümer.Hausgeldzahlungen
            };
            resultList.Add(ToDetails(ziel, typ, 1));

            // The flag is true here and false for the target rows further down, matching the
            // actual/target labels.
            foreach (var bs in sonderumlagenHelper.GetHausgeldZiele(eigentümer.Id, true))
            {
                var zeile = new RücklageZeile("Ist-Vorschuss Sonderumlage Hausgeld " + bs.Bezeichnung)
                {
                    Summe3 = bs.BetragGesamt,
                    Summe4 = bs.Betrag
                };
                resultList.Add(ToDetails(zeile, typ, 1));
            }

            //  zu verteilende (Umlage-) Summe des Wohnungseigentümers  
            foreach (var originalsData in originals.Where(x => x != null))
            {
                // Income lines arrive with negative Gesamtkosten, so every amount is made
                // positive; a line with Gesamtkosten -500 shows 500.
                var ruecklage = new RücklageZeile(originalsData.Bezeichnung)
                {
                    Bezeichnung2 = $"{originalsData.Umlageschlüssel} ({originalsData.Prozent}%)",
                    Summe1 = Math.Abs(originalsData.Gesamteinheiten),
                    Summe2 = Math.Abs(originalsData.IhreEinheiten),
                    Summe3 = Math.Abs(originalsData.Gesamtkosten),
                    Summe4 = Math.Abs(originalsData.Umlegbar + originalsData.NichtUmlegbar)
                };
                resultList.Add(ToDetails(ruecklage, typ, 2));
            }

            // The total covers every row added so far, so advances and income both count, but not
            // the type-21 target rows added afterwards. Rows without a Rücklage count as 0.
            // Example: advance share 1200 plus income share 30 gives Summe4 1230.
            var summe = new RücklageZeile("Gesamtsumme:")
            {
                Summe3 = resultList.Sum(x => x?.Rücklage?.Summe3 ?? 0),
                Summe4 = resultList.Sum(x => x?.Rücklage?.Summe4 ?? 0),
            };
            resultList.Add(ToDetails(summe, typ, 3));
            // Target rows use Summe1/Summe2 instead of Summe3/Summe4 and are tagged type 21.
            var ziel2 = new RücklageZeile("Soll-Vorschuss Hausgeld laut Wirtschaftsplan")
            {
                Summe1 = eigentümer.HausgeldforderungenGesamt,
                Summe2 = eigentümer.Hausgeldforderungen
            };
            resultList.Add(ToDetails(ziel2, 21, 1));
            foreach (var bs in sonderumlagenHelper.GetHausgeldZiele(eigentümer.Id, false))
            {
                var zeile = new RücklageZeile("Soll-Vorschuss Sonderumlage Hausgeld " + bs.Bezeichnung)
                {
                    Summe1 = bs.BetragGesamt,
                    Summe2 = bs.Betrag
                };
                resultList.Add(ToDetails(zeile, 21, 1));
            }

            return resultList;
        }

        private static double GetMwst([NotNull] List<MyParameter> data)
            //auch für Dienstleistungen...
        {
            // VAT on each net amount, summed over the non-null entries and rounded once at the
            // end. A net amount of 100 at 19% adds 19; an empty list gives 0.
            return data.FindAll(x => x != null).Sum(x =>
                    x.BetragVerteilt * x.MwstProzent / 100)
                .Round();
        }

        private static double GetMwstNichtUmlagefähig([NotNull] List<MyParameter> data)
        {
            // Only the VAT on the part that is not allocable. Net 100 with UmlageProzent 80 and
            // MwstProzent 19 gives 100 * 20 / 100 * 19 / 100 = 3.8.
            return data.FindAll(x => x != null).Sum(x =>
                    x.BetragVerteilt * (100 - x.UmlageProzent) / 100 * x.MwstProzent / 100)
                .Round();
        }

        //Dienstleistungsvariante
        [NotNull]
        public static List<Slave> GetServiceInfos([NotNull] Eigentümer eigentümer, [NotNull] BwAbrechnung abrechnung,
            [NotNull] List<Slave> details)
        {
            // Builds the type-80 block: owner's expense share minus tenant share minus owner's
            // income share gives the owner's own costs. Subtracting the advances paid from that
            // gives a Nachzahlung or a Rückzahlung.
            var typ = 80;
            var resultList = new List<Slave>();
            var data = GetMietersData(eigentümer, abrechnung);
            var mwst = GetMwst(data);
            // The VAT hint stays empty when the sum is exactly 0.
            var hinweisMwstUmlagefähig = mwst.Equals(0) ? "" : $"(inkl. {mwst:C} MwSt)";
            var ziel = new RücklageZeile("+ Gesamtsumme aus Hausgeldabrechnung:")
            {
                Summe1 = eigentümer.AnteilGesamtAusgaben,
                Bezeichnung2 = $"{hinweisMwstUmlagefähig}"
            };
            resultList.Add(ToDetails(ziel, typ, 1));
            var mieterAnteil = GetMieterAnteilService(details);
            ziel = new RücklageZeile("- abzgl. Mieteranteil:")
            {
                Summe1 = mieterAnteil
            };
            resultList.Add(ToDetails(ziel, typ, 1));
            // The income row is printed only when non-zero. The subtraction in ihrAnteil is done
            // either way, and a zero amount leaves the result unchanged.
            if (!eigentümer.AnteilGesamtEinnahmen.Equals(0))
            {
                ziel = new RücklageZeile("- abzgl. Gesamteinnahmen (ohne Ist-Vorschuss Hausgeld):")
                {
                    Summe1 = eigentümer.AnteilGesamtEinnahmen,
                };
                resultList.Add(ToDetails(ziel, typ, 1));
            }

            // Example: expense share 3000, tenant share 2000, income share 100 gives 900.
            var ihrAnteil = eigentümer.AnteilGesamtAusgaben - mieterAnteil - eigentümer.AnteilGesamtEinnahmen;
            mwst = GetMwstNichtUmlagefähig(data);
            hinweisMwstUmlagefähig = mwst.Equals(0) ? "" : $"(inkl. {mwst:C} MwSt)";
            ziel = new RücklageZeile("= Ihre Gesamtkosten lt. Abrechnung:")
            {
                Summe1 = ihrAnteil,
                Bezeichnung2 = $"{hinweisMwstUmlagefähig}"
            };
            resultList.Add(ToDetails(ziel, typ, 2));
            // This row is printed only when MieterBerücksichtigen is set; nachzahlung below
            // subtracts Hausgeldzahlungen regardless.
            if (eigentümer.MieterBerücksichtigen)
            {
                ziel = new RücklageZeile("- abzgl.Vorschüsse:")
                {
                    Summe1 = eigentümer.Hausgeldzahlungen
                };
                resultList.Add(ToDetails(ziel, typ, 1));
            }

            // Example: 900 - 1000 = -100 prints "Rückzahlung:" with 100. A result of exactly 0
            // also takes the Rückzahlung label.
            var nachzahlung = ihrAnteil - eigentümer.Hausgeldzahlungen;
            ziel = new RücklageZeile(nachzahlung > 0 ? "Nachzahlung:" : "Rückzahlung:")
            {
                Summe1 = Math.Abs(nachzahlung)
            };
            resultList.Add(ToDetails(ziel, typ, 2));

            return resultList;
        }

        /// <summary>
        /// Cost rows (type 10 with Gesamtkosten &gt;= 0) add their allocable share and credit rows
        /// subtract theirs. Because credit Umlegbar values are negative, kosten + gutschrift subtracts
        /// their size.
        /// </summary>
        private static double GetMieterAnteilService(List<Slave> details)
        {
            // Example: cost rows with Umlegbar 800 and credit rows with Umlegbar -50 give 750.
            var kosten = details.FindAll(x => x.Typ == 10 && x.Data.Gesamtkosten >= 0).Sum(x => x.Data.Umlegbar);
            var gutschrift = details.FindAll(x => x.Typ == 10 && x.Data.Gesamtkosten < 0).Sum(x => x.Data.Umlegbar);
            return kosten + gutschrift;
        }

        /// <summary>
        /// One net amount with the VAT rate and the allocable percentage of its account.
        /// GetMietersData fills it, and GetMwst and GetMwstNichtUmlagefähig read it.
        /// </summary>
        public class MyParameter
        {
            public double BetragVerteilt { get; set; }
            public double MwstProzent { get; set; }
            public double UmlageProzent { get; set; }
        }

        [NotNull]
        private static List<MyParameter> GetMietersData([NotNull] Eigentümer eigentümer, [NotNull] BwAbrechnung abrechnung)
            // für Dienstleistungen berechnen, was der Mieter umlegen konnte, mit Mehrwertsteuer
        {
            // Collects entries for every tenant of the owner's unit who has Umsatzsteuer set,
            // limited to the period that tenant and owner share.
            var data = new List<MyParameter>();

            var relevantUmlagekonten = GesamtabrechnungHelper.GetRelevanteUmlagekonten(abrechnung);

            foreach (var mieter in abrechnung.Mieters.FindAll(x =>
                             x != null && x.WohnungId == eigentümer.WohnungId && x.Umsatzsteuer))
            {
                var mieterPeriode = eigentümer.Periode.GetGemeinsamesTeil(mieter.Periode);
                // A tenant whose period does not overlap the owner's period adds nothing.
                if (mieterPeriode == null) continue;
                foreach (var konto in relevantUmlagekonten.Where(x => x != null))
                {
                    var list = abrechnung.KostenVerteiler.GetAnteilKostenInPerioden(eigentümer.WohnungId, mieterPeriode,
                        konto.Id, true);
                    foreach (var entry in list.List.FindAll(x => x != null && !x.Empty))
                    {
                        // Gross distributed amount converted to net at the account's VAT rate. K1
                        // 80 + K2 39 = 119 at 19% gives 100. The stored MwstProzent comes from the
                        // period's maximum rate, which can differ from the account rate.
                        var nettobetrag = ((entry.K1.BetragVerteilt + entry.K2.BetragVerteilt) * 100 /
                            (100 + entry.MwstProzentUmlagekonto)).Round();
                        var p = new MyParameter
                        {
                            BetragVerteilt = nettobetrag,
                            MwstProzent = entry.PeriodeMwstMax.Prozent,
                            UmlageProzent = konto.Umlageprozent
                        };
                        Logger.Text($"Add {konto.BezeichnungMitNummer}:UmlMwSt={konto.Mwst.Prozent}," +
                                    $"Netto={p.BetragVerteilt}, PeriodeMwSt={p.MwstProzent}");

                        data.Add(p);
                    }
                }
            }

            return data;
        }

        [NotNull]
        public static List<Slave> GetErgebnisermittlung([NotNull] List<Eigentümer> eigentümers, int eigentümerId, SonderumlagenHelper sonderumlagenHelper)
        {
            // eigentümerId must match an owner in the list; otherwise Find returns null and the
            // next statement throws.
            var ownerId = eigentümerId;
            var typ = 22;
            var resultList = new List<Slave>();
            var currentOwner = eigentümers.Find(x => x != null && x.Id == ownerId);

            var ausgabenZiel = new RücklageZeile("Gesamtausgaben",
                currentOwner.GesamtAusgaben, currentOwner.AnteilGesamtAusgaben, 0, 0);
            var einnahmenZiel = new RücklageZeile("- Gesamteinnahmen (ohne Ist-Vorschuss Hausgeld)",
                currentOwner.GesamtEinnahmen, currentOwner.AnteilGesamtEinnahmen, 0, 0);
            var hausgeldTarget = new RücklageZeile("- Soll-Vorschüsse",
                currentOwner.HausgeldforderungenGesamt, currentOwner.Hausgeldforderungen, 0, 0);

            var hausgeldSonderziele = sonderumlagenHelper.GetHausgeld(ownerId, false);
            // Result per column: expenses minus income minus target advances minus special-levy
            // targets. Example: 10000 - 500 - 8000 - 1000 = 500. A negative value is a credit, as
            // the label says.
            var differenzGesamt = currentOwner.GesamtAusgaben - currentOwner.GesamtEinnahmen - currentOwner.HausgeldforderungenGesamt
                                  - hausgeldSonderziele.BetragGesamt;
            var differenzAnteil = currentOwner.AnteilGesamtAusgaben - currentOwner.AnteilGesamtEinnahmen - currentOwner.Hausgeldforderungen
                                  - hausgeldSonderziele.Betrag;
            var differenzZiel = new RücklageZeile("= Abrechnungsspitze (Guthaben werden negativ dargestellt)", differenzGesamt, differenzAnteil, 0, 0);

            var hausgeldsaldoGesamt = currentOwner.HausgeldzahlungenGesamt - currentOwner.HausgeldforderungenGesamt;
            // Payments minus demands. A negative owner share (900 - 1000 = -100) prints "+
            // Rückstand" with 100, and 0 counts as Überzahlung. The label follows the owner column
            // only; both columns are shown without sign.
            var hausgeldsaldo = currentOwner.Hausgeldzahlungen - currentOwner.Hausgeldforderungen;
            var text = hausgeldsaldo < 0 ? "+ Rückstand" : "- Überzahlung";

            var hausgeldsaldoZiel =
                new RücklageZeile($"{text} gegenüber Wirtschaftsplan", Math.Abs(hausgeldsaldoGesamt), Math.Abs(hausgeldsaldo), 0, 0);

            var hgsonder = sonderumlagenHelper.GetHausgeld(ownerId, false);
            var hausgeldgesNachrGesamt = currentOwner.HausgeldNachrichtlichGesamt + hgsonder.BetragGesamt;
            var hausgeldgesNachr = currentOwner.HausgeldNachrichtlich + hgsonder.Betrag;
            // Advances shown for information plus special levies; a negative owner amount is
            // labelled Nachzahlung, otherwise Guthaben, and both columns lose their sign.
            text = hausgeldgesNachr < 0 ? "Nachzahlung" : "Guthaben";
            var hausgeldgesamtNachrichtlich = new RücklageZeile($"= {text} Hausgeld (nachrichtlich)", Math.Abs(hausgeldgesNachrGesamt),
                Math.Abs(hausgeldgesNachr), 0, 0);
            // Print order: expenses, income, target advances, one row per special-levy target, the
            // difference (Untertyp 2), the advance balance and the informational line.
            resultList.Add(ToDetails(ausgabenZiel, typ, 1));
            resultList.Add(ToDetails(einnahmenZiel, typ, 1));
            resultList.Add(ToDetails(hausgeldTarget, typ, 1));
            foreach (var bs in sonderumlagenHelper.GetHausgeldZiele(ownerId, false))
            {
                var zeile = new RücklageZeile("- Soll-Vorschüsse Sonderumlage Hausgeld " + bs.Bezeichnung)
                {
                    Summe1 = bs.BetragGesamt,
                    Summe2 = bs.Betrag
                };
                resultList.Add(ToDetails(zeile, typ, 1));
            }

            resultList.Add(ToDetails(differenzZiel, typ, 2));
            resultList.Add(ToDetails(hausgeldsaldoZiel, typ, 1));
            resultList.Add(ToDetails(hausgeldgesamtNachrichtlich, typ, 1));
            return resultList;
        }

        private static Slave ToDetails(RücklageZeile ruecklage, int typ, int untertyp)
        {
            // EigentümerId and Data keep their defaults, so these rows carry only the
            // RücklageZeile.
            return new Slave { Typ = typ, Untertyp = untertyp, Rücklage = ruecklage };
        }
    }
}
