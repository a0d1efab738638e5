/*
 * Reads and writes rows of the Adressen table through BaseManager and adds search and enrichment
 * on top. The three overrides near the end define 38 columns, turn an Adresse into a value array
 * and turn an array back into an Adresse, all by position, so their orders must stay aligned. The
 * select variants start from the base Select and then, depending on the method, sort by name, pass
 * the list to AdresseHelper.FillRollen, fill salutation texts or attach one bank account. Pattern
 * search exists twice: GetWhereByPattern builds a SQL filter from split tokens, while the static
 * GetAdressenByPattern overloads filter lists that are already in memory.
 */
using Lib.DB;
using Lib.Extensions;
using Lib.Helpers;
using Lib.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lib.Annotations;
using Lib.ViewModels;

namespace Lib.Manager
{
    public class AdressenManager : BaseManager<Adresse>
    {
        #region Constructors
        public AdressenManager(Database db) : base(db)
        {
        }
        #endregion // Constructors

        /// <summary>
        /// The list is sorted by name first and then handed to AdresseHelper.FillRollen together
        /// with this manager's Database; the same list instance is returned.
        /// </summary>
        public List<Adresse> SelectMitRollen()
        {
            List<Adresse> list = SelectSortiert();
            AdresseHelper.FillRollen(Database, list);
            return list;
        }

        /// <summary>
        /// For a null or blank pattern GetWhereByPattern returns null, and interpolating null
        /// leaves the plain select with a trailing space, so every row is returned. Results keep
        /// database order and are not sorted.
        /// </summary>
        public List<Adresse> SelectByPattern(string pattern)
        {
            string sql = _getSelectSQL();
            string where = GetWhereByPattern(pattern);
            sql = $"{sql} {where}";
            return Select(sql);
        }

        /// <summary>
        /// Returns the base Select result unsorted. When mitAnreden is true, every address with an
        /// AnredeId whose value matches a salutation also gets that salutation's text.
        /// </summary>
        public List<Adresse> Select(bool mitAnreden)
        {
            List<Adresse> list = Select();
            if (mitAnreden)
            { KomplettiereAnreden(list); }
            return list;
        }

        /// <summary>
        /// All bank accounts are read in one query and matched in memory, so there is no separate
        /// query for each address.
        /// </summary>
        public List<Adresse> SelectSortiertMitBankkonto()
        {
            List<Adresse> list = SelectSortiert();
            BankkontenManager manager = new BankkontenManager(Database);
            List<Bankkonto> bks = manager.Select();
            foreach (Adresse item in list)
            {
                // Preference order: the account flagged IstHauptkonto, otherwise the first account
                // of that address in the order Select returned them, otherwise null. E.g. accounts
                // A (not main) and B (main) give B; only A gives A; no account gives null, which
                // is still assigned to Bankkonto1.
                List<Bankkonto> aa = bks.FindAll(x => x.AdresseId == item.Id);
                Bankkonto hk = aa.Find(x => x.IstHauptkonto);
                if (hk == null)
                {
                    if (aa.Count > 0)
                    { hk = aa[0]; }
                }
                item.Bankkonto1 = hk;
            }
            return list;
        }

        /// <summary>
        /// Adresse.NameComparer sorts the freshly loaded list in place.
        /// </summary>
        public List<Adresse> SelectSortiert()
        {
            List<Adresse> list = base.Select();
            list.Sort(new Adresse.NameComparer());
            return list;
        }

        /// <summary>
        /// Returns null when no account is found for bankkontoId or when the account has no
        /// AdresseId. Otherwise the address is loaded by its id through Select(id, false).
        /// </summary>
        public Adresse SelectByBankkonto(int bankkontoId)
        {
            BankkontenManager manager = new BankkontenManager(Database);
            Bankkonto b = manager.Select(bankkontoId, false);
            if (b != null)
            {
                if (b.AdresseId.HasValue)
                { return Select(b.AdresseId.Value, false); }
            }
            return null;
        }

        /// <summary>
        /// Loads all salutations once and reuses them for every address; null entries in adressen
        /// are skipped.
        /// </summary>
        public void KomplettiereAnreden(List<Adresse> adressen)
        {
            List<Anrede> anreden = new AnredenManager(Db).Select();
            foreach (Adresse adresse in adressen)
            {
                if (adresse != null)
                {
                    KomplettiereAnreden(adresse, anreden);
                }
            }
        }

        /// <summary>
        /// Looks up the Anrede whose Id equals adresse.AnredeId and copies its Bezeichnung into
        /// adresse.Anrede. If AnredeId is null or no entry matches, Anrede is left unchanged.
        /// adresse itself must not be null; null entries in anreden are ignored.
        /// </summary>
        public static void KomplettiereAnreden(Adresse adresse, List<Anrede> anreden)
        {
            if (adresse.AnredeId.HasValue)
            {
                Anrede anrede = anreden.Find(x => x != null && x.Id == adresse.AnredeId);
                if (anrede != null)
                {
                    adresse.Anrede = anrede.Bezeichnung;
                }
            }
        }

        /// <summary>
        /// The whole pattern is one substring and is not split into tokens: it must occur, ignoring
        /// case, in at least one listed field or in RollenString. E.g. "Max Berlin" matches only if
        /// that exact text appears in a single field. A blank pattern returns the same list
        /// instance; otherwise FindAll returns a new list. Unlike the SQL search, the second
        /// address block (Strasse2 and the others) is not searched here.
        /// </summary>
        public static List<Adresse> GetAdressenByPattern(List<Adresse> adressen, string pattern)
        {
            List<Adresse> tmp = adressen;
            if (!string.IsNullOrWhiteSpace(pattern))
            {
                tmp = tmp.FindAll(x => x.Firma.ContainsIgnoreCase(pattern)
                                       || x.Vorname.ContainsIgnoreCase(pattern)
                                       || x.Nachname.ContainsIgnoreCase(pattern)
                                       || x.Strasse1.ContainsIgnoreCase(pattern)
                                       || x.Plz1.ContainsIgnoreCase(pattern)
                                       || x.Ort1.ContainsIgnoreCase(pattern)
                                       || x.Telefon1.ContainsIgnoreCase(pattern)
                                       || x.Telefax1.ContainsIgnoreCase(pattern)
                                       || x.TelefonGeschäftlich1.ContainsIgnoreCase(pattern)
                                       || x.Mobil1.ContainsIgnoreCase(pattern)
                                       || x.Email1.ContainsIgnoreCase(pattern)
                                       || x.EmailGeschäftlich1.ContainsIgnoreCase(pattern)
                                       || x.Web1.ContainsIgnoreCase(pattern)
                                       || x.RollenString.ContainsIgnoreCase(pattern));
            }
            return tmp;
        }

        /// <summary>
        /// Works like the overload above, except that Firma and RollenString are read from the view
        /// model and all other fields from its Original address.
        /// </summary>
        public static List<AdresseViewModel> GetAdressenByPattern(List<AdresseViewModel> adressen, string pattern)
        {
            List<AdresseViewModel> tmp = adressen;
            if (!string.IsNullOrWhiteSpace(pattern))
            {
                tmp = tmp.FindAll(x => x.Firma.ContainsIgnoreCase(pattern)
                                       || x.Original.Vorname.ContainsIgnoreCase(pattern)
                                       || x.Original.Nachname.ContainsIgnoreCase(pattern)
                                       || x.Original.Strasse1.ContainsIgnoreCase(pattern)
                                       || x.Original.Plz1.ContainsIgnoreCase(pattern)
                                       || x.Original.Ort1.ContainsIgnoreCase(pattern)
                                       || x.Original.Telefon1.ContainsIgnoreCase(pattern)
                                       || x.Original.Telefax1.ContainsIgnoreCase(pattern)
                                       || x.Original.TelefonGeschäftlich1.ContainsIgnoreCase(pattern)
                                       || x.Original.Mobil1.ContainsIgnoreCase(pattern)
                                       || x.Original.Email1.ContainsIgnoreCase(pattern)
                                       || x.Original.EmailGeschäftlich1.ContainsIgnoreCase(pattern)
                                       || x.Original.Web1.ContainsIgnoreCase(pattern)
                                       || x.RollenString.ContainsIgnoreCase(pattern));
            }
            return tmp;
        }

        /// <summary>
        /// Builds one "Id in (subselect)" clause per token and joins the clauses with AND, so every
        /// token must match, each in any of the 23 columns. E.g. "Max Berlin" gives WHERE Id in
        /// (SELECT Id FROM Adressen WHERE Firma LIKE '%Max%' OR ... OR Web2 LIKE '%Max%') AND Id in
        /// (SELECT Id FROM Adressen WHERE Firma LIKE '%Berlin%' OR ...). Returns null when the
        /// pattern is null or blank.
        /// </summary>
        private string GetWhereByPattern(string pattern)
        {
            Logger.Log("AdressenManager.GetWhereByPattern({0})", pattern);
            string where = null;
            List<string> list = GetPatternList(pattern);
            if (list != null)
            {
                string[] spalten = {
                    "Firma",
                    "Vorname",
                    "Nachname",
                    "Strasse1",
                    "Plz1",
                    "Ort1",
                    "Telefon1",
                    "Telefax1",
                    "TelefonGeschäftlich1",
                    "Mobil1",
                    "Email1",
                    "EmailGeschäftlich1",
                    "Web1",
                    "Strasse2",
                    "Plz2",
                    "Ort2",
                    "Telefon2",
                    "Telefax2",
                    "TelefonGeschäftlich2",
                    "Mobil2",
                    "Email2",
                    "EmailGeschäftlich2",
                    "Web2" };
                where = "WHERE Id in (";
                for (int i = 0; i < list.Count; i++)
                {
                    string subWhere = "SELECT Id FROM " + _GetTabName() + " WHERE ";
                    // Each apostrophe is doubled, which is how SQL writes a quote inside a string
                    // literal, so the token a'b becomes a''b.
                    string wert = list[i].Replace("'", "''");
                    for (int j = 0; j < spalten.Length; j++)
                    {
                        subWhere = subWhere + spalten[j] + " LIKE '%" + wert + "%'";
                        // " OR " goes only between columns, not after the last one.
                        if (j < spalten.Length - 1)
                        { subWhere += " OR "; }
                    }
                    where = where + subWhere + ")";
                    // The subselect has just been closed; a new " AND Id in (" is opened only when
                    // another token follows.
                    if (i < list.Count - 1)
                    { where += " AND Id in ("; }
                }
                Logger.Log("   return='{0}'", where);
            }
            return where;
        }

        /// <summary>
        /// Splits on space, comma, semicolon, hyphen and slash and drops empty pieces, so
        /// "Haupt-Str 5, Köln" becomes Haupt, Str, 5, Köln. Returns null for a null or
        /// whitespace-only pattern.
        /// </summary>
        private static List<string> GetPatternList(string pattern)
        {
            List<string> lst = null;
            if (!string.IsNullOrWhiteSpace(pattern))
            {
                lst = new List<string>();
                string[] arr = pattern.Split(' ', ',', ';', '-', '/');
                lst.AddRange(arr.Where(str => !string.IsNullOrEmpty(str)));
            }
            return lst;
        }

        /// <summary>
        /// A nonzero result of base.Update is treated as the new row id and copied into model.Id,
        /// but only for models in EditState.New. The value is returned unchanged in every case.
        /// </summary>
        public override int Update(Adresse model)
        {
            int insertedId = base.Update(model);
            if (insertedId != 0 && model.EditState == Enums.EditState.New)
            { model.Id = insertedId; }
            return insertedId;
        }
        
        /// <summary>
        /// The column order here must match _ItemToValues and _ValuesToItem index by index, so a
        /// new column has to be added at the same position in all three. The database column
        /// FreieAnredenBearbeiten is paired with the property FreieAnredenEditieren.
        /// </summary>
        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("Id",DbType.Int32,true,true,true),
                new TabField("AnredeId",DbType.Int32),
                new TabField("AnredeFrei",DbType.String),
                new TabField("BriefanredeFrei",DbType.String),
                new TabField("FreieAnredenBearbeiten",DbType.Boolean),
                new TabField("Firma",DbType.String),
                new TabField("Vorname",DbType.String),
                new TabField("Nachname",DbType.String),
                new TabField("Strasse1",DbType.String),
                new TabField("Plz1",DbType.String),
                new TabField("Ort1",DbType.String),
                new TabField("Land1",DbType.String),
                new TabField("Telefon1",DbType.String),
                new TabField("TelefonGeschäftlich1",DbType.String),
                new TabField("Mobil1",DbType.String),
                new TabField("Telefax1",DbType.String),
                new TabField("Email1",DbType.String),
                new TabField("EmailGeschäftlich1",DbType.String),
                new TabField("Web1",DbType.String),
                new TabField("Strasse2",DbType.String),
                new TabField("Plz2",DbType.String),
                new TabField("Ort2",DbType.String),
                new TabField("Land2",DbType.String),
                new TabField("Telefon2",DbType.String),
                new TabField("TelefonGeschäftlich2",DbType.String),
                new TabField("Mobil2",DbType.String),
                new TabField("Telefax2",DbType.String),
                new TabField("Email2",DbType.String),
                new TabField("EmailGeschäftlich2",DbType.String),
                new TabField("Web2",DbType.String),
                new TabField("EinwilligungGedrucktAm",DbType.DateTime),
                new TabField("EinwilligungUnterschriebenAm",DbType.DateTime),
                new TabField("VerschwiegenheitGedrucktAm",DbType.DateTime),
                new TabField("VerschwiegenheitUnterschriebenAm",DbType.DateTime),
                new TabField("AuskunftErteiltAm",DbType.DateTime),
                new TabField("Einschränkungen",DbType.String),
                new TabField("Notiz",DbType.String),
                new TabField("Steuernummer",DbType.String)
            };
        }

        /// <summary>
        /// Produces the 38 values in the same order as _GetFields.
        /// </summary>
        protected override object[] _ItemToValues(Adresse item)
        {
            return new object[]
            {
                item.Id,
                item.AnredeId,
                item.AnredeFrei,
                item.BriefanredeFrei,
                item.FreieAnredenEditieren,
                item.Firma,
                item.Vorname,
                item.Nachname,
                item.Strasse1,
                item.Plz1,
                item.Ort1,
                item.Land1,
                item.Telefon1,
                item.TelefonGeschäftlich1,
                item.Mobil1,
                item.Telefax1,
                item.Email1,
                item.EmailGeschäftlich1,
                item.Web1,
                item.Strasse2,
                item.Plz2,
                item.Ort2,
                item.Land2,
                item.Telefon2,
                item.TelefonGeschäftlich2,
                item.Mobil2,
                item.Telefax2,
                item.Email2,
                item.EmailGeschäftlich2,
                item.Web2,
                item.EinwilligungGedrucktAm,
                item.EinwilligungUnterschriebenAm,
                item.VerschwiegenheitGedrucktAm,
                item.VerschwiegenheitUnterschriebenAm,
                item.AuskunftErteiltAm,
                item.Einschränkungen,
                item.Notiz,
                item.Steuernummer
            };
        }

        /// <summary>
        /// Values are read by position with a running index. The last read uses values[i] without
        /// incrementing, which is index 37. AnredeId and the five date columns use nullable
        /// readers, so a database null stays null for them.
        /// </summary>
        protected override Adresse _ValuesToItem(object[] values)
        {
            Adresse item = new Adresse();
            int i = 0;
            item.Id = DbTools.GetInt(values[i++]);
            item.AnredeId = DbTools.GetIntNullable(values[i++]);
            item.AnredeFrei = DbTools.GetString(values[i++]);
            item.BriefanredeFrei = DbTools.GetString(values[i++]);
            item.FreieAnredenEditieren = DbTools.GetBoolean(values[i++]);
            item.Firma = DbTools.GetString(values[i++]);
            item.Vorname = DbTools.GetString(values[i++]);
            item.Nachname = DbTools.GetString(values[i++]);
            item.Strasse1 = DbTools.GetString(values[i++]);
            item.Plz1 = DbTools.GetString(values[i++]);
            item.Ort1 = DbTools.GetString(values[i++]);
            item.Land1 = DbTools.GetString(values[i++]);
            item.Telefon1 = DbTools.GetString(values[i++]);
            item.TelefonGeschäftlich1 = DbTools.GetString(values[i++]);
            item.Mobil1 = DbTools.GetString(values[i++]);
            item.Telefax1 = DbTools.GetString(values[i++]);
            item.Email1 = DbTools.GetString(values[i++]);
            item.EmailGeschäftlich1 = DbTools.GetString(values[i++]);
            item.Web1 = DbTools.GetString(values[i++]);
            item.Strasse2 = DbTools.GetString(values[i++]);
            item.Plz2 = DbTools.GetString(values[i++]);
            item.Ort2 = DbTools.GetString(values[i++]);
            item.Land2 = DbTools.GetString(values[i++]);
            item.Telefon2 = DbTools.GetString(values[i++]);
            item.TelefonGeschäftlich2 = DbTools.GetString(values[i++]);
            item.Mobil2 = DbTools.GetString(values[i++]);
            item.Telefax2 = DbTools.GetString(values[i++]);
            item.Email2 = DbTools.GetString(values[i++]);
            item.EmailGeschäftlich2 = DbTools.GetString(values[i++]);
            item.Web2 = DbTools.GetString(values[i++]);
            item.EinwilligungGedrucktAm = DbTools.GetDateTimeNullable(values[i++]);
            item.EinwilligungUnterschriebenAm = DbTools.GetDateTimeNullable(values[i++]);
            item.VerschwiegenheitGedrucktAm = DbTools.GetDateTimeNullable(values[i++]);
            item.VerschwiegenheitUnterschriebenAm = DbTools.GetDateTimeNullable(values[i++]);
            item.AuskunftErteiltAm = DbTools.GetDateTimeNullable(values[i++]);
            item.Einschränkungen = DbTools.GetString(values[i++]);
            item.Notiz = DbTools.GetString(values[i++]);
            item.Steuernummer = DbTools.GetString(values[i]);
            return item;
        }

        /// <summary>
        /// The same name is used in the subselects that GetWhereByPattern builds.
        /// </summary>
        protected override string _GetTabName()
        {
            return "Adressen";
        }
    }
}
