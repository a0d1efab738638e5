/*
 * Turns the resolution-value preview into apartment cost records and writes them with
 * WohnungskostenManager.Update. It also lists the distinct cost accounts of an
 * Einzelwirtschaftsplan result for mapping resolutions. GetZuordnungen relies on
 * GetUmlagekontenDistinct, which only considers rows whose Abrechnungsdaten.Typ is 60.
 */
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.DlgBeschlussÜbernehmen;
using System.Collections.Generic;
using System.Linq;

namespace Lib.Reports.Einzelwirtschaftsplan
{
   public class BeschlusswerteHelper
   {
      public static void BeschlusswerteÜbernehmen(Database database, [NotNull] List<BeschlusswertVorschau> data)
      {
         List<Wohnungskosten> kosten = GetWohnungskosten(data);
         var wkm = new WohnungskostenManager(database);
         wkm.Update(kosten);
      }

      [NotNull]
      private static List<Wohnungskosten> GetWohnungskosten([NotNull] List<BeschlusswertVorschau> list)
      {
         List<Wohnungskosten> erg = new List<Wohnungskosten>();

         foreach (var x in list.FindAll(x => x != null && x.Übernehmen == true))
         {
            // For a conflict the existing record KostenAlt is reused and its Betrag is overwritten
            // with the preview amount, so the preview's KostenAlt object changes in place;
            // otherwise the new record KostenNeu is written.
            if (x.IstKonflikt)
            {
               Wohnungskosten w = x.KostenAlt;
               w.Betrag = x.Betrag;
               erg.Add(w);
            }
            else
            {
               erg.Add(x.KostenNeu);
            }
         }

         return erg;
      }

      [NotNull]
      private static List<Lib.Model.Umlagekonto> GetUmlagekontenDistinct([NotNull] List<Master> data)
      {
         List<Lib.Model.Umlagekonto> umlagekontos = new List<Lib.Model.Umlagekonto>();

         foreach (var x in data.Where(x => x != null))
         {
            foreach (Slave slave in x.Slave.FindAll(s => s?.Abrechnungsdaten != null && s.Abrechnungsdaten.Typ == 60))
            {
               // Accounts are compared by Id, so each appears once, in the order of its first
               // occurrence across all masters.
               if (umlagekontos.Exists(u => u != null && u.Id == slave.Umlagekonto.Original.Id) == false)
                  umlagekontos.Add(slave.Umlagekonto.Original);
            }
         }

         return umlagekontos;
      }


      [NotNull]
      public static List<BeschlussZuordnung> GetZuordnungen([NotNull] List<Master> data)
      {
         var erg = new List<BeschlussZuordnung>();
         foreach (var x in GetUmlagekontenDistinct(data))
         {
            erg.Add(new BeschlussZuordnung() { UmlagekontoId = x.Id, Bezeichnung = x.BezeichnungMitNummer });
         }

         return erg;
      }

   }
}
