/*
 * Spreads a yearly total of heating degree days over calendar months and prorates them by days.
 * The month table is indexed by month number, with an unused slot 0. Its entries sum to 1000, the
 * value returned directly for a period of exactly one year.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;

namespace Lib.Helpers
{
	public static class GradtageHelper
	{
		[NotNull]
		private static readonly List<double> _Monate = new List<double> { 0, 170, 150, 130, 80, 40, (300.0 / 23), (310.0 / 23), (310.0 / 23), 30, 80, 120, 160 };

		public static double GetGradtage(DateTime von, DateTime bis)
		{
			return GetGradtage(new Periode(von, bis));
		}

		public static double GetGradtage([NotNull] Periode periode)
		{
			if (periode.Bis == periode.Von.AddYears(1))
			{
				return 1000;
			}
			List<Periode> periodenInPeriode = periode.GetMonatsperioden();
			double sum = 0;
			foreach (Periode p in periodenInPeriode)
			{
				sum += GetGradtageMonat(p);
			}
			return sum;
		}

		public static double GetGradtageDatum(DateTime datum)
		{
			int nMonat = datum.Month;
			int nTageImMonat = GetAnzahlTageImMonat(nMonat, datum);

			// Gives one day's share of its month, e.g. any February day in a leap year yields 150
			// / 29 ≈ 5.17.
			return _Monate[nMonat] / nTageImMonat;
		}

		private static int GetAnzahlTageImMonat(int monat, DateTime datum)
		{
			switch (monat)
			{
				case 1:
				case 3:
				case 5:
				case 7:
				case 8:
				case 10:
				case 12:
					return 31;

				case 2:
					return DateTime.IsLeapYear(datum.Year) ? 29 : 28;

				case 4:
				case 6:
				case 9:
				case 11:
					return 30;
			}
			return 0;
		}

		private static double GetGradtageMonat([NotNull] Periode periode)
		{
			double gradtageImMonat = _Monate[periode.Von.Month];
			Periode monatsperiode = Periode.GetMonatPeriode(periode.Von.Year, periode.Von.Month);
			if (monatsperiode.Tage == periode.Tage)
			{
				return gradtageImMonat;
			}
			// Partial months are prorated by day count, e.g. 15 of January's 31 days give 170 * 15
			// / 31 ≈ 82.26.
			return gradtageImMonat * periode.Tage / monatsperiode.Tage;
		}
	}
}
