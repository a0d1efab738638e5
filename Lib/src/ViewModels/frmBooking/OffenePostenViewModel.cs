/*
 * Presents open items (OffenePosten) as grid rows, with the account holder's name and the flat
 * label resolved from a list of flats. GetList builds one row per item through GetBezeichnungen,
 * GetCollection wraps that list in a BindingList, and the remaining columns read through the
 * wrapped item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Lib.Model;

namespace Lib.ViewModels.frmBooking
{
   public class OffenePostenViewModel
   {
      private readonly OffenePosten _offenePosten;

      public OffenePostenViewModel()
      {
      }

      public OffenePostenViewModel(OffenePosten offenePosten, string konto, string wohnung)
      {
         _offenePosten = offenePosten;
         Konto = konto;
         Wohnung = wohnung;
      }

      [Browsable(false)]
      public OffenePosten Original => _offenePosten;

      public string Monat => _offenePosten.Monat;

      public DateTime Mahnen => _offenePosten.Mahndatum;

      public DateTime Fällig => _offenePosten.FälligAm;

      public double Betrag => _offenePosten.Betrag;

      public int Mahnstufe => _offenePosten.Mahnstufe;
      public string Einnahmeart => _offenePosten.EinnahmeartString();
      public string Konto { get; }

      public string Wohnung { get; }


      public static BindingList<OffenePostenViewModel> GetCollection(List<OffenePosten> list, List<Wohnung> wohnungen)
      {
         return new BindingList<OffenePostenViewModel>(GetList(list, wohnungen));
      }

      public static List<OffenePostenViewModel> GetList(List<OffenePosten> list, List<Wohnung> wohnungen)
      {
         var liste = new List<OffenePostenViewModel>();
         foreach (var posten in list)
         {
            var bezeichnung = GetBezeichnungen(posten, wohnungen);
            liste.Add(new OffenePostenViewModel(posten, bezeichnung.Item1, bezeichnung.Item2));
         }
         return liste;
      }

      /// <summary>
      /// Searches the flats in order and stops at the first hit. An item with an EigentümerId is
      /// matched only against owners, and a flat without that owner is skipped; otherwise tenants
      /// are matched by MieterId. With no hit both strings stay empty. Each flat's Eigentümers and
      /// Mieters lists are used without null checks, so they must be filled.
      /// </summary>
      private static Tuple<string, string> GetBezeichnungen(OffenePosten posten, List<Wohnung> wohnungen)
      {
         var konto = "";
         var wohnung = "";
         foreach (var w in wohnungen)
         {
            if (posten.EigentümerId != null)
            {
               var eig = w.Eigentümers.Find(x => x.Id == posten.EigentümerId);
               if (eig == null) continue;

               konto = eig.Bezeichnung;
               wohnung = w.Bezeichnung;
               break;
            }

            var mieter = w.Mieters.Find(x => x.Id == posten.MieterId);
            if (mieter != null)
            {
               konto = mieter.Bezeichnung;
               wohnung = w.Bezeichnung;
               break;
            }
         }

         return new Tuple<string, string>(konto, wohnung);
      }
   }
}
