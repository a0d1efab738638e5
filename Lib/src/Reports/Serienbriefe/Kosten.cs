/*
 * Holds one cost amount and its effective date; both are null when no entry applies.
 */
using System;

namespace Lib.Reports.Serienbriefe
{
   public class Kosten
   {
      public Kosten(double? betrag, DateTime? gültigAb)
      {
         Betrag = betrag;
         GültigAb = gültigAb;
      }

      public double? Betrag { get; }
      public DateTime? GültigAb { get; }
   }
}
