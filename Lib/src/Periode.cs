/*
 * Models an inclusive range from Von to Bis and does range arithmetic on it: splitting into
 * calendar months, intersecting, merging touching ranges and finding uncovered gaps. Instances are
 * immutable and the constructor rejects Bis earlier than Von, so every operation can rely on Von
 * <= Bis. GetNichtAbgedecktePerioden chains the helpers: it intersects a list with this range,
 * merges the pieces with GetVerbindetePerioden and reports what lies between them. Equality
 * compares both dates rather than references.
 */
using Lib.Annotations;
using Lib.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lib
{
   [Serializable]
   public class Periode
   {
      public DateTime Von { get; }
      public DateTime Bis { get; }

      /// <summary>
      /// Counts both ends: 1 to 31 January gives 30 + 1 = 31, and Von equal to Bis gives 1.
      /// </summary>
      public long Tage => (Bis - Von).Days + 1;

      public Periode(DateTime von, DateTime bis)
      {
         if (bis < von)
         {
            throw new ApplicationException("In der Periode Bis darf nicht kleiner als Von sein!");
         }
         Von = von;
         Bis = bis;
      }

      #region Methoden

      [NotNull]
      public static List<Periode> GetMonatsperioden([NotNull] Periode periode)
      {
         var retour = new List<Periode>();
         var anfang = periode.Von;
         var monat = GetMonatPeriode(anfang.Year, anfang.Month);

         while (true)
         {
            var ende = monat.Bis;
            if (ende > periode.Bis)
            {
               ende = periode.Bis;
            }
            retour.Add(new Periode(anfang, ende));
            // The loop stops once the clipped end reaches periode.Bis, so a range inside one month
            // yields a single piece.
            if (ende == periode.Bis)
            {
               break;
            }

            var a = anfang.AddMonths(1);
            monat = GetMonatPeriode(a.Year, a.Month);
            anfang = monat.Von;
         }

         return retour;
      }

      [NotNull]
      public List<Periode> GetMonatsperioden()
      {
         return GetMonatsperioden(this);
      }

      public double GetGradtage()
      {
         return GradtageHelper.GetGradtage(this);
      }

      public bool IstInPeriode(DateTime datum)
      {
         return datum >= Von && datum <= Bis;
      }

      public static Periode GetMonatPeriode(DateTime dateTime)
      {
         return GetMonatPeriode(dateTime.Year, dateTime.Month);
      }

      [NotNull]
      public static Periode GetMonatPeriode(int jahr, int monat)
      {
         var von = new DateTime(jahr, monat, 1);
         // Adding a month and subtracting a day gives the last day for any month length, including
         // 29 February in leap years.
         var bis = von.AddMonths(1).AddDays(-1);
         return new Periode(von, bis);
      }

      public DateTime FirstMonatAnfang()
      {
         // A Von already on the 1st is returned unchanged; otherwise the 1st of the next month, so
         // 15 January gives 1 February.
         if (Von.Day == 1)
         {
            return Von;
         }
         var tmp = Von.AddMonths(1);
         var ergebnis = new DateTime(tmp.Year, tmp.Month, 1);
         return ergebnis;
      }

      public double TagenAnteil(Periode periode)
      {
         var tmp = GetGemeinsamesTeil(periode);
         // Share of this range's days covered by the other: this = January (31 days), other = 10
         // January to 20 February, overlap 10–31 January is 22 days, result 22/31 ≈ 0.71; no
         // overlap gives 0.
         return tmp != null ? (double) tmp.Tage / Tage : 0;
      }

      public bool HatGemeinsameTage(Periode periode)
      {
         return GetGemeinsamesTeil(periode) != null;
      }

      /// <summary>
      /// GetGemeinsamesTeil
      /// </summary>
      /// <param name="periode"></param>
      /// <returns>Periode wenn leer, dann nicht überschneidend</returns>
      [CanBeNull]
      public Periode GetGemeinsamesTeil(Periode periode)
      {
         if (periode == null) throw new ApplicationException("Um gemeinsames Teil zu ermitteln, die Periode darf nicht leer sein!");

         // Ranges sharing just one day still overlap and give a one-day result; only strictly
         // separate ranges return null.
         if (periode.Bis < Von)
         {
            return null;
         }
         if (periode.Von > Bis)
         {
            return null;
         }
         var neuVon = Von > periode.Von ? Von : periode.Von;
         var neuBis = Bis < periode.Bis ? Bis : periode.Bis;
         var retour = new Periode(neuVon, neuBis);
         return retour;
      }

      public List<Periode> GetGemeinsameTeile(List<Periode> perioden)
      {
         var retour = new List<Periode>();

         if (perioden != null && perioden.Count > 0)
         {
            foreach (var p in perioden)
            {
               var gemein = GetGemeinsamesTeil(p);
               if (gemein != null)
               {
                  retour.Add(gemein);
               }
            }
         }

         return retour;
      }

      public List<Periode> GetNichtAbgedecktePerioden(List<Periode> perioden)
      {
         var retour = new List<Periode>();
         var gemeinsam = GetGemeinsameTeile(perioden);
         // Clipping to this range before merging keeps every gap inside Von to Bis.
         var verbindete = GetVerbindetePerioden(gemeinsam);

         if (verbindete.Count == 0)
         {
            retour.Add(new Periode(Von, Bis));
         }
         else
         {
            if (verbindete.Count == 0 || verbindete[0] == null) throw new NullReferenceException("verbindete.Count == 0 || verbindete[0]==null");

            // Example: this = 1–31 January with pieces 5–10 and 20–25 January gives the gaps 1–4,
            // 11–19 and 26–31 January; with no pieces the whole range is one gap.
            if (verbindete[0].Von > Von)
            {
               retour.Add(new Periode(Von, verbindete[0].Von.AddDays(-1)));
            }

            for (int i = 0; i < verbindete.Count; i++)
            {
               if (i < verbindete.Count - 1 && verbindete[i] != null)
               {
                  // Merged pieces are at least one day apart, so each gap from the day after one
                  // piece to the day before the next is at least one day long.
                  retour.Add(new Periode(verbindete[i].Bis.AddDays(1), verbindete[i + 1].Von.AddDays(-1)));
               }
            }

            if (verbindete[verbindete.Count - 1].Bis < Bis)
            {
               retour.Add(new Periode(verbindete[verbindete.Count - 1].Bis.AddDays(1), Bis));
            }
         }

         return retour;
      }

      [NotNull]
      public static List<Periode> GetVerbindetePerioden(List<Periode> perioden)
      {
         var retour = new List<Periode>();
         if (perioden != null && perioden.Count > 0)
         {
            if (perioden.Count == 1)
            {
               retour.Add(perioden[0]);
            }
            else
            {
               // Sorting by Von lets one forward pass merge: a range overlapping the running range
               // or starting the day after it extends it, and one fully inside it is absorbed.
               var liste = perioden
                  .OrderBy(x => x?.Von)
                  .ToList();

               // Example: 1–10, 11–15 and 20–25 January merge into 1–15 and 20–25 January.
               var expectedPeriode = liste[0];
               for (int i = 1; i < liste.Count; i++)
               {
                  var currentPeriode = liste[i];
                  if (currentPeriode.Von <= expectedPeriode.Bis.AddDays(1)) //Nachbartag = verbunden, deshalb +1
                  {
                     if (currentPeriode.Bis > expectedPeriode.Bis)
                     {
                        expectedPeriode = new Periode(expectedPeriode.Von, currentPeriode.Bis); //Verlängert die erwartete Periode
                     }
                  }
                  else
                  {
                     retour.Add(expectedPeriode);
                     expectedPeriode = currentPeriode;
                  }
               }
               retour.Add(expectedPeriode);
            }
         }
         return retour;
      }

      public bool IstGleich([NotNull] Periode periode)
      {
         return Von == periode.Von && Bis == periode.Bis;
      }

      public override bool Equals(object obj)
      {
         var periode = obj as Periode;
         if (periode == null) return false;

         return Von == periode.Von && Bis == periode.Bis;
      }

      public override int GetHashCode()
      {
         // überlagert GetHashCode()
         return Von.GetHashCode() + Bis.GetHashCode();
      }

      public static bool operator ==(Periode a, Periode b)
      {
         // Falls beides das gleiche Objekt ist.
         if (ReferenceEquals(a, b)) return true;
         if ((object) a == null || (object) b == null)
         {
            // Falls nur eins von beiden Objekten null ist.
            return false;
         }
         return a.Von == b.Von && a.Bis == b.Bis;
      }

      public static bool operator !=(Periode a, Periode b)
      {
         return !(a == b);
      }

      /// <summary>
      /// The d format prints each date in the current culture's short date pattern.
      /// </summary>
      public string Bezeichnung => string.Format("{0:d} - {1:d}", Von, Bis);

      public override string ToString()
      {
         return Bezeichnung;
      }
      #endregion


   }
}
