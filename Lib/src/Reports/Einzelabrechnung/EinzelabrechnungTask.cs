/*
 * Defines the serializable header and row types of the individual statement and the task that
 * fills them. GetData opens a database and builds one Master per relevant owner. Its Slave list
 * combines the cost rows from EinzelabrechnungHelper, the income and result rows from
 * EinnahmenHelper and the reserve rows from RücklagenHelper. For owners with MieterBerücksichtigen
 * it also adds the service rows. The list is saved with SaveData so that GetTestData can read it
 * back later. Masters are sorted by unit and owner start date, and when requested they get
 * consecutive invoice numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Abrechnung;
using Lib.Annotations;
using Lib.DB;
using Lib.Extensions;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;
using Lib.Tasks;

namespace Lib.Reports.Einzelabrechnung
{
    /// <summary>
    /// One printed report line: up to two labels, four amount columns and a display amount paired
    /// with a sign marker.
    /// </summary>
    [Serializable]
    public class RücklageZeile
    {
        public RücklageZeile(string bezeichnung)
        {
            Bezeichnung = bezeichnung;
        }

        public RücklageZeile(string bezeichnung, double summe, string zeichen = "", double summeToShow = 0)
        {
            Bezeichnung = bezeichnung;
            Summe1 = summe;
            Zeichen = zeichen;
            // SummeToShow falls back to summe only when no sign marker is given and summeToShow is
            // near 0. ("x", 50) shows 50, while ("x", 50, "-") keeps 0.
            SummeToShow = string.IsNullOrEmpty(zeichen) && Math.Abs(summeToShow) < 0.00001 ? summe : summeToShow;
        }

        public RücklageZeile(string bezeichnung, double summe1, double summe2, double summe3, double summe4)
        {
            Bezeichnung = bezeichnung;
            Summe1 = summe1;
            Summe2 = summe2;
            Summe3 = summe3;
            Summe4 = summe4;
        }

        public string Bezeichnung { get; set; }
        public string Bezeichnung2 { get; set; }
        public double Summe1 { get; set; }
        public double Summe2 { get; set; }
        public double Summe3 { get; set; }
        public double Summe4 { get; set; }
        public double SummeToShow { get; set; }
        public string Zeichen { get; set; }

        [System.ComponentModel.Browsable(false)]
        public bool IstLeer
        {
            get
            {
                // Only Summe1 and Summe3 are checked against 0.00001; a line with amounts only in
                // Summe2 or Summe4 counts as empty.
                return Math.Abs(Summe1) < 0.00001 && Math.Abs(Summe3) < 0.00001;
            }
        }

        public override string ToString()
        {
            return $"{Bezeichnung}, {Summe1}, {Summe2}, {Summe3}, {Summe4}";
        }
    }

    [Serializable]
    public class Bankkonto
    {
        /// <summary>
        /// Read-only wrapper exposing four fields of the model's bank account. It shares the
        /// model's class name, so the model type is written fully qualified.
        /// </summary>
        [NotNull] private readonly Lib.Model.Bankkonto _bankkonto;

        public Bankkonto([NotNull] Lib.Model.Bankkonto bankkonto)
        {
            _bankkonto = bankkonto;
        }

        public string Institut => _bankkonto.Institut;
        public string Bic => _bankkonto.Bic;
        public string Iban => _bankkonto.Iban;
        public string Kontoinhaber => _bankkonto.Kontoinhaber;
    }

    /// <summary>
    /// One row of a statement: Typ and Untertyp select the block and line kind. Cost rows carry
    /// Data, while rows from EinnahmenHelper carry only Rücklage.
    /// </summary>
    [Serializable]
    public class Slave
    {
        public int EigentümerId { get; set; }
        public int Typ { get; set; }
        public int Untertyp { get; set; }
        public RücklageZeile Rücklage { get; set; }
        public ZeileData Data { get; set; }
    }

    [Serializable]
    public class Master : IComparable<Master>
    {
        public Master(Wohnung wohnung, EigentümerRepSum eigentümer)
        {
            this.Wohnung = wohnung;
            Eigentümer = eigentümer;
        }

        public string AppName { get; set; }
        public int? Abrechnungsperiode { get; set; }
        public DateTime? AbrStart { get; set; }
        public DateTime? AbrEnde { get; set; }
        public EigentümerRepSum Eigentümer { get; }
        public Wohnung Wohnung { get; }
        public Gebäude Gebäude { get; set; }
        public Verwalter Verwalter { get; set; }
        public Systemdata System { get; set; }
        public string Rechnungsnummer { get; set; }
        public List<Slave> Slave { get; set; }

        public int CompareTo(Master other)
        {
            // Sorts by the unit's Original first, then by owner start date. A missing date counts
            // as DateTime.MinValue, so such owners come first within a unit.
            var v1 = Wohnung.Original.CompareTo(other.Wohnung.Original);
            if (v1 == 0)
            {
                v1 = DateTime.Compare(Eigentümer.Von ?? DateTime.MinValue, other.Eigentümer.Von ?? DateTime.MinValue);
            }

            return v1;
        }
    }

    public class EinzelabrechnungTask : BaseAbrechnungTask
    {
        protected override string GetFileName()
        {
            return "Einzelabrechnung.bin";
        }

        [NotNull]
        public List<Master> GetTestData()
        {
            // ReadData returns what an earlier GetData saved under GetFileName; without it the
            // cast yields null and the exception asks for the report to be run first.
            var data = (List<Master>) ReadData();
            if (data == null)
            {
                throw new ApplicationException("Bitte erst einmal den Report 'Einzelabrechnung' ausführen!");
            }

            return data;
        }

        [NotNull]
        public List<Master> GetData([NotNull] DruckOptionen druckOptionen, [NotNull] BwAbrechnung abrechnung)
        {
            List<Master> data;
            // The database stays open only while the data is built. Saving happens inside the
            // block so that GetTestData can reload exactly this list.
            using (var db = DatabaseFactory.CreateDatabase())
            {
                db.Open();
                data = GetData_(db, druckOptionen, abrechnung);
                SaveData(data);
            }

            return data;
        }

        [NotNull]
        private List<Master> GetData_(Database db, [NotNull] DruckOptionen druckOptionen,
            [NotNull] BwAbrechnung abrechnung)
        {
            Logger.Log("EinzelabrechnungTask.GetData_()");
            Logger.IndentLevel++;
            var relevanteEigentümer = EigentümerHelper.GetRelevanteEigentümer(abrechnung.Eigentümers, druckOptionen.WohnungIdList);
            if (relevanteEigentümer.Count == 0)
            {
                throw new ApplicationException("Es gibt keine relevante Eigentümer!");
            }

            // Both helpers are initialised before any rows are built, because the loop and
            // GetRücklagen read from them.
            abrechnung.RücklagenHelper.BeständeIni(abrechnung.Database, abrechnung.KostenVerteiler);
            abrechnung.SonderumlageHelperIni();
            var data = EinzelabrechnungHelper.GetData(abrechnung, relevanteEigentümer,
                druckOptionen.SortierungUmlagekonten);
            if (data.Count == 0)
            {
                throw new ApplicationException("Es gibt keine Daten für die Abrechnung!");
            }

            // True when any cost row has VeränderungAnteile; passed to GetSummen for every owner.
            var eventuellVorjahreswert = data.Exists(x => x.Data.VeränderungAnteile);

            var einheiten = abrechnung.Wohnungen;
            var gebäude = abrechnung.Gebäude;
            var konto = GebäudeHelper.GetHauptBankkonto(db, gebäude.Id, true);
            // The area is summed over all units of the billing, not only those of the relevant
            // owners.
            var fläche = abrechnung.Wohnungen.Sum(x => x.GetFläche(abrechnung.Periode));
            var gebäudePrint = new Gebäude(gebäude, fläche);
            var verwalter = new VerwalterManager(db).SelectById();
            var systemdata = new SystemdataManager(db).SelectById(null);
            EigentümerManager manager = new EigentümerManager(db);

            // Gemeinschaftseigentum-Eigentümer herausfinden
            var gemeinschaftEigentümers = manager.GetGemeinschaftEigentümers(relevanteEigentümer);
            var zahlungsarten = new ZahlungsartenManager(db).Select();
            List<Master> resultMasters = new List<Master>();
            foreach (var eigentümer in gemeinschaftEigentümers.Where(x => x != null))
            {
                var zahlungsart = ZahlungsartenManager.GetZahlungsart(zahlungsarten, eigentümer.ZahlungsartId);
                var wohnung = einheiten.Find(x => x?.Id == eigentümer.WohnungId);
                var eigentümerPrint = new EigentümerRepSum(eigentümer, zahlungsart);
                var master = new Master(new Wohnung(wohnung, abrechnung.Periode), eigentümerPrint)
                    {AppName = druckOptionen.AppName, Gebäude = gebäudePrint, Verwalter = new Verwalter(verwalter, konto), System = new Systemdata(systemdata),
                    Abrechnungsperiode = (int)abrechnung.PeriodeType};
                master.AbrStart = abrechnung.Periode.Von;
                master.AbrEnde = abrechnung.Periode.Bis;
                var slaves = data.FindAll(x => x.Data.EigentümerId == eigentümer.Id);
                // Cost rows are those with Gesamtkosten >= 0. The rounded totals are stored on the
                // owner because GetErgebnisermittlung and GetServiceInfos read them later.
                var details1 = slaves.FindAll(x => x.Data.Gesamtkosten >= 0);
                eigentümer.GesamtAusgaben = details1.Sum(x => x.Data.Gesamtkosten).Round();
                eigentümer.AnteilGesamtAusgaben = details1.Sum(x => x.Data.SummeVerteilt).Round();
                // The negated check sets the flag when EichfristOk is false for the owner's unit.
                var eichfristUeberschritten = !abrechnung.KostenVerteiler.EichfristOk(eigentümer.WohnungId);
                details1.AddRange(EinzelabrechnungHelper.GetSummen(eigentümer, details1, eichfristUeberschritten,
                        eventuellVorjahreswert));
                master.Slave = details1;

                // 20
                var details2 = slaves.FindAll(x => x?.Data != null && x.Data.Gesamtkosten < 0);
                // Income rows have negative Gesamtkosten, so the totals are negated to positive;
                // rows summing to -300 give 300.
                eigentümer.GesamtEinnahmen = -(details2.Sum(x => x.Data?.Gesamtkosten ?? 0)).Round();
                eigentümer.AnteilGesamtEinnahmen = -(details2.Sum(x => x.Data?.SummeVerteilt ?? 0)).Round();
                var data1 = details2.Select(x => x.Data).ToList();

                // 20'
                details2 = EinnahmenHelper.Get20(eigentümer, data1, abrechnung.SonderumlagenHelper);

                //Einnahmeverteilung
                master.Slave.AddRange(details2);

                // 22
                var list = EinnahmenHelper.GetErgebnisermittlung(gemeinschaftEigentümers, eigentümer.Id, abrechnung.SonderumlagenHelper);
                // GetErgebnisermittlung looks the owner up again by Id in the same list, so it
                // sees the totals just assigned above.
                master.Slave.AddRange(list);

                //Rücklagen
                var ruecklagen = GetRücklagen(abrechnung, eigentümer, druckOptionen);
                master.Slave.AddRange(ruecklagen);

                //Dienstleistung
                if (eigentümer.MieterBerücksichtigen)
                {
                    // All of the owner's rows are passed, costs and credits alike, because
                    // GetMieterAnteilService nets both.
                    var soll = EinnahmenHelper.GetServiceInfos(master.Eigentümer.Original, abrechnung, slaves);
                    master.Slave.AddRange(soll);
                }

                resultMasters.Add(master);
            }

            // Reserve balances are saved once, after every owner has been processed.
            abrechnung.RücklagenHelper.BeständeSpeichern();
            // Sorting before numbering makes invoice numbers follow unit order and owner start
            // date.
            resultMasters.Sort();
            if (druckOptionen.RechnungNrDrucken)
            {
                foreach (var master in resultMasters)
                {
                    // Each Master takes the current formatted number, and the counter is then
                    // advanced for the next one.
                    master.Rechnungsnummer = systemdata.RechnungsnummerFormatiert;
                    systemdata.RechnungsnummerErhoehen();
                }
            }

            Logger.IndentLevel--;
            Logger.Log("EinzelabrechnungTask.GetData_()-finisch");
            Logger.WriteLogs();
            return resultMasters;
        }

        [NotNull]
        private List<Slave> GetRücklagen([NotNull] BwAbrechnung abrechnung, [NotNull] Eigentümer eigentümer, [NotNull] DruckOptionen opt)
        {
            var rh = abrechnung.RücklagenHelper;
            // Arrears rows are added only when the reserve-development block produced rows. The
            // result summary is always added, and the account development and annex rows only when
            // their print options are set.
            var result = rh.GetEntwicklungErhaltungsrücklage(eigentümer, abrechnung.SonderumlagenHelper, opt.TestDruck);
            if (result.Count > 0)
            {
                result.AddRange(rh.GetBeitragsrückstände(eigentümer));
            }
            result.AddRange(rh.GetErgebniszusammenstellung(eigentümer, abrechnung.SonderumlagenHelper));

            if (opt.KontenentwicklungDrucken)
            {
                result.AddRange(rh.GetKontenentwicklung(opt.BankkontenMitNullAusblenden, abrechnung.SonderumlagenHelper));
            }

            if (opt.AnlageDrucken)
            {
                result.AddRange(rh.GetAnlagaBeiträgeUndRückstände(abrechnung.SonderumlagenHelper));
            }

            return result;
        }
    }
}
