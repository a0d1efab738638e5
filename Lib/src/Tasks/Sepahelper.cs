/*
 * Returns 1 if the submission date is after the due date or Arbeitstage.Differenz is below
 * banktageMin, -1 if DifferenzInKalendertagen exceeds banktageMax, otherwise 0.
 */
using System;

namespace Lib.Tasks
{
  public static class Sepahelper
  {
    public static int EinreichungLastschriftOk(DateTime einreichungsdatum, DateTime fällig, int banktageMin, int banktageMax)
    {
      if (einreichungsdatum > fällig)
        return 1;
      if (Arbeitstage.DifferenzInKalendertagen(einreichungsdatum, fällig) > banktageMax)
        return -1;
      if (Arbeitstage.Differenz(einreichungsdatum, fällig) < banktageMin)
        return 1;
      return 0;
    }
  }
}
