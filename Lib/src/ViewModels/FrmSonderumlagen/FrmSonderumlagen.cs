/*
 * Works out each apartment's share of a building under a chosen allocation key and pairs those
 * shares with owner rows for a data grid. The constructor loads everything once: the building,
 * which must exist; the usable keys; the apartments with their object types and consumption
 * records; and the owners whose period overlaps the building's ancillary-cost billing period.
 * GetData then builds a share entry for every apartment through GetAnteil and stamps the column
 * total onto each entry. It then builds one view model per owner and attaches the entry for that
 * owner's apartment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib;
using Lib.Annotations;
using Lib.Constants;
using Lib.DB;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;

namespace Lib.ViewModels.FrmSonderumlagen
{
  /// <summary>
  ///   Helfer für ViewModel <see cref="SonderumlageViewModel" />
  /// </summary>
  public class AnteileHelper
  {
    [NotNull]
    private readonly Gebäude _gebäude;

    [NotNull]
    private readonly Database _database;

    [NotNull]
    private readonly List<Wohnung> _wohnungen;

    [NotNull]
    private readonly List<Eigentümer> _eigentümers;

    [NotNull]
    private readonly ZählerverbrauchHelper _zählerverbrauchHelper;

    public AnteileHelper( [NotNull] Database database, int gebäudeId )
    {
      _database = database;
      // A missing building throws here with its id in the message; every later step reads
      // _gebäude, so nothing else can run without it.
      _gebäude = new GebäudenManager( _database ).Select( gebäudeId, false ) ?? throw new NullReferenceException( $"Gebäude mit Id={gebäudeId} wurde nicht gefunden!" );
      
      // A key is kept when it is standard, has no building, or belongs to this building, and its
      // id is none of the four excluded ones; the exclusions apply even to standard keys.
      UmlageschlüsselList = new UmlageschlüsselManager( _database ).Select().FindAll(x => 
        x != null
        && (x.IstStandard || !x.GebäudeId.HasValue || x.GebäudeId == gebäudeId) 
        && x.Id != UmlageschlüsselIds.Personentage 
        && x.Id != UmlageschlüsselIds.HeizkostenVerbrauchseinheiten 
        && x.Id != UmlageschlüsselIds.AnzahlHkvZähler 
        && x.Id != UmlageschlüsselIds.Keiner );

      // Needs only _database and _gebäude, so it may run before the apartments are loaded.
      _zählerverbrauchHelper = GetZählerverbrauchHelper();

      UmlageschlüsselList.Sort();

      Periode = _gebäude.AbrechnungsperiodeNebenkosten.Periode;
      _wohnungen = new WohnungenManager( _database ).SelectByGebäude( _gebäude.Id, true );
      // Owners whose own period has no days in common with the billing period are dropped, so they
      // never become grid rows.
      _eigentümers = new EigentümerManager( _database ).SelectByGebäudeKomplett( _gebäude.Id ).FindAll( x => x != null && x.Periode.HatGemeinsameTage( Periode ) );

      List<WohnungVerbrauch> verbrauchMitKorrektur = new WohnungverbrauchManager( _database ).SelectByGebäude( _gebäude.Id );
      List<Objekttyp> typList = new ObjekttypManager( _database ).Select();

      // Both calls fill the loaded apartments in place; GetAnteil later requires Verbräuche to be
      // set and throws otherwise.
      WohnungenManager.KomplettiereObjekttypen( _wohnungen, typList );
      WohnungenManager.KomplettiereVerbrauche( _wohnungen, verbrauchMitKorrektur );
    }

    [NotNull]
    private ZählerverbrauchHelper GetZählerverbrauchHelper()
    {
      List<Zähler> zaehlerList = new ZählerManager( _database ).SelectByGebäude( _gebäude.Id );
      List<Zählerstand> zaehlerstandList = new ZählerständeManager( _database ).SelectByGebäude( _gebäude.Id );
      return new ZählerverbrauchHelper( zaehlerList, zaehlerstandList, _gebäude.BenutzeGlobalWmz, false );
    }

    [NotNull]
    public List<Umlageschlüssel> UmlageschlüsselList { get; }

    public int GebäudeId => _gebäude.Id;

    [NotNull]
    public Periode Periode { get; }

    [NotNull]
    public List<SonderumlageViewModel> GetData( int umlageschlüsselId )
    {
      // The table holds one entry per apartment, including apartments that have no owner in the
      // period.
      List<UmlageschlüsselAnteile> anteileTabelle = GetAnteileTabelle( umlageschlüsselId );
      List<SonderumlageViewModel> collection = SonderumlageViewModel.GetCollection( _eigentümers, _wohnungen, Periode );

      // Owners of the same apartment in successive periods receive the same Anteile instance, so a
      // change made through one row shows in the others.
      foreach (SonderumlageViewModel model in collection)
      {
        UmlageschlüsselAnteile anteile = anteileTabelle?.Find( x => x != null && x.WohnungId == model.Original.WohnungId );
        if (anteile != null)
          model.Anteile = anteile;
      }
      return collection;
    }

    private List<UmlageschlüsselAnteile> GetAnteileTabelle(int umlageschlüsselId)
    {
      List<UmlageschlüsselAnteile> list = new List<UmlageschlüsselAnteile>();
      foreach (Wohnung wohnung in _wohnungen)
      {
        double anteil = GetAnteil( wohnung, umlageschlüsselId );
        UmlageschlüsselAnteile anteile = new UmlageschlüsselAnteile
        {
          WohnungId = wohnung.Id,
          UmlageschlüsselId = umlageschlüsselId,
          Wert = anteil
        };

        list.Add( anteile );
      }

      //Summen der Spalte feststellen.
      SummenKomplettieren( list );

      return list;
    }

    private void SummenKomplettieren( [NotNull] List<UmlageschlüsselAnteile> list )
    {
      // For example, values 40 and 60 give Summe 100 on both entries; an empty list sums to 0 and
      // nothing is set.
      double summe = list.Where( x => x != null ).Sum( x => x.Wert );
      foreach (UmlageschlüsselAnteile x in list.Where( x => x != null ))
        x.Summe = summe;
    }

    private double GetAnteil( [NotNull] Wohnung wohnung, int umlageschlüsselId )
    {
      if (wohnung.Verbräuche == null) throw new NullReferenceException("wohnung.Verbräuche");
      // Fixed quantities such as area, volume, ownership share or device counts come from the
      // apartment itself; consumption keys fall through to the summing branches.
      switch (umlageschlüsselId)
      {
        case UmlageschlüsselIds.Miteigentumsanteil:
          return wohnung.GetMiteigentumsanteilAktuell();
        case UmlageschlüsselIds.AnzahlWasserzähler:
          return wohnung.GetAnzahlWasserzählerAktuell();
        case UmlageschlüsselIds.AnzahlWohnungen:
          // Counts 1 only for units flagged as apartments, so other units add nothing to the
          // total.
          return wohnung.IstWohnung ? 1 : 0;
        case UmlageschlüsselIds.Aufzugnutzer:
          return wohnung.GetAufzugAktuell();
        case UmlageschlüsselIds.BeheizteFläche:
          return wohnung.GetFlächeBeheiztAktuell();
        case UmlageschlüsselIds.Wohnfläche:
          return wohnung.GetFlächeAktuell();
        case UmlageschlüsselIds.UmbauterRaum:
          return wohnung.GetUmbauterRaumAktuell();
        case 13:
          return wohnung.GetAnzahlHkvZählerAktuell();
        case UmlageschlüsselIds.WasserverbrauchGesamt:
          {
            double summeZugewiesen = wohnung.Verbräuche.FindAll( x => x?.UmlageschlüsselId == UmlageschlüsselIds.WasserverbrauchKalt || x?.UmlageschlüsselId == UmlageschlüsselIds.WasserverbrauchWarm ).Sum( x => x.Verbrauch );
            // The period runs from DateTime.MinValue to DateTime.MaxValue, so every meter reading
            // counts, not just the billing period. For example, assigned cold 5 and warm 3 plus
            // metered cold 10 gives 18.
            double summeZähler = _zählerverbrauchHelper.GetVerbräuche( wohnung.Id, new Periode( DateTime.MinValue, DateTime.MaxValue ), false ).FindAll( x => x?.UmlageschlüsselId == UmlageschlüsselIds.WasserverbrauchKalt || x?.UmlageschlüsselId == UmlageschlüsselIds.WasserverbrauchWarm ).Sum( x => x.Verbrauch );
            return summeZugewiesen + summeZähler;
          }
        default:
          {
            // Any other key sums the assigned records and the meter consumption that carry this
            // key id; a key with no records yields 0.
            double summeZugewiesen = wohnung.Verbräuche.FindAll( x => x?.UmlageschlüsselId == umlageschlüsselId ).Sum( x => x.Verbrauch );
            double summeZähler = _zählerverbrauchHelper.GetVerbräuche( wohnung.Id, new Periode( DateTime.MinValue, DateTime.MaxValue ), false ).FindAll( x => x?.UmlageschlüsselId == umlageschlüsselId ).Sum( x => x.Verbrauch );
            return summeZugewiesen + summeZähler;
          }
      }
    }
  }

  /// <summary>
  /// Share of one apartment under one key; Summe is the column total, which SummenKomplettieren
  /// fills in after all entries exist.
  /// </summary>
  [Serializable]
  public class UmlageschlüsselAnteile
  {
    public int WohnungId { get; set; }

    public int UmlageschlüsselId { get; set; }

    public double Wert { get; set; }

    public double Summe { get; set; }

    public double Anteil => Math.Round( Summe / Wert, 2 );
  }

  /// <summary>
  ///   ViewModel für Datagrid
  /// </summary>
  [Serializable]
  public class SonderumlageViewModel : System.ComponentModel.INotifyPropertyChanged
  {
    private double _betrag;
    private double _manuelleKorrektur;

    /// <summary>
    /// Tage is the number of days the owner's period overlaps the billing period, as computed in
    /// GetCollection.
    /// </summary>
    public SonderumlageViewModel( [NotNull] Eigentümer eigentümer, [NotNull] Wohnung wohnung, long tage )
    {
      Original = eigentümer;
      WohnungOrig = wohnung;
      Tage = tage;
    }

    /// <summary>
    ///   The original.
    /// </summary>
    [System.ComponentModel.Browsable( false )]
    [NotNull]
    public Eigentümer Original { get; }

    [System.ComponentModel.Browsable( false )]
    [NotNull]
    public Wohnung WohnungOrig { get; }

    public string Wohnung => WohnungOrig.BezeichnungMitNummer;

    public string Eigentümer => Original.Bezeichnung;

    public long Tage { get; }


    [System.ComponentModel.Browsable(false)]
    public UmlageschlüsselAnteile Anteile { get; set; }

    [System.ComponentModel.DisplayName( "Anteile" )]
    public double Anteil => Anteile?.Wert ?? 0;

    [System.ComponentModel.DisplayName("Manuelle Korrektur")]
    public double ManuelleKorrektur
    {
      get { return _manuelleKorrektur; }
      set
      {
        // Equal values return early, so a bound grid is notified only on a real change.
        if (value.Equals( _manuelleKorrektur ))
          return;
        _manuelleKorrektur = value;
        OnPropertyChanged("ManuelleKorrektur" );
      }
    }

    public double Betrag
    {
      get { return _betrag; }
      set
      {
        if (value.Equals( _betrag ))
          return;
        _betrag = value;
        OnPropertyChanged("Betrag" );
      }
    }

    [NotNull]
    public static List<SonderumlageViewModel> GetCollection( [NotNull] List<Eigentümer> eigentümers, [NotNull] List<Wohnung> wohnungen, [NotNull] Periode periode )
    {
      List<SonderumlageViewModel> liste = new List<SonderumlageViewModel>();
      // One row per owner, so an apartment with several owners in the period yields several rows.
      foreach (Eigentümer eig in eigentümers.Where( x => x != null ))
      {
        Wohnung wo = wohnungen.Find( x => x != null && x.Id == eig.WohnungId );
        // One owner whose apartment is not in the list aborts the whole collection with this
        // exception.
        if (wo == null) throw new ApplicationException("Eigentümer " + eig.Bezeichnung + " hat keine Wohnung!");

        // No common part with the period gives 0 days instead of a null.
        long tage = eig.Periode.GetGemeinsamesTeil( periode )?.Tage ?? 0;
        SonderumlageViewModel m = new SonderumlageViewModel( eig, wo, tage );
        liste.Add( m );
      }

      // Rows are grouped by apartment using Wohnung's default ordering, then ordered by the
      // owner's start date within each apartment.
      liste = liste.OrderBy(x => x?.WohnungOrig).ThenBy(x=> x?.Original.Von).ToList();
      return liste;
    }

    /// <summary>
    /// The event field is excluded from serialization, so subscribers such as a bound grid are not
    /// serialized along with the model.
    /// </summary>
    [field: NonSerialized]
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged( string propertyName )
    {
      PropertyChanged?.Invoke( this, new System.ComponentModel.PropertyChangedEventArgs( propertyName ) );
    }
  }
}
