/*
 * Builds the data-protection information report: for each address, a flat list of rows in which
 * section headers precede label and text rows. The sections cover name data, two postal addresses,
 * and each bank account with its SEPA mandates. GetData opens a database, builds the list through
 * GetData_ and stores it with SaveData. GetTestData returns the stored list or throws. Addresses
 * that yield no rows at all are left out. Header rows keep Typ at its default of 0, while value
 * rows added by AddSlave get Typ 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.Reports.Datenschutz.Auskunft
{
    using Bankkonto = Lib.Model.Bankkonto;

    public class AuskunftTask : BaseAbrechnungTask
    {
        [NotNull]
        public List<Master> GetData([NotNull] List<Lib.Model.Adresse> adressen)
        {
            List<Master> masters;
            using (var db = DatabaseFactory.CreateDatabase())
            {
                db.Open();
                masters = GetData_(db, adressen);
                SaveData(masters);
            }
            return masters;
        }

        [NotNull]
        public List<Master> GetTestData()
        {
            var daten = (List<Master>) ReadData();
            if (daten == null)
                throw new ApplicationException("Bitte erst einmal den Report 'Auskunft' ausführen!");
            return daten;
        }

        protected override string GetFileName() => "Auskunft.bin";

        private List<Master> GetData_([NotNull] Database db, [NotNull] List<Lib.Model.Adresse> adressen)
        {
            var masters = new List<Master>();
            // This runs on the whole list before any row is built, so the Anrede rows see whatever
            // it sets.
            new AdressenManager(db).KomplettiereAnreden(adressen);
            var verwalter = new VerwalterManager(db).SelectById();
            var bankkonto = new BankkontenManager(db).SelectVerwalterBankkonto();
            // One Verwalter instance is shared by all Masters.
            var verwaltter = new Verwalter(verwalter, bankkonto);
            foreach (var a in adressen.Where(x => x != null))
            {
                var master = new Master();
                master.Verwalter = verwaltter;
                master.Adresse = new Adresse(a);
                var slaves = GetSlaves(db, a);
                // An address with no rows at all gets no Master.
                if (slaves.Count > 0)
                {
                    master.Slave = slaves;
                    masters.Add(master);
                }
            }
            return masters;
        }

        private List<Slave> GetSlaves(Database db, [NotNull] Lib.Model.Adresse adresse)
        {
            var slaves = new List<Slave>();
            var zeilen = new List<Slave>();

            AddSlave(zeilen, "Firma", adresse.Firma);
            AddSlave(zeilen, "Name", adresse.Nachname);
            AddSlave(zeilen, "Vorname", adresse.Vorname);
            AddSlave(zeilen, "Anrede", adresse.Anrede);

            // A header goes in only when at least one row follows. For example, if only Nachname
            // is set, the result is the "Adresse" header plus a single "Name" row.
            if (zeilen.Count > 0)
            {
                slaves.Add(new Slave { Bezeichnung = "Adresse" });
                slaves.AddRange(zeilen);
            }

            // AddRange has already placed the rows in slaves, so clearing zeilen only resets the
            // buffer for the next section.
            zeilen.Clear();

            AddSlave(zeilen, "Straße/Postf.", adresse.Strasse1);
            AddSlave(zeilen, "PLZ", adresse.Plz1);
            AddSlave(zeilen, "Ort", adresse.Ort1);
            AddSlave(zeilen, "Land", adresse.Land1);
            AddSlave(zeilen, "Telefon privat", adresse.Telefon1);
            AddSlave(zeilen, "Telefon geschläftlich", adresse.TelefonGeschäftlich1);
            AddSlave(zeilen, "Handy", adresse.Mobil1);
            AddSlave(zeilen, "Telefax", adresse.Telefax1);
            AddSlave(zeilen, "E-Mail privat", adresse.Email1);
            AddSlave(zeilen, "E-Mail geschäftlich", adresse.EmailGeschäftlich1);
            AddSlave(zeilen, "Internet", adresse.Web1);

            if (zeilen.Count > 0)
            {
                slaves.Add(new Slave { Bezeichnung = "Postanschrift" });
                slaves.AddRange(zeilen);
            }

            zeilen.Clear();

            AddSlave(zeilen, "Straße/Postf.", adresse.Strasse2);
            AddSlave(zeilen, "PLZ", adresse.Plz2);
            AddSlave(zeilen, "Ort", adresse.Ort2);
            AddSlave(zeilen, "Land", adresse.Land2);
            AddSlave(zeilen, "Telefon privat", adresse.Telefon2);
            AddSlave(zeilen, "Telefon geschläftlich", adresse.TelefonGeschäftlich2);
            AddSlave(zeilen, "Handy", adresse.Mobil2);
            AddSlave(zeilen, "Telefax", adresse.Telefax2);
            AddSlave(zeilen, "E-Mail privat", adresse.Email2);
            AddSlave(zeilen, "E-Mail geschäftlich", adresse.EmailGeschäftlich2);
            AddSlave(zeilen, "Internet", adresse.Web2);

            if (zeilen.Count > 0)
            {
                slaves.Add(new Slave { Bezeichnung = "Weitere Anschrift" });
                slaves.AddRange(zeilen);
            }

            // Bank account sections come after all address sections, each with its own header.
            slaves.AddRange(GetBankkonten(db, adresse.Id));

            return slaves;
        }

        [NotNull]
        private List<Slave> GetBankkonten(Database db, int adresseId)
        {
            var slaves = new List<Slave>();
            var bankkonten = new BankkontenManager(db).SelectByAdresse(adresseId);
            // idx counts only accounts that produced rows, so the numbering has no gaps. If the
            // second of three accounts is empty, the headers are "Bankkonto 1" and "Bankkonto 2".
            var idx = 0;
            foreach (var bankkonto in bankkonten)
            {
                var slave1 = GetBankkonto(db, bankkonto);
                if (slave1.Count > 0)
                {
                    slaves.Add(new Slave { Bezeichnung = $"Bankkonto {++idx}" });
                    slaves.AddRange(slave1);
                }
            }
            return slaves;
        }

        [NotNull]
        private List<Slave> GetBankkonto(Database db, [NotNull] Bankkonto bankkonto)
        {
            var slaves = new List<Slave>();
            AddSlave(slaves, "Bankleitzahl", bankkonto.Blz);
            AddSlave(slaves, "BIC", bankkonto.Bic);
            AddSlave(slaves, "Kontonummer", bankkonto.Kontonummer);
            AddSlave(slaves, "IBAN", bankkonto.Iban);
            AddSlave(slaves, "Kontoinhaber", bankkonto.Kontoinhaber);
            // Mandate rows are part of the account's rows, so an account with only mandates still
            // gets a header.
            slaves.AddRange(GetSepaMandate(db, bankkonto));
            return slaves;
        }

        [NotNull]
        private List<Slave> GetSepaMandate(Database db, [NotNull] Bankkonto bankkonto)
        {
            var slaves = new List<Slave>();
            var mandate = new SepamandateManager(db).SelectByBankkonto(bankkonto.Id);
            if (mandate.Count > 0)
            {
                // Mandate numbering restarts at 1 for each account, and the header names the
                // account's IBAN.
                var idx = 0;
                foreach (var sepaMandat in mandate)
                {
                    var slave1 = GetSepaMandat(sepaMandat);
                    if (slave1.Count > 0)
                    {
                        slaves.Add(new Slave { Bezeichnung = $"Sepa-Mandat {++idx} für IBAN={bankkonto.Iban}" });
                        slaves.AddRange(slave1);
                    }
                }
            }
            return slaves;
        }

        [NotNull]
        private List<Slave> GetSepaMandat([NotNull] SepaMandat mandat)
        {
            var slaves = new List<Slave>();
            AddSlave(slaves, "Mandatsreferenz-Nr", mandat.Referenznummer);
            // Dates are formatted as dd.MM.yyyy; a missing date gives null, and that row is
            // skipped.
            AddSlave(slaves, "Gültig von", mandat.GültigAb?.ToString("dd.MM.yyyy"));
            AddSlave(slaves, "Status", mandat.Status.ToString());
            AddSlave(slaves, "Unterschrieben am", mandat.UnterschriebenAm?.ToString("dd.MM.yyyy"));
            AddSlave(slaves, "Strasse", mandat.Strasse);
            AddSlave(slaves, "PLZ", mandat.Plz);
            AddSlave(slaves, "Ort", mandat.Ort);
            AddSlave(slaves, "Kontoinhaber", mandat.Kontoinhaber);
            AddSlave(slaves, "IBAN", mandat.Iban);
            AddSlave(slaves, "BIC", mandat.Bic);
            return slaves;
        }

        /// <summary>
        /// Null or empty text adds nothing, while whitespace-only text is kept. Typ 1 marks value
        /// rows apart from headers.
        /// </summary>
        private void AddSlave([NotNull] List<Slave> slaves, string bezeichnung, string text)
        {
            if (!string.IsNullOrEmpty(text))
                slaves.Add(new Slave { Typ = 1, Bezeichnung = bezeichnung, Text = text });
        }
    }
}
