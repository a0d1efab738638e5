/*
 * Wraps a model bank account as mail-merge fields. A null account becomes a new empty one, and
 * each text field yields an empty string instead of null.
 */
using System.ComponentModel;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Reports.Serienbriefe
{
   public class Bankkonto
   {
      public Bankkonto(Model.Bankkonto bankkonto)
      {
         Original = bankkonto ?? new Model.Bankkonto();
      }

      /// <summary>
      /// Never null after construction.
      /// </summary>
      [NotNull, Browsable(false)]
      public Model.Bankkonto Original { get; }

      public string Kontoinhaber => Original.Kontoinhaber ?? "";
      [DisplayName("IBAN")]
      public string Iban => Original.IbanAnzeige ?? "";
      [DisplayName("BIC")]
      public string Bic => Original.Bic ?? "";
      [DisplayName("GläubigerID")]
      public string GläubigerId => Original.GläubigerId ?? "";
      public string Institut => Original.Institut ?? "";
   }
}
