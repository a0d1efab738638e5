using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Lib.DB.Update._2019
{
    #region Update Gebäude
    internal class Gebäude
    {
        public Int32 Id { get; set; }
        public String StringId { get; set; }
    }
    #endregion

    #region Update Gebäude alt
    internal class GebäudeAlt
    {
        public String StringId { get; set; }
        public Int32 HeizkostenabrechnungTyp { get; set; }
    }

    internal class Umlagekonto
    {
        public String GebäudeId { get; set; }
        public String Nummer { get; set; }
        public String Verbrauchseinheit { get; set; }
        public Boolean BenutzeWaermemengenzähler { get; set; }
        public Double Restbestand { get; set; }
        public Double WmzAnfangsbestand { get; set; }
        public Double WmzEndbestand { get; set; }
    }

    internal class Umlageschlüssel
    {
        public Int32 Id { get; set; }
        public String Bezeichnung { get; set; }
        public Int32 Verbrauchsart { get; set; }
    }


    #endregion

    #region UHelper
    /// <summary>
    /// Loads the old buildings, apportionment accounts and keys once in the constructor. DoWork
    /// then writes fuel, hot-water meter and distribution settings into each new building row.
    /// </summary>
    internal class UpdateHelper2019
    {
        private readonly Database _database;

        public List<Gebäude> Gebäuden { get; set; }
        public List<GebäudeAlt> GebäudenAlt { get; set; }
        public List<Umlagekonto> Umlagekonten { get; set; }
        public List<Umlageschlüssel> Umlageschlüssels { get; set; }

        internal UpdateHelper2019(Database database)
        {
            _database = database;
            FillGebäuden();
            FillGebäudenAlt();
            FillUmlagekonten();
            FillUmlageschlüssel();
        }

        public void DoWork()
        {
            // Buildings are matched to old data by StringId, and the new integer Id is used for
            // the meter row.
            foreach (var g in Gebäuden)
            {
                FillBrennstoff(g.StringId);
                FillWmz(g.StringId, g.Id);
                FillWwVerteilung(g.StringId);
            }
        }

        private static String EscapeSql(String value)
        {
            // Doubling single quotes keeps ids containing "'" valid inside the SQL literals built
            // below.
            return value?.Replace("'", "''");
        }

        private void FillWwVerteilung(String gebäudeStringId)
        {
            var wwVerteilung = GetWwVerteilung(gebäudeStringId);
            var sql = $"UPDATE Gebäuden SET WwVerteilungTyp = {wwVerteilung} WHERE StringId = '{EscapeSql(gebäudeStringId)}'";
            _database.Execute(sql, CommandType.Text);

        }

        private Int32 GetWwVerteilung(String gebäudeStringId)
        {
            // Find returns null when no old building has this StringId, and the property access
            // then throws, which aborts the update.
            var typ = GebäudenAlt.Find(x => x.StringId == gebäudeStringId).HeizkostenabrechnungTyp;
            switch (typ)
            {
                // Old billing types map to new distribution types. Type 13 splits on whether
                // account 4598 uses a heat meter, and unknown values fall back to 0.
                case 0:
                case 1:
                case 2:
                case 3:
                    return 0;
                case 13:
                    var wmzGlobal = WmzIstGlobal(gebäudeStringId);
                    return wmzGlobal ? 1 : 2;
                case 11:
                    return 5;
                case 10:
                    return 3;
                case 12:
                    return 4;
                case 14:
                    return 6;
                case 16:
                    return 7;
                case 15:
                    return 8;
                default:
                    return 0;

            }
        }


        private Boolean WmzIstGlobal(String gebäudeId)
        {
            // The account lookup uses account 4598 of the building; without it no heat meter is
            // assumed.
            return Umlagekonten
                .Find(x => x.GebäudeId == gebäudeId && x.Nummer == "4598")?.BenutzeWaermemengenzähler ?? false;
        }

        private void FillBrennstoff(String gebäudeId)
        {
            var uk = Umlagekonten.Find(x => x.GebäudeId == gebäudeId && x.Nummer == "4500");
            var v = uk?.Verbrauchseinheit;
            // A missing account or unit becomes an empty string, which maps to the default fuel id
            // 3.
            if (v == null) v = "";
            var bId = GetBrennstoffId(v.ToLower());
            var sql = $"UPDATE Gebäuden SET BrennstoffId = {bId} WHERE StringId = '{EscapeSql(gebäudeId)}'";
            _database.Execute(sql, CommandType.Text);
            if (uk != null)
            {
                // Invariant culture keeps a decimal point in the SQL. For example, 12.5 stays
                // "12.5" rather than "12,5".
                sql = "UPDATE Gebäuden SET BrennstoffRestbestand = " +
                      uk.Restbestand.ToString(CultureInfo.InvariantCulture) + 
                      " WHERE StringId = '" + EscapeSql(gebäudeId) + "'";

                _database.Execute(sql, CommandType.Text);
            }
        }

        private void FillWmz(String gebäudeId, Int32 gebäudeIdNeu)
        {
            var uk = Umlagekonten.Find(x => x.GebäudeId == gebäudeId && x.Nummer == "4598");
            var us = Umlageschlüssels.Find(x => x.Verbrauchsart == 10);

            if (uk != null && us != null)
            {
                // A meter is only inserted when the start or end reading is non-zero, so all-zero
                // accounts produce no meter row.
                if (!uk.WmzAnfangsbestand.Equals(0d) || !uk.WmzEndbestand.Equals(0d))
                {
                    var sql =
                        "INSERT INTO Zähler (Bezeichnung, GebäudeId, UmlageschlüsselId, Alt, Neu, Uf )" +
                        $" VALUES('Warmwassermängenzähler', {gebäudeIdNeu}, {us.Id}, " +
                        uk.WmzAnfangsbestand.ToString(CultureInfo.InvariantCulture) + ", " +
                        uk.WmzEndbestand.ToString(CultureInfo.InvariantCulture) + ", 1)";
                    _database.Execute(sql, CommandType.Text);
                }
            }
        }

        private Int32 GetBrennstoffId(String einheit)
        {
            var r = 3;
            if (einheit != null)
            {
                // Order matters: "hack" is tested first, since such a unit also contains "k" and
                // often "l"; then any unit containing "l" wins before "k".
                if (einheit.IndexOf("hack", StringComparison.Ordinal) >= 0) r = 11;
                else if (einheit.IndexOf("l", StringComparison.Ordinal) >= 0) r = 2;
                else if (einheit.IndexOf("k", StringComparison.Ordinal) >= 0) r = 10;
            }
            return r;
        }

        private void FillGebäudenAlt()
        {
            GebäudenAlt = new List<GebäudeAlt>();
            var sql = "SELECT Gebäude.GebID, Gebäude.Heizkostenabrechnung FROM Gebäude";
            var reader = _database.GetDataReader(sql);
            while (reader.Read())
            {
                var g = new GebäudeAlt();
                g.StringId = reader.GetString(0);
                // Missing billing type reads as 0, which maps to distribution type 0.
                g.HeizkostenabrechnungTyp = DbTools.GetIntNullable(reader[1]) ?? 0; // null = 0 ist parallel zur aktuellen allgemeinen Abrechnung 
                GebäudenAlt.Add(g);
            }
            reader.Close();
            reader.Dispose();
        }

        private void FillGebäuden()
        {
            Gebäuden = new List<Gebäude>();
            var sql = "SELECT Gebäuden.Id, Gebäuden.StringId FROM Gebäuden";
            var reader = _database.GetDataReader(sql);
            while (reader.Read())
            {
                var g = new Gebäude();
                g.Id = reader.GetInt32(0);
                g.StringId = reader.GetString(1);
                Gebäuden.Add(g);
            }
            reader.Close();
            reader.Dispose();

        }

        private void FillUmlagekonten()
        {
            Umlagekonten = new List<Umlagekonto>();
            var sql = "SELECT GebID, UnrExtern, Verbrauchseinheit, BenutzeWaermemengenzaehler, Restbestand, " +
                      "WmzAnfangsbestand, WmzEndbestand FROM UmlagekontenTmp Where GebID <> null";
            var reader = _database.GetDataReader(sql);
            while (reader.Read())
            {
                var uk = new Umlagekonto();
                uk.GebäudeId = DbTools.GetString(reader[0]);
                uk.Nummer = DbTools.GetString(reader[1]);
                uk.Verbrauchseinheit = DbTools.GetString(reader[2]);
                uk.BenutzeWaermemengenzähler = DbTools.GetBoolean(reader[3]);
                uk.Restbestand = DbTools.GetDoubleNullable(reader[4]) ?? 0;
                uk.WmzAnfangsbestand = DbTools.GetDoubleNullable(reader[5]) ?? 0;
                uk.WmzEndbestand = DbTools.GetDoubleNullable(reader[6]) ?? 0;
                Umlagekonten.Add(uk);
            }
            reader.Close();
            reader.Dispose();

        }

        private void FillUmlageschlüssel()
        {
            Umlageschlüssels = new List<Umlageschlüssel>();
            // Only global keys without a building are loaded, and FillWmz uses the first one with
            // consumption kind 10.
            var sql = "SELECT Id, Bezeichnung, Verbrauchsart FROM Umlageschlüssel WHERE GebäudeId Is Null";
            var reader = _database.GetDataReader(sql);
            while (reader.Read())
            {
                var us = new Umlageschlüssel();
                us.Id = DbTools.GetInt(reader[0]);
                us.Bezeichnung = DbTools.GetString(reader[1]);
                us.Verbrauchsart = DbTools.GetInt(reader[2]);
                Umlageschlüssels.Add(us);
            }
            reader.Close();
            reader.Dispose();
        }
    }

    #endregion
}
