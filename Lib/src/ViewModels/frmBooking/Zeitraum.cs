/*
 * Supplies the selectable periods of a year for a ZeitraumTyp as id and label pairs. Ids start at
 * 1 within each type: months run 1 to 12, quarters 1 to 4, half-years 1 to 2, and the whole year
 * is the single entry 1.
 */
using System.Collections.Generic;
using Lib.Annotations;
using Lib.Enums;
using Lib.Model;

namespace Lib.ViewModels.frmBooking
{
   public class Zeitraum
   {
      /// <summary>
      /// Id and Bezeichnung are fixed once constructed; the same id means different periods under
      /// different types, for example 2 is February, the second quarter or the second half-year.
      /// </summary>
      public Zeitraum(int id, string bezeichnung)
      {
         Id = id;
         Bezeichnung = bezeichnung;
      }

      public int Id { get; }

      public string Bezeichnung { get; }

      [NotNull]
      public static List<Zeitraum> GetZeiträume(ZeitraumTyp zeitraumTyp)
      {
         var liste = new List<Zeitraum>();

         switch (zeitraumTyp)
         {
            case ZeitraumTyp.Monat:
               return new List<Zeitraum>
               {
                  new Zeitraum(1, "Januar"),
                  new Zeitraum(2, "Februar"),
                  new Zeitraum(3, "März"),
                  new Zeitraum(4, "April"),
                  new Zeitraum(5, "Mai"),
                  new Zeitraum(6, "Juni"),
                  new Zeitraum(7, "Juli"),
                  new Zeitraum(8, "August"),
                  new Zeitraum(9, "September"),
                  new Zeitraum(10, "Oktober"),
                  new Zeitraum(11, "November"),
                  new Zeitraum(12, "Dezember")
               };
            case ZeitraumTyp.Quartal:
               return new List<Zeitraum>
               {
                  new Zeitraum(1, "1. Quartal"),
                  new Zeitraum(2, "2. Quartal"),
                  new Zeitraum(3, "3. Quartal"),
                  new Zeitraum(4, "4. Quartal")
               };
            case ZeitraumTyp.Halbjahr:
               return new List<Zeitraum>
               {
                  new Zeitraum(1, "1. Halbjahr"),
                  new Zeitraum(2, "2. Halbjahr")
               };
            case ZeitraumTyp.Jahr:
               return new List<Zeitraum> { new Zeitraum(1, "Gesamtes Jahr") };
         }

         return liste;
      }
   }
}
