/*
 * Builds the Einzelwirtschaftsplan report data for one building. GetData_ validates the plan,
 * keeps the owners active on the day after the period end, and loads the administrator, the system
 * data and the building's main bank account. The private GetData turns the plan's allocation
 * records into one Slave per apartment and cost account, converting day-based shares. GetData_
 * then gives each owner returned by GetGemeinschaftEigentümers the rows of their apartment, sorted
 * per option and enriched by Einzelwirtschaftshelper, inside one Master. GetData saves the list
 * via SaveData; GetTestData returns ReadData's result and throws if it is null.
 */
using Lib.Abrechnung;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Optionen;
using Lib.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lib.Reports.Einzelwirtschaftsplan
{
   using Wirtschaftsplan = Lib.Abrechnung.Wirtschaftsplan;

   public class EinzelwirtschaftsplanTask : BaseAbrechnungTask
   {
      protected override string GetFileName()
      {
         return "Einzelwirtschaftsplan.bin";
      }

      public List<Master> GetData(Wirtschaftsplan wirtschaftsplan, WirtschaftpsplanOptionen optionen)
      {
         List<Master> data;
         using (Database db = DatabaseFactory.CreateDatabase())
         {
            db.Open();
            data = GetData_(db, wirtschaftsplan, optionen);
            SaveData(data);
         }

         return data;
      }

      public List<Master> GetTestData()
      {
         List<Master> data = (List<Master>)ReadData();
         if (data == null)
            throw new ApplicationException("Bitte erst einmal den Report 'Einzelwirtschaftsplan' ausführen!");

         return data;
      }

      private List<Master> GetData_(Database db, Wirtschaftsplan abrechnung, WirtschaftpsplanOptionen optionen)
      {
         List<Lib.Model.Abrechnungsdaten> abrechnungsDaten = abrechnung.Abrechnungsdaten;
         List<Lib.Model.Wohnung> wohnungs = abrechnung.Wohnungen;
         if (wohnungs == null) throw new NullReferenceException("wohnungs");
         if (wohnungs.Count == 0) throw new ApplicationException("Es gibt keine Daten in der Abrechnung!");
         if (abrechnung.Periode == null) throw new NullReferenceException("abrechnung.Periode");

         // Owners count when their Von..Bis range contains the day after the period end, so an
         // owner whose range ends on the last period day is left out, while one starting on that
         // next day is included.
         DateTime nachAbrEnde = abrechnung.Periode.Bis.AddDays(1);

         var em = new EigentümerManager(db);
         List<Eigentümer> eigentümers = abrechnung.Eigentümers.FindAll(x => x != null && x.Von <= nachAbrEnde && x.Bis >= nachAbrEnde);

         List<Eigentümer> archiv = em.GetGemeinschaftEigentümers(eigentümers);

         var vm = new VerwalterManager(db);
         Lib.Model.Verwalter verwalter = vm.SelectById();

         var sm = new SystemdataManager(db);
         Lib.Model.Systemdata systemdata = sm.SelectById();

         Lib.Model.Gebäude gebaeude = abrechnung.Gebäude;

         Lib.Model.Bankkonto bankkonto = GebäudeHelper.GetHauptBankkonto(db, gebaeude.Id);

         double summeWohnfläche = abrechnung.Wohnungen.Sum(x => x.GetFläche(abrechnung.Periode));
         Gebäude geb = new Gebäude(gebaeude, summeWohnfläche);
         List<Slave> slaves = GetData(db, abrechnungsDaten, gebaeude.Id, abrechnung.Periode);

         List<Zahlungsart> zahlungsarten = new ZahlungsartenManager(db).Select();
         List<Master> data = new List<Master>();

         foreach (Eigentümer eigentümer in archiv)
         {
            string zahlungsart = ZahlungsartenManager.GetZahlungsart(zahlungsarten, eigentümer.ZahlungsartId);
            // Rows are matched to an owner by apartment only, so two owners of the same apartment
            // each get a Master with the same rows.
            List<Slave> slaves_ = slaves.FindAll(x => x != null && x.Abrechnungsdaten.WohnungId == eigentümer.WohnungId);
            slaves_ = GetSortiert(slaves_, optionen.SortierungUmlagekonten);
            if (slaves_.Count > 0)
            {
               // The helper receives the building's AbrechnungsperiodeNebenkosten period rather
               // than abrechnung.Periode, and HausgeldGerundet is read from it only after
               // BereichereDaten has run.
               Einzelwirtschaftshelper helper = new Einzelwirtschaftshelper(gebaeude.AbrechnungsperiodeNebenkosten.Periode, slaves_, eigentümer, optionen);
               slaves_ = helper.BereichereDaten();

               // An owner whose WohnungId matches no apartment of the plan throws here instead of
               // producing a Master, whose constructor requires a non-null Wohnung.
               Wohnung wohnung = new Wohnung(wohnungs.Find(x => x != null && x.Id == eigentümer.WohnungId) ?? throw new NullReferenceException($"Die Wohnung mit Id={eigentümer.WohnungId} wurde nicht gefunden!"), abrechnung.Periode);
               Master master = new Master(geb, wohnung, slaves_)
               {
                  Periode = abrechnung.Periode,
                  NurGesamt = optionen.NurGesamt,
                  HausgeldGerundet = helper.HausgeldGerundet,
                  Eigentümer = new EigentümerRep(eigentümer, zahlungsart),
                  System = new Systemdata(systemdata),
                  Verwalter = new Verwalter(verwalter, bankkonto)

               };
               data.Add(master);
            }
         }

         return data.OrderBy(x => x?.Wohnung.Nummer).ThenBy(x => x?.Eigentümer?.Nachname).ToList();
      }

      private List<Slave> GetSortiert(List<Slave> list, SortierungUmlagekonten sortierung)
      {
         // Null rows are dropped before sorting; any other enum value falls through to the
         // exception at the end.
         var list_ = list.Where(x => x != null);

         switch (sortierung)

         {
            case SortierungUmlagekonten.Nummer:
               return list_.OrderBy(x => x.Umlagekonto?.Nummer).ToList();

            case SortierungUmlagekonten.Bezeichnung:
               return list_.OrderBy(x => x.Umlagekonto?.Bezeichnung).ToList();

            // OrderByDescending on Umlagefähig puts accounts with true before those with false and
            // then orders by number, while the Nichtumlegbare cases sort ascending and so put
            // false first. Example: accounts 10 (false) and 20 (true) give 20, 10 here but 10, 20
            // for NichtumlegbareUndNummer.
            case SortierungUmlagekonten.UmlegbareUndNummer:
               return list_.OrderByDescending(x => x.Umlagekonto?.Original.Umlagefähig).ThenBy(x => x.Umlagekonto?.Nummer).ToList();

            case SortierungUmlagekonten.UmlegbareUndBezeichnung:
               return list_.OrderByDescending(x => x.Umlagekonto?.Original.Umlagefähig).ThenBy(x => x.Umlagekonto?.Bezeichnung).ToList();

            case SortierungUmlagekonten.NichtumlegbareUndNummer:
               return list_.OrderBy(x => x.Umlagekonto?.Original.Umlagefähig).ThenBy(x => x.Umlagekonto?.Nummer).ToList();

            case SortierungUmlagekonten.NichtumlegbareUndBezeichnung:
               return list_.OrderBy(x => x.Umlagekonto?.Original.Umlagefähig).ThenBy(x => x.Umlagekonto?.Bezeichnung).ToList();

            default:
               throw new ApplicationException("Sortierung ist nicht vorgesehen!");
         }
      }

      private List<Slave> GetData(Database db, List<Lib.Model.Abrechnungsdaten> abrDaten, int gebäudeId, Periode abrPeriode)
      {
         // Without allocation records no rows can be built, so the method fails early with a
         // message about missing owners.
         if (abrDaten.Count == 0) throw new ApplicationException("Der Einzelwirtschaftsplan kann nicht erstellt werden, da bisher keine Eigentümer in den Wohnungen erfasst wurden");

         if (abrDaten[0] == null) throw new NullReferenceException("abrechnungen.Count == 0 || abrechnungen[0] == null");

         // Accounts are loaded with keys and VAT as of the first record's AbrEnde; a null AbrEnde
         // falls back to DateTime's default value.
         List<Lib.Model.Umlagekonto> umlagekontos = new UmlagekontenManager(db).SelectByGebäudeMitSchlüsselnUndMwst(gebäudeId, abrDaten[0].AbrEnde.GetValueOrDefault());

         // Records are grouped by apartment and cost account. Ant1, Ant2, AntKostSchl1 and
         // AntKostSchl2 are summed, with null records counting 0. The totals GesAnt and
         // GesKostSchl, Typ and UmlageProzent come from the group's first record, and AnzahlMieter
         // is the group size. Example: two records for apartment 5 and account 12 with Ant1 3 and
         // 2 yield one row with Ant1 5 and AnzahlMieter 2.
         var data = abrDaten
            .Cast<Lib.Model.Abrechnungsdaten>()
            .GroupBy(abr => new { abr.WohnungId, abr.UmlagekontoId })
            .Select(g => new Slave()
            {
               Abrechnungsdaten = new Abrechnungsdaten(new Lib.Model.Abrechnungsdaten()
               {
                  WohnungId = g.Key.WohnungId,
                  UmlagekontoId = g.Key.UmlagekontoId,
                  Ant1 = g.Sum(x => x?.Ant1 ?? 0),
                  Ant2 = g.Sum(x => x?.Ant2 ?? 0),
                  AntKostSchl1 = g.Sum(x => x?.AntKostSchl1 ?? 0),
                  AntKostSchl2 = g.Sum(x => x?.AntKostSchl2 ?? 0),
                  GesAnt1 = g.ElementAt(0).GesAnt1,
                  GesAnt2 = g.ElementAt(0).GesAnt2,
                  GesKostSchl1 = g.ElementAt(0).GesKostSchl1,
                  GesKostSchl2 = g.ElementAt(0).GesKostSchl2,
                  Typ = g.ElementAt(0).Typ,
                  UmlageProzent = g.ElementAt(0).UmlageProzent
               }),
               AnzahlMieter = g.Count()
            }).ToList();


         List<Slave> erg = new List<Slave>();
         foreach (var slave in data)
         {
            Lib.Model.Umlagekonto umlagekonto = umlagekontos.Find(x => x != null && x.Id == slave.Abrechnungsdaten.UmlagekontoId);
            // Groups whose account is not among the loaded accounts are dropped from the result.
            if (umlagekonto != null)
            {
               if (umlagekonto.UmlageschlüsselId1.HasValue)
               {
                  // When TageBerücksichtigen is true for the key, the share and the total are
                  // divided by the days of the period; for example, Ant1 730 over a 365-day period
                  // becomes 2. Only the new model built in the grouping changes, not the plan's
                  // own records.
                  if (Constants.UmlageschlüsselIds.TageBerücksichtigen(umlagekonto.UmlageschlüsselId1.Value))
                  {
                     slave.Abrechnungsdaten.Original.GesAnt1 /= abrPeriode.Tage;
                     slave.Abrechnungsdaten.Original.Ant1 /= abrPeriode.Tage;
                  }
               }

               if (umlagekonto.UmlageschlüsselId2.HasValue)
               {
                  if (Constants.UmlageschlüsselIds.TageBerücksichtigen(umlagekonto.UmlageschlüsselId2.Value))
                  {
                     slave.Abrechnungsdaten.Original.GesAnt2 /= abrPeriode.Tage;
                     slave.Abrechnungsdaten.Original.Ant2 /= abrPeriode.Tage;
                  }
               }

               slave.Umlagekonto = new Umlagekonto(umlagekonto);
               erg.Add(slave);
            }
         }

         return erg;
      }
   }

   [Serializable]
   public class Master
   {
      /// <summary>
      /// Building, apartment and rows are required here; period, owner, administrator, system data
      /// and the flags are set through the object initializer in GetData_.
      /// </summary>
      public Master([NotNull] Gebäude gebäude, [NotNull] Wohnung wohnung, [NotNull] List<Slave> slaves)
      {
         Gebäude = gebäude;
         Wohnung = wohnung;
         Slave = slaves;
      }

      public double HausgeldGerundet { get; set; }

      public bool NurGesamt { get; set; }

      public EigentümerRep Eigentümer { get; set; }

      [NotNull] public Wohnung Wohnung { get; set; }

      [NotNull] public Gebäude Gebäude { get; set; }

      public Verwalter Verwalter { get; set; }

      public Systemdata System { get; set; }

      [NotNull] public List<Slave> Slave { get; set; }

      public Periode Periode { get; set; }
   }

   [Serializable]
   public class Slave
   {
      /// <summary>
      /// GetData only fills Abrechnungsdaten, AnzahlMieter and Umlagekonto; the other properties
      /// stay at their defaults there.
      /// </summary>
      public int? Typ { get; set; }

      public string Bezeichnung1 { get; set; }

      public string Bezeichnung2 { get; set; }

      public string Bezeichnung3 { get; set; }

      public double? Sum11 { get; set; }

      public double? Sum12 { get; set; }

      public double? Sum21 { get; set; }

      public double? Sum22 { get; set; }

      public double ZuZahlen { get; set; }

      /// <summary>
      /// Number of allocation records merged into this row by the grouping in GetData.
      /// </summary>
      public int AnzahlMieter { get; set; }

      public Abrechnungsdaten Abrechnungsdaten { get; set; }  // Original Abrechnungsdaten

      public Umlagekonto Umlagekonto { get; set; }   // Original Umlagekonto

      public override string ToString()
      {
         // Debug text with the four sums and the account number; the null-conditional keeps it
         // working before Umlagekonto is assigned.
         return $"Sum11:{Sum11}, Sum12:{Sum12}, Sum21:{Sum21}, Sum22:{Sum22}, UmlNr={Umlagekonto?.Nummer}";
      }
   }
}
