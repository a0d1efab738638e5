using System;

namespace Lib
{
   public static class MathTools
   {
      /// <summary>
      /// Rounds down to a multiple of rundungszahl, then adds one step if aufrunden is set and the
      /// value lies above that multiple. 1234 with 100 gives 1200, or 1300 when rounding up; 1200
      /// stays 1200 either way.
      /// </summary>
      public static double Round(double value, int rundungszahl, bool aufrunden)
      {
         var tmp = Math.Floor(value / rundungszahl) * rundungszahl;
         if (aufrunden && tmp < value) tmp += rundungszahl;

         return tmp;
      }

      /// <summary>
      /// Null, empty, non-numeric or out-of-range text yields defaultValue. Parsing uses the
      /// current culture.
      /// </summary>
      public static int GetInt(string stringValue, int defaultValue)
      {
         var tmp = defaultValue;
         if (!string.IsNullOrEmpty(stringValue))
         {
            if (int.TryParse(stringValue, out var f))
            {
               tmp = f;
            }
         }
         return tmp;
      }
   }
}
