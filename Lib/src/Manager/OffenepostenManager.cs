/*
 * Reads and writes open items in the OffenePosten table. Most queries filter on a single foreign
 * key: building, booking target, tenant or owner. SelectByPerson chooses between the tenant and
 * owner queries. SummiereProKonto adds up amounts in memory for each person. DeleteByGebäude
 * removes all items of a building in one statement. The two income-type columns are nullable, and
 * the write and read mappings convert between NULL and enum values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Model;

namespace Lib.Manager
{
    public class OffenepostenManager : BaseManager<OffenePosten>
    {
        public OffenepostenManager(Database db) : base(db) { }

        public List<OffenePosten> SelectByBuchungsziel(int buchungszielId)
        {
            string sql = this._getSelectSQL();
            sql += $" WHERE BuchungszielId={buchungszielId}";
            return this.Select(sql);
        }

        [NotNull]
        public List<OffenePosten> SelectByGebäude(int gebäudeId)
        {
            string sql = this._getSelectSQL();
            sql += $" WHERE GebäudeId={gebäudeId}";
            return this.Select(sql);
        }

        [NotNull]
        public List<OffenePosten> SelectByMieter(int mieterId)
        {
            string sql = this._getSelectSQL();
            sql += $" WHERE MieterId={mieterId}";
            return this.Select(sql);
        }

        [NotNull]
        public List<OffenePosten> SelectByEigentümer(int eigentümerId)
        {
            string sql = this._getSelectSQL();
            sql += $" WHERE EigentümerId={eigentümerId}";
            return this.Select(sql);
        }

        [NotNull]
        public List<OffenePosten> SelectByPerson(int? mieterId, int? eigentümerId)
        {
            // At least one id is required. If both are given, only the tenant query runs.
            if (!mieterId.HasValue && !eigentümerId.HasValue)
            {
                throw new ApplicationException("MieterId oder EigentümerId müssen ausgefüllt sein!");
            }
            return mieterId != null
                       ? this.SelectByMieter(mieterId.Value)
                       : this.SelectByEigentümer(eigentümerId.Value);
        }

        /// <summary>
        /// die OP's pro Mieter/Eigentümer folgendermaßen zusammenrechnen: 
        /// bei mehreren OP's für ein Mieter/Eigentümer werden die Beträge zusammengerechnet, so dass normalerweise nur noch eine OP pro Mieter/Eigentümer vorhanden ist. 
        /// In einigen Fällen können es dann maximal noch 2 sein (1x für Mieter, 1xfür Eigentümer).
        /// </summary>
        [NotNull]
        public static List<OffenePosten> SummiereProKonto(List<OffenePosten> list)
        {
            // Groups by the pair of MieterId and EigentümerId. Anonymous-type keys compare by
            // value, so null ids group together. For example, amounts 10 and 20 for tenant 5 plus
            // 5 for owner 2 give two items, 30 and 5. The result items carry only these three
            // fields, and every other field keeps its default.
            return list.GroupBy(
                item => new
                {
                    item.MieterId,
                    item.EigentümerId
                })
                       .Select(
                           g => new OffenePosten
                           {
                               MieterId = g.Key?.MieterId,
                               EigentümerId = g.Key?.EigentümerId,
                               Betrag = g.Sum(x => x?.Betrag ?? 0.0)
                           })
                       .ToList();
        }

        /// <summary>
        /// The return value is whatever Database.Execute reports for the delete.
        /// </summary>
        public int DeleteByGebäude(int gebäudeId)
        {
            string sqlCmd = $"Delete from {this._GetTabName()} WHERE GebäudeId={gebäudeId}";
            return this.Database.Execute(sqlCmd, CommandType.Text);
        }

        #region Overrides

        /// <summary>
        /// The column order must match the order used in _ItemToValues and _ValuesToItem.
        /// </summary>
        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField ( "Id", DbType.Int32, true, true ),
                new TabField ( "GebäudeId", DbType.Int32 ),
                new TabField ( "MieterId", DbType.Int32 ),
                new TabField ( "EigentümerId", DbType.Int32 ),
                new TabField ( "GebäudekontoId", DbType.Int32 ),
                new TabField ( "BuchungszielId", DbType.Int32 ),
                new TabField ( "Betrag", DbType.Double ),
                new TabField ( "Monat", DbType.String ),
                new TabField ( "Einnahmeart", DbType.Int32 ),
                new TabField ( "EinnahmeartSonderumlage", DbType.Int32 ),
                new TabField ( "FälligAm", DbType.DateTime ),
                new TabField ( "Mahnstufe", DbType.Int32 ),
                new TabField ( "Mahndatum", DbType.DateTime ),
                new TabField ( "LastMahndatum", DbType.DateTime ),
                new TabField ( "ImZahlungsverkehrSelektiert", DbType.Boolean )
            };
        }

        protected override object[] _ItemToValues([NotNull] OffenePosten item)
        {
            // Sonstiges is stored as NULL. Any other main type is stored as its integer value.
            int? einnahmeArt = item.Einnahmeart != Enums.EinnahmeArt.Sonstiges ? (int) item.Einnahmeart : (int?) null;
            // The sub-type is stored only when the main type is Sonderumlage and the sub-type is
            // not Sonstiges. For example, a main type other than Sonderumlage with any sub-type
            // stores NULL.
            int? einnahmeArtSonderumlage = item.EinnahmeartSonderumlage != Enums.EinnahmeArt.Sonstiges && item.Einnahmeart == Enums.EinnahmeArt.Sonderumlage
                                               ? (int) item.EinnahmeartSonderumlage
                                               : (int?) null;
            return new object[]
            {
                item.Id,
                item.GebäudeId,
                item.MieterId,
                item.EigentümerId,
                item.GebäudekontoId,
                item.BuchungszielId,
                item.Betrag,
                item.Monat,
                einnahmeArt,
                einnahmeArtSonderumlage,
                item.FälligAm,
                item.Mahnstufe,
                item.Mahndatum,
                item.LastMahndatum,
                item.InZahlungsverkehrSelektiert
            };
        }

        protected override OffenePosten _ValuesToItem([NotNull] object[] values)
        {
            OffenePosten ret = new OffenePosten();
            int index = 0;
            ret.Id = DbTools.GetInt(values[index++]);
            ret.GebäudeId = DbTools.GetInt(values[index++]);
            ret.MieterId = DbTools.GetIntNullable(values[index++]);
            ret.EigentümerId = DbTools.GetIntNullable(values[index++]);
            ret.GebäudekontoId = DbTools.GetIntNullable(values[index++]);
            ret.BuchungszielId = DbTools.GetIntNullable(values[index++]);
            ret.Betrag = DbTools.GetDouble(values[index++]);
            ret.Monat = DbTools.GetString(values[index++]);
            int? einnahmeArt = DbTools.GetIntNullable(values[index++]);
            // A NULL column becomes the enum value -1, which is read the same way for the sub-type
            // column below.
            ret.Einnahmeart = (Enums.EinnahmeArt)(einnahmeArt ?? -1);
            einnahmeArt = DbTools.GetIntNullable(values[index++]);
            ret.EinnahmeartSonderumlage = (Enums.EinnahmeArt)(einnahmeArt ?? -1);
            ret.FälligAm = DbTools.GetDateTime(values[index++]);
            ret.Mahnstufe = DbTools.GetInt(values[index++]);
            ret.Mahndatum = DbTools.GetDateTime(values[index++]);
            ret.LastMahndatum = DbTools.GetDateTime(values[index++]);
            ret.InZahlungsverkehrSelektiert = DbTools.GetBoolean(values[index]);
            return ret;
        }

        protected override string _GetTabName()
        {
            return "OffenePosten";
        }

        #endregion
    }
}
