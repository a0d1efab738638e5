/*
 * Base for booking rows: keeps the wrapped Buchung as Original, hidden from property grids by
 * Browsable(false).
 */
using System.ComponentModel;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels.frmBooking
{
   public class BuchungView
   {
      public BuchungView([NotNull] Buchung buchung)
      {
         Original = buchung;
      }

      [Browsable(false)]
      [NotNull]
      public Buchung Original { get; }
   }
}
