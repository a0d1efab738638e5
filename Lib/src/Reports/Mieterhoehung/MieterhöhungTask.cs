/*
 * Builds one Slave row for each supplied Mieterhöhung item whose tenant and flat can be found, and
 * fills in a payment account, the manager, an address and the flat. GetData opens a database, and
 * GetData_ first runs FillData to cache buildings, building accounts, bank accounts and the
 * manager account in instance fields. GetSlaves then joins the items to tenants and flats, and
 * GetBankkonto reads the cached fields for each row. The finished list goes to SaveData.
 * GetTestData only reads back through ReadData and fails when that yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.Reports.Mieterhoehung
{
    using Gebäude = Lib.Model.Gebäude;

    public class MieterhöhungTask : BaseAbrechnungTask
    {
        /// <summary>
        /// Lookup caches that FillData fills and GetBankkonto reads; they stay null until the first
        /// GetData call and are replaced on every later call.
        /// </summary>
        private List<Gebäude>? _gebäudes;
        private List<Gebäudekonto>? _gebäudekontos;
        private List<Model.Bankkonto>? _bankkontos;
        private Model.Bankkonto? _verwalterBank;

        protected override string GetFileName()
        {
            return "Mieterhöhung.bin";
        }

        [NotNull]
        public List<Slave> GetData(List<Model.Mieterhöhung> list)
        {
            using (Database db = DatabaseFactory.CreateDatabase())
            {
                db.Open();

                var listSlave = GetData_(db, list);

                // Hands the rows to the base class's SaveData before returning them; GetTestData
                // later obtains data through ReadData.
                SaveData(listSlave);

                return listSlave;
            }
        }

        private void FillData(Database db)
        {
            _gebäudes = new GebäudenManager(db).Select();
            _gebäudekontos = new GebäudekontenManager(db).Select();
            _bankkontos = new BankkontenManager(db).Select();

            _verwalterBank = new BankkontenManager(db).SelectVerwalterBankkonto();
        }

        [NotNull]
        public List<Slave> GetTestData()
        {
            // The cast throws InvalidCastException if ReadData returns an object that is not a
            // List<Slave>; a null result is turned into the message below.
            List<Slave>? list = (List<Slave>?)ReadData();

            if (list == null)
            {
                throw new ApplicationException("Bitte erst einmal den Report 'Mieterhöhung' ausführen!");
            }

            return list;
        }

        [NotNull]
        private List<Slave> GetData_(Database db, [NotNull] List<Model.Mieterhöhung> list)
        {
            // Must run before GetSlaves, because GetBankkonto, which runs inside the join, reads
            // the fields that FillData sets.
            FillData(db);

            return GetSlaves(db, list);
        }

        [NotNull]
        private List<Slave> GetSlaves(Database db, [NotNull] List<Model.Mieterhöhung> list)
        {
            var verwalterManager = new VerwalterManager(db);
            // One Verwalter instance is created here and assigned to every row.
            Verwalter verwalter = new Verwalter(verwalterManager.SelectById(), _verwalterBank);

            var wohnungenList = new WohnungenManager(db).Select();

            var mieterManager = new MieterManager(db);
            var mieterList = mieterManager.Select();
            mieterList = mieterManager.GetGemeinschaftMieters(mieterList);

            // Both joins are inner joins: an item without a matching tenant Id, or a tenant
            // without a matching flat Id, produces no row, and duplicate Ids give one row per
            // matching pair, e.g. two tenants with Id 5 turn one item with MieterId 5 into two
            // rows.
            var slaveList = list.Join(
                mieterList,
                item => item.MieterId,
                mieter => mieter.Id,
                (item, mieter) => new
                {
                    item,
                    mieter
                }).Join(
                wohnungenList,
                a => a.mieter.WohnungId,
                wohnung => wohnung.Id,
                (a, wohnung) =>
                {
                    // When the tenant has no address, an empty Model.Adresse is wrapped instead,
                    // so every row gets a non-null Adresse.
                    var slave = new Slave(a.item)
                    {
                        Bankkonto = GetBankkonto(wohnung.GebäudeId),
                        Verwalter = verwalter,
                        Adresse = new Adresse(a.mieter.Adresse ?? new Model.Adresse()),
                        Wohnung = new Wohnung(wohnung, null)
                    };

                    return slave;
                }).ToList();

            // Sorts by address label with the default string order, which puts rows with a null
            // label first.
            return slaveList.OrderBy(x => x?.Adresse?.Bezeichnung).ToList();
        }

        /// <summary>
        /// Picks the building's main account if one is recorded, otherwise the manager account;
        /// e.g. building 7 with a Gebäudekonto (GebäudeId 7, Hauptkonto true, BankkontoId 3) yields
        /// account 3. Find returns the first match when several main accounts exist, and any failed
        /// lookup falls back to _verwalterBank.
        /// </summary>
        private Bankkonto GetBankkonto(int gebäudeId)
        {
            Model.Bankkonto? bankkonto = null;

            //ist ein Gebäude für die Wohnung erfasst?
            var gebäude = _gebäudes?.Find(x => x is not null && x.Id == gebäudeId);

            if (gebäude is not null)
            {
                //ist ein Hauptkonto für das Gebäude erfasst
                var gebKonto = _gebäudekontos?.Find(x => x?.GebäudeId == gebäude.Id && x.Hauptkonto);
                if (gebKonto is not null)
                {
                    //dann Zahlung direkt aufs Objektkonto
                    bankkonto = _bankkontos?.Find(x => x?.Id == gebKonto.BankkontoId);
                }
            }

            //sonst an den Verwalter
            bankkonto ??= _verwalterBank;

            // If neither a building account nor a manager account was found, the wrapper receives
            // null.
            return new Bankkonto(bankkonto);
        }
    }
}
