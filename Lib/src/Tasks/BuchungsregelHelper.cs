/*
 * Fills display names into booking rules from lists of tenants, owners, allocation accounts and
 * buildings loaded once in the constructor. FillBezeichnungen looks names up only in memory, so
 * the rules reflect the data as it stood when the helper was created. Missing entries yield
 * placeholder text instead of an error.
 */
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.Tasks
{
    public class BuchungsregelHelper
    {
        /// <summary>
        /// Loads all four lists at construction, one manager query each. Later changes in the
        /// database are not seen by this instance.
        /// </summary>
        public BuchungsregelHelper(Database database)
        {
            Umlagekonten = new UmlagekontenManager(database).Select();
            Mieters = new MieterManager(database).SelectKomplett();
            Eigentümers = new EigentümerManager(database).SelectKomplett();
            Gebäuden = new GebäudenManager(database).SelectSortiertAktive();
        }

        [NotNull]
        public List<Mieter> Mieters { get; set; }

        [NotNull]
        public List<Eigentümer> Eigentümers { get; set; }

        [NotNull]
        public List<Umlagekonto> Umlagekonten { get; set; }

        [NotNull]
        public List<Gebäude> Gebäuden { get; set; }

        /// <summary>
        /// Returns a readable placeholder naming the id when the tenant is not loaded, so one
        /// missing reference does not stop the filling of a list.
        /// </summary>
        private string GetMieterBezeichnung(int mieterId)
        {
            Mieter m = Mieters.Find(x => x != null && x.Id == mieterId);
            if (m != null)
            {
                return m.Bezeichnung;
            }

            return $"Mieter mit id=={mieterId} fehlt.";
        }

        private string GetEigentümerBezeichnung(int id)
        {
            Eigentümer e = Eigentümers.Find(x => x != null && x.Id == id);
            if (e != null)
            {
                return e.Bezeichnung;
            }

            return $"Eigentümer mit id=={id} fehlt.";
        }

        private string GetUmlagekontoBezeichnung(int id)
        {
            Umlagekonto e = Umlagekonten.Find(x => x != null && x.Id == id);
            if (e != null)
            {
                return e.BezeichnungMitNummer;
            }

            return $"Umlagekonto mit id={id} fehlt.";
        }

        /// <summary>
        /// Only the first distribution names the account, checked in the order tenant, owner,
        /// allocation account. Without distributions, or with none of the three ids set,
        /// Kontobezeichnung keeps its previous value. An unknown building gives ???.
        /// </summary>
        public void FillBezeichnungen([NotNull] Lib.Model.Buchungsregel regel)
        {
            Buchungsregelverteilung verteilung = regel.Verteilungen != null && regel.Verteilungen.Count > 0
                ? regel.Verteilungen[0]
                : null;
            if (verteilung != null)
            {
                if (verteilung.MieterId != null)
                {
                    regel.Kontobezeichnung = GetMieterBezeichnung(verteilung.MieterId.Value);
                }
                else if (verteilung.EigentümerId != null)
                {
                    regel.Kontobezeichnung = GetEigentümerBezeichnung(verteilung.EigentümerId.Value);
                }
                else if (verteilung.UmlagekontoId != null)
                {
                    regel.Kontobezeichnung = GetUmlagekontoBezeichnung(verteilung.UmlagekontoId.Value);
                }
            }

            Lib.Model.Gebäude g = Gebäuden.Find(x => x != null && x.Id == regel.GebäudeId);
            regel.Gebäudebezeichnung = g == null ? "???" : g.BezeichnungMitNummer;
        }

        /// <summary>
        /// Applies the single-rule overload in place to each non-null rule; null entries are
        /// skipped.
        /// </summary>
        public void FillBezeichnungen([NotNull] List<Lib.Model.Buchungsregel> data)
        {
            // ReSharper disable once PossibleInvalidOperationException
            foreach (Lib.Model.Buchungsregel regel in data.Where(x => x != null))
            {
                FillBezeichnungen(regel);
            }
        }
    }
}
