/*
 * Loads lookup tables from the database and joins them onto model objects for mail-merge letters.
 * Each public method reads its whole table once through a manager's Select, then matches in memory
 * for each input item and skips null items. Apartments get their floor and object type set.
 * Buildings get up to three bank accounts resolved into Gebäudekonten. Apartments also get the
 * cost entries valid at a reference date bundled into AlleKosten through GetKosten, the shared
 * selection rule.
 */
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.Reports.Serienbriefe
{
   public static class TaskHelper
   {
      /// <summary>
      /// Mutates the given apartments in place. An id with no matching row sets that reference to
      /// null, because List.Find returns null when nothing matches.
      /// </summary>
      public static void FillWohnungenMitEtagenUndObjekttypen([NotNull] List<Model.Wohnung> wohnungen, Database db)
      {
         List<Etage> etagen = new EtagenManager(db).Select();
         List<Objekttyp> objekttypen = new ObjekttypManager(db).Select();
         foreach (Model.Wohnung wohnung in wohnungen.Where(x => x != null))
         {
            if (wohnung.ObjekttypId.HasValue)
               wohnung.Objekttyp = objekttypen.Find(x => x != null && x.Id == wohnung.ObjekttypId.Value);
            if (wohnung.EtageId.HasValue)
               wohnung.Etage = etagen.Find(x => x != null && x.Id == wohnung.EtageId.Value);
         }
      }

      [NotNull]
      public static List<Reports.Serienbriefe.Gebäudekonten> GetGebäudeKonten([NotNull] List<Model.Gebäude> gebäuden, [NotNull] List<Model.Bankkonto> bankkonten, Database db)
      {
         var result = new List<Reports.Serienbriefe.Gebäudekonten>();
         List<Gebäudekonto> gebäudekonten = new GebäudekontenManager(db).Select();

         foreach (Model.Gebäude gebäude in gebäuden.Where(x => x != null))
         {
            Model.Bankkonto hauptkonto = null;
            Model.Bankkonto rücklagekonto = null;
            Model.Bankkonto rücklagekonto2 = null;

            // The main account is the first entry flagged Hauptkonto. The reserve accounts are the
            // first two entries of type Rücklage, in the order the manager returned them, and any
            // further reserve entries are ignored.
            List<Gebäudekonto> geKonten = gebäudekonten.FindAll(x => x?.GebäudeId == gebäude.Id);
            Gebäudekonto haupt = geKonten.Find(x => x != null && x.Hauptkonto);
            List<Gebäudekonto> rücklagen = geKonten.FindAll(x => x != null && x.Typ == GebäudekontoTyp.Rücklage);

            // A BankkontoId with no matching account in bankkonten leaves that slot null, which
            // Gebäudekonten then replaces with an empty account.
            if (haupt != null)
               hauptkonto = bankkonten.Find(x => x != null && x.Id == haupt.BankkontoId);
            if (rücklagen.Count > 0 && rücklagen[0] != null)
               rücklagekonto = bankkonten.Find(x => x != null && x.Id == rücklagen[0].BankkontoId);
            if (rücklagen.Count > 1 && rücklagen[1] != null)
               rücklagekonto2 = bankkonten.Find(x => x != null && x.Id == rücklagen[1].BankkontoId);
            result.Add(new Reports.Serienbriefe.Gebäudekonten(gebäude.Id, hauptkonto, rücklagekonto, rücklagekonto2));
         }
         return result;
      }

      [NotNull]
      public static List<AlleKosten> GetWohnungskosten([NotNull] List<Model.Wohnung> wohnungen, System.DateTime bezugsdatum, Database db)
      {
         var alleKostenList = new List<AlleKosten>();

         var allWohnungsKosten = new WohnungskostenManager(db).Select();
         foreach (Model.Wohnung wohnung in wohnungen.Where(x => x != null))
         {
            // Every non-null apartment yields one AlleKosten, in input order, even when it has no
            // cost entries at all.
            AlleKosten alleKosten = GetAlleKosten(wohnung.Id, allWohnungsKosten, bezugsdatum);
            alleKostenList.Add(alleKosten);
         }
         return alleKostenList;
      }

      private static AlleKosten GetAlleKosten(int wohnungId, [NotNull] List<Wohnungskosten> list, System.DateTime bezugsdatum)
      {
         List<Wohnungskosten> wKosten = list.FindAll(x => x != null && x.WohnungId == wohnungId);

         Kosten hausgeld = GetKosten(wKosten, EinnahmeArt.Hausgeld, bezugsdatum);
         Kosten miete = GetKosten(wKosten, EinnahmeArt.Miete, bezugsdatum);
         Kosten garage = GetKosten(wKosten, EinnahmeArt.Garage, bezugsdatum);
         Kosten nebenkostenvorauszahlung = GetKosten(wKosten, EinnahmeArt.Nebenkosten, bezugsdatum);
         Kosten heizkostenvorauszahlung = GetKosten(wKosten, EinnahmeArt.Heizkosten, bezugsdatum);
         // GetRücklagen always returns exactly two items, so the indices 0 and 1 below always
         // exist.
         List<Kosten> rücklagen = GetRücklagen(wKosten, bezugsdatum);

         return new AlleKosten(wohnungId, hausgeld, rücklagen[0], rücklagen[1], miete, garage, nebenkostenvorauszahlung, heizkostenvorauszahlung);
      }

      [NotNull]
      private static List<Kosten> GetRücklagen([NotNull] List<Wohnungskosten> wKosten, System.DateTime bezugsdatum)
      {
         Kosten rücklage1 = new Kosten(null, null);
         Kosten rücklage2 = new Kosten(null, null);
         List<Wohnungskosten> rüList = wKosten.FindAll(x => x != null && x.Typ == EinnahmeArt.Rücklage);
         List<int?> ids = rüList.Select(x => x.GebäudekontoId).Distinct().ToList();
         if (ids.Count > 0)
            rücklage1 = GetKosten(rüList.FindAll(x => x != null && x.GebäudekontoId == ids[0]), EinnahmeArt.Rücklage, bezugsdatum);
         if (ids.Count > 1)
            rücklage2 = GetKosten(rüList.FindAll(x => x != null && x.GebäudekontoId == ids[1]), EinnahmeArt.Rücklage, bezugsdatum);
         return new List<Kosten> { rücklage1, rücklage2 };
      }

      private static Kosten GetKosten([NotNull] List<Wohnungskosten> wKosten, EinnahmeArt art, System.DateTime datum)
      {
         List<Wohnungskosten> wKostenSortiert = wKosten.FindAll(x => x != null && x.Typ == art);
         // Sort uses the default comparer of Wohnungskosten. Find then takes the first entry in
         // that order whose GültigAb is on or before datum, so which entry wins depends on that
         // comparison.
         wKostenSortiert.Sort();
         Wohnungskosten kosten = wKostenSortiert.Find(x => x != null && x.GültigAb <= datum);
         if (kosten != null)
            return new Kosten(kosten.Betrag, kosten.GültigAb);
         // With no entry of this type valid by datum, both values of the returned Kosten are null.
         return new Kosten(null, null);
      }
   }
}
