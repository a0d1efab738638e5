/*
 * Returns dates counted from today: 40 days ahead for a later reminder, and 80 days ahead for both
 * the next survey and the first survey.
 */
using System;
#pragma warning disable IDE0130 // Namensspanne entspricht nicht der Ordnerstruktur.
namespace Lib.Helpers
{
    public static class UmfrageHelper
    {
        public static DateTime GetDatumSpäterErinnern()
        {
            return DateTime.Today.AddDays(40);
        }

        public static DateTime GetDatumNächsteUmfrage()
        {
            return DateTime.Today.AddDays(80);
        }

        public static DateTime GetErstesDatum()
        {
            return DateTime.Today.AddDays(80);
        }
    }
}
