/*
 * Stores SEPA direct debit mandates in the SepaMandate table and keeps a tenant or owner to at
 * most one active or waiting mandate per overlapping period. SelectMitPrüfung loads all mandates,
 * switches active ones that report themselves expired to Abgelaufen, and reloads after writing
 * them back. The overridden Update checks each active or waiting, non-deleted mandate against the
 * whole table through MandatCanSave before delegating to BaseManager, and copies a returned new
 * key into the model. The filtered selects build a WHERE clause on one integer column, and the
 * three converters keep the 27 columns in one order.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Model;

namespace Lib.Manager
{
    public class SepamandateManager : BaseManager<SepaMandat>
    {
        public SepamandateManager(Database db)
            : base(db)
        {
        }

        [NotNull]
        public List<SepaMandat> SelectMitPrüfung()
        {
            // The second Select runs only when statuses were changed, so the returned objects
            // reflect what was just written. Otherwise the first list is returned unchanged.
            var list = Select();

            if (UpdateAbgelaufen(list)) {
                list = Select();
            }

            return list;
        }

        private bool UpdateAbgelaufen([NotNull] List<SepaMandat> list)
        {
            // Only mandates still marked Aktiv are checked, and IstAbgelaufen decides expiry on
            // the model. Null entries are skipped.
            var itemsToUpdate = list.FindAll(x => x != null
                                                  && x.Status == SepamandatState.Aktiv
                                                  && x.IstAbgelaufen());

            if (itemsToUpdate.Any()) {
                itemsToUpdate.ForEach(x => x.Status = SepamandatState.Abgelaufen);
                // All changed mandates are written in one call to the list overload of Update.
                // Returning true tells the caller to reload.
                Update(itemsToUpdate);

                return true;
            }

            return false;
        }

        [NotNull]
        public List<SepaMandat> SelectByVertrag(int vertragId, bool istMieter)
        {
            var sql = _getSelectSQL();

            // istMieter picks the foreign key column: SelectByMieter(5) ends in "WHERE MieterId =
            // 5", and SelectByEigentümer(5) ends in "WHERE EigentümerId = 5".
            var fieldName = istMieter
                ? "MieterId"
                : "EigentümerId";

            sql = string.Format("{0} WHERE {1} = {2}", sql, fieldName, vertragId);

            return Select(sql);
        }

        [NotNull]
        public List<SepaMandat> SelectByEigentümer(int eigentümerId)
        {
            return SelectByVertrag(eigentümerId, false);
        }

        [NotNull]
        public List<SepaMandat> SelectByMieter(int mieterId)
        {
            return SelectByVertrag(mieterId, true);
        }

        [NotNull]
        public List<SepaMandat> SelectByBankkonto(int bankkontoId)
        {
            var sql = _getSelectSQL();

            // Returns the mandates that reference one bank account; the int id is formatted
            // straight into the filter.
            sql = string.Format("{0} WHERE BankkontoId = {1}", sql, bankkontoId);

            return Select(sql);
        }

        /// <summary>
        /// Mandates in any other status, or marked Deleted, always pass. The tenant id takes
        /// precedence: the owner id is compared only when MieterId is null, and a mandate with
        /// neither id passes. Candidates without a Periode, and the mandate itself matched by Id,
        /// are ignored. Example: tenant 7 already has mandate 3 as Aktiv for the first half of a
        /// year. A new Wartend mandate for tenant 7 starting within that half shares days with it,
        /// so the method returns false.
        /// </summary>
        public static bool MandatCanSave([NotNull] SepaMandat mandat, [NotNull] List<SepaMandat> list)
        {
            // Innerhalb einer Periode darf für einen Mieter/Eigentümer nur ein definitiv aktives Mandat vorhanden sein.
            // Definitiv aktiv bedeutet im Status aktiv oder wartend und der Zeitraum kann sich mit keinem anderen solchen Mandat im selben Zeitraum überschneiden.

            var canSave = true;

            if (mandat.Status == SepamandatState.Aktiv || mandat.Status == SepamandatState.Wartend) {
                if (mandat.EditState != EditState.Deleted) {
                    if (mandat.MieterId != null) {
                        canSave = !list.Exists(x => x != null
                                                    && x.Periode != null
                                                    && x.Id != mandat.Id
                                                    && x.MieterId == mandat.MieterId
                                                    && (x.Status == SepamandatState.Aktiv || x.Status == SepamandatState.Wartend)
                                                    && x.Periode.HatGemeinsameTage(mandat.Periode));
                    }
                    else if (mandat.EigentümerId != null) {
                        canSave = !list.Exists(x => x != null
                                                    && x.Periode != null
                                                    && x.Id != mandat.Id
                                                    && x.EigentümerId == mandat.EigentümerId
                                                    && (x.Status == SepamandatState.Aktiv || x.Status == SepamandatState.Wartend)
                                                    && x.Periode.HatGemeinsameTage(mandat.Periode));
                    }
                }
            }

            return canSave;
        }

        /// <summary>
        /// The rule is checked here on every save through this overload. The list is reloaded from
        /// the database and contains this mandate's stored row, which MandatCanSave skips by Id.
        /// </summary>
        public override int Update(SepaMandat model)
        {
            // ReSharper disable once InvertIf
            if (model.Status == SepamandatState.Aktiv || model.Status == SepamandatState.Wartend) {
                if (model.EditState != EditState.Deleted) {
                    var list = Select();

                    // Failing the rule throws before base.Update runs, so nothing is written.
                    if (!MandatCanSave(model, list)) {
                        throw new System.ApplicationException("Zu diesem Vertrag in der Periode gibt es " +
                                                              "schon ein aktives oder wartendes Mandat!");
                    }
                }
            }

            var result = base.Update(model);

            // ReSharper disable once InvertIf
            if (result != 0 && model.EditState == EditState.New) {
                model.Id = result;
            }

            return result;
        }

        public bool MandatNrIsUsed([NotNull] SepaMandat sepaMandat)
        {
            // Loads all mandates and reports whether another one, with a different Id, already
            // uses the same Referenznummer. The mandate itself never counts as a duplicate.
            return Select().Exists(x => x != null && x.Referenznummer == sepaMandat.Referenznummer && x.Id != sepaMandat.Id);
        }

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("Id", DbType.Int32, true, true, true),
                new TabField("MieterId", DbType.Int32),
                new TabField("EigentümerId", DbType.Int32),
                new TabField("BankkontoId", DbType.Int32),
                new TabField("Referenznummer", DbType.String),
                new TabField("Status", DbType.Int32),
                new TabField("PrenotificationTime", DbType.Int32),
                new TabField("Strasse", DbType.String),
                new TabField("Plz", DbType.String),
                new TabField("Ort", DbType.String),
                new TabField("Kontoinhaber", DbType.String),
                new TabField("Iban", DbType.String),
                new TabField("Bic", DbType.String),
                new TabField("GläubigerId", DbType.String),
                new TabField("GläubigerName", DbType.String),
                new TabField("GläubigerStrasse", DbType.String),
                new TabField("GläubigerPlz", DbType.String),
                new TabField("GläubigerOrt", DbType.String),
                new TabField("Von", DbType.DateTime),
                new TabField("Bis", DbType.DateTime),
                new TabField("FirstUsageDate", DbType.DateTime),
                new TabField("LastUsageDate", DbType.DateTime),
                new TabField("SignatureDate", DbType.DateTime),
                new TabField("PrintDate", DbType.DateTime),
                new TabField("IstMigriert", DbType.Boolean),
                new TabField("Kommentar", DbType.String),
                new TabField("Lastschrifttyp", DbType.Int32)
            };
        }

        /// <summary>
        /// Avisierungsfrist goes to PrenotificationTime, GültigAb and GültigBis go to Von and Bis,
        /// and UnterschriebenAm goes to SignatureDate. Status and Lastschrifttyp are stored as
        /// their enum numbers.
        /// </summary>
        protected override object[] _ItemToValues([NotNull] SepaMandat item)
        {
            return new object[]
            {
                item.Id,
                item.MieterId,
                item.EigentümerId,
                item.BankkontoId,
                item.Referenznummer,
                (int) item.Status,
                item.Avisierungsfrist,
                item.Strasse,
                item.Plz,
                item.Ort,
                item.Kontoinhaber,
                item.Iban,
                item.Bic,
                item.GläubigerId,
                item.GläubigerName,
                item.GläubigerStrasse,
                item.GläubigerPlz,
                item.GläubigerOrt,
                item.GültigAb,
                item.GültigBis,
                item.FirstUsageDate,
                item.LastUsageDate,
                item.UnterschriebenAm,
                item.PrintDate,
                item.IstMigriert,
                item.Kommentar,
                (int) item.Lastschrifttyp
            };
        }

        protected override SepaMandat _ValuesToItem([NotNull] object[] values)
        {
            var item = new SepaMandat();
            var cnt = 0;

            item.Id = DbTools.GetInt(values[cnt++]);
            // The three foreign keys and all six date columns are read as nullable, so a mandate
            // may lack a tenant, an owner, a bank account or any date.
            item.MieterId = DbTools.GetIntNullable(values[cnt++]);
            item.EigentümerId = DbTools.GetIntNullable(values[cnt++]);
            item.BankkontoId = DbTools.GetIntNullable(values[cnt++]);
            item.Referenznummer = DbTools.GetString(values[cnt++]);
            item.Status = (SepamandatState) DbTools.GetInt(values[cnt++]);
            item.Avisierungsfrist = DbTools.GetInt(values[cnt++]);
            item.Strasse = DbTools.GetString(values[cnt++]);
            item.Plz = DbTools.GetString(values[cnt++]);
            item.Ort = DbTools.GetString(values[cnt++]);
            item.Kontoinhaber = DbTools.GetString(values[cnt++]);
            item.Iban = DbTools.GetString(values[cnt++]);
            item.Bic = DbTools.GetString(values[cnt++]);
            item.GläubigerId = DbTools.GetString(values[cnt++]);
            item.GläubigerName = DbTools.GetString(values[cnt++]);
            item.GläubigerStrasse = DbTools.GetString(values[cnt++]);
            item.GläubigerPlz = DbTools.GetString(values[cnt++]);
            item.GläubigerOrt = DbTools.GetString(values[cnt++]);
            item.GültigAb = DbTools.GetDateTimeNullable(values[cnt++]);
            item.GültigBis = DbTools.GetDateTimeNullable(values[cnt++]);
            item.FirstUsageDate = DbTools.GetDateTimeNullable(values[cnt++]);
            item.LastUsageDate = DbTools.GetDateTimeNullable(values[cnt++]);
            item.UnterschriebenAm = DbTools.GetDateTimeNullable(values[cnt++]);
            item.PrintDate = DbTools.GetDateTimeNullable(values[cnt++]);
            item.IstMigriert = DbTools.GetBoolean(values[cnt++]);
            item.Kommentar = DbTools.GetString(values[cnt++]);
            // Lastschrifttyp is the final column, so it is read at cnt without incrementing and
            // cast back to its enum.
            item.Lastschrifttyp = (Lastschrifttypen) DbTools.GetInt(values[cnt]);

            return item;
        }

        protected override string _GetTabName()
        {
            return "SepaMandate";
        }
    }
}
