/*
 * Reads and writes tenant rows of the Mieter table through the BaseManager column mapping, and
 * links tenants to addresses, bookings and VAT rates. The query methods take the SQL from
 * _getSelectSQL and add a WHERE or JOIN clause. The ...Komplett variants then attach addresses
 * through MieterAdresse link rows. The static helpers do the same linking on lists already loaded,
 * so a caller can load the data once and reuse it. InsertKomplett shortens the periods of other
 * tenants of the same Wohnung inside one transaction and then saves the new tenant through Update.
 * For a new row, Update writes the value returned by the base class into Id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lib.DB;
using Lib.Enums;
using Lib.Model;

namespace Lib.Manager
{
    public class MieterManager : BaseManager<Mieter>
    {
        public MieterManager(Database db) : base(db) { }

        /// <summary>
        /// Filters only on WohnungId, so past, future and IstGelöscht tenants of the unit are all
        /// returned.
        /// </summary>
        public List<Mieter> SelectByWohnung(int wohnungId)
        {
            string sql = this._getSelectSQL();
            sql += $" WHERE WohnungId={wohnungId}";
            return this.Select(sql);
        }

        /// <summary>
        /// alle Mieter die mal zu Wohnungen dieses Gebäudes gehört haben.
        /// </summary>
        public List<Mieter> SelectByGebäude(int gebäudeId)
        {
            string sql = this._getSelectSQL();
            // Prefixes the selected columns with the table name, because the joined Wohnungen
            // table also has an Id column and an unqualified name could be ambiguous. This works
            // only if _getSelectSQL renders each of these columns as its name followed by a comma.
            sql = sql.Replace(" Id,", " Mieter.Id,").Replace("Nummer,", "Mieter.Nummer,").Replace("Von,", "Mieter.Von,").Replace("Bis,", "Mieter.Bis,");
            sql += $" INNER JOIN Wohnungen ON Mieter.WohnungId=Wohnungen.Id WHERE Wohnungen.GebäudeId={gebäudeId}";
            return this.Select(sql);
        }

        /// <summary>
        /// alle Mieter in dieser Periode in diesem Gebäude.
        /// </summary>
        public List<Mieter> SelectByGebäude(int gebäudeId, Periode periode)
        {
            if (periode == null)
            {
                throw new ArgumentNullException("periode");
            }
            // Loads every tenant of the building, then keeps those whose Von..Bis range overlaps
            // the period, bounds included. For example, a tenant whose Von equals periode.Bis is
            // still kept.
            return this.SelectByGebäude(gebäudeId).FindAll(x => x != null && x.Von <= periode.Bis && x.Bis >= periode.Von);
        }

        public List<Mieter> SelectByIdList(List<int> idList, List<int> wohnungIdList = null)
        {
            // A null or empty idList returns an empty list without querying, which also avoids
            // building an invalid "IN ()" clause. For ids 3 and 7 the clause becomes "Id in
            // (3,7)".
            if (idList != null && idList.Count > 0)
            {
                string sql = this._getSelectSQL();
                string list = string.Join(",", idList) ?? "";
                sql += $" WHERE Id in ({list})";
                List<Mieter> listMieter = this.Select(sql);
                // A null wohnungIdList means no filter. An empty one removes every tenant.
                if (wohnungIdList != null)
                {
                    listMieter = listMieter.Where(mieter => mieter != null && wohnungIdList.Contains(mieter.WohnungId)).ToList();
                }
                return listMieter;
            }
            return new List<Mieter>();
        }

        public List<Mieter> SelectKomplett()
        {
            List<Mieter> list = base.Select();
            this.KomplettiereAdressen(list, false);
            return list;
        }

        public Mieter SelectKomplett(int mieterId)
        {
            // Takes the first link row from SelectByMieter as the tenant's address and ignores any
            // others. Unlike the list variants, it does not replace the address of a deleted
            // tenant with the deleted marker.
            Mieter mieter = Select(mieterId, false);
            if (mieter != null)
            {
                List<MieterAdresse> listMieterAdresse = new MieteradressenManager(Database).SelectByMieter(mieterId);
                if (listMieterAdresse.Count > 0 && listMieterAdresse[0] != null)
                {
                    mieter.Adresse = new AdressenManager(Database).Select(listMieterAdresse[0].AdresseId, false);
                }
            }
            return mieter;
        }

        public List<Mieter> SelectByWohnungKomplett(int wohnungId)
        {
            List<Mieter> list = this.SelectByWohnung(wohnungId);
            this.KomplettiereAdressen(list, false);
            return list;
        }

        public List<Mieter> SelectByGebäudeKomplett(int gebäudeId)
        {
            List<Mieter> list = this.SelectByGebäude(gebäudeId);
            this.KomplettiereAdressen(list, false);
            return list;
        }

        /// <summary>
        /// Die MieterId`s einer Wohnung.
        /// </summary>
        public List<int> GetMieterIdList(int wohnungId)
        {
            // Distinct removes repeated Ids if the query returns a tenant more than once.
            return this.SelectByWohnung(wohnungId).Select(mieter => mieter.Id).Distinct().ToList();
        }

        public List<Mieter> GetGemeinschaftMieters(List<Mieter> mieterList)
        {
            // Loads all addresses and all link rows once, then matches them in memory for every
            // tenant in the list.
            List<Adresse> listAdressen = new AdressenManager(this.Database).Select(true);
            List<MieterAdresse> listMieterAdressen = new MieteradressenManager(this.Database).Select();
            List<Mieter> returnMieterList = new List<Mieter>();
            // The output can have more entries than the input. A tenant with two link rows yields
            // two shallow copies, one per address. Null entries are dropped. The input objects are
            // never modified.
            foreach (Mieter mieter in mieterList)
            {
                if (mieter != null)
                {
                    if (mieter.IstGelöscht)
                    {
                        Mieter shallowCopy = mieter.ShallowCopy();
                        shallowCopy.Adresse = Adresse.GetAdresseGelöscht();
                        returnMieterList.Add(shallowCopy);
                        continue;
                    }
                    List<MieterAdresse> listAdressenAendMieter = listMieterAdressen.FindAll(x => x != null && x.MieterId == mieter.Id);
                    if (listAdressenAendMieter.Count == 0)
                    {
                        // A tenant without link rows is returned as the same instance, and its
                        // Adresse is left as it was.
                        returnMieterList.Add(mieter);
                        continue;
                    }
                    foreach (MieterAdresse mieterAdr in listAdressenAendMieter)
                    {
                        Mieter shallowCopy2 = mieter.ShallowCopy();
                        // Find returns null when no loaded address has that Id, so a copy can
                        // carry a null Adresse.
                        shallowCopy2.Adresse = listAdressen.Find(x => x != null && x.Id == mieterAdr.AdresseId);
                        returnMieterList.Add(shallowCopy2);
                    }
                }
            }
            return returnMieterList;
        }

        public List<Adresse> GetAdressenByMieter(int mieterId)
        {
            List<Adresse> returnList = new List<Adresse>();
            List<MieterAdresse> mieterAdressen = new MieteradressenManager(Database).SelectByMieter(mieterId);
            AdressenManager adrMgr = new AdressenManager(Database);
            foreach (MieterAdresse ma in mieterAdressen)
            {
                Adresse adr = adrMgr.Select(ma.AdresseId, false);
                returnList.Add(adr);
            }
            return returnList;
        }

        public void KomplettiereAdressen(List<Mieter> mieterList, bool mitAnreden = false)
        {
            // mieterList must not be null. An empty list returns before all addresses and link
            // rows are loaded.
            if (mieterList.Count == 0)
            {
                return;
            }
            MieteradressenManager mama = new MieteradressenManager(this.Database);
            AdressenManager am = new AdressenManager(this.Database);
            List<Adresse> adressen = am.Select();
            if (mitAnreden)
            {
                am.KomplettiereAnreden(adressen);
            }
            // Delegates to the static overload, which gives each tenant at most one address.
            MieterManager.KomplettiereAdressen(mieterList, mama.Select(), adressen);
        }

        /// <summary>
        /// Builds the same expansion as GetGemeinschaftMieters from lists the caller has already
        /// loaded. It differs for deleted tenants: their Adresse is set to the deleted marker on
        /// the input object itself, and they are left out of the returned list.
        /// </summary>
        public static List<Mieter> BildeMieterGemeinschaften(List<Mieter> mieters,
                                                      List<MieterAdresse> mieterAdressen,
                                                      List<Adresse> adressen)
        {
            List<Mieter> newMieterList = new List<Mieter>();
            foreach (Mieter mieter in mieters)
            {
                if (mieter != null)
                {
                    if (mieter.IstGelöscht)
                    {
                        mieter.Adresse = Adresse.GetAdresseGelöscht();
                        continue;
                    }
                    List<MieterAdresse> listAdrObj = mieterAdressen.FindAll(x => x != null && x.MieterId == mieter.Id);
                    if (listAdrObj.Count == 0)
                    {
                        newMieterList.Add(mieter);
                        continue;
                    }
                    foreach (MieterAdresse mieterAdress in listAdrObj)
                    {
                        Mieter copyMieter = mieter.ShallowCopy();
                        copyMieter.Adresse = adressen.Find(x => x != null && x.Id == mieterAdress.AdresseId);
                        newMieterList.Add(copyMieter);
                    }
                }
            }
            return newMieterList;
        }

        /// <summary>
        /// Komplettiert die Mieteradresse. (Pro Mieter nur 1 Adresse!)
        /// </summary>
        public static void KomplettiereAdressen(List<Mieter> mieters,
            List<MieterAdresse> mieterAdressen,
            List<Adresse> adressen)
        {
            foreach (Mieter mieter in mieters)
            {
                if (mieter != null)
                {
                    // Overwrites any existing Adresse. It becomes null when GetAdresse finds no
                    // match.
                    mieter.Adresse = mieter.IstGelöscht ? Adresse.GetAdresseGelöscht() : GetAdresse(mieter.Id, mieterAdressen, adressen);
                }
            }
        }

        public static Adresse GetAdresse(int mieterId, List<MieterAdresse> mieterAdressen, List<Adresse> adressen)
        {
            // Uses the first link row for the tenant in list order, so the order of mieterAdressen
            // decides which address wins when there are several.
            MieterAdresse adresse = mieterAdressen.Find(x => x != null && x.MieterId == mieterId);
            if (adresse != null)
            {
                return adressen.Find(x => x != null && x.Id == adresse.AdresseId);
            }
            return null;
        }

        public static void KomplettiereBuchungen(List<Mieter> mieters,
            List<Buchung> buchungen,
            List<Mwst> mwstList)
        {
            // Only VAT rows of type Voll are used to set the rate of a booking.
            List<Mwst> listMwst3 = mwstList.FindAll(x => x != null && x.MwstTypId == (int)MwstTypen.Voll);
            foreach (Mieter mieter in mieters)
            {
                if (mieter != null)
                {
                    List<Buchung> buchsMieter = buchungen.FindAll(b => b != null && b.MieterId == mieter.Id);
                    // Replaces the tenant's booking list, possibly with an empty one.
                    mieter.Buchungen = buchsMieter;
                    foreach (Buchung buchung in buchsMieter)
                    {
                        // Picks the first Voll rate whose Von..Bis contains
                        // BuchungsdatumMwstRelevant, bounds included.
                        Mwst m = listMwst3.Find(x => x != null && x.Von <= buchung.BuchungsdatumMwstRelevant && x.Bis >= buchung.BuchungsdatumMwstRelevant);
                        if (m == null)
                        {
                            // Throws as soon as one booking has no matching rate. Bookings handled
                            // before it keep the MwstSatz already set, and the message shows
                            // Buchungsdatum rather than the relevant date.
                            throw new ApplicationException(
                                $"Es fehlt Mehrwehrtsteuersatz für 3 und Datum={buchung.Buchungsdatum}");
                        }
                        buchung.MwstSatz = m.Prozent;
                    }
                }
            }
        }

        /// <summary>
        /// nur setzen am Mieter NICHT auf der Adresse.
        /// </summary>
        public void DeleteKomplett(Mieter mieter)
        {
            // Only a tenant already marked Deleted is accepted. The row is then passed to Update,
            // and what happens to it with that state is left to the base class.
            if (mieter.EditState != EditState.Deleted)
            {
                throw new ApplicationException("Mieter muss im Zustand 'Deleted' sein!");
            }
            this.Update(mieter);
        }

        /// <summary>
        /// Mieter hinzufügen.
        /// </summary>
        public int InsertKomplett(Mieter neu)
        {
            if (neu.EditState != EditState.New)
            {
                throw new ApplicationException("Mieter muss neu sein!");
            }
            if (this.Database == null)
            {
                throw new NullReferenceException("Database");
            }
            int ret;
            // Joins a transaction the caller already opened, and only starts, commits or rolls
            // back its own. This lets InsertKomplett run inside a larger unit of work.
            bool ownTransaction = !this.Database.TransactionIsOpen();
            if (ownTransaction)
            {
                this.Database.BeginTransaction();
            }
            try
            {
                // Existing tenants are processed from the latest Von to the earliest. The new
                // tenant is not yet stored, so it is not in this list.
                List<Mieter> listMieter = this.SelectByWohnung(neu.WohnungId).OrderByDescending(x => x?.Von).ToList();
                foreach (Mieter mieter in listMieter)
                {
                    // When an existing tenant's period contains the new start, the new tenant
                    // takes over that tenant's Bis and the old one ends the day before. For
                    // example, an existing tenant on days 1–100 and a new start on day 40 give
                    // new.Bis 100 and old.Bis 39.
                    if (mieter.Periode.IstInPeriode(neu.Von))
                    {
                        neu.Bis = mieter.Bis;
                        mieter.Bis = neu.Von.AddDays(-1);
                        this.Update(mieter);
                    }
                    else if (mieter.Von > neu.Von && mieter.Bis <= neu.Bis)
                    {
                        // When a later tenant lies wholly inside the new range, the new tenant
                        // ends the day before it starts. For example, an existing tenant on days
                        // 60–80 and a new range of 40–100 set new.Bis to 59.
                        neu.Bis = mieter.Von.AddDays(-1);
                    }
                }
                // Through the override below, a non-zero result is also written into neu.Id.
                ret = this.Update(neu);
                if (ownTransaction)
                {
                    this.Database.Commit();
                }
            }
            catch (Exception)
            {
                // The rollback runs only if this call opened the transaction and it is still open.
                // The exception is always rethrown unchanged.
                if (ownTransaction && this.Database.TransactionIsOpen())
                {
                    this.Database.Rollback();
                }
                throw;
            }
            return ret;
        }

        public override int Update(Mieter model)
        {
            int liRet = base.Update(model);
            // For a new model, a non-zero value from base.Update is stored as its Id, so callers
            // see the key right after the save.
            if (liRet != 0 && model.EditState == EditState.New)
            {
                model.Id = liRet;
            }
            return liRet;
        }

        /// <summary>
        /// The order of these columns must match the order of the values in _ItemToValues and the
        /// read order in _ValuesToItem. Some column names differ from property names, for example
        /// ZahlungsweiseId maps to Zahlungsweise and IstLeerstand to Leerstand.
        /// </summary>
        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("Id", DbType.Int32, true, true),
                new TabField("WohnungId", DbType.Int32),
                new TabField("BankkontoId", DbType.Int32),
                new TabField("ZahlungsartId", DbType.Int32),
                new TabField("ZahlungsweiseId", DbType.Int32),
                new TabField("Nummer", DbType.String),
                new TabField("Von", DbType.DateTime),
                new TabField("Bis", DbType.DateTime),
                new TabField("IstLeerstand", DbType.Boolean),
                new TabField("IstUmsatzsteuer", DbType.Boolean),
                new TabField("Zahlungsmonat", DbType.Int32),
                new TabField("Zahlungstag", DbType.Int32),
                new TabField("IstMahnwesen", DbType.Boolean),
                new TabField("Umlageausfallwagnis", DbType.Double),
                new TabField("IstGelöscht", DbType.Boolean)
            };
        }

        protected override object[] _ItemToValues(Mieter item)
        {
            return new object[]
            {
                item.Id,
                item.WohnungId,
                item.BankkontoId,
                item.ZahlungsartId,
                item.Zahlungsweise,
                item.Nummer,
                item.Von,
                item.Bis,
                item.Leerstand,
                item.Umsatzsteuer,
                item.Zahlungsmonat,
                item.Zahlungstag,
                item.Mahnwesen,
                item.Umlageausfallwagnis,
                item.IstGelöscht
            };
        }

        protected override Mieter _ValuesToItem(object[] values)
        {
            Mieter retMieter = new Mieter();
            int index = 0;
            retMieter.Id = DbTools.GetInt(values[index++]);
            retMieter.WohnungId = DbTools.GetInt(values[index++]);
            retMieter.BankkontoId = DbTools.GetIntNullable(values[index++]);
            retMieter.ZahlungsartId = DbTools.GetIntNullable(values[index++]);
            // The stored integer is cast straight to the Zahlungsweise enum, with no range check.
            retMieter.Zahlungsweise = (Zahlungsweise)DbTools.GetInt(values[index++]);
            retMieter.Nummer = DbTools.GetString(values[index++]);
            // A NULL Von becomes a far-past date and a NULL Bis a far-future date, so overlap
            // tests such as the one in SelectByGebäude treat open ends as unbounded.
            retMieter.Von = DbTools.GetDateTimeNullable(values[index++]) ?? new DateTime(1900, 1, 1);
            retMieter.Bis = DbTools.GetDateTimeNullable(values[index++]) ?? new DateTime(3000, 12, 31);
            retMieter.Leerstand = DbTools.GetBoolean(values[index++]);
            retMieter.Umsatzsteuer = DbTools.GetBoolean(values[index++]);
            retMieter.Zahlungsmonat = DbTools.GetInt(values[index++]);
            retMieter.Zahlungstag = DbTools.GetInt(values[index++]);
            retMieter.Mahnwesen = DbTools.GetBoolean(values[index++]);
            retMieter.Umlageausfallwagnis = DbTools.GetDoubleNullable(values[index++]);
            retMieter.IstGelöscht = DbTools.GetBoolean(values[index]);
            return retMieter;
        }

        protected override string _GetTabName()
        {
            return "Mieter";
        }
    }
}
