/*
 * Builds the income journal for one building. It loads the building's non-cancelled payment
 * bookings for the chosen period, along with its tenants, owners and apartments and every bank
 * account. Each booking is matched to an owner or tenant and their apartment, then filtered by the
 * options and sorted into rows. GetData opens a database, delegates to GetData_ and passes the
 * result to SaveData, while GetTestData reads a stored result back through ReadData. The result
 * holds at most one Master carrying all rows plus a printable summary of the chosen options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.Reports.Einnahmenjournal
{
    using Adresse = Lib.Model.Adresse;
    using Gebäude = Lib.Model.Gebäude;
    using Systemdata = Lib.Model.Systemdata;

    public class EinnahmenjournalTask : BaseAbrechnungTask
    {
        [NotNull]
        public List<Master> GetData([NotNull] EinnahmenjournalOptionen optionen)
        {
            List<Master> rows;

            using (var db = DatabaseFactory.CreateDatabase())
            {
                db.Open();

                rows = GetData_(db, optionen);

                // The freshly built rows go to SaveData, the counterpart of the ReadData call in
                // GetTestData.
                SaveData(rows);
            }

            return rows;
        }

        [NotNull]
        public List<Master> GetTestData()
        {
            // ReadData returning null means nothing is available yet; the cast expects whatever it
            // returns to be a List<Master>.
            var data = (List<Master>)ReadData();
            if (data == null)
            {
                throw new ApplicationException("Bitte erst einmal den Report 'Einnahmejournal' ausführen!");
            }
            return data;
        }

        protected override string GetFileName()
        {
            return "EinnahmenjournalTask.bin";
        }

        [NotNull]
        public List<Master> GetData_(Database db, [NotNull] EinnahmenjournalOptionen optionen)
        {
            List<Master> masters = new List<Master>();

            // Without a building id there is nothing to query, so an empty list is returned rather
            // than null, keeping the NotNull contract.
            if (optionen.GebäudeId == null)
            {
                return masters;
            }

            int gebäudeId = optionen.GebäudeId.Value;

            BuchungenManager    buchungManager    = new BuchungenManager(db);
            GebäudenManager     gebäudeManager    = new GebäudenManager(db);
            MieterManager       mieterManager     = new MieterManager(db);
            EigentümerManager   eigentümerManager = new EigentümerManager(db);
            WohnungenManager    wohnungManager    = new WohnungenManager(db);
            BankkontenManager   bankkontenManager = new BankkontenManager(db);

            Gebäude gebäude = gebäudeManager.Select(gebäudeId, false);

            SystemdataManager systemdataManager = new SystemdataManager(db);
            Systemdata systemdata = systemdataManager.SelectById();

            // The manager query applies the period, the non-cancelled flag and the booking-date
            // switch; the FindAll afterwards keeps only bookings flagged IstZahlung.
            var list = buchungManager.SelectByGebäude(gebäudeId, optionen.Periode, nichtStorniert: true, nachBuchungsdatum: optionen.NachBuchungsdatum).FindAll(x => x.IstZahlung);
            var mieters = mieterManager.SelectByGebäude(gebäudeId);
            // Addresses are completed here because GetMieterName and GetEigentümerName read Firma,
            // Vorname and Nachname from them.
            mieterManager.KomplettiereAdressen(mieters);
            var eigentümers = eigentümerManager.SelectByGebäude(gebäudeId);
            eigentümerManager.KomplettiereAdressen(eigentümers);
            var wohnungs = wohnungManager.SelectByGebäude(gebäudeId, mitWohnungszahlen: true);
            // All bank accounts are loaded, not only the building's, since bookings are matched to
            // accounts purely by BankkontoId.
            var bankkontos = bankkontenManager.Select();

            var slaves = this.GetSlaves(list, eigentümers, wohnungs, bankkontos, mieters, optionen);

            // A Master is added only when rows exist and the building was found, so callers get
            // zero or one Master.
            if (slaves.Count > 0 && gebäude != null)
            {
                var master = new Master
                {
                    Bezeichnung = gebäude.Bezeichnung,
                    Nummer = gebäude.Nummer,
                    Währung = systemdata.Währung,
                    Von = optionen.Von,
                    Bis = optionen.Bis,
                    OptionenString = GetOptionenString(optionen),
                    Slave = slaves
                };

                masters.Add(master);
            }

            return masters;
        }

        /// <summary>
        /// Renders a checkbox-style summary of the income kinds. Tenant kinds are listed when a
        /// tenant is chosen or when neither a tenant nor an owner is chosen, and owner kinds follow
        /// the same rule; payments and dunning fees always appear. Example: with only MieterId set
        /// and NoMiete true, the text starts with "Miete [ ]  Garagenmiete [X]  ".
        /// </summary>
        private string GetOptionenString(EinnahmenjournalOptionen optionen)
        {
            bool nichts = optionen.MieterId == null && optionen.EigentümerId == null;

            StringBuilder sb = new StringBuilder();

            if (optionen.MieterId != null || nichts)
            {
                sb.Append(GetOption("Miete", optionen.NoMiete));
                sb.Append(GetOption("Garagenmiete", optionen.NoGaragenmiete));
                sb.Append(GetOption("Sonderzahlungen", optionen.NoSonderzahlung));
                sb.Append(GetOption("Nebenkonsten", optionen.NoNebenkonsten));
                sb.Append(GetOption("Heizkosten", optionen.NoHeizkosten));
            }

            if (optionen.EigentümerId != null || nichts)
            {
                sb.Append(GetOption("Hausgeld", optionen.NoHausgeld));
                sb.Append(GetOption("Rücklagen", optionen.NoRücklagen));
                sb.Append(GetOption("Sonderumlagen", optionen.NoSonderumlage));
            }

            sb.Append(GetOption("Rückzahlungen/Nachzahlungen", optionen.NoZahlung));
            sb.Append(GetOption("Mahngebühren", optionen.NoMahnung));

            return sb.ToString();
        }

        private string GetOption(string bezeichnung, bool notSelected)
        {
            // An X marks an included kind; a No flag set to true yields a blank box.
            string x = notSelected ? " " : "X";
            return bezeichnung + " [" + x + "]  ";
        }

        [NotNull]
        private List<Slave> GetSlaves([NotNull] List<Lib.Model.Buchung> buchungen, [NotNull] List<Eigentümer> eigentümers, [NotNull] List<Lib.Model.Wohnung> wohnungs, [NotNull] List<Lib.Model.Bankkonto> bankkontos, [NotNull] List<Mieter> mieters, [NotNull] EinnahmenjournalOptionen optionen)
        {
            // This is an inner join, so a booking whose EigentümerId matches no owner of the
            // building is dropped from the owner branch.
            var eigx = from buchung in buchungen
                       join eigentümer in eigentümers on buchung.EigentümerId equals eigentümer.Id
                       select new { buchung, eigentümer };

            // The apartment comes from the owner's WohnungId; owners without a matching apartment
            // drop out here.
            var qry1 = from a in eigx
                       join wohnung in wohnungs.Cast<Lib.Model.Wohnung>() on a.eigentümer?.WohnungId equals wohnung.Id
                       select new { a, wohnung };

            // Left join on the bank account: when no account matches, an empty Bankkonto stands
            // in, so Slave always receives a non-null account.
            var qry2 = from a in qry1
                       join konto in bankkontos on a.a.buchung?.BankkontoId equals konto.Id into gj
                       from konto in gj.DefaultIfEmpty(new Lib.Model.Bankkonto())
                       select new Slave(new Buchung(a.a.buchung), new Wohnung(a.wohnung), new Bankkonto(konto))
                       {
                           KontenStatus = "Eigentümerkonto",
                           Name = this.GetEigentümerName(a.a.eigentümer?.Adresse)
                       };

            // The tenant branch mirrors the owner branch, joining on MieterId and then on the
            // tenant's WohnungId.
            var miex = from buchung in buchungen
                       join mieter in mieters on buchung.MieterId equals mieter.Id
                       select new { buchung, mieter };

            var qry3 = from a in miex
                       join wohnung in wohnungs.Cast<Lib.Model.Wohnung>() on a.mieter?.WohnungId equals wohnung.Id
                       select new { a, wohnung };

            var qry4 = from a in qry3
                       join konto in bankkontos on a.a.buchung?.BankkontoId equals konto.Id into gj 
                       from konto in gj.DefaultIfEmpty(new Lib.Model.Bankkonto())
                       select new Slave(new Buchung(a.a.buchung), new Wohnung(a.wohnung), new Bankkonto(konto))
                       {
                           KontenStatus = "Mieterkonto",
                           Name = this.GetMieterName(a.a.mieter)
                       };

            // A booking that matches both an owner and a tenant appears once in each branch. The
            // filters below only compose the query, and nothing runs until ToList.
            IEnumerable<Slave> union1 = qry2.Concat(qry4);

            if (optionen.MieterId != null)
            {
                // If both MieterId and EigentümerId are set, both filters apply, and only bookings
                // carrying both ids remain.
                union1 = union1.Where(x => x?.Buchung?.MieterId == optionen.MieterId);
            }

            if (optionen.EigentümerId != null)
            {
                union1 = union1.Where(x => x?.Buchung?.EigentümerId == optionen.EigentümerId);
            }

            // Each No flag removes one Einnahmeart; the flags combine, so setting several removes
            // several kinds.
            if (optionen.NoMiete)
            {
                union1 = union1.Where(x => x?.Buchung?.Einnahmeart != (int)EinnahmeArt.Miete);
            }

            if (optionen.NoNebenkonsten)
            {
                union1 = union1.Where(x => x?.Buchung?.Einnahmeart != (int)EinnahmeArt.Nebenkosten);
            }

            if (optionen.NoHeizkosten)
            {
                union1 = union1.Where(x => x?.Buchung?.Einnahmeart != (int)EinnahmeArt.Heizkosten);
            }

            if (optionen.NoGaragenmiete)
            {
                union1 = union1.Where(x => x?.Buchung?.Einnahmeart != (int)EinnahmeArt.Garage);
            }

            if (optionen.NoHausgeld)
            {
                union1 = union1.Where(x => x?.Buchung?.Einnahmeart != (int)EinnahmeArt.Hausgeld);
            }

            if (optionen.NoZahlung)
            {
                union1 = union1.Where(x => x?.Buchung?.Einnahmeart != (int)EinnahmeArt.Zahlung);
            }

            if (optionen.NoMahnung)
            {
                union1 = union1.Where(x => x?.Buchung?.Einnahmeart != (int)EinnahmeArt.Mahngebühr);
            }

            if (optionen.NoSonderzahlung)
            {
                union1 = union1.Where(x => x?.Buchung?.Einnahmeart != (int)EinnahmeArt.Sonderzahlung);
            }

            if (optionen.NoSonderumlage)
            {
                union1 = union1.Where(x => x?.Buchung?.Einnahmeart != (int)EinnahmeArt.Sonderumlage);
            }

            if (optionen.NoRücklagen)
            {
                union1 = union1.Where(x => x?.Buchung?.Einnahmeart != (int)EinnahmeArt.Rücklage);
            }
            else if (optionen.GebäudekontoId != 0)
            {
                // When reserves are not excluded and a building account is given, the rows narrow
                // to reserve bookings on that account, which removes every other income kind.
                union1 = union1.Where(x => x?.Buchung?.Einnahmeart == (int)EinnahmeArt.Rücklage && x.Buchung.GebäudekontoId == optionen.GebäudekontoId);
            }
            
            // Sorting by apartment number and name first keeps each apartment's rows together;
            // within one, rows follow person, account, booking date and then type.
            return union1
                .OrderBy(x => x?.Wohnung.Nummer)
                .ThenBy(x => x?.Wohnung.Bezeichnung)
                .ThenBy(x => x?.Name)
                .ThenBy(x => x?.Buchung.KontoId)
                .ThenBy(x => x?.Buchung.Buchungsdatum)
                .ThenBy(x => x?.Buchung.Buchungstyp)
                .ThenBy(x => x?.Buchung.Einnahmeart)
                .ThenBy(x => x?.Buchung.IstZahlung)
                .ToList();
        }

        /// <summary>
        /// The checks run in order: vacancy first, then a missing address, then a company name over
        /// the personal name. A null tenant yields an empty string.
        /// </summary>
        private string GetMieterName(Mieter mieter)
        {
            string name = "";

            if (mieter != null)
            {
                if (mieter.Leerstand)
                {
                    return "Leerstand";
                }

                if (mieter.Adresse == null)
                {
                    return "<Keiner>";
                }

                if (!string.IsNullOrEmpty(mieter.Adresse.Firma))
                {
                    return mieter.Adresse.Firma;
                }

                name = mieter.Adresse.Vorname + " " + mieter.Adresse.Nachname;
            }

            return name;
        }

        /// <summary>
        /// A company name wins; otherwise first and last name are joined, and a null address yields
        /// a single space because concatenating null adds nothing.
        /// </summary>
        private string GetEigentümerName(Adresse adresse)
        {
            if (!string.IsNullOrEmpty(adresse?.Firma))
            {
                return adresse.Firma;
            }

            return adresse?.Vorname + " " + adresse?.Nachname;
        }
    }
}
