/*
 * Holds the shared state for open-item bookings: building and bank account ids, the database, and
 * in-memory lists of bookings, open items and bank accounts that subclasses fill and change.
 * SaveChanges writes all three lists in one database transaction, rolling back and rethrowing on
 * any failure.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.Tasks
{
    public abstract class OffenepostenHelperBase
    {
        protected readonly int GebäudeId;

        protected readonly int BankkontoId;

        [NotNull]
        protected Database Database;

        [NotNull]
        public List<Buchung> Buchungen { get; set; }

        public List<OffenePosten>? OffenePostens { get; set; }

        public List<Bankkonto>? Bankkontos { get; set; }

        protected OffenepostenHelperBase([NotNull] Database database, int gebäudeId, int bankkontoId)
        {
            Buchungen = new List<Buchung>();
            GebäudeId = gebäudeId;
            BankkontoId = bankkontoId;
            Database = database;
        }

        protected virtual void LoadData()
        {
            Bankkontos = new BankkontenManager(Database).SelectGlobale();
        }

        /// <summary>
        /// OffenePostens and Bankkontos must have been loaded first. The method returns true or
        /// throws after the rollback.
        /// </summary>
        public bool SaveChanges()
        {
            try
            {
                Database.BeginTransaction();

                new BuchungenManager(Database).Update(Buchungen);
                new OffenepostenManager(Database).Update(OffenePostens!);
                new BankkontenManager(Database).Update(Bankkontos!);

                Database.Commit();
            }
            catch
            {
                Database.Rollback();
                throw;
            }

            return true;
        }

        /// <summary>
        /// Keeps at most 32 characters of the text and appends "(Bank:" with the amount in
        /// current-culture currency format. It then cuts to 50 characters, so a long amount string
        /// can lose the closing parenthesis.
        /// </summary>
        public static string CreateBuchungstext([NotNull] string buchungstext, double buchungSumme)
        {
            var text = buchungstext.Substring(0, Math.Min(buchungstext.Length, 32));
            text = $"{text}(Bank:{buchungSumme:c})";
            text = text.Substring(0, Math.Min(text.Length, 50));
            return text;
        }
    }
}
