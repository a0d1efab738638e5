/*
 * Reads and writes rows of the Bankkonten table through the generic BaseManager, which builds its
 * SQL from the column list in _GetFields and maps rows both ways through _ItemToValues and
 * _ValuesToItem. Each select helper appends a WHERE clause to the shared SELECT text from
 * _getSelectSQL and hands it to Select, and some then filter the result in memory. Lookups by
 * building go through GebäudenManager and GebäudekontenManager on the same Database. Update turns
 * a modified account that is completely empty into a deletion before the base class writes it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Model;

namespace Lib.Manager
{
    public class BankkontenManager : BaseManager<Bankkonto>
    {
        public BankkontenManager(Database db) : base(db)
        {
        }

        [NotNull]
        public List<Bankkonto> SelectByAdresse(int adresseId)
        {
            var sql = _getSelectSQL();
            sql = $"{sql} WHERE AdresseId={adresseId}";
            var liste = Select(sql);
            liste.Sort();
            return liste;
        }

        [NotNull]
        public List<Bankkonto> SelectGlobale()
        {
            var sql = _getSelectSQL();
            sql += " WHERE AdresseId is NULL";
            var liste = Select(sql);
            return liste;
        }

        /// <summary>
        /// Keeps accounts whose ID appears in the BankkontoId column of Gebäudekonten. Unlike
        /// SelectGlobale, it does not check AdresseId.
        /// </summary>
        public List<Bankkonto> SelectGlobaleBenutzt()
        {
            var sql = _getSelectSQL();
            sql += " WHERE Bankkonten.ID in (select BankkontoId from Gebäudekonten)";
            return Select(sql);
        }

        [NotNull]
        public List<Bankkonto> SelectGlobaleSepafähige()
        {
            // Loads every global account and filters in memory, so no extra SQL condition is
            // needed for IstSepaFähig.
            return SelectGlobale().FindAll(x => x != null && x.IstSepaFähig);
        }

        [NotNull]
        public List<Bankkonto> SelectByIban(string iban)
        {
            var liste = new List<string>{iban};
            var retList=SelectByIbanList(liste);
            return retList;
        }

        [NotNull]
        public List<Bankkonto> SelectByIbanList([NotNull] List<string> ibans)
        {
            // Starts as an empty list, which is returned when the input is null, empty or holds
            // only blank strings. In those cases no query with an empty IN () is sent.
            List<Bankkonto> retList = new List<Bankkonto>();
            if (ibans != null && ibans.Count > 0)
            {
                var liste = ibans.Where(iban => !string.IsNullOrWhiteSpace(iban)).ToList();
                if (liste.Count > 0)
                {
                    string sql = _getSelectSQL();
                    // Doubles single quotes so each IBAN stays one SQL string literal. For
                    // example, ["DE1","D'E"] becomes 'DE1','D''E'. Matching is exact, with no
                    // trimming and no change of case.
                    var ibanString = "'" + string.Join("','", liste.Select(iban => iban.Replace("'", "''"))) + "'";
                    sql = sql + $" WHERE Iban in ({ibanString})";
                    retList = Select(sql);
                }
            }

            return retList;
        }
        [NotNull]
        public List<Bankkonto> SelectByIdList([NotNull] List<int> idList)
        {
            if (idList.Count == 0)
            {
                return new List<Bankkonto>();
            }
            string sql = _getSelectSQL();
            // Gives "1,2,3" for [1,2,3]. An empty list returns an empty result and no query is
            // sent, as in the other list selects.
            var ids = string.Join(",", idList) ?? "";
            sql = sql + $" WHERE Id in ({ids})";
            var retList = Select(sql);
            return retList;
        }

        [NotNull]
        public List<Bankkonto> SelectByGebäude(int gebäudeId, GebäudekontoTyp typ)
        {
            var liste = new List<int>{gebäudeId};
            return SelectByGebäuden(liste, typ);
        }

        [NotNull]
        public List<Bankkonto> SelectByGebäuden([NotNull] List<int> gebäudeIdList, GebäudekontoTyp typ= GebäudekontoTyp.Gebäude)
        {
            var retList = new List<Bankkonto>();
            if (gebäudeIdList != null && gebäudeIdList.Count > 0)
            {
                var gebäudeManager=new GebäudenManager(Database);
                var gebäudeListe = gebäudeManager.SelectByIdList(gebäudeIdList);
                if (gebäudeListe.Count > 0)
                {
                    // A null building becomes id 0 here, so the list keeps one entry per loaded
                    // row.
                    var gebäudeIdListe = gebäudeListe.Select(x => x?.Id ?? 0).ToList();
                    var mgr = new GebäudekontenManager(Database);
                    var kontenListe=mgr.SelectByGebäuden(gebäudeIdListe, typ, true);
                    // Links without a loaded Bankkonto are dropped. No Distinct is applied, so an
                    // account appears once for each link that carries it.
                    retList = kontenListe.Where(x => x?.Bankkonto != null).Select(x=>x.Bankkonto!).ToList();
                }
            }

            return retList;
        }

        [NotNull]
        public List<Bankkonto> SelectAllgemeineKontenByIban(string iban)
        {
            var kl=SelectByIban(iban);
            var ret= kl.FindAll(x => x is { AdresseId: null });
            return ret;          
        }
        public List<Bankkonto> SelectByGläubigerId(string gläubigerId)
        {
            var sql = _getSelectSQL();
            var ws = "WHERE GläubigerId='"+gläubigerId?.Replace("'", "''")+"'";
            sql = sql + " " + ws;
            var liste = Select(sql);
            return liste;
        }

        [NotNull]
        public Bankkonto SelectVerwalterBankkonto()
        {
            var sql = _getSelectSQL();
            sql += " WHERE IstVerwalterBankkonto = TRUE";
            var liste = Select(sql);
            if (liste.Count == 1 && liste[0] != null)
            {
                return liste[0];
            }

            return new Bankkonto();
        }

        public override int Update(Bankkonto model)
        {
            if (model.EditState == EditState.Modified && model.IstLeerKomplett)
            {
                model.EditState = EditState.Deleted;
            }
            int ret = base.Update(model);
            // For an insert, base.Update returns the new identity, which is then stored as the
            // model's Id.
            if (ret != 0 && model.EditState == EditState.New)
            {
                model.Id = ret;
            }
            return ret;
        }

        protected override List<TabField> _GetFields()
        {
            var list = new List<TabField>
            {
                new TabField("Id", DbType.Int32, true, true, true),
                new TabField("AdresseId", DbType.Int32),
                new TabField("Blz", DbType.String),
                new TabField("Kontonummer", DbType.String),
                new TabField("Bic", DbType.String),
                new TabField("Iban", DbType.String),
                new TabField("Institut", DbType.String),
                new TabField("Kontoinhaber", DbType.String),
                new TabField("Onlinebanking", DbType.Boolean),
                new TabField("Benutzerkennung", DbType.String),
                new TabField("Saldo", DbType.Double),
                new TabField("GläubigerId", DbType.String),
                new TabField("SepacoreTyp", DbType.Int32),
                new TabField("IstVerwalterBankkonto", DbType.Boolean),
                new TabField("Sammelimport", DbType.Boolean),
                new TabField("BanktageManuell", DbType.Boolean),
                new TabField("BanktageMin", DbType.Int32),
                new TabField("BanktageMax", DbType.Int32),
                new TabField("IstHauptkonto", DbType.Boolean)
            };
           
            return list;
        }

        protected override object[] _ItemToValues([NotNull]Bankkonto item)
        {
            var values = new object[]
            {
                item.Id,
                item.AdresseId,
                item.Blz,
                item.Kontonummer,
                item.Bic,
                item.Iban,
                item.Institut,
                item.Kontoinhaber,
                item.Onlinebanking,
                item.Benutzerkennung,
                item.Saldo,
                item.GläubigerId,
                (int)item.SepacoreTyp,
                item.IstVerwalterBankkonto,
                item.Sammelimport,
                item.BanktageManuell,
                item.BanktageMinManuell,
                item.BanktageMaxManuell,
                item.IstHauptkonto
            };
            return values;
        }

        protected override Bankkonto _ValuesToItem([NotNull]object[] values)
        {
            var item = new Bankkonto();
            int index = 0;
            item.Id = DbTools.GetInt(values[index++]);

            item.AdresseId = DbTools.GetIntNullable(values[index++]);
            item.Blz = DbTools.GetString(values[index++]);
            item.Kontonummer = DbTools.GetString(values[index++]);
            item.Bic = DbTools.GetString(values[index++]);
            item.Iban = DbTools.GetString(values[index++]);
            item.Institut = DbTools.GetString(values[index++]);
            item.Kontoinhaber = DbTools.GetString(values[index++]);
            item.Onlinebanking = DbTools.GetBoolean(values[index++]);
            item.Benutzerkennung = DbTools.GetString(values[index++]);
            item.Saldo = DbTools.GetDouble(values[index++]);
            item.GläubigerId = DbTools.GetString(values[index++]);
            item.SepacoreTyp = (Sepacore) DbTools.GetInt(values[index++]);
            item.IstVerwalterBankkonto = DbTools.GetBoolean(values[index++]);
            item.Sammelimport = DbTools.GetBoolean(values[index++]);
            item.BanktageManuell = DbTools.GetBoolean(values[index++]);
            item.BanktageMinManuell = DbTools.GetIntNullable(values[index++]);
            item.BanktageMaxManuell = DbTools.GetIntNullable(values[index++]);
            // This is the last column, so the index is not advanced.
            item.IstHauptkonto = DbTools.GetBoolean(values[index]);
            return item;
        }

        protected override string _GetTabName()
        {
            return "Bankkonten";
        }
    }
}
