/*
 * Builds one list of all apartments, building by building. Buildings are sorted by their own
 * ordering, then each building's apartments, found by GebäudeId and sorted likewise, are appended
 * in turn.
 */
using System.Collections.Generic;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.Tasks
{
    public static class WohnungTask
    {
        /// <summary>
        /// Liefert alle Wohnungen des Mandanten zurück, sortiert nach Gebäude+WohnungId.
        /// </summary>
        public static List<Wohnung> GetSortedList(Database db)
        {
            List<Wohnung> result = new List<Wohnung>();
            List<Gebäude> gebäudens = new GebäudenManager(db).Select();
            gebäudens.Sort();
            List<Wohnung> wohnungens = new WohnungenManager(db).Select();

            foreach (Gebäude geb in gebäudens) {
                // Null entries, and apartments whose GebäudeId matches no loaded building, fall
                // into no group and are left out.
                List<Wohnung> list = wohnungens.FindAll(x => x is {} && x.GebäudeId == geb.Id);
                list.Sort();
                result.AddRange(list);
            }

            return result;
        }
    }
}
