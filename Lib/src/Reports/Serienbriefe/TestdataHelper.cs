/*
 * Static factory methods return sample model objects that fill mail-merge templates for previews:
 * an address, a cost set, several bank accounts, a manager, a tenant, an owner, a building and a
 * flat. Each call builds a new instance, so a caller may change what it gets without affecting
 * later calls. The methods share no state and need no call order. Properties a method does not set
 * keep their defaults.
 */
using System;
using Lib.Annotations;
using Lib.Model;
using Lib.Enums;

namespace Lib.Reports.Serienbriefe
{
   using Adresse = Lib.Model.Adresse;

   /// <summary>
   /// Sample objects for template previews; the text values name their own field so each merge
   /// field can be spotted.
   /// </summary>
   public class TestdataHelper
   {
      /// <summary>
      /// Every text property of the address holds a copy of its own property name, so a preview
      /// shows which merge field fills each spot.
      /// </summary>
      public static Adresse GetAdresse()
      {
         return new Model.Adresse
         {
            Anrede = "anrede",
            AnredeFrei = "anredeFrei",
            BriefanredeFrei = "briefanredeFrei",
            Firma = "firma",
            Vorname = "vorname",
            Nachname = "nachname",
            Strasse1 = "strasse1",
            Strasse2 = "strasse2",
            Plz1 = "plz1",
            Plz2 = "plz2",
            Ort1 = "ort1",
            Land1 = "land1",
            Ort2 = "ort2",
            Land2 = "land2",
            Telefon1 = "telefon1",
            Telefon2 = "telefon2",
            TelefonGeschäftlich1 = "telefonGeschäftlich1",
            TelefonGeschäftlich2 = "telefonGeschäftlich2",
            Telefax1 = "telefax1",
            Telefax2 = "telefax2",
            Mobil1 = "mobil1",
            Mobil2 = "mobil2",
            Email1 = "email1",
            Email2 = "email2",
            EmailGeschäftlich1 = "EmailGeschäftlich1",
            EmailGeschäftlich2 = "EmailGeschäftlich2",
            Web1 = "web1",
            Web2 = "web2",
            Notiz = "notiz"
         };
      }

      /// <summary>
      /// Each amount is distinct (1 to 7) so a preview shows which field lands where; all dates are
      /// today.
      /// </summary>
      public static AlleKosten GetAlleKosten()
      {
         var kosten = new Kosten(1, DateTime.Today);
         var rücklagen = new Kosten(2, DateTime.Today);
         var rücklagen2 = new Kosten(3, DateTime.Today);
         var miete = new Kosten(4, DateTime.Today);
         var garage = new Kosten(5, DateTime.Today);
         var nebenkosten = new Kosten(6, DateTime.Today);
         var heizkosten = new Kosten(7, DateTime.Today);
         // The costs are passed in the order kosten, rücklagen, rücklagen2, miete, garage,
         // nebenkosten, heizkosten. So in a preview the amount 4 marks where the rent goes and 7
         // where the heating costs go.
         var result = new AlleKosten(1, kosten, rücklagen, rücklagen2, miete, garage, nebenkosten, heizkosten);
         return result;
      }

      /// <summary>
      /// Each value is the field name, a colon and the account name. A preview then shows both the
      /// field and which of the three building accounts it came from.
      /// </summary>
      public static Model.Bankkonto GetBankkontoGebäudeRücklage1()
      {
         return new Model.Bankkonto
         {
            Bic = "Bic:Gebäude-Rücklage1",
            Iban = "Iban: Gebäude-Rücklage1",
            Kontoinhaber = "Kontoinhaber:Gebäude-Rücklage1",
            Institut = "Institut:Gebäude-Rücklage1"
         };
      }

      /// <summary>
      /// The values name Gebäude-Rücklage2, which keeps this account apart from the one built by
      /// GetBankkontoGebäudeRücklage1 in a preview.
      /// </summary>
      [NotNull]
      public static Model.Bankkonto GetBankkontoGebäudeRücklage12()
      {
         return new Model.Bankkonto
         {
            Bic = "Bic:Gebäude-Rücklage2",
            Iban = "Iban: Gebäude-Rücklage2",
            Kontoinhaber = "Kontoinhaber:Gebäude-Rücklage2",
            Institut = "Institut:Gebäude-Rücklage2"
         };
      }

      /// <summary>
      /// The values carry the label Gebäude-Hauptkonto, for fields that take the building's main
      /// account.
      /// </summary>
      [NotNull]
      public static Model.Bankkonto GetBankkontoHauptGebäude()
      {
         return new Model.Bankkonto
         {
            Bic = "Bic:Gebäude-Hauptkonto",
            Iban = "Iban: Gebäude-Hauptkonto",
            Kontoinhaber = "Kontoinhaber:Gebäude-Hauptkonto",
            Institut = "Institut:Gebäude-Hauptkonto"
         };
      }

      /// <summary>
      /// These values use the suffix -Muster rather than naming an account, for fields that take a
      /// single generic bank account.
      /// </summary>
      [NotNull]
      public static Model.Bankkonto GetBankkonto1()
      {
         return new Model.Bankkonto
         {
            Bic = "Bic-Muster",
            Iban = "Iban-Muster",
            Kontoinhaber = "Kontoinhaber-Muster",
            Institut = "Bankname-Muster"
         };
      }

      /// <summary>
      /// The -V suffix is shared with GetVerwalter, so every field filled from manager data ends in
      /// -V in a preview.
      /// </summary>
      [NotNull]
      public static Model.Bankkonto GetBankkontoVerwalter()
      {
         return new Model.Bankkonto
         {
            Bic = "Bic-V",
            Iban = "Iban-V",
            Kontoinhaber = "Kontoinhaber-V",
            Institut = "Bankname-V"
         };
      }

      [NotNull]
      public static Model.Verwalter GetVerwalter()
      {
         // Most values are the field name plus -V. Nachname is the exception and holds Name-V.
         return new Model.Verwalter
         {
            Firma = "Firma-V",
            Vorname = "Vorname-V",
            Nachname = "Name-V",
            Mobilfunk = "Mobilfunk-V",
            Strasse = "Straße-V",
            Plz = "Plz-V",
            Ort = "Ort-V",
            Telefon = "Telefon-V",
            Telefax = "Telefax-V",
            Email = "Email-V",
            Homepage = "Homepage-V",
            Steuernummer = "Steuernummer-V"
         };
      }

      /// <summary>
      /// Tenant and owner samples get identical ids, payment settings and period. A template then
      /// renders the same contract details for either kind of party.
      /// </summary>
      [NotNull]
      public static Mieter GetMieter()
      {
         // Bis 31.12.3000 is the open-end date that VertragViewModel shows as empty.
         return new Mieter
         {
            WohnungId = 1,
            BankkontoId = 1,
            ZahlungsartId = 4,
            Zahlungsweise = Zahlungsweise.Monatlich,
            Nummer = "1",
            Von = new DateTime(2000, 01, 01),
            Bis = new DateTime(3000, 12, 31),
            Zahlungsmonat = 1,
            Zahlungstag = 1
         };
      }

      [NotNull]
      public static Eigentümer GetEigentümer()
      {
         // These values match GetMieter, including the far end date that marks an open-ended
         // contract.
         return new Eigentümer
         {
            WohnungId = 1,
            BankkontoId = 1,
            ZahlungsartId = 4,
            Zahlungsweise = Zahlungsweise.Monatlich,
            Nummer = "1",
            Von = new DateTime(2000, 01, 01),
            Bis = new DateTime(3000, 12, 31),
            Zahlungsmonat = 1,
            Zahlungstag = 1
         };
      }

      [NotNull]
      public static Model.Gebäude GetGebäude()
      {
         // Unlike the other samples, the building gets realistic-looking text and numbers rather
         // than field-name labels. The quoted name tests how a template prints embedded quotes.
         var result = new Model.Gebäude
         {
           Nummer = "1",
           Bezeichnung = "Wohnpark \"Schöner Wohnen\"",
           Strasse = "Musterstraße 1",
           Plz = "12345",
           Ort = "Musterstadt",
           Baujahr = 1900,
           HeizkostenabrechnungSelber = true,
           WwAufbereitungIstZentral = true,
           WwVerteilungTyp = WwVerteilungDb.WarmwasserHeizkessel,
           Heizwert = 10.8,
           Brauchwassertemperatur = 60d
         };
         // Both periods use the same call; only the second argument differs, false for utility
         // costs and true for heating costs.
         result.SetAbrechnungsperiodeNebenkosten(Abrechnungsperiode.GetNewAbrechnungsperiodeAktuell(0, false));
         // The two accounting periods are set through methods after the object initializer has
         // run, so they are assigned to the finished building.
         result.SetAbrechnungsperiodeHeizkosten(Abrechnungsperiode.GetNewAbrechnungsperiodeAktuell(0, true));
         return result;
      }

      [NotNull]
      public static Model.Wohnung GetWohnung()
      {
         // The address texts start with wohnung- so that, in a preview, they can't be mixed up
         // with the building's own Strasse, Plz and Ort.
         return new Model.Wohnung
         {
            GebäudeId = 1,
            ObjekttypId = 1,
            EtageId = 1,
            Nummer = "wohnung-Nr",
            Bezeichnung = "wohnung-Bezeichnung",
            Strasse = "wohnung-Strasse",
            Plz = "wohnung-Plz",
            Ort = "wohnung-Ort"
         };
      }
   }
}
