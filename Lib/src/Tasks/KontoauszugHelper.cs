/*
 * Attaches to each bank statement position every booking rule whose criteria it meets. Null
 * positions and null rules are skipped. Each position's previous Buchungsregeln list is replaced,
 * so a position may end up with no rule, one rule or several rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.Model;
using Lib.Enums;

namespace Lib.Tasks
{
    public class KontoauszugHelper
    {
        public static void FillRegeln([NotNull] List<KontoauszugPosition> data, [NotNull] List<Buchungsregel> regeln)
        {
            var positions = data.Where(x => x != null);
            foreach (var position in positions)
            {
                FillRegeln(position, regeln);
            }
        }

        private static void FillRegeln([NotNull] KontoauszugPosition position, [NotNull] List<Buchungsregel> regeln)
        {
            position.Buchungsregeln = new List<Buchungsregel>();
            var zulässige = regeln.Where(x => x != null);
            foreach (var regel in zulässige)
            {
                if (RegelPasst(position, regel))
                {
                    position.Buchungsregeln.Add(regel);
                }
            }
        }


        /// <summary>
        /// A criterion restricts only when its relevance is Exakt or Enthällt, so a rule with
        /// neither set anywhere matches every position. IBAN, BIC and amount are compared only
        /// exactly. Inhaber and Betreff also allow an ordinal, case-sensitive substring test.
        /// </summary>
        private static bool RegelPasst([NotNull] KontoauszugPosition position, [NotNull] Buchungsregel regel)
        {
            if (regel.IbanRelevanz == BuchungsvorschriftRelevanz.Exakt && position.Iban != regel.Iban)
            {
                return false;
            }

            if (regel.BicRelevanz == BuchungsvorschriftRelevanz.Exakt && position.Bic != regel.Bic)
            {
                return false;
            }

            if (regel.InhaberRelevanz == BuchungsvorschriftRelevanz.Exakt)
            {
                if (string.IsNullOrEmpty(position.Inhaber) || position.Inhaber != regel.Inhaber)
                {
                    return false;
                }
            }

            // Example: Inhaber "Hausverwaltung Nord GmbH" passes a rule containing "Nord" but not
            // one containing "nord". An empty rule text passes any non-empty Inhaber, while an
            // empty position Inhaber always fails.
            if (regel.InhaberRelevanz == BuchungsvorschriftRelevanz.Enthällt)
            {
                if (string.IsNullOrEmpty(position.Inhaber) || position.Inhaber.IndexOf(regel.Inhaber, StringComparison.Ordinal) < 0)
                {
                    return false;
                }
            }

            if (regel.BetreffRelevanz == BuchungsvorschriftRelevanz.Exakt)
            {
                if (string.IsNullOrEmpty(position.Verwendungszweck) || position.Verwendungszweck != regel.Betreff)
                {
                    return false;
                }
            }

            if (regel.BetreffRelevanz == BuchungsvorschriftRelevanz.Enthällt)
            {
                if (string.IsNullOrEmpty(position.Verwendungszweck) || position.Verwendungszweck.IndexOf(regel.Betreff, StringComparison.Ordinal) < 0)
                {
                    return false;
                }
            }

            // Equals applies no tolerance, so the amounts must be exactly equal.
            if (regel.BetragRelevanz == BuchungsvorschriftRelevanz.Exakt)
            {
                if (!position.Betrag.Equals(regel.Betrag))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
