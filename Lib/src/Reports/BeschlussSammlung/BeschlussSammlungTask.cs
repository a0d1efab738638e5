/*
 * Builds the data for a resolution-collection report. GetData opens a database for the duration of
 * GetData_ and hands the result to base.SaveData; GetTestData later reads it back with ReadData
 * and throws if nothing is there, so GetData must have run first. GetData_ validates the input and
 * loads the building named by the first resolution. It then returns one Master whose rows are the
 * concatenated label/content blocks that GetSlaves produces for each non-null resolution.
 */
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lib.Reports.BeschlussSammlung
{
  public class BeschlussSammlungTask : BaseAbrechnungTask
  {
    /// <summary>
    /// The database is disposed when the using block ends. An exception in GetData_ skips the save.
    /// </summary>
    [NotNull]
    public List<Master> GetData([NotNull] List<Beschluss> beschlusse)
    {
      List<Master> masters;
      using (Database db = DatabaseFactory.CreateDatabase())
      {
        db.Open();

        masters = GetData_(db, beschlusse);

        // Testdaten speichern
        base.SaveData(masters);
      }

      return masters;
    }

    [NotNull]
    public List<Master> GetTestData()
    {
      // A null result from ReadData means no data has been stored yet, and it is reported as an
      // exception asking to run the report first.
      var masters = (List<Master>?)ReadData();

      if (masters == null)
      {
        throw new ApplicationException("Bitte erst einmal den Report 'Beschluss-Sammlung' ausführen!");
      }

      return masters;
    }

    /// <summary>
    /// Name of the file the base class stores and reads this report's data under.
    /// </summary>
    protected override string GetFileName() => "BeschlussSamlung.bin";

    [NotNull]
    public List<Master> GetData_(Database db, [NotNull] List<Beschluss> beschlusse)
    {
      if (beschlusse == null)
      {
        throw new ApplicationException("Beschlusse-List darf nicht null sein!");
      }

      // Only the first entry is checked for null here; later null entries are skipped by the Where
      // filter below.
      if (beschlusse.Count == 0 || beschlusse[0] == null)
      {
        throw new ApplicationException("Wählen Sie bitte mindestens eine Beschluss-Sammlung!");
      }

      GebäudenManager gebäudenManager = new GebäudenManager(db);
      // The building comes from the first resolution only, so every resolution's rows are listed
      // under that one building.
      Lib.Model.Gebäude? gebäude = gebäudenManager.Select(beschlusse[0].GebäudeId, false);
      if (gebäude == null)
      {
        throw new NullReferenceException($"Gebäude mit Id = {beschlusse[0].GebäudeId} wurde nicht gefunden!");
      }

      // The result is always a one-element list holding this single Master.
      var master = new Master();
      master.Gebäude = new(gebäude);
      master.Slave = new List<Slave>();
      foreach (Beschluss? b in beschlusse.Where(x => x != null))
      {
        master.Slave.AddRange(GetSlaves(b));
      }

      var masters = new List<Master>() { master };
      return masters;
    }

    [NotNull]
    private List<Slave> GetSlaves([NotNull] Beschluss b)
    {
      var slaves = new List<Slave>();
      // Heading row with Type 1 and an empty Inhalt; all following rows keep the default Type 0.
      slaves.Add(new Slave { Bezeichnung = $"{b.Nummer} {b.Kurzbeschreibung}", Inhalt = "", Type = 1 });

      slaves.Add(new Slave
      { Bezeichnung = "Beschlussform:", Inhalt = Lib.Enums.EnumHelper.GetDescription(b.Typ) });

      // Court decisions get rows for court, parties and delivery date; every other type gets a
      // single place/date row instead.
      if (b.Typ == Lib.Enums.Beschluss.Beschlusstypen.Gerichtsentscheidung)
      {
        // {0:d} uses the current culture's short date pattern; a null UrteilVom leaves the text
        // ending in "Urteil vom ".
        string urteilAm = (b.UrteilVom == null ? "" : string.Format("{0:d}", b.UrteilVom));

        slaves.Add(new Slave
        { Bezeichnung = "Gericht, AZ, Urteil vom:", Inhalt = b.Gerichtsort + ", " + b.Aktenzeichen + ", Urteil vom " + urteilAm });

        slaves.Add(new Slave
        { Bezeichnung = "Parteien:", Inhalt = b.Parteien });

        slaves.Add(new Slave
        { Bezeichnung = "zugestellt am:", Inhalt = string.Format("{0:d}", b.ZugestelltAm) });
      }
      else
      {
        slaves.Add(new Slave
        { Bezeichnung = "Ort, Datum:", Inhalt = string.Format("{0}, {1:d}", b.Ort, b.Datum) });
      }

      // The TOP row is added only for ordinary and extraordinary meetings; a null agenda item
      // prints as empty.
      if (b.Typ == Lib.Enums.Beschluss.Beschlusstypen.VersammlungOrdentlich ||
          b.Typ == Lib.Enums.Beschluss.Beschlusstypen.VersammlungAuserordentlich)
      {
        slaves.Add(new Slave
        { Bezeichnung = "TOP:", Inhalt = (b.Tagungsordnungspunkt == null ? "" : $"{b.Tagungsordnungspunkt}") });
      }

      slaves.Add(new Slave
      { Bezeichnung = "Wortlaut:", Inhalt = b.Wortlaut });

      slaves.Add(new Slave
      { Bezeichnung = "Vermerke:", Inhalt = Lib.Enums.EnumHelper.GetDescription(b.Zustand) });

      slaves.Add(new Slave
      { Bezeichnung = "Bemerkung:", Inhalt = b.Bemerkung });

      slaves.Add(new Slave
      { Bezeichnung = "Verwalter, Eintragung am:", Inhalt = $"{b.Verwalter}, {b.EintragungAm:d}" });

      return slaves;
    }
  }
}
