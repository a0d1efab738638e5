/*
 * Returns a new list ordered by Nummer or by Bezeichnung, optionally grouped by Umlagefähig first,
 * and leaves the input list unchanged. The null-conditional keys allow null elements, which get
 * null keys and sort first in ascending order. Any sort value not handled by the switch ends in an
 * ApplicationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.Enums;
using Lib.Model;
#pragma warning disable IDE0130 // Namensspanne entspricht nicht der Ordnerstruktur.
namespace Lib.Helpers
{
    public static class UmlagekontenSortHelper
    {
        [NotNull]
        public static List<Umlagekonto> GetSortiert([NotNull]List<Umlagekonto> list, SortierungUmlagekonten sortierung)
        {
            switch (sortierung)
            {
                case SortierungUmlagekonten.Nummer:
                    return list.OrderBy(x => x?.Nummer).ToList();
                case SortierungUmlagekonten.Bezeichnung:
                    return list.OrderBy(x => x?.Bezeichnung).ToList();
                case SortierungUmlagekonten.UmlegbareUndNummer:
                    // Sorts descending on Umlagefähig, so the highest key comes first; Nummer
                    // orders the entries within equal keys. The Nichtumlegbare cases use the
                    // ascending order instead.
                    return list.OrderByDescending(x => x?.Umlagefähig).ThenBy(x => x?.Nummer).ToList();
                case SortierungUmlagekonten.UmlegbareUndBezeichnung:
                    return list.OrderByDescending(x => x?.Umlagefähig).ThenBy(x => x?.Bezeichnung).ToList();
                case SortierungUmlagekonten.NichtumlegbareUndNummer:
                    return list.OrderBy(x => x?.Umlagefähig).ThenBy(x => x?.Nummer).ToList();
                case SortierungUmlagekonten.NichtumlegbareUndBezeichnung:
                    return list.OrderBy(x => x?.Umlagefähig).ThenBy(x => x?.Bezeichnung).ToList();
            }

            throw new ApplicationException("Sortierung ist nicht vorgesehen!");
        }
    }
}
