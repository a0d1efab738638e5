/*
 * Holds the choices for generating automatic bookings as plain settable values: building, year,
 * payment date, a period given by type and number, the claim and payment selections, and optional
 * tenant, owner, flat, payment method and bank account ids. The properties pass values straight to
 * their backing fields with no checks.
 */
using System;
using Lib.Annotations;
using Lib.Enums;
using Lib.Model;
using Lib.Parameters;

namespace Lib.ViewModels.frmBooking
{
   public class AutomatikbuchungenParameter
   {
      private int _gebäudeId;
      private int _jahr;
      private DateTime _zahlungsdatum;
      private int _zeitraumNr;
      private ZeitraumTyp _zeitraumTyp;
      private Einnahmetypen _forderungen;
      private Einnahmetypen _zahlungen;
      private int? _mieterId;
      private int? _eigentümerId;
      private int? _wohnungId;
      private int? _zahlungsartId;
      private int? _bankkontoId;

      /// <summary>
      /// Both selections start as new Einnahmetypen objects, so Forderungen and Zahlungen are
      /// non-null before any caller sets them, which KeineOptionAusgewählt relies on.
      /// </summary>
      public AutomatikbuchungenParameter()
      {
         Forderungen = new Einnahmetypen();
         Zahlungen = new Einnahmetypen();
      }

      public int GebäudeId
      {
         get => _gebäudeId;
         set => _gebäudeId = value;
      }

      public int Jahr
      {
         get => _jahr;
         set => _jahr = value;
      }

      public DateTime Zahlungsdatum
      {
         get => _zahlungsdatum;
         set => _zahlungsdatum = value;
      }

      public int ZeitraumNr
      {
         get => _zeitraumNr;
         set => _zeitraumNr = value;
      }

      public ZeitraumTyp ZeitraumTyp
      {
         get => _zeitraumTyp;
         set => _zeitraumTyp = value;
      }

      [NotNull]
      public Einnahmetypen Forderungen
      {
         get => _forderungen;
         set => _forderungen = value;
      }

      [NotNull]
      public Einnahmetypen Zahlungen
      {
         get => _zahlungen;
         set => _zahlungen = value;
      }

      public int? MieterId
      {
         get => _mieterId;
         set => _mieterId = value;
      }

      public int? EigentümerId
      {
         get => _eigentümerId;
         set => _eigentümerId = value;
      }

      public int? WohnungId
      {
         get => _wohnungId;
         set => _wohnungId = value;
      }

      public int? ZahlungsartId
      {
         get => _zahlungsartId;
         set => _zahlungsartId = value;
      }

      public int? BankkontoId
      {
         get => _bankkontoId;
         set => _bankkontoId = value;
      }

      /// <summary>
      /// True only when neither the claim selection nor the payment selection has an option chosen;
      /// a null Forderungen or Zahlungen assigned later makes this throw.
      /// </summary>
      public bool KeineOptionAusgewählt => Forderungen.KeineOptionAusgewählt && Zahlungen.KeineOptionAusgewählt;
   }
}
