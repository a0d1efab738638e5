/*
 * Turns a heating cost journal into one flat list of report rows in three sections, in fixed
 * order: costs per allocation account, fuel purchases and fuel consumption. Each row is a Slave
 * tagged by Typ (0 for a section title, 3 for costs, 4 for purchases and consumption) and by
 * UnterTyp (1 for the column header, 2 for an item, 3 for the total). A BrennstoffHelper built
 * from the journal supplies the purchase and consumption figures. The same helper also replaces
 * the actual cost of the fuel account. GetData builds the list and saves it; GetTestData reads the
 * saved list back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Abrechnung;
using Lib.Annotations;
using Lib.DB;
using Lib.Helpers;
using Lib.Model;
using Lib.Parameters;

namespace Lib.Reports.Heizkostenauflistung
{
    using Buchung = Lib.Model.Buchung;
    using Umlagekonto = Lib.Model.Umlagekonto;

    public class HeizkostenauflistungTask : BaseAbrechnungTask
    {
        #region Implementations

        protected override string GetFileName()
        {
            return "Heizkostenauflistung.bin";
        }

        #endregion

        #region Test

        /// <summary>
        /// Liefert die Daten für Debugging-Zwecke
        /// Daten müssen im Vorlauf von 'GetData' hergestellt werden.
        /// </summary>
        [NotNull]
        public List<Master> GetTestData()
        {
            // This direct cast throws if the saved object has another type; null means GetData has
            // not been run yet.
            List<Master> lstMasters = (List<Master>)ReadData();

            if (lstMasters == null) throw new ApplicationException(@"Bitte erst einmal die Heizkostenauflistung-Report durchführen!");

            return lstMasters;
        }
        #endregion


        /// <summary>
        /// Liefert die Liste für den Report
        /// </summary>
        /// 
        /// <returns>eine Liste</returns>
        [NotNull]
        public List<Master> GetData(Database db, [NotNull] HkJournal journal)
        {
            // lesen der Daten aus der DB
            List<Master> data = GetData_(db, journal);

            // sichern der Daten
            SaveData(data);

            return data;
        }

        #region Methods

        [NotNull]
        public List<Master> GetData_(Database db, [NotNull]HkJournal journal)
        {
            List<Master> lstMasters = new List<Master>();

            // With no journal data, the method returns an empty list without building the helper
            // or any rows.
            if (journal.Data.Count == 0)
                return lstMasters;

            // die Objekte
            // die Brennstoff-Helper-Objekt erzeugen
            Umlagekonto umlagekontoBrennstoff = journal.Umlagekonten.Find(x => x.IstBrennstoffkosten);
            // The fuel account is the first account flagged as fuel cost. If there is none, the
            // helper receives null.
            BrennstoffHelper brennstoffHelper = new BrennstoffHelper(
                journal.Gebäude, 
                journal.Periode,
                umlagekontoBrennstoff, 
                journal.Buchungen);
                
            // The building's area is the sum of every flat's area for the journal period.
            double fläche = journal.Wohnungen.Sum(x => x.GetFläche(journal.Periode));
            
            // die Master-Daten
            Master master = new Master(new Gebäude(journal.Gebäude, fläche)){
                Von = journal.Periode.Von,
                Bis = journal.Periode.Bis
            };

            // die Slave-Objekte
            List<Slave> lstSlave = new List<Slave>();
            // The order of these calls fixes the section order. GetKosten already reads
            // helper.Data for the fuel account, before the null check below runs.
            lstSlave.AddRange(GetKosten(brennstoffHelper, journal.Data, journal.Umlagekonten));
            if (brennstoffHelper.Data == null) throw new NullReferenceException("helper.Data");
            lstSlave.AddRange(GetEinkäufe(brennstoffHelper.Data));
            lstSlave.AddRange(GetVerbrauch(brennstoffHelper.Data));

            master.Slave = lstSlave;

            lstMasters.Add(master);

            return lstMasters;
        }

        [NotNull]
        private List<Slave> GetVerbrauch([NotNull] BrennstoffData helper)
        {
           List<Slave> lstSlave = new List<Slave>();

            Slave slave;

            {
                // Bereich Verbrauch
                slave = new Slave(0, 0) {Bezeichnung1 = "Verbrauch"};
                lstSlave.Add(slave);

                // Der Spaltenkopf
                slave = new Slave(4, 1)
                {
                    Bezeichnung2 = "Menge",
                    Bezeichnung3 = "Preis pro Einheit",
                    Bezeichnung4 = "Gesamtpreis"
                };
                lstSlave.Add(slave);

                // die einzelnen Positionen
                foreach (BrennstoffBestand brennstoffBestand in helper.Verbräuche)
                {
                    // Each consumption entry is labelled by its source, either the opening stock
                    // or a dated purchase. Dates use the current culture's short date format.
                    string typ = (brennstoffBestand.AusAnfangsBuchung)
                        ? "aus Anfangsbestand"
                        : string.Format("aus Einkauf zum {0:d}", brennstoffBestand.Datum);

                    slave = new Slave(4, 2)
                    {
                        Bezeichnung1 = typ,
                        Sum1 = brennstoffBestand.Menge,
                        Sum2 = brennstoffBestand.Preis,
                        Sum3 = brennstoffBestand.Betrag
                    };
                    lstSlave.Add(slave);
                }

                // die Summe
                slave = new Slave(4, 3)
                {
                    Bezeichnung1 = string.Format("Gesamt zum {0:d}", helper.PeriodeBis),
                    Sum1 = helper.VerbrauchMenge,
                    Sum3 = helper.VerbrauchBetrag
                };
                // The total row shows quantity and amount only and leaves the unit price column at
                // 0.
                lstSlave.Add(slave);
            }
            
            return lstSlave;
        }
        
        [NotNull]
        private List<Slave> GetEinkäufe([NotNull] BrennstoffData data)
        {
            List<Slave> lstSlave = new List<Slave>();

            Slave slave;

            // Bereich Einkaufe
            slave = new Slave(0, 0){Bezeichnung1 = @"Brennstoffeinkäufe auf Konto 4500"};
            lstSlave.Add(slave);

            // Der Spaltenkopf
            slave = new Slave(4, 1)
            {
                Bezeichnung2 = "Menge",
                Bezeichnung3 = "Preis pro Einheit",
                Bezeichnung4 = "Gesamtpreis"
            };
            lstSlave.Add(slave);

            // The opening stock row appears only when the data has an opening posting date. Its
            // unit price is amount divided by quantity, so 1500 for 2000 units gives 0.75.
            if (data.AnfangsbestandbuchungDatum != null)
            {
                // der Anfangsbestand
                string bez = "Anfangsbestand zum " + data.AnfangsbestandbuchungDatum.Value.ToString("d");
                slave = new Slave(4, 2)
                {
                    Bezeichnung1 = bez,
                    Sum1 = data.Anfangsmenge,
                    Sum2 = data.Anfangsbetrag / data.Anfangsmenge,
                    Sum3 = data.Anfangsbetrag
                };
                lstSlave.Add(slave);

            }

            // die Zukäufe
            foreach (Buchung buchung in data.Zukäufe)
            {
                // Each purchase row derives its unit price the same way, from the posting's amount
                // and quantity.
                slave = new Slave(4, 2){
                        Bezeichnung1 = $"Einkauf zum {buchung.Buchungsdatum:d}",
                        Sum1 = buchung.Menge,
                        Sum2 = buchung.Betrag / buchung.Menge,
                        Sum3 = buchung.Betrag
                    };
                lstSlave.Add(slave);
            }

            // die Summe
            slave = new Slave(4, 3)
            {
                Bezeichnung1 = string.Format("Gesamt zum {0:d}", data.PeriodeBis),
                Sum1 = data.Anfangsmenge + data.ZukaufMenge,
                Sum3 = data.Anfangsbetrag + data.ZukaufBetrag
            };
            // The total always adds the opening values, even when no opening stock row was shown
            // above, and it gives no unit price.
            lstSlave.Add(slave);

            return lstSlave;
        }


        [NotNull]
        private List<Slave> GetKosten([NotNull] BrennstoffHelper helper, [NotNull] List<TmpHeizkosten> heizkosten, [NotNull] List<Umlagekonto> umlagekonten)
        {
            List<Slave> lstSlave = new List<Slave>();

            // die einzelnen Slave-Objekte
            foreach (TmpHeizkosten tmpHeizkosten in heizkosten.Where(x => x != null))
            {
                // die Umlagekonto
                Umlagekonto umlagekonto = umlagekonten.Find(x => x != null && x.Id == tmpHeizkosten.UmlagekontoId);

                // das Slave-Objekt
                Slave slave = new Slave(3, 2)
                {
                    Bezeichnung1 = umlagekonto.BezeichnungMitNummer,
                    Sum1 = tmpHeizkosten.Kosten,
                    Sum2 = tmpHeizkosten.Kosten
                };

                // For the fuel account, actual cost is replaced by the value of the fuel consumed.
                // For example, 4000 booked and 3200 consumed shows 4000 as cost and 3200 as actual
                // cost. For all other accounts, both columns show the booked cost.
                if (umlagekonto.IstBrennstoffkosten)
                {
                    slave.Sum2 = helper.Data.VerbrauchBetrag;
                }

                lstSlave.Add(slave);
            }

            // The items are sorted by label before the header is inserted, so the header stays
            // first.
            lstSlave = lstSlave.OrderBy(x => x?.Bezeichnung1).ToList();

            // die Überschrift
            Slave slaveÜberschrift = new Slave(3, 1){
                    Bezeichnung1 = "Konto",
                    Bezeichnung2 = "Kosten",
                    Bezeichnung3 = "Tatsächliche Kosten"
                };
            lstSlave.Insert(0, slaveÜberschrift);

            // die Summe
            double kosten = lstSlave.Sum(x => x?.Sum1 ?? 0);
            double tatKosten = lstSlave.Sum(x => x?.Sum2 ?? 0);

            Slave slaveSumme = new Slave(3, 3){
                Bezeichnung1 = "Gesamt",
                Sum1 = kosten,
                Sum2 = tatKosten
            };
            lstSlave.Add(slaveSumme);
            
            return lstSlave;
        }

        #endregion
    }

    /// <summary>
    /// Marked Serializable because GetData passes the list to SaveData, so Gebäude and every Slave
    /// must be serializable too.
    /// </summary>
    [Serializable]
    public class Master
    {
        public Master([NotNull]Gebäude gebäude)
        {
            Gebäude = gebäude;
        }

        public List<Slave> Slave { get; set; }

        public Gebäude Gebäude { get; }

        public DateTime Von { get; set; }

        public DateTime Bis { get; set; }
    }

    [Serializable]
    public class Slave
    {
        /// <summary>
        /// The section and row kind are fixed at creation. Only the labels and numbers are set
        /// afterwards.
        /// </summary>
        public Slave(int typ, int untertyp)
        {
            Typ = typ;
            UnterTyp = untertyp;
        }

        /// <summary>
        /// Art der Daten
        /// </summary>
        public int Typ { get; }

        /// <summary>
        /// Unterart der Daten
        /// </summary>
        public int UnterTyp { get; }

        public string Bezeichnung1 { get; set; }

        public string Bezeichnung2 { get; set; }

        public string Bezeichnung3 { get; set; }

        public string Bezeichnung4 { get; set; }

        /// <summary>
        /// The meaning of the Sum fields depends on Typ. In cost rows, Sum1 is the booked cost and
        /// Sum2 the actual cost. In purchase and consumption rows, Sum1 is the quantity, Sum2 the
        /// unit price and Sum3 the total amount.
        /// </summary>
        public double Sum1 { get; set; }

        public double Sum2 { get; set; }

        public double Sum3 { get; set; }
    }
}
