/*
 * Checks bank accounts before deletion and looks them up by address. The address lookups collect
 * the accounts of each non-null address through BankkontenManager into one list. The deletion
 * check runs a fixed series of database lookups. It either passes or throws an
 * ApplicationException whose message says why the account is still needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;

namespace Lib.Tasks
{
    public class BankkontoHelper
    {
        [NotNull]
        public static List<Bankkonto> GetBankenByAdresse([NotNull] Database database, [CanBeNull] Adresse adresse)
        {
            // A null address still becomes a one-element list, and GetBankenByAdressen filters it
            // out, so the result is an empty list rather than an error.
            List<Adresse> adr = new List<Adresse> {adresse};
            return GetBankenByAdressen(database, adr);
        }

        [NotNull]
        public static List<Bankkonto> GetBankenByAdressen([NotNull] Database database,
            [NotNull] List<Adresse> adresses)
        {
            List<Bankkonto> res = new List<Bankkonto>();
            BankkontenManager bm = new BankkontenManager(database);
            // ReSharper disable once PossibleInvalidOperationException
            foreach (Adresse a in adresses.Where(x => x != null))
            {
                // Accounts are appended in the order of the address list; nothing here removes
                // duplicates between addresses.
                res.AddRange(bm.SelectByAdresse(a.Id));
            }

            return res;
        }

        /// <summary>
        /// Returns true or throws, and never returns false. The checks run in this order: postings,
        /// building accounts, administrator account, posting templates. The first blocking reason
        /// found is the one reported.
        /// </summary>
        public static bool BankkontoNotInUse([NotNull] Database database, [NotNull] Bankkonto bankkonto)
        {
            BuchungenManager bm = new BuchungenManager(database);
            if (bm.BankbuchungenExistieren(bankkonto.Id))
            {
                throw new ApplicationException(
                    "Konto kann nicht gelöscht werden, da bereits Buchungen zu diesem Konto existieren!");
            }
            
            // All building accounts are loaded and then filtered in memory for those that point at
            // this bank account.
            List<Gebäudekonto> gkn = new GebäudekontenManager(database).Select()
                .FindAll(x => x != null && x.BankkontoId == bankkonto.Id);
            if (gkn.Count > 0)
            {
                throw new ApplicationException(GetDeleteMessage(database, gkn));
            }

            if (bankkonto.IstVerwalterBankkonto)
            {
                throw new ApplicationException(
                    "Das Konto wird als Verwalterbankkonto benutzt und deswegen kann nicht gelöscht werden!");
            }

            BuchungsvorlagenManager bvm = new BuchungsvorlagenManager(database);

            List<Buchungsvorlage> bvs = bvm.Select()
                .FindAll(x => x.BankkontoId == bankkonto.Id);
            
            if (bvs.Count > 0)
            {
                throw new ApplicationException(
                    "Konto kann nicht gelöscht werden, da bereits Buchungsvorlagen mit diesem Konto existieren!");
            }

            return true;
        }

        /// <summary>
        /// Builds the refusal text with each affected building listed once, sorted by Bezeichnung,
        /// one per line and prefixed with a dash. Several building accounts of one building
        /// collapse to one entry through Distinct.
        /// </summary>
        private static string GetDeleteMessage([NotNull] Database database, [NotNull] List<Gebäudekonto> gebäudekontos)
        {
            // Gebäude sortiert holen
            List<int> gebäudeIds = gebäudekontos.Where(x => x != null).Select(x => x.GebäudeId).Distinct().ToList();
            List<Gebäude> gebäudes = new GebäudenManager(database).Select()
                .Where(gebäude => gebäude != null && gebäudeIds.Exists(x => x == gebäude.Id)).OrderBy(x => x.Bezeichnung).ToList();
            string gebäudeStr = "";
            foreach (Gebäude gebäude in gebäudes)
            {
                gebäudeStr += Environment.NewLine + "-" + gebäude.BezeichnungMitNummer;
            }

            return "Diese Bankverbindung kann nicht gelöscht werden, weil es in folgenden Gebäuden als Gebäude-oder Rücklagenkonto verwendet wird: " + gebäudeStr;
        }
    }
}
