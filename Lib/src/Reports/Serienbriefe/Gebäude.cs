/*
 * Exposes a model building and its three bank accounts as a flat set of merge fields. The
 * constructor wraps each account from the Gebäudekonten bundle in a Bankkonto, so a missing
 * account appears as empty text fields rather than null.
 */
using Lib.Annotations;
using Lib.Model;
using System;
using System.ComponentModel;

namespace Lib.Reports.Serienbriefe
{
   public class Gebäude
   {
      [NotNull]
      private readonly Model.Gebäude _gebäude;

      public Gebäude([NotNull] Model.Gebäude gebäude, [NotNull] Gebäudekonten konten)
      {
         _gebäude = gebäude;
         // The Rücklage1 and Rücklage2 accounts become Rücklagekonto and Rücklagekonto2 in that
         // order.
         Hauptkonto = new Bankkonto(konten.Hauptkonto);
         Rücklagekonto = new Bankkonto(konten.Rücklage1);
         Rücklagekonto2 = new Bankkonto(konten.Rücklage2);
      }

      [Browsable(false)]
      public int Id => _gebäude.Id;
      public Bankkonto Hauptkonto { get; }
      public Bankkonto Rücklagekonto { get; }
      public Bankkonto Rücklagekonto2 { get; }
      public string Nummer => _gebäude.Nummer;
      public string Bezeichnung => _gebäude.Bezeichnung;
      [DisplayName("Straße")]
      public string Straße => _gebäude.Strasse;
      [DisplayName("PLZ")]
      public string Plz => _gebäude.Plz;
      public string Ort => _gebäude.Ort;
      /// <summary>
      /// Von and Bis of the same AbrechnungsperiodeNebenkosten period supply the two range fields.
      /// </summary>
      public DateTime AbrechnungszeitraumVon => _gebäude.AbrechnungsperiodeNebenkosten.Von;
      public DateTime AbrechnungszeitraumBis => _gebäude.AbrechnungsperiodeNebenkosten.Bis;
   }
}
