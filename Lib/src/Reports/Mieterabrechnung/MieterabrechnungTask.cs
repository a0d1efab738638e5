/*
 * Builds the data for the tenant billing report as a list of Master objects, one per tenant
 * returned by GetGemeinschaftMieters. GetData opens a database, lets GetData_ fill each Master
 * with sender, system data, billing lines, CO2 details and optional calculation details, and saves
 * the list so GetTestData can read it back. Detail lines are Slave rows: GetSlave makes type 91
 * rows for calculation details and GetSlaveCo2 makes type 92 rows for CO2 details. The calculation
 * details go down a chain from GetBerechnungUmlagekonten through each allocation account and key,
 * an optional split by VAT period, and a split into rows with nonzero and zero quantity. At the
 * bottom, runs of equal consecutive days are merged into table rows. Each level hands its total
 * back to its caller through an out parameter.
 */
using Lib.Abrechnung;
using Lib.Helpers.Co2;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lib.Reports.Mieterabrechnung
{
    using Bankkonto = Lib.Model.Bankkonto;
    using Umlagekonto = Lib.Model.Umlagekonto;
    using Verwalter = Lib.Model.Verwalter;

    public class MieterabrechnungTask : BaseAbrechnungTask
    {
        /// <summary>
        /// Tolerance for comparing doubles: consecutive days join one table row only while both
        /// quantity and amount stay within this distance of the run's first day, and a rounded
        /// quantity below it prints no price.
        /// </summary>
        private readonly double _diff = 1e-06;
        /// <summary>
        /// Four decimals with group separators, used for quantities, prices and per-row amounts.
        /// </summary>
        private readonly string _format4 = "#,##0.0000";
        /// <summary>
        /// Two decimals with group separators, used for all summary rows.
        /// </summary>
        private readonly string _format2 = "#,##0.00";

        /// <summary>
        /// The name passed to BaseAbrechnungTask through this override; GetData stores its result
        /// with SaveData and GetTestData reads it back with ReadData.
        /// </summary>
        protected override string GetFileName()
        {
            return "Mieterabrechnung.bin";
        }

        [Lib.Annotations.NotNull]
        public List<Master> GetTestData()
        {
            // The cast assumes the stored object is a List<Master>, as GetData saves it. A null
            // result means no report run has been stored yet, and that is reported to the user as
            // an error.
            List<Master> masters = (List<Master>)this.ReadData();
            if (masters == null)
            {
                throw new ApplicationException("Bitte erst einmal den Report 'Mieterabrechnung' ausführen!");
            }

            return masters;
        }

        [Lib.Annotations.NotNull]
        public List<Master> GetData([Lib.Annotations.NotNull] DruckOptionen druckOptionen, [Lib.Annotations.NotNull] BwAbrechnung abrechnung)
        {
            List<Master> masters;
            // SaveData runs inside the using block, before the database is disposed, so every
            // successful run replaces the stored result that GetTestData reads.
            using (Lib.DB.Database db = Lib.DB.DatabaseFactory.CreateDatabase())
            {
                db.Open();

                masters = this.GetData_(db, druckOptionen, abrechnung);

                this.SaveData(masters);
            }

            return masters;
        }

        [Lib.Annotations.NotNull]
        private List<Master> GetData_(
            Lib.DB.Database db,
            [Lib.Annotations.NotNull] DruckOptionen druckOptionen,
            [Lib.Annotations.NotNull] BwAbrechnung abrechnung)
        {
            Logger.Log("MieterabrechnungTask.GetData_()");
            // The log indent is raised for the nested entries of this run and lowered again just
            // before the closing log line.
            Logger.IndentLevel += 1;

            // ---------------------------------------------------
            // Relevante Mieter ermitteln
            // ---------------------------------------------------
            List<Mieter> relevanteMieter = this.GetRelevanteMieter(abrechnung, druckOptionen.WohnungIdList);
            
            // An empty selection stops the report at once, before any further database reads.
            if (relevanteMieter.Count == 0)
            {
                throw new ApplicationException("Es gibt keine relevante Mieter!");
            }

            // ---------------------------------------------------
            // Abrechnungsdaten aus DB auslesen
            // ---------------------------------------------------
            List<Slave> slaveList = MieterabrHelper.GetData(abrechnung, druckOptionen.WohnungIdList, druckOptionen.SortierungUmlagekonten);
            // Without detail lines there is nothing to bill, so the report aborts here, even
            // though tenants were found.
            if (slaveList.Count == 0)
            {
                throw new ApplicationException("Es gibt keine Daten für die Abrechnung!");
            }

            // ---------------------------------------------------
            // allgemeine Daten aufrufen
            // ---------------------------------------------------
            List<Lib.Model.Wohnung> wohnungen = abrechnung.Wohnungen;
            Lib.Model.Gebäude gebäude = abrechnung.Gebäude;

            Bankkonto hauptBankkonto = Tasks.GebäudeHelper.GetHauptBankkonto(db, gebäude.Id, true);
            // Sums each apartment's area for the billing period. That building-wide total is
            // handed to the report Gebäude object, which every Master shares.
            double gesamtFlaeche = abrechnung.Wohnungen.Sum(x => x.GetFläche(abrechnung.Periode));
            Gebäude gebäude1 = new Gebäude(gebäude, gesamtFlaeche);
            Verwalter adresseVerwalter = new VerwalterManager(db).SelectById();
            Lib.Model.Systemdata systemDaten = new SystemdataManager(db).SelectById(null);
            List<Zahlungsart> zahlungsarten = new ZahlungsartenManager(db).Select();
            List<Bankkonto> besitzerbankkonten = new BankkontenManager(db).Select();

            // ---------------------------------------------------
            // Zusammenfassung mieter in "Gemeinschaft"
            // ---------------------------------------------------
            List<Mieter> gemeinschaftMieters = new MieterManager(db).GetGemeinschaftMieters(relevanteMieter);

            List<Master> masterList = new List<Master>();
            List<Eigentümer> eigentümers = abrechnung.Eigentümers;

            // Computed once across all detail lines of all tenants and passed unchanged to every
            // GetSummen call below.
            bool hatVeraenderungAnteile = slaveList.Exists(x => x.Data.VeränderungAnteile);

            foreach (Mieter mieter in gemeinschaftMieters)
            {
                // Each Find returns null when nothing matches. A missing owner only matters in the
                // owner-address branch, and a missing apartment or bank account is passed on as
                // null.
                Eigentümer eigentümer = eigentümers.Find(x => x.WohnungId == mieter.WohnungId);
                Lib.Model.Wohnung wohnung = wohnungen.Find(x => x?.Id == mieter.WohnungId);
                Bankkonto mieterbankkonto = besitzerbankkonten.Find(x => x?.Id == mieter.BankkontoId);
                Master master = new Master(new Wohnung(wohnung, abrechnung.Periode), new MieterRepSum(mieter, ZahlungsartenManager.GetZahlungsart(zahlungsarten, mieter.ZahlungsartId), mieterbankkonto)) { AppName = druckOptionen.AppName};
                master.Gebäude = gebäude1;

                // The sender is either the manager, with the building's main bank account, or the
                // apartment's owner, with the owner's own account.
                if (druckOptionen.IstVerwalteradresse)
                {
                    // Verwalteradresse
                    Absender absender = new Absender(hauptBankkonto);
                    absender.VerwalterZuweisen(adresseVerwalter);
                    master.Absender = absender;
                }
                else
                {
                    // Eigentümeradresse
                    if (eigentümer == null)
                    {
                        throw new ApplicationException(
                            "Für die Abrechnung für Mieter '" + mieter.Adresse.Bezeichnung + "' kann die Eigentümeradresse nicht" + System.Environment.NewLine + "als Absenderinformation hinzugefügt werden, da kein Eigentümer angegeben ist." + System.Environment.NewLine + "Verwenden Sie ggf. die Verwalteradresse als Absenderinformation.");
                    }

                    // An owner without a matching account still gets a sender block, built from an
                    // empty Bankkonto.
                    Bankkonto bankkonto = besitzerbankkonten.Find(x => x.Id == eigentümer.BankkontoId);
                    if (bankkonto == null)
                    {
                        bankkonto = new Bankkonto();
                    }

                    Absender absender = new Absender(bankkonto);
                    if (Global.RegSettings.IstTestVersion)
                    {
                        // This overwrites the name fields on the Eigentümer object taken from
                        // abrechnung.Eigentümers. Later uses of that same object during this run
                        // therefore see the placeholder names as well.
                        eigentümer.Adresse.Vorname = "EigVorname";
                        eigentümer.Adresse.Firma = "EigFirma";
                        eigentümer.Adresse.Nachname = "EigNachname";
                    }

                    absender.AdresseZuweisen(eigentümer.Adresse);
                    master.Absender = absender;
                }

                master.System = new Systemdata(systemDaten);

                // Allgemein
                master.Abrechnungsperiode = (int)abrechnung.PeriodeType;
                master.AbrStart = abrechnung.Periode.Von;
                master.AbrEnde = abrechnung.Periode.Bis;
                master.TitelblattDrucken = druckOptionen.TitelblattDrucken;

                master.Zahlungsziel = druckOptionen.Zahlungsziel;

                // FindAll returns a new list holding only this tenant's lines. master.Slave is
                // that list, so the AddRange calls below append to it without touching slaveList.
                List<Slave> slaves = slaveList.FindAll(x => x != null && x.Data != null && x.Data.MieterId == mieter.Id);

                master.Slave = slaves;

                // Both flags look only at this tenant's lines. The first needs an exact key text,
                // the second only needs the marker to appear somewhere in the description.
                bool gibtEinHinweisKostenAnteile = slaves.Exists(x => x != null && x.Data != null && x.Data.Umlageschlüssel == "Personentage *)");
                bool gibtEinHinweisAbzugMietausfälle = slaves.Exists(x => x?.Data?.Bezeichnung != null && x.Data.Bezeichnung.Contains("**)"));
                // Unlike the flags, GetSummen receives the full slaveList of all tenants.
                master.Slave.AddRange(new MieterabrHelper().GetSummen(mieter, abrechnung, slaveList, gibtEinHinweisKostenAnteile, gibtEinHinweisAbzugMietausfälle, hatVeraenderungAnteile));

                // --------------------------------
                // wenn ein Co2 Kostenanteil vorhanden ist:
                // CO2 Details für die Co2 Zeile drucken
                // --------------------------------
                if (abrechnung.Co2Helper?.BetragGebäudeBrutto > 0)
                {
                    bool gibtCo2KostenZeile = master.Slave.Exists(x => x.Data?.IstCo2Zeile ?? false);
                    if (gibtCo2KostenZeile)
                    {
                        master.Slave.AddRange(this.GetCo2Details(abrechnung));
                    }
                }

                if (druckOptionen.BerechnungdetailsDrucken)
                {
                    master.Slave.AddRange(this.GetBerechnungUmlagekonten(abrechnung, mieter));
                }

                // The back payment is set after all lines are in place and is logged for each
                // tenant.
                master.Mieter.Nachzahlung = MieterabrHelper.GetNachzahlung(mieter, abrechnung);
                Logger.Log($"Mieter={master.Mieter}, Nachzahlung={master.Mieter.Nachzahlung}");

                masterList.Add(master);
            }

            // Sorting uses Master's own comparison and happens before numbering, so invoice
            // numbers follow the sorted order.
            masterList.Sort();

            // Rechnungsnummer
            if (druckOptionen.RechnungNrDrucken)
            {
                // Each Master takes the current formatted number and then the counter is
                // increased, so three masters get three consecutive numbers.
                foreach (Master master in masterList)
                {
                    master.Rechnungsnummer = systemDaten.RechnungsnummerFormatiert;
                    systemDaten.RechnungsnummerErhoehen();
                }
            }

            Logger.IndentLevel -= 1;
            Logger.Log("MieterabrechnungTask.GetData_()-finisch");
            Logger.WriteLogs();
            return masterList;
        }

        /// <summary>
        /// Returns the CO2 rows in a fixed order. First come three amount rows (whole building at
        /// 100 %, all tenants, landlord), then a heading, two calculation lines and the resulting
        /// split. After that comes at most one note on energy restrictions, and finally the
        /// independent notes for commercial use and a fixed landlord share.
        /// </summary>
        private List<Slave> GetCo2Details(BwAbrechnung abrechnung)
        {
            List<Slave> slaveList = new List<Slave>();

            Co2Helper helper = abrechnung.Co2Helper;
            string prozent = $"{100} %";

            string feld8 = helper.BetragGebäudeBrutto.ToString("C");
            slaveList.Add(this.GetSlaveCo2(2, "CO2 Kosten für das Gebäude gesamt:", prozent, feld8));

            prozent = $"{ helper.MieterAnteilProzent}%";
            feld8 = helper.BetragAlleMieter.ToString("C");
            slaveList.Add(this.GetSlaveCo2(2, "          davon CO2 Kostenanteil aller Mieter:", prozent, feld8));

            prozent = $"{helper.VermieterAnteilProzent}%";
            feld8 = helper.BetragAlleVermieter.ToString("C");
            slaveList.Add(this.GetSlaveCo2(2, "          davon CO2 Kostenanteil Vermieter:", prozent, feld8));

            slaveList.Add(this.GetSlaveCo2(1, "Berechnung"));

            string text = $"1)          {helper.Energiegehalt:N} kWh x {helper.Emissionsfaktor:#,##0.####} kg CO2/kWh = {helper.Co2Ausstoß:N} kg CO2";

            slaveList.Add(this.GetSlaveCo2(2, text));

            text = $"2)          {helper.Co2Ausstoß:N} kg CO2 Emission des Gebäudes/Wohnfläche {helper.Wohnfläche:N} m2 = {helper.Co2ProMeter:N1} kg CO2/m2";
            slaveList.Add(this.GetSlaveCo2(2, text));

            // Convert.ToInt32 rounds the computed landlord fraction to the nearest whole percent,
            // and the tenant gets the rest. For example, 0.4 becomes 40 % landlord and 60 %
            // tenant, so both always add up to 100.
            int prozentVermieter = Convert.ToInt32(helper.GetVermieterAnteilBerechnet() * 100);
            int prozentMieter = 100 - prozentVermieter;

            text = $"Die Einordnung in das Stufenmodell entspricht einer Aufteilung von {prozentMieter}% Mieter" + $" und {prozentVermieter}% Vermieter.";
            slaveList.Add(this.GetSlaveCo2(1, text));

            // --------------------------------
            // CO2 Kommentare
            // --------------------------------
            if (helper.Gebäude.HeizanlageVerbessert && helper.Gebäude.EnergetischVerbessert)
            {
                text = $"Es liegen Beschränkungen bei der energetischen Verbesserung an der Wärme- und Warmwasserversorgung und am Gebäude/der Gebäudehülle vor, der Vermieter Anteil ist um 100% gekürzt.";
                slaveList.Add(this.GetSlaveCo2(1, text));
            }
            else if (helper.Gebäude.FernwärmeAb2023)
            {
                text = $"Es liegen ein erstmaliger Wärmeanschluss ab dem 01.01.2023 vor, der Vermieter Anteil ist um 100% gekürzt.";
                slaveList.Add(this.GetSlaveCo2(1, text));
            }
            else if (helper.Gebäude.EnergetischVerbessert)
            {
                text = $"Es liegen Beschränkungen bei der energetischen Verbesserung am Gebäude/der Gebäudehülle vor, der Vermieter Anteil ist um 50% gekürzt.";
                slaveList.Add(this.GetSlaveCo2(1, text));
            }
            else if (helper.Gebäude.HeizanlageVerbessert)
            {
                text = $"Es liegen Beschränkungen bei der energetischen Verbesserung an der Wärme- und Warmwasserversorgung vor, der Vermieter Anteil ist um 50% gekürzt";
                slaveList.Add(this.GetSlaveCo2(1, text));
            }

            if (helper.Gebäude.IstGewerbe)
            {
                text = $"Der Gewerbeanteil beträgt mehr als 50 %, daher tragen Mieter und Vermieter die CO2-Kosten zu je 50 %";
                slaveList.Add(this.GetSlaveCo2(1, text));
            }

            // The text quotes the computed prozentVermieter, not the value stored in
            // Co2AnteilVermieter.
            if (helper.Gebäude.Co2AnteilVermieter.HasValue)
            {
                text = $"Auf die Berechnung der gesetzlichen Anteile wurde verzichtet und die CO2 Kosten wurden " +
                       $"vollständig oder zu einem höheren Anteil als {prozentVermieter} % übernommen.";

                slaveList.Add(this.GetSlaveCo2(1, text));
            }

            return slaveList;
        }

        /// <summary>
        /// Builds a type 92 row with up to three text fields. Callers pass subtype 1 for headings
        /// and notes and subtype 2 for detail lines.
        /// </summary>
        private Slave GetSlaveCo2(int untertyp, string feld1, string feld2 = "", string feld3 = "")
        {
            return new Slave
                       {
                           Typ = 92,
                           Untertyp = untertyp,
                           Zeile = new Lib.Reports.Zeile() { Feld1 = feld1, Feld2 = feld2, Feld3 = feld3 }
                       };
        }

        private List<Slave> GetBerechnungUmlagekonten([Lib.Annotations.NotNull] BwAbrechnung abrechnung, [Lib.Annotations.NotNull] Mieter mieter)
        {
            List<Slave> slaves = new List<Slave>();

            // The overlap of the tenancy with the billing period; no overlap is treated as an
            // error.
            Periode periode = mieter.Periode.GetGemeinsamesTeil(abrechnung.Periode);
            if (periode == null)
            {
                throw new NullReferenceException("periode");
            }

            // Nur wenn Mieter kürzer wohnte als im Abrechnungszeitraum
            bool istMieterdatenAnders = periode.Von > abrechnung.Periode.Von || periode.Bis < abrechnung.Periode.Bis;

            // This first call only checks whether any details exist and its result is thrown away.
            // The same list is built again below, so the work runs twice.
            if (this.GetBerechnungUmlagekonten_(abrechnung, mieter).Count > 0)
            {
                // Berechnungsdetails Abrechnungszeitraum drucken wenn Mieterdaten anders sind
                if (istMieterdatenAnders)
                {
                    slaves.Add(this.GetSlave(12, $"Berechnungsdetails Abrechnungszeitraum"));
                }

                slaves.AddRange(this.GetBerechnungUmlagekonten_(abrechnung, mieter));

                // Berechnungsdetails Mietnutzungszeitraum drucken wenn Mieterdaten anders sind
                if (istMieterdatenAnders)
                {
                    slaves.Add(this.GetSlave(12, $"Berechnungsdetails Mietnutzungszeitraum {periode}"));
                    slaves.AddRange(this.GetBerechnungUmlagekonten_(abrechnung, mieter, periode));
                }
            }

            return slaves;
        }

        [Lib.Annotations.NotNull]
        private List<Slave> GetBerechnungUmlagekonten_(
            [Lib.Annotations.NotNull] BwAbrechnung abrechnung,
            [Lib.Annotations.NotNull] Mieter mieter,
            Periode periode = null)
        {
            // Whether VAT is shown comes from the tenant, not from the account.
            bool mitMwst = mieter.Umsatzsteuer;

            List<Slave> slaves = new List<Slave>();

            // Only accounts that have Lagerhelper1 set and do not belong to the heating system are
            // printed, sorted by Nummer.
            List<Umlagekonto> umlagekontos = abrechnung.Umlagekonten.FindAll(x => x?.Lagerhelper1 != null && !x.GehörtZuHeizanlage);
            List<Umlagekonto> umlagekontos2 = umlagekontos.OrderBy(x => x.Nummer).ToList();
            foreach (Umlagekonto umlagekonto in umlagekontos2)
            {
                slaves.AddRange(this.DruckeEinUmlagekonto(umlagekonto, abrechnung.MwstsMaxPeriode, mitMwst, periode));
            }

            return slaves;
        }

        /// <summary>
        /// Prints up to two key sections for one account, one for each key whose percentage is
        /// above zero. When a period is given, only keys marked Zeitabhängig are printed, with
        /// their days limited to that period. The account sum row is added only without VAT and for
        /// the whole billing period.
        /// </summary>
        [Lib.Annotations.NotNull]
        private List<Slave> DruckeEinUmlagekonto([Lib.Annotations.NotNull] Umlagekonto umlagekonto, [Lib.Annotations.NotNull] List<Mwst> mwstList, bool mitMwst, [Lib.Annotations.CanBeNull] Periode periode)
        {
            List<Slave> slaves = new List<Slave>();

            double betragGesamt = 0;

            // Schlüssel 1
            if (umlagekonto.Umlageprozent1 > 0)
            {
                if (periode == null || umlagekonto.Lagerhelper1.Zeitabhängig)
                {
                    slaves.Add(this.GetSlave(
                                   10,
                                   $"{umlagekonto.BezeichnungMitNummer}, {umlagekonto.Umlageschlüssel1.Bezeichnung}({umlagekonto.Umlageprozent1}%)"));

                    List<VerbrauchTag> tage = umlagekonto.Lagerhelper1.Verbrauchtage;
                    if (tage == null)
                    {
                        throw new NullReferenceException("tage");
                    }

                    // IstInPeriode keeps only days inside the tenancy overlap, so the table covers
                    // just those days.
                    if (periode != null)
                    {
                        tage = tage.FindAll(x => (x != null) && periode.IstInPeriode(x.Datum));
                    }

                    List<Slave> slaves1 =
                        this.DruckeEinUmlageschlüsselMitUndOhneMwst(
                            tage,
                            umlagekonto.Umlageschlüssel1.Bezeichnung ?? "",
                            mwstList,
                            mitMwst,
                            out double betrag1);
                    slaves.AddRange(slaves1);

                    betragGesamt += betrag1;
                }
            }

            // Schlüssel 2
            if (umlagekonto.Umlageprozent2 > 0)
            {
                // Same handling as key 1, applied to key 2 and Lagerhelper2.
                if (periode == null || umlagekonto.Lagerhelper2.Zeitabhängig)
                {
                    slaves.Add(this.GetSlave(
                                   10,
                                   $"{umlagekonto.BezeichnungMitNummer}, {umlagekonto.Umlageschlüssel2.Bezeichnung}({umlagekonto.Umlageprozent2}%)"));

                    List<VerbrauchTag> tageList = umlagekonto.Lagerhelper2.Verbrauchtage;
                    if (periode != null)
                    {
                        tageList = tageList.FindAll(x => (x != null) && periode.IstInPeriode(x.Datum));
                    }

                    List<Slave> slaves2 =
                        this.DruckeEinUmlageschlüsselMitUndOhneMwst(
                            tageList,
                            umlagekonto.Umlageschlüssel2.Bezeichnung ?? "",
                            mwstList,
                            mitMwst,
                            out double betrag2);
                    slaves.AddRange(slaves2);
                    betragGesamt += betrag2;
                }
            }

            // This sum adds up what both keys returned through betrag1 and betrag2.
            if (!mitMwst && periode == null)
            {
                slaves.Add(this.GetSlave(3, "Summe Umlagekonto " + umlagekonto.BezeichnungMitNummer + ":", "", "", "", "", "", "", betragGesamt.ToString(this._format2)));
            }

            return slaves;
        }

        /// <summary>
        /// Prints the tables for one key and returns its gross total. With VAT, days are grouped by
        /// MwstMaxId for each VAT entry, and entries without days are skipped. Each group gets a
        /// gross row and a net row, where net = gross × 100 / (100 + rate); for example 119.00 at
        /// 19 gives 100.00. Without VAT, all days go into one table.
        /// </summary>
        [Lib.Annotations.NotNull]
        private List<Slave> DruckeEinUmlageschlüsselMitUndOhneMwst(
            [Lib.Annotations.NotNull] List<VerbrauchTag> verbrauchstage,
            string bezeichnung,
            [Lib.Annotations.NotNull] List<Mwst> mwstlist,
            bool mitMwst,
            out double betragGesamt)
        {
            List<Slave> slaves = new List<Slave>();
            betragGesamt = 0;

            if (mitMwst)
            {
                // wird nur aufgerufen wenn mieter.Umsatzsteuer == true
                foreach (Mwst mwst in mwstlist.Where(x => x != null))
                {
                    List<VerbrauchTag> tage = verbrauchstage.FindAll(x => x != null && x.MwstMaxId == mwst.Id);
                    if (tage.Count > 0)
                    {
                        slaves.Add(this.GetSlave(11, $"MwSt {mwst.Von:d}-{mwst.Bis:d} ({mwst.Prozent}):"));
                        double betrag0;
                        slaves.AddRange(this.DruckeKostenLagerfähigUndNicht(tage, out betrag0));

                        double betragNetto = betrag0 * 100 / (100 + mwst.Prozent);
                        betragGesamt = betragGesamt + betrag0;

                        slaves.Add(this.GetSlave(3, $"MwSt {mwst.Von:d}-{mwst.Bis:d} ({mwst.Prozent}):", "", "", "", "", "", "", betrag0.ToString(this._format2)));
                        slaves.Add(this.GetSlave(3, "Davon netto", "", "", "", "", "", "", betragNetto.ToString(this._format2)));
                    }
                }
            }
            else
            {
                // Neu -> Pro Umlageschluessel
                double betrag1;
                slaves.AddRange(this.DruckeKostenLagerfähigUndNicht(verbrauchstage, out betrag1));
                betragGesamt = betragGesamt + betrag1;
            }

            // The key sum row is added only for a positive total without VAT, so zero or negative
            // totals print no key sum.
            if (betragGesamt > 0 && !mitMwst)
            {
                slaves.Add(this.GetSlave(3, "Summe Umlageschlüssel " + bezeichnung + ":", "", "", "", "", "", "", betragGesamt.ToString(this._format2)));
            }

            return slaves;
        }

        // -----------------------------------
        // DruckeKostenLagerfähigUndNicht
        // Drucke die lagerfähigen Kosten, danach die nicht lagerfähigen Kosten.
        // -----------------------------------
        [Lib.Annotations.NotNull]
        private List<Slave> DruckeKostenLagerfähigUndNicht([Lib.Annotations.NotNull] List<VerbrauchTag> tage, out double gesamtBetrag)
        {
            List<Slave> slaves = new List<Slave>();

            gesamtBetrag = 0;

            // Days with a nonzero quantity count as storable costs and days with quantity 0 as
            // non-storable. Only when both kinds exist does each get its own heading and subtotal.
            List<VerbrauchTag> lfkosten = tage.FindAll(x => x != null && !x.Menge.Equals(0));
            List<VerbrauchTag> nlfkosten = tage.FindAll(x => x != null && x.Menge.Equals(0));

            if (lfkosten.Count > 0 && nlfkosten.Count > 0)
            {
                // ----------------------------------
                // lagerfähige Kosten
                // ----------------------------------
                slaves.Add(this.GetSlave(0, "Lagerfähige Kosten:"));
                double betrag1;
                // The section heading uses subtype 0 and the subtotals use subtype 2, as in the
                // table sum rows.
                slaves.AddRange(this.DruckeEineTabelle(lfkosten, out betrag1));
                gesamtBetrag = gesamtBetrag + betrag1;

                slaves.Add(this.GetSlave(2, "Summe lagerfähige Kosten:", "", "", "", "", "", "", betrag1.ToString(this._format2)));

                // ----------------------------------
                // nicht lagerfähige Kosten
                // ----------------------------------
                slaves.Add(this.GetSlave(0, "Nicht lagerfähige Kosten:"));
                double betrag2;
                slaves.AddRange(this.DruckeEineTabelle(nlfkosten, out betrag2));

                slaves.Add(this.GetSlave(2, "Summe nicht lagerfähige Kosten:", "", "", "", "", "", "", betrag2.ToString(this._format2)));
                gesamtBetrag = gesamtBetrag + betrag2;
            }
            else
            {
                double betrag3;
                // Only one kind exists here, so that kind is printed as a single table.
                slaves.AddRange(this.DruckeEineTabelle(lfkosten.Count > 0 ? lfkosten : nlfkosten, out betrag3));
                gesamtBetrag = gesamtBetrag + betrag3;
            }

            return slaves;
        }

        /// <summary>
        /// Merges runs of consecutive days into one row each. A day joins the run while its
        /// quantity and amount stay within _diff of the run's first day. For example, three days
        /// with quantity 2 and amount 5 followed by a day with amount 6 give two rows. The first
        /// shows 3 days, total quantity 6, price 2.5000 and amount 15, and the second starts a new
        /// run.
        /// </summary>
        [Lib.Annotations.NotNull]
        private List<Slave> DruckeEineTabelle([Lib.Annotations.NotNull] List<VerbrauchTag> tage, out double betragGesamt)
        {
            List<Slave> slaves = new List<Slave>();

            betragGesamt = 0;

            if (tage.Count > 0)
            {
                double summeMenge = 0;
                double summeBetrag = 0;
                int summeTage = 0;

                slaves.Add(this.GetSlave(1, "Von", "Bis", "Tage", "Menge (Tag)", "Menge", "Preis", "Betrag (Tag)", "Betrag"));

                // Index of the last day; the loops run while i is at or below it.
                int anzahlTage = tage.Count - 1;

                int i = 0;
                while (i <= anzahlTage)
                {
                    double men = 0, bet = 0;
                    int tagStart = i;

                    if (tage[i] == null)
                    {
                        throw new NullReferenceException("tage[i]");
                    }
                    VerbrauchTag tagStart1 = tage[i];

                    // The do-while always takes at least one day, so i moves forward on every
                    // outer pass and the loop ends.
                    do
                    {
                        men += tage[i].Menge;
                        bet += tage[i].Betrag;
                        i++;
                    }
                    while (i <= anzahlTage && Math.Abs(tage[i].Menge - tagStart1.Menge) < this._diff && Math.Abs(tage[i].Betrag - tagStart1.Betrag) < this._diff);

                    if (tage[tagStart] == null)
                    {
                        throw new NullReferenceException("tagStart");
                    }
                    VerbrauchTag tagStart2 = tage[tagStart];

                    double menge = Math.Round(tagStart2.Menge, 4);
                    // Price is the first day's amount divided by its quantity. With a quantity of
                    // about zero the price stays empty, which avoids dividing by zero.
                    string preis = Math.Abs(menge) < this._diff ? "" : Math.Round(tagStart2.Betrag / tagStart2.Menge, 4).ToString(this._format4);
                    // When the inner loop ends, i points just past the run, so i - tagStart is the
                    // number of days in it and tage[i - 1] is its last day.
                    int anzTage = i - tagStart;

                    if (tage[i - 1] == null)
                    {
                        throw new NullReferenceException("tag");
                    }

                    // The columns match the header row: first and last date, days, daily quantity,
                    // total quantity, price, daily amount and total amount. A quantity of zero
                    // prints as an empty cell.
                    slaves.Add(this.GetSlave(1,
                                             tagStart2.Datum.ToString("d"),
                                             tage[i - 1].Datum.ToString("d"),
                                             anzTage.ToString(),
                                             menge.Equals(0) ? "" : menge.ToString(this._format4),
                                             men.Equals(0) ? "" : Math.Round(men, 4).ToString(this._format4),
                                             preis,
                                             Math.Round(tagStart2.Betrag, 4).ToString(this._format4),
                                             bet.ToString(this._format4)));

                    summeMenge = summeMenge + men;
                    summeBetrag = summeBetrag + bet;
                    summeTage += anzTage;
                }

                string menge1 = summeMenge.Equals(0) ? "" : summeMenge.ToString(this._format4);
                // Day and quantity totals go into the sum row. The total amount uses two decimals
                // here, while the single rows use four.
                slaves.Add(this.GetSlave(2, "Summe:", "", summeTage.ToString(), "", menge1, "", "", summeBetrag.ToString(this._format2)));
                betragGesamt = summeBetrag;
            }

            return slaves;
        }

        /// <summary>
        /// Builds a type 91 row with eight text fields. The callers above use subtype 0 for section
        /// headings, 1 for table headers and rows, 2 for table sums, 3 for key, VAT and account
        /// sums, 10 for key headings, 11 for VAT headings and 12 for period headings.
        /// </summary>
        private Slave GetSlave(int untertyp, string feld1, string feld2 = "", string feld3 = "", string feld4 = "", string feld5 = "", string feld6 = "", string feld7 = "", string feld8 = "")
        {
            return new Slave
                       {
                           Typ = 91,
                           Untertyp = untertyp,
                           Zeile = new Lib.Reports.Zeile() { Feld1 = feld1, Feld2 = feld2, Feld3 = feld3, Feld4 = feld4, Feld5 = feld5, Feld6 = feld6, Feld7 = feld7, Feld8 = feld8 }
                       };
        }

        /// <summary>
        /// Ermittelt relevante Mieter.
        /// </summary>
        [Lib.Annotations.NotNull]
        private List<Mieter> GetRelevanteMieter([Lib.Annotations.NotNull] BwAbrechnung abrechnung, [Lib.Annotations.NotNull] List<int> wohnungIdList)
        {
            // Keeps a tenant only if it is not null, its apartment is in the selected list and it
            // has an address, since the address is needed for messages and sender data.
            return abrechnung.Mieters.Where(x => (x != null)
                                                 && wohnungIdList.Contains(x.WohnungId)
                                                 && (x.Adresse != null)).ToList();
        }
    }
}
