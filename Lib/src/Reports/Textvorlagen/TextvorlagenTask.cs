/*
 * Prepares address rows for text templates. GetData_ loads the manager and the manager's bank
 * account once, gives each non-null address its first two bank accounts with a main account first,
 * and wraps the address in a Slave. On request, FillMiteigentum then sums the current co-ownership
 * shares of the units linked to each address. GetData does not call SaveData, and GetTestData
 * builds a fixed sample in memory instead of calling ReadData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;

namespace Lib.Reports.Textvorlagen
{
    using Adresse = Lib.Model.Adresse;
    using Bankkonto = Lib.Model.Bankkonto;

    public class TextvorlagenTask : BaseAbrechnungTask
    {
        [NotNull]
        public List<Master> GetData(List<Adresse> adressen, bool fillMiteigentum = false, int? gebäudeId = null)
        {
            // A null list is rejected before any database is opened.
            if (adressen == null)
            {
                throw new NullReferenceException(nameof(adressen));
            }
            List<Master> result;
            using (Database dbNeu = DatabaseFactory.CreateDatabase())
            {
                dbNeu.Open();
                result = GetData_(dbNeu, adressen, fillMiteigentum, gebäudeId);
            }
            return result;
        }

        protected override string GetFileName()
        {
            return "TextvorlagenTask.bin";
        }

        [NotNull]
        public List<Master> GetData_(Database db, [NotNull] List<Adresse> adressen, bool fillMiteigentum = false, int? gebäudeId = null)
        {
            var liste = new List<Slave>();
            // The master and the list returned to the caller share the same Slave list, so rows
            // added below appear in the result.
            var master = new Master { Slave = liste };
            var masters = new List<Master> { master };
            var bankkontenManager = new BankkontenManager(db);
            var verw = new VerwalterManager(db).SelectById();
            var bankkonto = new BankkontenManager(db).SelectVerwalterBankkonto();
            var verwalter = new Verwalter(verw, bankkonto);
            // Null addresses are skipped, so the result can hold fewer rows than the input.
            foreach (var adresse in adressen.Where(x => x != null))
            {
                // OrderByDescending on a bool puts main accounts first, and its stability keeps
                // other ties in the order the manager returned. Example: accounts [A, B(main), C]
                // become [B, A, C].
                var konten = bankkontenManager.SelectByAdresse(adresse.Id).OrderByDescending(x => x != null && x.IstHauptkonto).ToList();
                // A missing first or second account is replaced with an empty Bankkonto, so
                // neither slot is left null.
                adresse.Bankkonto1 = konten.Count > 0 ? konten[0] : new Bankkonto();
                adresse.Bankkonto2 = konten.Count > 1 ? konten[1] : new Bankkonto();
                liste.Add(new Slave(adresse, verwalter));
            }
            // Runs after all rows exist, because it updates the rows already in the list.
            if (fillMiteigentum)
            {
                FillMiteigentum(db, liste, gebäudeId);
            }
            return masters;
        }

        [NotNull]
        public static List<Master> GetTestData()
        {
            var liste = new List<Slave>();
            var master = new Master { Slave = liste };
            var masters = new List<Master> { master };
            var adr = new Adresse
            {
                Anrede = "anrede",
                Firma = "firma",
                Vorname = "vorname",
                Nachname = "Nachname",
                Strasse1 = "strasse1",
                Strasse2 = "strasse2",
                Plz1 = "plz1",
                Plz2 = "plz2",
                Ort1 = "ort1",
                Land1 = "land1",
                Ort2 = "ort2",
                Land2 = "land2",
                Telefon1 = "telefon1",
                Telefon2 = "telefon2",
                Telefax1 = "telefax1",
                Telefax2 = "telefax2",
                Mobil1 = "mobil1",
                Mobil2 = "mobil2",
                Email1 = "email1",
                Email2 = "email2",
                Web1 = "web1",
                Web2 = "web2",
                Notiz = "notiz",
                Bankkonto1 = new Bankkonto
                {
                    Bic = "bic1",
                    Iban = "iban1",
                    Kontoinhaber = "kontoinhaber1"
                },
                Bankkonto2 = new Bankkonto
                {
                    Bic = "bic2",
                    Iban = "iban2",
                    Kontoinhaber = "kontoinhaber2"
                }
            };
            var verwalter = new Verwalter(new Model.Verwalter(), adr.Bankkonto1);
            liste.Add(new Slave(adr, verwalter)
                {
                    Miteigentumsanteile = 12.3,
                }
            );
            return masters;
        }

        /// <summary>
        /// Links each address to owners through the owner-address table, then each owner to a unit,
        /// and sums the units' current co-ownership shares. Without a building id, all owners and
        /// units are read with no period filter. With one, only that building's owners whose period
        /// includes today are used.
        /// </summary>
        private void FillMiteigentum(Database db, [NotNull] List<Slave> slaves, int? gebäudeId)
        {
            var eigentümerManager = new EigentümerManager(db);
            var wohnungenManager = new WohnungenManager(db);
            var eigentümers = !gebäudeId.HasValue ? eigentümerManager.Select() : eigentümerManager.SelectByGebäude(gebäudeId.Value).FindAll(x => x != null && x.Periode.IstInPeriode(DateTime.Today));
            var wohnungen = !gebäudeId.HasValue ? wohnungenManager.Select() : wohnungenManager.SelectByGebäude(gebäudeId.Value, true);
            var eigentümerAdressen = new EigentümeradressenManager(db).Select();
            foreach (var slave in slaves.Where(x => x != null))
            {
                var adress = slave.Original;
                // Example: an address linked to owners of two units with shares 120.5 and 80 sums
                // to 200.5; owners that are not found are dropped before the unit lookup.
                var sum = eigentümerAdressen.FindAll(x => x != null && x.AdresseId == adress.Id)
                    .Select(persAdressen => eigentümers.Find(x => x != null && persAdressen != null && x.Id == persAdressen.EigentümerId))
                    .Where(eig => eig != null)
                    .Select(eig => wohnungen.Find(x => x?.Id == eig?.WohnungId))
                    .Select(wohnung => wohnung.GetMiteigentumsanteilAktuell())
                    .Sum();
                // Sums of 0.005 or less in magnitude leave Miteigentumsanteile unchanged, so a
                // zero result does not overwrite an existing value.
                if (Math.Abs(sum) > 0.005)
                {
                    slave.Miteigentumsanteile = sum;
                }
            }
        }
    }
}
