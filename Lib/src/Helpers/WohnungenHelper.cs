/*
 * Checks whether an apartment may be deleted by looking for its tenants and owners who still have
 * bookings that have not been cancelled. The method never returns false: it returns true when
 * there are none, and otherwise it throws an ApplicationException whose message lists those people
 * and tells the user to cancel their bookings under Buchen/Buchungen.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.Helpers
{
    public static class WohnungenHelper
    {
        /// <summary>
        /// Callers have to catch the ApplicationException to show the message; the true result only
        /// means that no blocking bookings were found.
        /// </summary>
        public static bool WohnungLöschenErlaubt(Database database, int wohnungId)
        {
            var mieter = GetMietersMitBuchungen(database, wohnungId);
            var eigentümer = GetEigentümersMitBuchungen(database, wohnungId);

            var msg = new List<string>();

            foreach (var mi in mieter)
            {
                msg.Add("Mieter " + mi.Bezeichnung);
            }

            foreach (var ei in eigentümer)
            {
                msg.Add("Eigentümer " + ei.Bezeichnung);
            }

            // The message is built only when at least one tenant or owner is listed, with tenants
            // listed before owners.
            if (msg.Count > 0)
            {
                var text = new StringBuilder();
                text.AppendLine("Es sind noch Buchungen folgender Mieter/Eigentümer dieser Wohnung vorhanden:");
                text.AppendLine("");

                foreach (var item in msg)
                {
                    text.AppendLine(item);
                }

                text.AppendLine("");
                text.AppendLine("Damit die Wohnung gelöscht werden kann, ist es erforderlich, dass Sie vorab alle Buchungen" + Environment.NewLine + "der oben genannten Mieter/Eigentümer im Bereich Buchen/Buchungen stornieren.");

                throw new ApplicationException(text.ToString());
            }

            return true;
        }

        /// <summary>
        /// Runs one booking query per tenant of the apartment. Address completion runs only when at
        /// least one tenant is reported, so an apartment with no blocking bookings skips that step.
        /// </summary>
        private static List<Mieter> GetMietersMitBuchungen(Database database, int wohnungId)
        {
            var result = new List<Mieter>();
            var mieterManager = new MieterManager(database);
            var mieter = mieterManager.SelectByWohnung(wohnungId);

            var buchungenManager = new BuchungenManager(database);
            foreach (var m in mieter)
            {
                if (buchungenManager.EsGibtNichtStornierteBuchungenByKonto(BuchungskontoType.Mieter, m.Id))
                {
                    result.Add(m);
                }
            }

            if (result.Count > 0)
            {
                mieterManager.KomplettiereAdressen(mieter, false);
            }

            return result;
        }

        /// <summary>
        /// Works like GetMietersMitBuchungen, but uses owner accounts with
        /// BuchungskontoType.Eigentümer.
        /// </summary>
        private static List<Eigentümer> GetEigentümersMitBuchungen(Database database, int wohnungId)
        {
            var result = new List<Eigentümer>();
            var eigentümerManager = new EigentümerManager(database);
            var eigentümer = eigentümerManager.SelectByWohnung(wohnungId);

            var buchungenManager = new BuchungenManager(database);
            foreach (var e in eigentümer)
            {
                if (buchungenManager.EsGibtNichtStornierteBuchungenByKonto(BuchungskontoType.Eigentümer, e.Id))
                {
                    result.Add(e);
                }
            }

            if (result.Count > 0)
            {
                eigentümerManager.KomplettiereAdressen(eigentümer, false);
            }

            return result;
        }
    }
}
