/*
 * Wraps special bookings (openings, repayments, back payments, bank entries, dunning fees, special
 * payments and levies) as grid rows. GetArt and GetArtDerSonderzahlung turn the booking's
 * Einnahmeart, IstForderung and amount sign into display labels. GetList resolves the bank account
 * text and, for levies booked to the reserve, the reserve account name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lib.Annotations;
using Lib.Enums;
using Lib.Model;
using Lib.Parameters;

namespace Lib.ViewModels.frmBooking
{
   public class Sonderbuchung : BuchungView
   {
      [DisplayName("Buchen für")]
      public DateTime Buchungsdatum => Original.Buchungsdatum;

      public DateTime Datum => Original.Erfassungsdatum;

      public string Beleg => Original.Beleg;

      public double Betrag => Original.Betrag;

      public string Text => Original.Buchungstext;

      public string Buchungsart => GetArt(Original);

      [DisplayName("Art der Sonderzahlung")]
      public string ArtDerSonderzahlung => GetArtDerSonderzahlung(Original);

      public string Bankkonto { get; }

      public string Rücklagenkonto { get; }

      public int? BuchungszielId => Original.BuchungszielId;

      /// <summary>
      /// rücklage defaults to null, so a row built without it has a null Rücklagenkonto, while
      /// GetList always passes a string.
      /// </summary>
      public Sonderbuchung(Buchung buchung, string bankkonto, string rücklage = null) : base(buchung)
      {
         Bankkonto = bankkonto;
         Rücklagenkonto = rücklage;
      }

      /// <summary>
      /// For Zahlung, a claim is "Eröffnung"; a payment is "Rückzahlung" when the amount is
      /// negative, such as -50, and "Nachzahlung" otherwise, including 0. Any Einnahmeart not
      /// listed throws an ApplicationException, and Buchungsart calls this on every read.
      /// </summary>
      public static string GetArt([NotNull] Buchung buchung)
      {
         switch (buchung.Einnahmeart)
         {
            case EinnahmeArt.Zahlung:
               return buchung.IstForderung 
                  ? "Eröffnung"
                  : buchung.Betrag < 0 
                     ? "Rückzahlung" 
                     : "Nachzahlung";

            case EinnahmeArt.Bank:
               return "Bank";
            case EinnahmeArt.Mahngebühr:
               return buchung.IstForderung ? "Mahngebühr Forderung" : "Mahngebühr Zahlung";

            case EinnahmeArt.Sonderzahlung:
            case EinnahmeArt.Sonderumlage:
               return buchung.IstForderung ? "Forderung" : "Zahlung";
            default:
               throw new ApplicationException($@"Einnahmeart {buchung.Einnahmeart} ist für Sonderbuchung nicht vorgesehen!");
         }
      }

      /// <summary>
      /// Yields "Sonderzahlung", or for a levy the type name followed by its kind, with Sonstiges
      /// shown as "sonstige", as in "Sonderumlage sonstige"; any other type gives an empty string.
      /// </summary>
      private static string GetArtDerSonderzahlung(Buchung buchung)
      {
         if (buchung.Einnahmeart == EinnahmeArt.Sonderzahlung)
            return EinnahmeArt.Sonderzahlung.ToString();
         if (buchung.Einnahmeart == EinnahmeArt.Sonderumlage)
         {
            var sart = buchung.EinnahmeartSonderumlage == EinnahmeArt.Sonstiges 
               ? "sonstige" 
               : buchung.EinnahmeartSonderumlage.ToString();

            return $@"{buchung.Einnahmeart} {sart}";
         }
         return "";
      }

      [NotNull]
      public static List<Sonderbuchung> GetList([NotNull]List<Buchung> buchungen, List<Bankkonto> bankkonten, List<Gebäudekonto> rücklagen = null)
      {
         var ausgaben = new List<Sonderbuchung>();

         foreach (var buchung in buchungen.Where(x => x != null))
         {
            var bankkonto = "";
            var rücklage = "";

            if (buchung.BankkontoId != null)
            {
               var finanzkonto = bankkonten.Find(x => x.Id == buchung.BankkontoId);
               if (finanzkonto != null) bankkonto = finanzkonto.DisplayTextohneSaldo;
            }

            rücklage = "";
            // The reserve test uses EinnahmeartSonderumlage, the kind of levy, not Einnahmeart
            // itself.
            if (rücklagen != null && buchung.EinnahmeartSonderumlage == EinnahmeArt.Rücklage)
            {
               if (buchung.GebäudekontoId != null)
               {
                  var finanzkonto = rücklagen.Find(x => x.Id == buchung.GebäudekontoId);
                  if (finanzkonto != null) rücklage = finanzkonto.Bezeichnung;
               }
            }

            ausgaben.Add(new Sonderbuchung(buchung, bankkonto, rücklage));
         }
         return ausgaben;
      }

   }
}
