/*
 * Wraps expense bookings (Buchung) as read-only grid rows that add two resolved display strings:
 * the allocation account number and the bank account text. GetList and GetCollection skip null
 * bookings, look up each booking's UmlagekontoId and BankkontoId in the given lists and pass the
 * strings they find to the constructor. Every other column reads straight through Original from
 * the BuchungView base.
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
   public class Ausgaben : BuchungView
   {
      [DisplayName("Buchen für")]
      public DateTime Buchungsdatum => Original.Buchungsdatum;

      public DateTime Datum => Original.Erfassungsdatum;

      public string Beleg => Original.Beleg;

      public double Betrag => Original.Betrag;

      public double Menge => Original.Menge;

      public string Text => Original.Buchungstext;

      [DisplayName("§ 35a")]
      public double? HndValue => Original.HndValue ?? 0;

      public double? Gesamtkosten => Original.Gesamtbetrag;

      public string Konto { get; }

      public string Bankkonto { get; }

      /// <summary>
      /// kontoNr and bankkonto are stored as given; the list builders pass an empty string when no
      /// match is found.
      /// </summary>
      public Ausgaben([NotNull] Buchung buchung, string kontoNr, string bankkonto) : base(buchung)
      {
         Konto = kontoNr;
         Bankkonto = bankkonto;
      }

      [NotNull]
      public static List<Ausgaben> GetList([NotNull]List<Buchung> buchungen, [NotNull] List<Umlagekonto> umlagekontos, [NotNull] List<Bankkonto> bankkonten)
      {
         var ausgaben = new List<Ausgaben>();

         foreach (var buchung in buchungen.Where(x => x != null))
         {
            var umlagekonto = "";
            var bankkonto = "";

            //Kontonummer aus Liste holen
            if (buchung.UmlagekontoId != null)
            {
               // Find returns the first match, so with duplicate ids the earliest account in the
               // list wins.
               var umlageKonto = umlagekontos.Find(x => x != null && x.Id == buchung.UmlagekontoId);
               if (umlageKonto != null) umlagekonto = umlageKonto.Nummer;
            }

            if (buchung.BankkontoId != null)
            {
               var finanzkonto = bankkonten.Find(x => x != null && x.Id == buchung.BankkontoId);
               if (finanzkonto != null)
                  bankkonto = finanzkonto.DisplayTextohneSaldo;
            }

            ausgaben.Add(new Ausgaben(buchung, umlagekonto, bankkonto));
         }
         return ausgaben;
      }

      /// <summary>
      /// Builds the same rows as GetList, with the same lookup rules, but into a BindingList for
      /// direct data binding.
      /// </summary>
      public static BindingList<Ausgaben> GetCollection([NotNull]List<Buchung> buchungen, [NotNull] List<Umlagekonto> umlagekontos, [NotNull] List<Bankkonto> bankkonten)
      {
         var collection = new BindingList<Ausgaben>();

         foreach (var buchung in buchungen.Where(x => x != null))
         {
            var umlagekonto = "";
            var bankkonto = "";

            //Kontonummer aus Liste holen
            if (buchung.UmlagekontoId != null)
            {
               var umlageKonto = umlagekontos.Find(
                  x => x != null && x.Id == buchung.UmlagekontoId);

               if (umlageKonto != null)
                  umlagekonto = umlageKonto.Nummer;
            }

            if (buchung.BankkontoId != null)
            {
               var finanzkonto = bankkonten.Find(
                  x => x != null && x.Id == buchung.BankkontoId);
               if (finanzkonto != null)
                  bankkonto = finanzkonto.DisplayTextohneSaldo;
            }

            collection.Add(new Ausgaben(buchung, umlagekonto, bankkonto));
         }
         return collection;

      }
   }
}
