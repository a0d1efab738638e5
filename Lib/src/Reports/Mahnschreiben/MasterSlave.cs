/*
 * Report data for dunning letters. Each Master is one recipient with address, administrator, bank
 * account and dunning level texts; each Slave is one open item that reads its amount, due date,
 * month and position from an OffenePosten.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.Reports.Mahnschreiben
{
  #region
  public class Master
  {
    public int GebäudeId { get; set; }

    public Adresse Adresse { get; set; }

    public Verwalter Verwalter { get; set; }

    public Bankkonto Bankkonto { get; set; }

    public List<Slave> Slave { get; set; }

    public int MaxMahnstufe { get; set; }

    public string MahnstufeText { get; set; }

    public string MahnstufeTitel { get; set; }
  }

  public class Slave
  {
    [NotNull]
    private readonly OffenePosten _op;

    public Slave([NotNull] OffenePosten offenePosten, [NotNull] Adresse adresse, [NotNull] Wohnung wohnung)
    {
      _op = offenePosten;
      Adresse = adresse;
      Wohnung = wohnung;
    }

    public int GebäudeId { get; set; }

    [NotNull]
    public Adresse Adresse { get; }

    [NotNull]
    public Wohnung Wohnung { get; }

    public string Position => _op.EinnahmeartString();

    public double Betrag => _op.Betrag;

    public DateTime FälligAm => _op.FälligAm;

    public string Monat => _op.Monat;

    /// <summary>
    /// Shown one higher than stored, so an item at stored level 0 prints as level 1.
    /// </summary>
    public int Mahnstufe => _op.Mahnstufe + 1;

    public string MahnstufeText { get; set; }
  }

  
  #endregion
}
