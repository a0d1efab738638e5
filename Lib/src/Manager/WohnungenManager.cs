/*
 * Reads and writes rows of the "Wohnungen" table and links the loaded Wohnung objects to their
 * Mieter, Eigentümer, Wohnungszahlen, Verbräuche and Objekttyp. Rows are loaded through the base
 * class's Select and _getSelectSQL. The three overrides _GetFields, _ItemToValues and
 * _ValuesToItem map columns to properties by position, so their orders must match. The Komplett
 * methods load Mieter and Eigentümer from their managers, filter them by VertragShowType and
 * attach them to each Wohnung. The static helpers only join lists that are already loaded,
 * matching on Wohnung.Id, and never touch the database. Inserts and deletes go through the Update
 * override, which acts on the model's EditState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Lib.DB;
using Lib.Enums;
using Lib.Model;

namespace Lib.Manager
{
    public class WohnungenManager : BaseManager<Wohnung>
    {
        public WohnungenManager(Database db) : base(db)
        {
        }

        /// <summary>
        /// List.Sort uses Comparer&lt;Wohnung&gt;.Default, so the order is whatever comparison
        /// Wohnung itself defines.
        /// </summary>
        public List<Wohnung> SelectSortiert()
        {
            var result = Select();
            result.Sort();
            return result;
        }

        public void FillWohnungen(List<Eigentümer> eigentümers)
        {
            // Widens the list to IPerson so that the single shared overload can query and assign
            // the Wohnungen for both Mieter and Eigentümer.
            List<IPerson> personen = eigentümers.ToList<IPerson>();
            FillWohnungen(personen);
        }

        public void FillWohnungen(List<Mieter> mieters)
        {
            List<IPerson> personen = mieters.ToList<IPerson>();
            FillWohnungen(personen);
        }

        /// <summary>
        /// Static variant for when the Wohnungen are already loaded; it runs no query and only
        /// matches by WohnungId.
        /// </summary>
        public static void FillWohnungen(List<Mieter> mieters, List<Wohnung> wohnungen)
        {
            FillWohnungen(mieters.ToList<IPerson>(), wohnungen);
        }

        public static void FillWohnungen(List<Eigentümer> eigentümers, List<Wohnung> wohnungen)
        {
            FillWohnungen(eigentümers.ToList<IPerson>(), wohnungen);
        }

        /// <summary>
        /// Belegt bei allen Mietern AktivePeriode und Von bzw. Bis im Bereich einer aktive Periode
        /// </summary>
        public static List<Mieter> SetAktivePeriode(List<Wohnung> wohnungen, List<Mieter> list)
        {
            foreach (var mieter in list)
            {
                // Find returns the first Wohnung with this Id, or null if there is none.
                var wohnung = wohnungen.Find(x => x.Id == mieter.WohnungId);
                // A person without a matching Wohnung is left unchanged, so it survives the final
                // filter only if it already had an AktivePeriode.
                if (wohnung == null) continue;
                // The person's active period becomes the shared part of the Wohnung's
                // AktivePeriode and the person's own Periode; a null result removes the person at
                // the end.
                mieter.AktivePeriode = wohnung.AktivePeriode.GetGemeinsamesTeil(mieter.Periode);
                if (mieter.AktivePeriode != null) //Periode darf hier nicht null sein
                {
                    // Clamps the contract dates to the Wohnung's range. If the Wohnung starts
                    // later than the contract, Von moves forward to VonX, and if the Wohnung ends
                    // earlier, Bis moves back to BisX.
                    mieter.Von = wohnung.VonX > mieter.Von ? wohnung.VonX : mieter.Von;
                    mieter.Bis = wohnung.BisX < mieter.Bis ? wohnung.BisX : mieter.Bis;
                }
            }

            // Returns a new list holding only the persons with an active period; the objects in
            // the input list have already been changed in place.
            return list.FindAll(x => x.AktivePeriode != null);
        }

        public static List<Eigentümer> SetAktivePeriode(List<Wohnung> wohnungen, List<Eigentümer> list)
        {
            // Same clamping as the Mieter overload, applied to Eigentümer.
            foreach (var eigentümer in list)
            {
                var wohnung = wohnungen.Find(x => x.Id == eigentümer.WohnungId);
                if (wohnung == null) continue;
                eigentümer.AktivePeriode = wohnung.AktivePeriode.GetGemeinsamesTeil(eigentümer.Periode);
                if (eigentümer.AktivePeriode != null) //Periode darf hier nicht null sein
                {
                    eigentümer.Von = wohnung.VonX > eigentümer.Von ? wohnung.VonX : eigentümer.Von;
                    eigentümer.Bis = wohnung.BisX < eigentümer.Bis ? wohnung.BisX : eigentümer.Bis;
                }
            }

            return list.FindAll(x => x.AktivePeriode != null);

        }

        public void FillWohnungen(List<IPerson> personen)
        {
            // A null or empty list returns at once, so no query with an empty IN list is built.
            if (personen == null || personen.Count <= 0) return;
            // Distinct means each Wohnung is loaded once even if several persons share it; passing
            // false skips loading Wohnungszahlen.
            var wIds = personen.Select(x => x.WohnungId).Distinct().ToList();
            var wohnungen = SelectByIdList(wIds, false);
            FillWohnungen(personen, wohnungen);
        }

        public static void FillWohnungen(List<IPerson> personen, List<Wohnung> wohnungen)
        {
            // The group join pairs each Wohnung with every person whose WohnungId matches. Persons
            // without a match keep their current Wohnung. If the list holds one Id twice, the
            // later Wohnung is assigned last and wins.
            var result = from wohnung in wohnungen
                         join person in personen on wohnung.Id equals person.WohnungId into ips
                         select new { wohnung, ips };
            foreach (var item in result)
            {
                if (item.ips == null || item.ips.ToList().Count <= 0) continue;
                foreach (var person in item.ips)
                    person.Wohnung = item.wohnung;
            }
        }

        public Wohnung SelectByIdKomplett(int id, VertragShowType showType)
        {
            Wohnung result = Select(id, false);
            if (showType == VertragShowType.Alle) return result;
            if (result != null)
            {
                // Loads only the contracts of this one Wohnung, queried by its id.
                var mieters = new MieterManager(Database).SelectByWohnungKomplett(id);
                var eigentümers = new EigentümerManager(Database).SelectByWohnungKomplett(id);
                result.Mieters = GetMieters(mieters, result, showType);
                result.Eigentümers = GetEigentümers(eigentümers, result, showType);
            }
            return result;

        }

        /// <summary>
        /// Loads all Mieter and Eigentümer of the building once and spreads them over the Wohnungen
        /// in memory, instead of running one query per Wohnung.
        /// </summary>
        public List<Wohnung> SelectByGebäudeIdKomplett(int gebäudeId, VertragShowType showType, bool mitWohnungszahlen)
        {
            List<Wohnung> result = SelectByGebäude(gebäudeId, mitWohnungszahlen);
            var mieters = new MieterManager(Database).SelectByGebäudeKomplett(gebäudeId);
            var eigentümers = new EigentümerManager(Database).SelectByGebäudeKomplett(gebäudeId);
            foreach (Wohnung wohnung in result)
            {
                wohnung.Mieters = GetMieters(mieters, wohnung, showType);
                wohnung.Eigentümers = GetEigentümers(eigentümers, wohnung, showType);
            }
            return result;
        }

        public int GetCount()
        {
            // Counts every row of the table; GetScalar's result is unboxed straight to int.
            var _sql = $"Select Count(Id) from {_GetTabName()}";

            // Throws NullReferenceException with the property name as its message, before any
            // query runs.
            if (Database == null)
                throw new NullReferenceException(nameof(Database));
            return (int)Database.GetScalar(_sql);
        }

        public int GetCountByTyp(int objekttypId)
        {
            // The int id is put straight into the SQL, so only rows with exactly this ObjekttypId
            // are counted.
            var _sql = $"Select Count(Id) FROM {_GetTabName()} WHERE ObjekttypId={objekttypId}";

            if (Database == null)
                throw new NullReferenceException(nameof(Database));
            return (int)Database.GetScalar(_sql);
        }

        public int GetCountByEtage(int etageId)
        {
            // Counts the rows whose EtageId equals the given id.
            var _sql = $"Select Count(Id) FROM {_GetTabName()} WHERE EtageId={etageId}";

            if (Database == null)
                throw new NullReferenceException(nameof(Database));
            return (int)Database.GetScalar(_sql);
        }


        public List<Wohnung> SelectKomplett(VertragShowType showType, bool nurAktive)
        {
            // nurAktive is applied before the contracts are attached, so inactive Wohnungen get no
            // contract lists at all.
            List<Wohnung> result = Select(nurAktive);
            if (showType == VertragShowType.Alle) return result;
            var mieters = new MieterManager(Database).SelectKomplett();
            var eigentümers = new EigentümerManager(Database).SelectKomplett();
            foreach (Wohnung wohnung in result)
            {
                wohnung.Mieters = GetMieters(mieters, wohnung, showType);
                wohnung.Eigentümers = GetEigentümers(eigentümers, wohnung, showType);
            }
            return result;
        }

        public List<Wohnung> Select(bool nurAktive)
        {
            var result = Select();

            if (nurAktive)
                result = result.FindAll(x => x.Periode.IstInPeriode(DateTime.Today));
            return result;
        }

        public List<Wohnung> SelectMitWohnungszahlen()
        {
            List<Wohnung> result = Select();

            //Wohnungszahlen
            var wohnungszahlen = new WohnungszahlenManager(Database).Select();
            foreach (Wohnung wohnung in result)
            {
                var wz = wohnungszahlen.FindAll(x => x.WohnungId == wohnung.Id);
                // FindAll returns a new list, so AddRange does not change the shared
                // wohnungszahlen list.
                wz.AddRange(GetWohnungszahlenAnzalWohnungen(wohnung));
                wohnung.Wohnungszahlen = wz;
            }
            return result;
        }

        public List<Wohnung> SelectByGebäude(int gebäudeId, bool mitWohnungszahlen = false)
        {

            var sql = _getSelectSQL();
            // The WHERE clause is appended to the base SELECT text; the int id is placed directly
            // into the SQL.
            sql = $"{sql} WHERE GebäudeId={gebäudeId}";
            var wohnungen = Select(sql);
            if (mitWohnungszahlen)
            {
                // Loads only the Wohnungszahlen of this building, matching the Wohnungen loaded
                // above.
                var wohnungszahlen = new WohnungszahlenManager(Database).SelectByGebäude(gebäudeId);
                foreach (Wohnung wohnung in wohnungen)
                {
                    var wz = wohnungszahlen.FindAll(x => x.WohnungId == wohnung.Id);
                    wz.AddRange(GetWohnungszahlenAnzalWohnungen(wohnung));
                    wohnung.Wohnungszahlen = wz;
                }
            }
            return wohnungen;
        }
        /// <summary>
        /// Builds a step series for the Wohnungszahl type AnzahlWohnungen: the count is 1 from VonX
        /// and drops to 0 on the day after BisX. If BisX is DateTime.MaxValue it is kept as is,
        /// because AddDays(1) would throw ArgumentOutOfRangeException.
        /// </summary>
        private static List<Wohnungszahl> GetWohnungszahlenAnzalWohnungen(Wohnung wohnung)
        {
            return new List<Wohnungszahl>()
            {
                new Wohnungszahl()
                {
                    Ab = wohnung.VonX,
                    Anzahl = 1.0,
                    Typ=WohnungszahlTyp.AnzahlWohnungen
                },
                new Wohnungszahl()
                {
                    Ab = wohnung.BisX < DateTime.MaxValue ? wohnung.BisX.AddDays(1):DateTime.MaxValue,
                    Anzahl = 0.0,
                    Typ=WohnungszahlTyp.AnzahlWohnungen
                }
            };
        }

        public List<Wohnung> SelectByIdList(List<int> idList, bool mitWohnungszahlen)
        {
            // A null or empty id list returns an empty list and runs no query.
            if (idList == null || idList.Count <= 0) return new List<Wohnung>();
            var sql = _getSelectSQL();
            // For ids 3 and 7 the joined text is "3,7", which gives " WHERE Id in (3,7)".
            var ids = string.Join(",", idList) ?? "";
            sql += " WHERE Id in (" + ids + ")";
            var wohnungen = Select(sql);
            if (mitWohnungszahlen)
            {
                // Loads every Wohnungszahl in the table, not just those of the requested ids, and
                // filters them per Wohnung below.
                var wohnungszahlen = new WohnungszahlenManager(Database).Select();
                foreach (Wohnung wohnung in wohnungen)
                {
                    var wz = wohnungszahlen.FindAll(x => x.WohnungId == wohnung.Id);
                    wz.AddRange(GetWohnungszahlenAnzalWohnungen(wohnung));
                    wohnung.Wohnungszahlen = wz;
                }
            }
            return wohnungen;
        }

        /// <summary>
        /// erstellt die WohnungsVerbräuche und baut sie in die Wohnungen ein
        /// </summary>
        public static void KomplettiereVerbrauche(List<Wohnung> wohnungen, List<WohnungVerbrauch> wohnungVerbräuche)
        {
            // Null Wohnungen and null consumption entries are skipped. Each Wohnung gets a new
            // list, which is empty when no entry matches its Id.
            foreach (Wohnung wohnung in wohnungen)
            {
                if (wohnung == null) continue;
                //Wohnungsverbräuche
                var verbräuche = wohnungVerbräuche.FindAll(v => v != null && v.WohnungId == wohnung.Id);
                wohnung.Verbräuche = verbräuche;
            }
        }

        public void KomplettiereObjekttypen(List<Wohnung> wohnungen)
        {
            // Loads all Objekttypen and hands them to the static overload for matching.
            var objekttyps = new ObjekttypManager(Database).Select();
            KomplettiereObjekttypen(wohnungen, objekttyps);
        }

        /// <summary>
        /// füllt den ObjektTyp-Eigenschaft in den Wohnungen
        /// </summary>
        public static void KomplettiereObjekttypen(List<Wohnung> wohnungen, List<Objekttyp> objekttyps)
        {
            // Inner join of the nullable ObjekttypId with the Objekttyp Id cast to int?. A Wohnung
            // with a null ObjekttypId or with no matching Objekttyp keeps its current Objekttyp.
            var result = wohnungen.Where(wohnung => wohnung != null).Join(objekttyps, wohnung => wohnung.ObjekttypId, objekttyp => (int?)objekttyp.Id, (wohnung, objekttyp) => new
            {
                wohnung,
                objekttyp
            });
            foreach (var item in result)
                item.wohnung.Objekttyp = item.objekttyp;
        }



        public int InsertNewWohnung(Wohnung wohnung)
        {
            // Only objects in state New are accepted, so the Update override treats the result as
            // the new Id.
            if (wohnung.EditState != EditState.New)
                throw new ApplicationException("Wohnung muss neu sein!");

            if (Database == null)
                throw new NullReferenceException(nameof(Database));

            int result;
            var db = Database;
            // Joins a transaction that is already open. The method begins, commits or rolls back
            // only a transaction it opened itself, so an outer caller keeps control of its own.
            var isNotInTransaction = !db.TransactionIsOpen();
            if (isNotInTransaction)
                db.BeginTransaction();
            try
            {
                result = Update(wohnung);
                if (isNotInTransaction)
                    db.Commit();
            }
            catch (Exception)
            {
                // The rollback runs only for a transaction this method started and that is still
                // open. The bare throw then rethrows the original exception.
                if (isNotInTransaction)
                    if (db.TransactionIsOpen())
                        db.Rollback();
                throw;
            }

            return result;
        }

        /// <summary>
        /// Löscht die Wohnung mit allen Kinder ohne Sicherheitsnachfrage
        /// </summary>
        public void DeleteKomplett(Wohnung wohnung)
        {
            // Deletion runs through Update, which acts on the EditState, so the object must
            // already be marked Deleted.
            if (wohnung.EditState != EditState.Deleted)
                throw new ApplicationException("Wohnung muss im Zustand 'Deleted' sein!");
            Update(wohnung);
        }

        private List<Mieter> GetMieters(IEnumerable<Mieter> mieters, Wohnung wohnung, VertragShowType showType)
        {
            // Null entries and contracts of other Wohnungen are dropped first.
            var mieterTemp = mieters.Where(x => x != null && x.WohnungId == wohnung.Id);

            // AktuelleUndZukunft keeps contracts that have not yet ended. Aktuelle keeps contracts
            // where today lies between Von and Bis. Any other value, including Alle, applies no
            // date filter.
            if (showType == VertragShowType.AktuelleUndZukunft)
                mieterTemp = mieterTemp.Where(n => n.Bis >= DateTime.Today);
            else if (showType == VertragShowType.Aktuelle)
                mieterTemp = mieterTemp.Where(n => n.Von <= DateTime.Today && n.Bis >= DateTime.Today);

            // The newest contract by Von comes first, and each result gets a back reference to its
            // Wohnung.
            var result = mieterTemp.OrderByDescending(n => n.Von).ToList();
            foreach (Mieter mieter in result)
                mieter.Wohnung = wohnung;
            return result;
        }

        private List<Eigentümer> GetEigentümers(IEnumerable<Eigentümer> eigentümers, Wohnung wohnung, VertragShowType showType)
        {
            // Same filtering, sorting and back reference as GetMieters, applied to Eigentümer.
            var eigentümerTemp = eigentümers.Where(x => x != null && x.WohnungId == wohnung.Id);

            if (showType == VertragShowType.AktuelleUndZukunft)
                eigentümerTemp = eigentümerTemp.Where(n => n.Bis >= DateTime.Today);
            else if (showType == VertragShowType.Aktuelle)
                eigentümerTemp = eigentümerTemp.Where(n => n.Von <= DateTime.Today && n.Bis >= DateTime.Today);
            var result = eigentümerTemp.OrderByDescending(n => n.Von).ToList();
            foreach (Eigentümer eigentümer in result)
                eigentümer.Wohnung = wohnung;
            return result;
        }

        public override int Update(Wohnung model)
        {
            //Wohnung hat AutoIncrement-Feld (Id); deshalb nach Insert eine Abfrage nach Last_Insert_ID(). 
            int result = base.Update(model);
            // The Id is overwritten only for a New model with a nonzero result; for other states
            // the return value does not change the Id.
            if (result != 0 && model.EditState == EditState.New)
                model.Id = result;
            return result;
        }

        /// <summary>
        /// The position of each field here must match the index order in _ItemToValues and
        /// _ValuesToItem. Id is the only field given the extra flags.
        /// </summary>
        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("Id", DbType.Int32, true, true, true),
                new TabField("GebäudeId", DbType.Int32),
                new TabField("ObjekttypId", DbType.Int32),
                new TabField("EtageId", DbType.Int32),
                new TabField("Nummer", DbType.String),
                new TabField("Bezeichnung", DbType.String),
                new TabField("Strasse", DbType.String),
                new TabField("Plz", DbType.String),
                new TabField("Ort", DbType.String),
                new TabField("MeterPreis", DbType.Double),
                new TabField("Notiz", DbType.String),
                new TabField("Von", DbType.DateTime),
                new TabField("Bis", DbType.DateTime)
            };
        }

        protected override object[] _ItemToValues(Wohnung item)
        {
            return new object[]
            {
                item.Id, item.GebäudeId, item.ObjekttypId,item.EtageId, item.Nummer, item.Bezeichnung,
                    item.Strasse, item.Plz, item.Ort,item.MeterPreis,item.Notiz, item.Von,
                    item.Bis
            };
        }

        protected override Wohnung _ValuesToItem(object[] values)
        {
            var result = new Wohnung();
            // d moves one column forward per read, in the order of _GetFields; the last read uses
            // d without incrementing it.
            int d = 0;
            result.Id = DbTools.GetInt(values[d++]);
            result.GebäudeId = DbTools.GetInt(values[d++]);
            result.ObjekttypId = DbTools.GetIntNullable(values[d++]);
            result.EtageId = DbTools.GetIntNullable(values[d++]);
            result.Nummer = DbTools.GetString(values[d++]);
            result.Bezeichnung = DbTools.GetString(values[d++]);
            result.Strasse = DbTools.GetString(values[d++]);
            result.Plz = DbTools.GetString(values[d++]);
            result.Ort = DbTools.GetString(values[d++]);
            // A NULL MeterPreis in the database becomes 0.
            result.MeterPreis = DbTools.GetDoubleNullable(values[d++]) ?? default;
            result.Notiz = DbTools.GetString(values[d++]);
            result.Von = DbTools.GetDateTimeNullable(values[d++]);
            result.Bis = DbTools.GetDateTimeNullable(values[d]);
            return result;
        }

        protected override string _GetTabName()
        {
            return "Wohnungen";
        }
    }
}
