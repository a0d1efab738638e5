/*
 * Holds the filter settings for the income journal report: optional building, tenant and owner
 * ids, a date range, a booking-date switch, a set of No… exclusion flags and a building account
 * id.
 */
using System;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;

namespace Lib.Reports.Einnahmenjournal
{
  public class EinnahmenjournalOptionen
  {
    public int? GebäudeId { get; set; }
    public int? MieterId { get; set; }
    public int? EigentümerId { get; set; }

    /// <summary>
    /// Built anew from Von and Bis on every read, so it always matches the current dates.
    /// </summary>
    [NotNull]
    public Periode Periode => new Periode(Von, Bis);

    public DateTime Von { get; set; }
    public DateTime Bis { get; set; }

    public bool NachBuchungsdatum { get; set; }

    public bool NoMiete { get; set; }
    public bool NoGaragenmiete { get; set; }
    public bool NoNebenkonsten { get; set; }
    public bool NoHeizkosten { get; set; }
    public bool NoHausgeld { get; set; }
    public bool NoRücklagen { get; set; }
    public bool NoZahlung { get; set; }
    public bool NoMahnung { get; set; }
    public bool NoSonderzahlung { get; set; }
    public bool NoSonderumlage { get; set; }
    public int GebäudekontoId { get; set; }
  }
}
