/*
 * Orders open items by a chosen sequence of income types and by due date, and stores that choice
 * as a semicolon-separated string. GetSortiert takes one of two paths from ErstEinnahmeart: type
 * groups each sorted by date, or date groups each ordered by type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lib.Annotations;
using Lib.Enums;
using Lib.Model;

namespace Lib.Parameters
{
    public class OpSortierung
    {
        public OpSortierung([NotNull] List<EinnahmeArt> einnahmearten)
        {
            Einnahmearten = einnahmearten;
        }

        [NotNull]
        public List<EinnahmeArt> Einnahmearten { get; }

        public bool ErstEinnahmeart { get; set; }

        public bool DatumAbsteigend { get; set; }


        public string KonvertToString()
        {
            var retVal = new StringBuilder();

            // Writes each type as its integer value plus a semicolon, then both flags as True or
            // False, so six types give eight parts.
            foreach (var art in Einnahmearten)
            {
                retVal.Append(((int) art).ToString());
                retVal.Append(";");
            }

            retVal.Append(ErstEinnahmeart.ToString());
            retVal.Append(";");
            retVal.Append(DatumAbsteigend.ToString());

            return retVal.ToString();
        }

        [NotNull]
        public static OpSortierung GetFromString(string quelle)
        {
            // A null source becomes an empty string whose single empty part cannot be converted,
            // so parsing throws, as it does for any string with fewer than eight parts.
            var s = (quelle ?? "").Split(';');
            var ae = new List<EinnahmeArt>();

            // Reads exactly six type values, then parts six and seven as the flags, matching what
            // KonvertToString writes for six types.
            for (var i = 0; i < 6; i++)
            {
                ae.Add((EinnahmeArt) System.Convert.ToInt32(s[i]));
            }
            var erg = new OpSortierung(ae)
            {
                ErstEinnahmeart = System.Convert.ToBoolean(s[6]),
                DatumAbsteigend = System.Convert.ToBoolean(s[7])
            };

            return erg;
        }

        /// <summary>
        /// Lists six type values and sets both flags, in the layout GetFromString reads.
        /// </summary>
        public static string GetDefaultString()
        {
            return "0;1;2;3;10;11;True;True";
        }

        [NotNull]
        public List<OffenePosten> GetSortiert([NotNull] List<OffenePosten> list)
        {
            if (ErstEinnahmeart)
            {
                return GetSortiertNachEinnahmeartDannDatum(list);
            }

            return GetSortiertNachDatumDannEinnahmeart(list);
        }

        [NotNull]
        private List<OffenePosten> GetSortiertNachEinnahmeartDannDatum([NotNull] List<OffenePosten> list)
        {
            var newlist = new List<OffenePosten>();

            foreach (var art in Einnahmearten)
            {
                // Walks Einnahmearten in order, so items whose type is not in that list, and null
                // items, are left out.
                var newart = list.FindAll(x => x != null
                 && x.Einnahmeart == art);
                newlist.AddRange(GetsortiertNachDatum(newart));
            }

            return newlist;
        }

        [NotNull]
        private List<OffenePosten> GetSortiertNachDatumDannEinnahmeart(List<OffenePosten> list)
        {
            var newlist = new List<OffenePosten>();

            // Due dates are always grouped ascending here; DatumAbsteigend only affects the
            // type-first path.
            var query =
                from offenePosten in list
                group offenePosten by offenePosten.FälligAm into newGroup
                orderby newGroup.Key
                select newGroup;

            foreach (var group in query)
            {
                var sorted = GetSortiertNachEinnahmeart(group.ToList());
                newlist.AddRange(sorted);
            }
            return newlist;
        }

        [NotNull]
        private List<OffenePosten> GetSortiertNachEinnahmeart([NotNull] List<OffenePosten> list)
        {
            var newlist = new List<OffenePosten>();

            foreach (var art in Einnahmearten)
            {
                var newart = list.FindAll(x => x != null
                 && x.Einnahmeart == art);
                newlist.AddRange(newart);
            }
            return newlist;
        }

        [NotNull]
        private List<OffenePosten> GetsortiertNachDatum([NotNull] List<OffenePosten> list)
        {
            if (DatumAbsteigend)
            {
                // The null-conditional keeps null items in the list, sorted by a null key.
                return list.OrderByDescending(x => x?.FälligAm).ToList();
            }

            return list.OrderBy(x => x?.FälligAm).ToList();
        }
    }
}
