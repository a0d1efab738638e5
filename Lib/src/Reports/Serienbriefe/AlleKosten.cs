/*
 * Holds the eight cost items of one apartment, identified by WohnungId, as read-only properties
 * set once from the primary constructor.
 */
using System.ComponentModel;
using Lib.Model;

namespace Lib.Reports.Serienbriefe;

public class AlleKosten(
    int wohnungId,
    Kosten hausgeld,
    Kosten rücklage1,
    Kosten rückalge2,
    Kosten miete,
    Kosten garage,
    Kosten nebenKosten,
    Kosten heizKosten)
{
    /// <summary>
    /// Browsable(false) hides the id from property browsers, so only the cost items are listed.
    /// </summary>
    [Browsable(false)]public int WohnungId {get;} = wohnungId;

    public Kosten Hausgeld {get;} = hausgeld;

    /// <summary>
    /// rücklage1 and rückalge2 feed Rücklagekonto and Rücklagekonto2 respectively.
    /// </summary>
    public Kosten Rücklagekonto {get;} = rücklage1;

    public Kosten Rücklagekonto2 {get;} = rückalge2;

    public Kosten Miete {get;} = miete;

    public Kosten Garagenmiete {get;} = garage;

    public Kosten Nebenkosten {get;} = nebenKosten;

    public Kosten Heizkosten {get;} = heizKosten;
}
