/*
 * Builds an owner list grouped by building. GetData_ picks either the one requested building or
 * the buildings from SelectSortiertAktive, takes every owner row from GetSlaves and assigns each
 * row to the building of its apartment, leaving out buildings without rows. GetSlaves joins each
 * owner with its apartment, bank account and payment-method text, optionally keeps only owners
 * whose period contains today, and sorts the rows. GetData runs this on a freshly opened database
 * and stores the result via SaveData before returning it.
 */
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lib.Reports.EigentümerlisteGeb
{
   public class EigentümerlisteGebTask : BaseAbrechnungTask
   {
      [NotNull]
      public List<Master> GetData(int? gebäudeId, bool nurAktuell)
      {
         List<Master> data;
         using (Database db = DatabaseFactory.CreateDatabase())
         {
            db.Open();
            data = GetData_(db, gebäudeId, nurAktuell);
            SaveData(data);
         }

         return data;
      }

      protected override string GetFileName()
      {
         return "EigentümerlisteGeb.bin";
      }


      [NotNull]
      public List<Master> GetData_(Database db, int? gebäudeId, bool nurAktuell)
      {
         List<Master> data = new List<Master>();

         var gm = new GebäudenManager(db);                                        // GebäudeID ist evtl. nicht aktiv
         // With no id the buildings come from SelectSortiertAktive, while GetSlaves loads owners
         // without a building filter, so owners whose apartment's building is not in that list are
         // dropped at the FindAll below.
         List<Lib.Model.Gebäude> gebäudes = gebäudeId.HasValue ? new List<Lib.Model.Gebäude>() { gm.Select(gebäudeId.Value, false) } : gm.SelectSortiertAktive();

         List<Slave> slaves = GetSlaves(db, gebäudeId, nurAktuell);

         foreach (Lib.Model.Gebäude gebäude in gebäudes)
         {
            // FindAll keeps the order of the already sorted rows, so each building's rows stay
            // ordered by apartment and then by start date.
            List<Slave> daten = slaves.FindAll(x => x?.Wohnung != null && x.Wohnung.GebäudeId == gebäude.Id);
            if (daten.Count > 0)
            {
               Master dataM = new Master()
               {
                  Gebäude = new GebäudeBase(gebäude),
                  Slave = daten,
               };

               data.Add(dataM);
            }
         }

         return data;
      }

      [NotNull]
      private List<Slave> GetSlaves(Database db, int? gebäudeId, bool nurAktuell)
      {
         List<Slave> erg = new List<Slave>();
         var im = new EigentümerManager(db);
         var wm = new WohnungenManager(db);

         List<Lib.Model.Wohnung> wohnungs = !gebäudeId.HasValue ? wm.Select() : wm.SelectByGebäude(gebäudeId.Value, false);
         List<Eigentümer> eigentümers = !gebäudeId.HasValue ? im.SelectKomplett() : im.SelectByGebäudeKomplett(gebäudeId.Value);
         if (nurAktuell)
         {
            eigentümers = eigentümers.FindAll(x => x != null && x.Periode.IstInPeriode(DateTime.Today));
         }

         // Accounts and payment methods are loaded once before the loop and matched in memory by
         // id for every owner.
         List<Lib.Model.Bankkonto> bankkontos = new BankkontenManager(db).Select();
         List<Zahlungsart> zahlungsarten = new ZahlungsartenManager(db).Select();

         foreach (Eigentümer eigentümer in eigentümers)
         {
            Lib.Model.Wohnung wohnung = wohnungs.Find(x => x != null && x.Id == eigentümer.WohnungId);
            Lib.Model.Bankkonto bankkonto = bankkontos.Find(x => x != null && x.Id == eigentümer.BankkontoId);
            string zahlungsart = ZahlungsartenManager.GetZahlungsart(zahlungsarten, eigentümer.ZahlungsartId);
            Slave slave = new Slave(new Wohnung(wohnung), new EigentümerRep(eigentümer, zahlungsart), new Bankkonto(bankkonto));
            erg.Add(slave);
         }


         // Rows are ordered by apartment name with number and then by the owner's start date, so
         // earlier owners of the same apartment come first.
         erg = erg.OrderBy(x => x?.Wohnung?.BezeichnungMitNummer).ThenBy(x => x?.Eigentümer?.Von).ToList();

         return erg;
      }
   }


   [Serializable]
   public class Master
   {
      public GebäudeBase Gebäude { get; set; }
      public List<Slave> Slave { get; set; }
   }

   [Serializable]
   public class Slave
   {
      public Slave(Wohnung wohnung, EigentümerRep eigentümer, Bankkonto bankkonto)
      {
         Wohnung = wohnung;
         Eigentümer = eigentümer;
         Bankkonto = bankkonto;
      }

      /// <summary>
      /// Falls back to the owner's BezeichnungFürBank when the account's Kontoinhaber is null or
      /// empty; both Bankkonto and Eigentümer must be non-null for this getter.
      /// </summary>
      public string Kontoinhaber { get => string.IsNullOrEmpty(Bankkonto.Kontoinhaber) ? Eigentümer.BezeichnungFürBank : Bankkonto.Kontoinhaber; }

      public Wohnung Wohnung { get; }
      public EigentümerRep Eigentümer { get; }
      public Bankkonto Bankkonto { get; }

   }
}
