/*
 * Turns model accounts into Umlagekonto objects in two batches taken from an
 * UmlagekontenCollection. The accounts from GetKontenOhneHeizungNichtVerteilt come first, and
 * those from GetHkUndWwKonten are appended after them in that order. Only the second batch is
 * checked for accounts with a balance but no distribution keys. Each batch is checked for
 * duplicate Ids separately.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Abrechnung.Net
{
    public class CreateUmlagekonten
    {
        [NotNull]
        public static List<Umlagekonto> DoWork([NotNull] List<Lib.Model.Umlagekonto> umlagekonten)
        {
            var uc = new UmlagekontenCollection(umlagekonten);
            var akonten = uc.GetKontenOhneHeizungNichtVerteilt();
            var result = GetUmlagekonten(akonten, false);
            akonten = uc.GetHkUndWwKonten();
            result.AddRange(GetUmlagekonten(akonten, true));
            return result;
        }

        [NotNull]
        private static List<Umlagekonto> GetUmlagekonten([NotNull] List<Lib.Model.Umlagekonto> umlagekonten, bool heizkonten)
        {
            var result = new List<Umlagekonto>();
            foreach (var umlagekonto in umlagekonten.Where(x => x != null))
            {
                var uk = new Umlagekonto(umlagekonto);
                bool kEmpty = uk.Verteilungstyp1 == Verteilungstyp.Kein && uk.Verteilungstyp2 == Verteilungstyp.Kein;
                // This check runs only for the second batch. An account whose two distribution
                // types are both Kein passes only if its balance is below a cent in absolute
                // value. For example, 0.004 passes, while -0.01 throws.
                if (heizkonten && kEmpty && Math.Abs(umlagekonto.SaldoAktJahr) >= 0.01)
                {
                    throw new ApplicationException("Das Umlagekonto " + umlagekonto.Bezeichnung + " enthält keine Umlageschlüssel und kann somit nicht verteilt werden, obwohl Kosten auf dieses Konto gebucht wurden!");
                }
                
                // The duplicate check sees only this call's result list, so an Id that appears in
                // both batches is not caught here. Null entries were already dropped by the Where.
                if (result.Exists(x => x != null && x.Id == umlagekonto.Id))
                {
                    throw new ApplicationException($"Umlagekonto mit Id=={umlagekonto.Id} wurde schon hinzugefügt!");
                }

                result.Add(uk);
            }

            return result;
        }
    }

    /// <summary>
    /// Holds an Id and two optional key ids. ToString prints all three.
    /// </summary>
    public class Konto
    {
        public int Id { get; set; }
        public int? Schlüssel1 { get; set; }
        public int? Schlüssel2 { get; set; }

        public override string ToString()
        {
            return $"Id={Id}, key1={Schlüssel1}, key2={Schlüssel2}";
        }
    }
}
