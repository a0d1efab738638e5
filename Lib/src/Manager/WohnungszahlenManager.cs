/*
 * Manages dated figures per apartment, each identified by a type and a start date, in the
 * Wohnungszahlen table. UpdateOrInsert loads all figures of an apartment, then changes the one
 * that matches the date and type or creates a new one. It saves through the base Update. The two
 * select methods filter by apartment or, via a join, by building.
 */
using Lib.DB;
using Lib.Enums;
using Lib.Model;
using System;
using System.Collections.Generic;
using System.Data;

namespace Lib.Manager
{
    public class WohnungszahlenManager : BaseManager<Wohnungszahl>
    {

        public void UpdateOrInsert(DateTime gültigAb, double anzahl, int wohnungId, WohnungszahlTyp typ)
        {

            // sehen wir mal in der DB nach

            var wz = SelectByWohnung(wohnungId).Find(x => x.Ab == gültigAb && x.Typ == typ);

            // A match needs the same type and an exactly equal DateTime, time part included. If
            // several entries match, Find takes the first.
            if (wz != null)
                wz.Anzahl = anzahl;
            else

                // Neue Wohnungszahl erstellen

                wz = new Wohnungszahl
                {
                    Ab = gültigAb,
                    Typ = typ,
                    WohnungId = wohnungId,
                    Anzahl = anzahl
                };

            // Saves only when the entry's EditState is not Unchanged. Whether setting Anzahl
            // changes that state depends on the Wohnungszahl model.
            if (wz.EditState != EditState.Unchanged)
                Update(wz);
        }

        public List<Wohnungszahl> SelectByWohnung(int wohnungId)
        {
            var sql = _getSelectSQL();
            sql = $"{sql} WHERE WohnungId={wohnungId}";

            return Select(sql);

        }

        public List<Wohnungszahl> SelectByGebäude(int gebäudeId)
        {
            var sql = _getSelectSQL();
            // Qualifies Id before joining Wohnungen so the column is not ambiguous. WohnungId has
            // no space before Id and is not touched.
            sql = sql.Replace(" Id,", " Wohnungszahlen.Id,");
            sql = $"{sql} INNER JOIN Wohnungen ON Wohnungszahlen.WohnungId=Wohnungen.Id WHERE Wohnungen.GebäudeId={gebäudeId}";

            return Select(sql);

        }

        public WohnungszahlenManager(Database db) : base(db) { }

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>()
            {
                new TabField(nameof(Wohnungszahl.Id), DbType.Int32, true, true, true),
                new TabField(nameof(Wohnungszahl.WohnungId), DbType.Int32),
                new TabField(nameof(Wohnungszahl.Typ), DbType.Int32 ),
                new TabField(nameof(Wohnungszahl.Anzahl), DbType.Double ),
                new TabField(nameof(Wohnungszahl.Ab), DbType.DateTime ),
            };
        }

        protected override object[] _ItemToValues(Wohnungszahl item)
        {

            return new object[] {
                   item.Id,
                   item.WohnungId,
                   (int)item.Typ,
                   item.Anzahl,
                   item.Ab,
            };
        }
        protected override Wohnungszahl _ValuesToItem(object[] values)
        {

            var result = new Wohnungszahl();

            var i = 0;

            result.Id = DbTools.GetInt(values[i++]);
            result.WohnungId = DbTools.GetInt(values[i++]);
            // Typ is stored as the int of WohnungszahlTyp and cast back when read.
            result.Typ = (WohnungszahlTyp)DbTools.GetInt(values[i++]);
            result.Anzahl = DbTools.GetDouble(values[i++]);
            result.Ab = DbTools.GetDateTime(values[i]);

            return result;

        }

        protected override string _GetTabName()
        {
            return "Wohnungszahlen";
        }

    }

}
