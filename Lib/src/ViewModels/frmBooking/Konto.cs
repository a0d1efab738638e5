/*
 * Describes one booking account of a flat, either a tenant or an owner, for selection lists.
 * GetList builds one Konto per tenant and per owner of a Wohnung, copying names, dates, address
 * and the flat label. Typ and BezeichnungVoll derive the display text from which id is set, and
 * SelectBuchungen loads the account's bookings through BuchungenManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.frmBooking
{
   public class Konto
   {
      private Wohnung _wohnung;

      /// <summary>
      /// MieterId is checked first, so an entry with both ids set reports "Mieter"; with neither
      /// set the type is empty.
      /// </summary>
      public string Typ
      {
         get
         {
            if (MieterId != null)
               return "Mieter";

            return EigentümerId != null ? "Eigentümer" : "";
         }
      }

      public int? MieterId { get; set; }

      public int? EigentümerId { get; set; }

      public string Name { get; set; }

      public DateTime? Von { get; set; }

      public DateTime? Bis { get; set; }

      public string Wohnung { get; set; }

      public string Bezeichnung { get; set; }

      public string BezeichnungVoll => GetBezeichnungVoll();

      public Adresse Adresse { get; set; }

      [Browsable(false)]
      public Wohnung WohnungObjekt => _wohnung;

      [Browsable(false)]
      public bool IstMieter => MieterId != null;

      /// <summary>
      /// Needs at least one id, and the tenant id wins when both are set: MieterId 7 with
      /// EigentümerId 3 queries Mieter account 7. nichtStornierte goes to SelectByKonto unchanged.
      /// </summary>
      public List<Buchung> SelectBuchungen(Database database, bool nichtStornierte)
      {
         if (MieterId == null && EigentümerId == null)
            throw new ApplicationException(@"MieterId oder EigentümerId müssen ausgefüllt sein!");

         var type = MieterId == null
            ? BuchungskontoType.Eigentümer
            : BuchungskontoType.Mieter;

         var id = MieterId ?? EigentümerId.GetValueOrDefault();
         var manager = new BuchungenManager(database);
         return manager.SelectByKonto(type, id, nichtStornierte);
      }

      private string GetBezeichnungVoll()
      {
         var typText = Typ;
         // The separator appears only when there is a type, giving "Mieter: " plus Bezeichnung, or
         // Bezeichnung alone when the type is empty.
         var leer = string.IsNullOrEmpty(typText) ? "" : ": ";

         return typText + leer + Bezeichnung;
      }

      /// <summary>
      /// Tenants come first, then owners, each in the order of the flat's lists; a null list throws
      /// a NullReferenceException naming that list.
      /// </summary>
      public static List<Konto> GetList(Wohnung wohnung)
      {
         var konten = new List<Konto>();
         if (wohnung.Mieters == null) throw new NullReferenceException("wohnung.Mieters");
         if (wohnung.Eigentümers == null) throw new NullReferenceException("wohnung.Eigentümers");

         foreach (var mieter in wohnung.Mieters)
         {
            var konto = new Konto
            {
               MieterId = mieter.Id,
               Name = mieter.BezeichnungOhneDatum,
               Von = mieter.Von,
               Bis = mieter.Bis,
               Bezeichnung = mieter.Bezeichnung,
               Wohnung = wohnung.BezeichnungMitNummer,
               _wohnung = wohnung,
               Adresse = mieter.Adresse
            };
            konten.Add(konto);
         }
         foreach (var eigentümer in wohnung.Eigentümers)
         {
            var konto = new Konto
            {
               EigentümerId = eigentümer.Id,
               Name = eigentümer.BezeichnungOhneDatum,
               Von = eigentümer.Von,
               Bis = eigentümer.Bis,
               Bezeichnung = eigentümer.Bezeichnung,
               Wohnung = wohnung.BezeichnungMitNummer,
               _wohnung = wohnung,
               Adresse = eigentümer.Adresse
            };

            konten.Add(konto);
         }

         return konten;
      }

      public override string ToString()
      {
         return BezeichnungVoll;
      }
   }
}
