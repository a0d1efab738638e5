/*
 * Maps the Buchungsvorlagen table to Buchungsvorlage objects through BaseManager and adds ways to
 * load templates with related data. SelectMitVerteilungen attaches a template's distribution rows
 * through BuchungsvorlageVerteilungenManager. SelectKomplett loads all templates, all buildings
 * and the global bank accounts, then links them in memory with a LINQ join. Every helper manager
 * is built on this manager's Database.
 */
using Lib.DB;
using Lib.Model;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Lib.Manager
{
    public class BuchungsvorlagenManager : BaseManager<Buchungsvorlage>
    {
        #region Public methods
        /// <summary>
        /// Two queries run: one for the template itself, then one for all
        /// BuchungsvorlageVerteilungen rows with that BuchungsvorlageId, which are stored in
        /// Verteilungen.
        /// </summary>
        public Buchungsvorlage SelectMitVerteilungen(int buchungsvorlageId)
        {
            var result = Select(buchungsvorlageId,false);
            result.Verteilungen = new BuchungsvorlageVerteilungenManager(Database).SelectByBuchungsvorlage(buchungsvorlageId);

            return result;
        }

        /// <summary>
        /// Three full-table reads replace per-template lookups. Only accounts returned by
        /// SelectGlobale can be linked, so a template whose BankkontoId points at any other account
        /// gets no Bankkonto.
        /// </summary>
        public List<Buchungsvorlage> SelectKomplett()
        {
            var result = Select();
            var gebäuden = new GebäudenManager(Database).Select();
            var bankkonten = new BankkontenManager(Database).SelectGlobale();

            // Inner join on building, outer join on account: a template missing its building or
            // account is simply left unfilled, not dropped, since the original list is returned.
            var joinResult = (from vorlage in result
                              join gebäude in gebäuden on vorlage.GebäudeId equals gebäude.Id
                              join bankkonto in bankkonten on vorlage.BankkontoId equals bankkonto.Id into konten
                              from bankkonto in konten.DefaultIfEmpty()
                 select new { vorlage, gebäude, bankkonto });

            // The join yields the same template objects that result holds, so setting Gebäude and
            // Bankkonto here fills the returned list. Bankkonto becomes null where DefaultIfEmpty
            // supplied no account.
            foreach (var join in joinResult)
            {
                join.vorlage.Gebäude = join.gebäude;
                join.vorlage.Bankkonto = join.bankkonto;
            }

            return result;
        }

        public List<Buchungsvorlage> SelectByGebäude(int gebäudeId)
        {
            string sql = _getSelectSQL();
            sql = string.Format("{0} WHERE GebäudeId={1}",sql, gebäudeId);

            return Select(sql);
        }

        public BuchungsvorlagenManager(Database db)
            : base(db)
        {
        }
        #endregion

        #region Protected methods
        protected override List<TabField> _GetFields()
        {
            return new List<TabField>()
            {
                new TabField("Id", DbType.Int32, true, true, true),
                new TabField("GebäudeId", DbType.Int32),
                new TabField("BankkontoId", DbType.Int32),
                new TabField("Bezeichnung", DbType.String),
                new TabField("Betrag", DbType.Double),
                new TabField("Buchungstext", DbType.String),
                new TabField("Beleg", DbType.String)
            };
        }

        protected override object[] _ItemToValues(Buchungsvorlage item)
        {
            return new object[]
            {
                item.Id,
                item.GebäudeId,
                item.BankkontoId,
                item.Bezeichnung,
                item.Betrag,
                item.Buchungstext,
                item.Beleg
            };
        }

        /// <summary>
        /// Positional read in the order of _GetFields, with Betrag read as a double and BankkontoId
        /// as a plain int.
        /// </summary>
        protected override Buchungsvorlage _ValuesToItem(object[] values)
        {
            Buchungsvorlage result = new Buchungsvorlage();

            int i = 0;
            result.Id = DbTools.GetInt(values[i++]);
            result.GebäudeId = DbTools.GetInt(values[i++]);
            result.BankkontoId = DbTools.GetInt(values[i++]);
            result.Bezeichnung = DbTools.GetString(values[i++]);
            result.Betrag = DbTools.GetDouble(values[i++]);
            result.Buchungstext = DbTools.GetString(values[i++]);
            result.Beleg = DbTools.GetString(values[i]);

            return result;
        }

        protected override string _GetTabName()
        {
            return "Buchungsvorlagen";
        }
        #endregion
    }
}
