/*
 * Wraps income bookings as grid rows, adding a resolved bank account text and, for reserve income,
 * the name of the building reserve account. GetList fills both strings from the given lists, and
 * the remaining columns read through Original.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lib.Annotations;
using Lib.Enums;
using Lib.Model;

namespace Lib.ViewModels.frmBooking
{
   public class Einnahmen : BuchungView
   {
      [DisplayName("Buchen für")]
      public DateTime Buchungsdatum => Original.Buchungsdatum;

      public DateTime Datum => Original.Erfassungsdatum;

      public string Beleg => Original.Beleg;

      public double Betrag => Original.Betrag;

      public string Text => Original.Buchungstext;

      /// <summary>
      /// IstForderung decides the label: a claim reads "Forderung", anything else "Zahlung".
      /// </summary>
      public string Buchungsart => Original.IstForderung ? "Forderung" : "Zahlung";

      public string Einnahmeart => Original.Einnahmeart.ToString();

      public string Bankkonto { get; }

      public string Rücklagenkonto { get; }

      public Einnahmen([NotNull] Buchung buchung, string bankkonto, string rücklagenkonto) : base(buchung)
      {
         Bankkonto = bankkonto;
         Rücklagenkonto = rücklagenkonto;
      }

      [NotNull]
      public static List<Einnahmen> GetList([NotNull]List<Buchung> buchungen, [NotNull] List<Bankkonto> bankkonten, List<Gebäudekonto> rücklagen)
      {
         var ausgaben = new List<Einnahmen>();

         foreach (var buchung in buchungen.Where(x => x != null))
         {
            string bankkonto = "";
            string rücklage = "";

            if (buchung.BankkontoId != null)
            {
               var finanzkonto = bankkonten.Find(x => x != null && x.Id == buchung.BankkontoId);
               if (finanzkonto != null) bankkonto = finanzkonto.DisplayTextohneSaldo;
            }

            rücklage = "";
            // The reserve account is looked up only for bookings whose Einnahmeart is Rücklage and
            // whose GebäudekontoId is set; all other bookings keep an empty reserve string.
            if (rücklagen != null && buchung.Einnahmeart == EinnahmeArt.Rücklage)
            {
               if (buchung.GebäudekontoId != null)
               {
                  var finanzkonto = rücklagen.Find(x => x.Id == buchung.GebäudekontoId);
                  if (finanzkonto != null) rücklage = finanzkonto.Bezeichnung;
               }
            }

            ausgaben.Add(new Einnahmen(buchung, bankkonto, rücklage));
         }
         return ausgaben;
      }
   }
}
