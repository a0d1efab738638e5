/*
 * Builds the appointment planner's data: it loads tenants, owners, bank accounts, mandates, open
 * items, invoices, meters, processes and activities from the database, turns them into Termin
 * entries through the helper classes, and adds the stored appointments. Every filter property
 * funnels into FilterChanged, which filters the cached list, rebuilds the TerminViewModel
 * collection and passes the filtered Termin list to the Outlook view through TermineRefresh. The
 * _internalChange flag holds back that refresh while several properties are set together, so a
 * batch ends with a single FilterChanged. Static manager events trigger reloads, and the view must
 * call Ini first and Dispose at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Extensions;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.ctrlTerminplaner;

/// <summary>
/// Subscribes to static manager events in its constructor, so an instance stays referenced by those
/// events until Dispose removes the handlers.
/// </summary>
public class TerminplanerViewModel : BaseViewModel
{
   #region fields

   #region daten

   /// <summary>
   /// Result of the last GetGefiltert call; RefreshOutlook passes this list, not the view models,
   /// to TermineRefresh.
   /// </summary>
   private List<Termin>? _termineGefiltert;
   private Database? _database;
   private List<Mieter>? _mieters;
   private List<Eigentümer>? _eigentümers;
   private List<Bankkonto>? _bankkonten;
   private List<SepaMandat>? _sepaMandate;
   private List<OffenePosten>? _offenePostens;
   private List<Rechnung>? _rechnungen;
   private List<Zähler>? _zählers;
   private List<Umlageschlüssel>? _umlageschlüsseln;
   /// <summary>
   /// Only processes flagged as appointments that have a due date; _vorgängeAll keeps every process
   /// because AktivitätenHelper receives the full list.
   /// </summary>
   private List<Vorgang>? _vorgänge;
   private List<Vorgang>? _vorgängeAll;
   private List<Vorgangsart>? _vorgangsarten;
   private List<Aktivität>? _aktivitäten;
   private List<Aktivitätsart>? _aktivitätsarten;
   private List<Wohnung>? _wohnungen;

   #endregion

   #region properties

   /// <summary>
   /// Raised together with PropertyChanged whenever CursorIsBusy actually changes value.
   /// </summary>
   public event EventHandler<BoolEventArgs>?    CursorChanged;
   public event EventHandler<TermineEventArgs>? TermineRefresh;
   public event EventHandler<BoolEventArgs>?    AnsichtChanged;
   /// <summary>
   /// Raised on every change of Von, in both views, while the list filter itself only reacts in
   /// list view.
   /// </summary>
   public event EventHandler<DatumEventArgs>?   VonChanged;
   private  bool                                _ribbonVisible;

   private     ObservableCollection<TerminViewModel> _termine;
   private     TerminViewModel                       _termin;
    private     PeriodeType                           _periodeType;
   private     DateTime                              _von;
   private     DateTime                              _bis;
   private     bool                                  _erledigteAusblenden;
   private     bool                                  _nurPriorisierteAnzeigen;
   private     Gebäude                               _gebäude;
   private     List<ComboValue>?                     _terminarten;
   private     ComboValue                            _terminart;
   private     ObservableCollection<Gebäude>         _gebäuden;
   private     List<Termin>?                         _termineAll;
   /// <summary>
   /// While true, FilterChanged returns at once, so batched property changes do not each rebuild
   /// the list.
   /// </summary>
   private     bool                                  _internalChange;
   private     string                                _schnellsuche;
   private     bool                                  _cursorIsBusy;
   private     int                                   _selectedTab;
   private     bool                                  _sammeltermine;
   /// <summary>
   /// Appointment selected in the Outlook view; GetTerminErledigenEnabled reads it instead of
   /// Termin when the Outlook tab is active.
   /// </summary>
   private     Termin?                               _externeTermin;

   public TerminplanerViewModel()
   {
      AddEvents();
   }

   /// <summary>
   /// Muss von View aufgerufen werden
   /// </summary>
   public void Ini(bool mitIniFilter)
   {
      // Loads all source data; with mitIniFilter true it also resets every filter to its default
      // through IniFilter.
      Logger.Log( $"{
         GetType()
           .Name
      }.Ini()" );
      Logger.IndentLevel++;

      Refresh( mitIniFilter, false );

      Logger.IndentLevel--;
      Logger.Log( $"{
         GetType()
           .Name
      }.Ini()-finisch" );
   }

   /// <summary>
   /// Muss von View aufgerufen werden
   /// </summary>
   public void SettingsChanged()
   {
      // Reloads all source lists and appointments while keeping the current filter values, except
      // Gebäude, which Refresh sets back to the first entry.
      Refresh( false, false );
   }

   #endregion

   #endregion

   #region events

   /// <summary>
   /// The values match the tab indexes stored in SelectedTab.
   /// </summary>
   private enum Tabs
   {
      Outlook = 0,
      List    = 1
   }

   public void ShowTerminliste()
   {
      SelectedTab = (int) Tabs.List;
   }

   public void ShowOutlook()
   {
      SelectedTab = (int) Tabs.Outlook;
   }

   #endregion

   #region eigenschaften

   public bool IstOutlookAnsicht => SelectedTab == (int)Tabs.Outlook;
   public bool IstListAnsicht => !IstOutlookAnsicht;

   public void Next()
   {
      PeriodeMove( true );
   }

   public void Previous()
   {
      PeriodeMove( false );
   }

   /// <summary>
   /// Resets all filters to their defaults and expects Gebäuden to be loaded and non-empty, because
   /// it reads index 0.
   /// </summary>
   public void IniFilter()
   {
      Logger.Log( $"{
         GetType()
           .Name
      }.IniFilter()" );
      Logger.IndentLevel++;

      // Remembers whether a caller already suppresses filtering, so that only an outermost call
      // runs FilterChanged in the finally block.
      var intern = _internalChange;
      try
      {
         if ( !intern ) _internalChange = true;

         Sammeltermine        = true;
         // Index 0 is the "<Alle Gebäude>" placeholder with Id 0 that GetGebäuden inserts, which
         // disables the building filter.
         Gebäude              = Gebäuden[ 0 ];
         if ( Terminarten == null ) Terminarten = GetTerminarten();
         // Index 0 is "<Alle>" with Id 0, which GetGefiltert treats as no type filter.
         Terminart            = Terminarten[ 0 ];
         ErledigteAusblenden  = true;
         NurPriorisierteAnzeigen = false;
         Schnellsuche         = string.Empty;
      }
      finally
      {
         if ( !intern )
         {
            _internalChange = false;
            FilterChanged();
         }

         _internalChange = false;
      }
      Logger.IndentLevel--;
      Logger.Log( $"{
         GetType()
           .Name
      }.IniFilter()-finisch" );
   }

   /// <summary>
   /// Switches to a custom range. Von and Bis are assigned without setting _internalChange, so in
   /// list view each assignment filters by itself before the final FilterChanged.
   /// </summary>
   public void SetPeriode( Periode periode )
   {
      Logger.Log( $"{
         GetType()
           .Name
      }.SetPeriode({
         periode
      })" );
      Logger.IndentLevel++;

      var intern = _internalChange;
      try
      {
         // If the type was something else, PeriodetypeChanged takes its default branch, which
         // keeps the current Von and Bis, so only the two assignments below change the range.
         PeriodeType = PeriodeType.NachZeitraum;
         Von = periode.Von;
         Bis = periode.Bis;
      }
      finally
      {
         if ( !intern )
         {
            _internalChange = false;
            FilterChanged();
         }

         _internalChange = false;
      }
      Logger.IndentLevel--;
      Logger.Log( $"{
         GetType()
           .Name
      }.SetPeriode()-finisch" );
   }

   /// <summary>
   /// A tab change refilters, because the Outlook view ignores the date range and the list view
   /// applies it.
   /// </summary>
   public int SelectedTab
   {
      get => _selectedTab;
      set
      {
         if ( value == _selectedTab ) return;
         _selectedTab = value;
         OnPropertyChanged( "SelectedTab" );
         OnPropertyChanged( "IstOutlookAnsicht" );
         OnPropertyChanged( "IstListAnsicht" );
         SelectedTabChanged();
      }
   }

   private void SelectedTabChanged()
   {
      FilterChanged();
      AnsichtChanged?.Invoke( this, new BoolEventArgs( IstOutlookAnsicht ) );
   }

   private void RefreshOutlook()
   {
      Logger.Log( $"{
         GetType()
           .Name
      }.RefreshOutlook()" );

      // The Outlook control receives the filtered domain objects; the list view binds to Termine
      // instead.
      TermineRefresh?.Invoke( this, new TermineEventArgs {Termine = _termineGefiltert } );

   }

   public bool CursorIsBusy
   {
      get => _cursorIsBusy;
      set
      {
         if ( value == _cursorIsBusy ) return;
         _cursorIsBusy = value;
         CursorChanged?.Invoke( this, new BoolEventArgs( value ) );
         OnPropertyChanged( "CursorIsBusy" );
      }
   }

   /// <summary>
   /// Muss von View aufgerufen werden
   /// </summary>
   public bool RibbonVisible
   {
      get => _ribbonVisible;
      set
      {
         if ( value == _ribbonVisible ) return;
         _ribbonVisible = value;
         OnPropertyChanged( "RibbonVisible" );
      }
   }

   /// <summary>
   /// Muss von View aufgerufen werden 
   /// </summary>
   public ObservableCollection<TerminViewModel> Termine
   {
      get => _termine;
      set
      {
         // ObservableCollection does not override Equals, so this compares references, and every
         // new collection from FilterChanged passes this check.
         if ( object.Equals( value, _termine ) ) return;
         _termine = value;
         OnPropertyChanged( "Termine" );
         TermineChanged();
      }
   }

   private void TermineChanged()
   {
      try
      {
         // Errors while notifying the Outlook view go to OnException rather than out of the
         // setter.
         RefreshOutlook();
      }
      catch ( Exception ex )
      {
         OnException( ex );
      }
   }

   /// <summary>
   /// Muss von View aufgerufen werden 
   /// </summary>
   public TerminViewModel Termin
   {
      get => _termin;
      set
      {
         if ( object.Equals( value, _termin ) ) return;
         _termin = value;
         OnPropertyChanged( "Termin" );
         OnPropertyChanged( "TerminErledigenEnabled" );
      }
   }

   public Termin?    ExterneTermin
   {
      get => _externeTermin;
      set
      {
         if ( object.Equals( value, _externeTermin ) ) return;
         _externeTermin = value;
         OnPropertyChanged( "ExterneTermin" );
         OnPropertyChanged( "TerminErledigenEnabled" );
      }
   }

   public ObservableCollection<Gebäude> Gebäuden
   {
      get => _gebäuden;
      set
      {
         if ( object.Equals( value, _gebäuden ) ) return;
         _gebäuden = value;
         OnPropertyChanged( "Gebäuden" );
      }
   }

   /// <summary>
   /// Only own appointments that are not yet done can be marked as done. Outlook view checks
   /// ExterneTermin, the list view checks the underlying Original of the selected view model.
   /// </summary>
   private bool GetTerminErledigenEnabled()
   {
      if ( IstOutlookAnsicht )
         return ExterneTermin is { ErledigtAm: null } && ExterneTermin.Art == TerminArten.EigeneTermine;
      return Termin is { ErledigtAm: null } && Termin.Original.Art == TerminArten.EigeneTermine;
   }

   /// <summary>
   /// Next and Previous only have an effect for these two types; PeriodeMove returns early for the
   /// others.
   /// </summary>
   public bool PeriodeButtonEnabled => PeriodeType == PeriodeType.Heute || PeriodeType == PeriodeType.AktMonat;


   public bool TerminErledigenEnabled => GetTerminErledigenEnabled();

   /// <summary>
   /// Von and Bis are only meant to be edited by hand for a custom range.
   /// </summary>
   public bool PeriodeEnabled => PeriodeType == PeriodeType.NachZeitraum;

   public PeriodeType PeriodeType
   {
      get => _periodeType;
      set
      {
         if ( value == _periodeType ) return;
         _periodeType = value;
         OnPropertyChanged( "PeriodeType" );
         OnPropertyChanged( "PeriodeEnabled" );
         OnPropertyChanged( "PeriodeButtonEnabled" );
         // Exceptions while recomputing the range are handled by OnException after the
         // notifications have already gone out.
         try
         {
            PeriodetypeChanged();
         }
         catch ( Exception ex )
         {
            OnException( ex );
         }
      }
   }

   public DateTime Von
   {
      get => _von;
      set
      {
         if ( value.Equals( _von ) ) return;
         _von = value;
         OnPropertyChanged( "Von" );
         VonChanged_();
      }
   }

   private void VonChanged_()
   {
      try
      {
         // The Outlook view shows every appointment regardless of the range, so only the list view
         // needs refiltering here.
         if ( IstListAnsicht ) FilterChanged();
         VonChanged?.Invoke( this, new DatumEventArgs( _von  ) );
      }
      catch ( Exception ex )
      {
         OnException( ex );
      }
   }

   public DateTime Bis
   {
      get => _bis;
      set
      {
         if ( value.Equals( _bis ) ) return;
         _bis = value;
         OnPropertyChanged( "Bis" );
         // Same rule as in Von, but no event is raised for Bis.
         if ( IstListAnsicht) FilterChanged();
      }
   }

   public bool ErledigteAusblenden
   {
      get => _erledigteAusblenden;
      set
      {
         if ( value == _erledigteAusblenden ) return;
         _erledigteAusblenden = value;
         OnPropertyChanged( "ErledigteAusblenden" );
         FilterChanged();
      }
   }

   public bool NurPriorisierteAnzeigen
   {
      get => _nurPriorisierteAnzeigen;
      set
      {
         if ( value == _nurPriorisierteAnzeigen ) return;
         _nurPriorisierteAnzeigen = value;
         OnPropertyChanged( "NurPriorisierteAnzeigen" );
         FilterChanged();
      }
   }

   public string? Schnellsuche
   {
      get => _schnellsuche;
      set
      {
         // Compares string values, so setting an equal text again does not refilter.
         if ( value == _schnellsuche ) return;
         _schnellsuche = value;
         OnPropertyChanged( "Schnellsuche" );
         FilterChanged();
      }
   }

   public Gebäude Gebäude
   {
      get => _gebäude;
      set
      {
         if ( object.Equals( value, _gebäude ) ) return;
         _gebäude = value;
         OnPropertyChanged( "Gebäude" );
         FilterChanged();
      }
   }

   public List<ComboValue>? Terminarten
   {
      get => _terminarten;
      set
      {
         if ( object.Equals( value, _terminarten ) ) return;
         _terminarten = value;
         OnPropertyChanged( "Terminarten" );
      }
   }

   public ComboValue Terminart
   {
      get => _terminart;
      set
      {
         if ( object.Equals( value, _terminart ) ) return;
         _terminart = value;
         OnPropertyChanged( "Terminart" );
         FilterChanged();
      }
   }

   public bool Sammeltermine
   {
      get => _sammeltermine;
      set
      {
         if ( value == _sammeltermine ) return;
         _sammeltermine = value;
         OnPropertyChanged( "Sammeltermine" );
         FilterChanged();
      }
   }

   /// <summary>
   /// Ignores null, other appointment types and appointments already marked done; otherwise stores
   /// the current time cut to whole seconds and saves it through TermineManager.
   /// </summary>
   public void TerminErledigen(Termin? termin)
   {
      if ( termin is not { Art: TerminArten.EigeneTermine } ) return;
      if ( termin.ErledigtAm != null ) return;

      termin.ErledigtAm = DateTime.Now.TruncateToSecond();
      var mgr = new TermineManager(_database!);
      mgr.Update( termin );
      // The button state depends on ErledigtAm, which has just changed.
      OnPropertyChanged( "TerminErledigenEnabled" );
   }

   /// <summary>
   /// Sets the edit state to Deleted and hands the appointment to TermineManager.Update; null input
   /// does nothing.
   /// </summary>
   public void Löschen(Termin? termin)
   {
      if ( termin is null ) return;
      termin.EditState = EditState.Deleted;
      var mgr = new TermineManager(_database!);
      mgr.Update(termin);
   }

   /// <summary>
   /// Must be called by the owner so the static events no longer hold this instance.
   /// </summary>
   public void Dispose()
   {
      RemoveEvents();
   }


   /// <summary>
   /// A database switch triggers a full reload with a filter reset, changes from the other managers
   /// a full reload without one, and appointment changes only rebuild the appointment list.
   /// </summary>
   private void AddEvents()
   {
      DatabaseFactory.DatabaseChanged += DatabaseFactory_DatabaseChanged;
      TermineManager.Updated          += TermineManager_Updated;
      TermineManager.Inserted         += TermineManager_Inserted;
      TermineManager.Deleted          += TermineManager_Deleted;
      BuchungenManager.UpdateTransactionBeendet += UpdatePassiert;
      ZählerManager.Updated += UpdatePassiert;
      ZählerManager.Deleted += UpdatePassiert; 
      ZählerManager.Inserted += UpdatePassiert;
      VorgängeManager.UpdateTransactionBeendet += UpdatePassiert;
      AktivitätenManager.UpdateTransactionBeendet += UpdatePassiert;
   }
   private void RemoveEvents()
   {
      DatabaseFactory.DatabaseChanged            -= DatabaseFactory_DatabaseChanged;
      TermineManager.Updated                     -= TermineManager_Updated;
      TermineManager.Inserted                    -= TermineManager_Inserted;
      TermineManager.Deleted                     -= TermineManager_Deleted;
      BuchungenManager.UpdateTransactionBeendet  -= UpdatePassiert;
      ZählerManager.Updated -= UpdatePassiert;
      ZählerManager.Deleted -= UpdatePassiert; 
      ZählerManager.Inserted -= UpdatePassiert;
      VorgängeManager.UpdateTransactionBeendet   -= UpdatePassiert;
      AktivitätenManager.UpdateTransactionBeendet-= UpdatePassiert;
   }

   private void DatabaseFactory_DatabaseChanged(object? sender, EventArgs e)
   {
       Refresh(true, false);
   }

   private void UpdatePassiert(object? sender, EventArgs e)
   {
      Refresh(false, false);
   }

   private void TermineManager_Inserted(object? sender, EventArgs e)
   {
      Logger.Log( $"{
         GetType()
           .Name
      }.TermineManager_Inserted()" );
      Logger.IndentLevel++;

      // nurTermine true reuses the cached source lists and only recomputes the appointments.
      Refresh( false, true );

      Logger.IndentLevel--;
      Logger.Log( $"{
         GetType()
           .Name
      }.TermineManager_Inserted()-finisch" );
   }
   private void TermineManager_Updated(object? sender, EventArgs e)
   {
      Logger.Log( $"{
         GetType()
           .Name
      }.TermineManager_Updated()" );
      Logger.IndentLevel++;

      Refresh( false, true );

      Logger.IndentLevel--;
      Logger.Log( $"{
         GetType()
           .Name
      }.TermineManager_Updated()-finisch" );
   }

   private void TermineManager_Deleted(object? sender, EventArgs e)
   {
      Refresh( false, true );
   }

   /// <summary>
   /// mitIniFilter resets the filters after loading; nurTermine skips reloading the source lists. A
   /// call with nurTermine true relies on lists loaded by an earlier full refresh, since GetTermine
   /// reads them.
   /// </summary>
   private void Refresh(bool mitIniFilter, bool nurTermine)
   {
      Logger.Log( $"{
         GetType()
           .Name
      }.Refresh()" );
      Logger.IndentLevel++;

      var intern = _internalChange;
      try
      {
         // Raises CursorChanged so the view can show a busy cursor until the finally block clears
         // it.
         CursorIsBusy = true;
         if ( !intern ) _internalChange = true;

         _database = Global.Database;
         if (!nurTermine)
         {
            _wohnungen = GetWohnungen();
            _mieters = new MieterManager( _database ).SelectKomplett();
            _eigentümers = new EigentümerManager( _database ).SelectKomplett();
            // Only accounts with online banking, SEPA support and a non-empty creditor id count as
            // sources for direct debits.
            _bankkonten = new BankkontenManager( _database ).SelectGlobale()
                                                            .FindAll( x => x.Onlinebanking && x.IstSepaFähig && !string.IsNullOrEmpty( x.GläubigerId ) );
            // Active mandates are kept only if their creditor id belongs to one of the accounts
            // selected above.
            _sepaMandate = new SepamandateManager( _database ).Select()
                                                              .FindAll( x => x.Status == SepamandatState.Aktiv )
                                                              .FindAll( x => _bankkonten.Exists( y => y.GläubigerId == x.GläubigerId ) );
            _offenePostens = new OffenepostenManager( _database ).Select();
            _rechnungen = new RechnungManager( _database ).Select();
            // Only meters with a calibration expiry date can produce calibration deadlines.
            _zählers = new ZählerManager( _database ).Select()
                                                     .FindAll( x => x.EichfristAblauf != null );
            _umlageschlüsseln = new UmlageschlüsselManager( _database ).Select();

            _vorgängeAll = new VorgängeManager( _database ).Select();
            _vorgänge          = _vorgängeAll.FindAll( x => x.IstTermin && x.FälligAm != null  );
            _aktivitäten       = new AktivitätenManager( _database ).Select().FindAll( x => x.IstTermin && x.FälligAm != null );

            _vorgangsarten     = new VorgangsartenManager( _database ).Select();
            _aktivitätsarten   = new AktivitätsartenManager( _database ).Select();
            Gebäuden           = new ObservableCollection<Gebäude>(GetGebäuden());

            // A full reload always selects the "<Alle Gebäude>" entry, so a chosen building is
            // lost here.
            Gebäude            = Gebäuden[ 0 ];
         }

         // GetTermine filters against Gebäuden, so the buildings must be loaded first.
         _termineAll = GetTermine();
         
         if ( mitIniFilter ) IniFilter();
      }
      finally
      {
         if ( !intern )
         {
            _internalChange = false;
            // The single refilter of the whole reload runs here, after all assignments above were
            // suppressed.
            FilterChanged();
         }

         _internalChange = false;
         CursorIsBusy    = false;
      }
      Logger.IndentLevel--;
      Logger.Log( $"{
         GetType()
           .Name
      }.Refresh()-finisch" );
   }

   /// <summary>
   /// Each call creates a new collection for Termine, whose setter then passes the filtered list on
   /// to the Outlook view.
   /// </summary>
   private void FilterChanged()
   {
      if ( _internalChange ) return;
      Logger.Log($"{GetType().Name}.FilterChanged()");
      Logger.IndentLevel++;

      _termineGefiltert = GetGefiltert( _termineAll );
      var list = TerminViewModel.GetList( _termineGefiltert, _gebäuden.ToList(), _wohnungen );

      Termine = new ObservableCollection<TerminViewModel>( list );

      Logger.IndentLevel--;
      Logger.Log($"{GetType().Name}.FilterChanged()-finisch");

   }

   /// <summary>
   /// Applies the filters one after another, each FindAll returning a new list; null input gives an
   /// empty list. In Outlook view with no other filter active, the input list itself is returned
   /// and sorted in place.
   /// </summary>
   private List<Termin> GetGefiltert(List<Termin>? termine)
   {
      Logger.Log( $"{
         GetType()
           .Name
      }.GetGefiltert()" );
      Logger.IndentLevel++;

      var result = new List<Termin>();
      if ( termine == null ) return result;

      if ( IstOutlookAnsicht )
      {
         result = termine;
      }
      else
      {
         // A Bis earlier than Von is replaced by Von, so the range covers at least one day.
         var bis = Bis < Von ? Von : Bis;
         // Extends the end to 23:59 so appointments on the last day are included, e.g. a Bis at
         // midnight on the last day of a month covers that whole day. DateTime.MaxValue from the
         // "Alle" type is skipped because adding time to it would throw.
         if ( bis < DateTime.MaxValue ) bis = bis.AddHours( 23 )
                                                 .AddMinutes( 59 );
         Periode periode = new Periode( Von, bis );
         result = termine.FindAll( x => periode.HatGemeinsameTage( x.GetPeriode() ) );
      }

      // Appointments with GebäudeId 0 are not tied to a building and stay visible for every
      // building.
      if ( Gebäude.Id > 0 ) result = result.FindAll( x => x.GebäudeId == Gebäude.Id || x.GebäudeId == 0 );
      if ( Terminart.Id > 0 )
      {
         // Id 5 is handled as a combined choice matching both Überweisungen and Rechnungen; any
         // other id is compared with the integer value of the appointment's Art.
         result = Terminart.Id == 5
                     ? result.FindAll( x => x.Art == TerminArten.Überweisungen || x.Art == TerminArten.Rechnungen )
                     : result.FindAll( x => (int) x.Art == Terminart.Id );
      }

      if ( ErledigteAusblenden )    result = result.FindAll( x => x.ErledigtAm == null );
      if ( NurPriorisierteAnzeigen ) result = result.FindAll( x => x.IstPrio );

      // Case-insensitive match in subject, details or place; null fields never match.
      if ( !string.IsNullOrEmpty( Schnellsuche ) )
         result = result.FindAll( x => ( x.Betreff  != null && x.Betreff.ContainsIgnoreCase( Schnellsuche ) ) 
                                       || ( x.Details != null && x.Details.ContainsIgnoreCase( Schnellsuche ) ) 
                                       || ( x.Ort != null && x.Ort.ContainsIgnoreCase( Schnellsuche ) ));


      // Combining runs last, so it only sees appointments that passed every other filter.
      if ( Sammeltermine ) result = SammeltermineHelper.GetSammeltermine( result );

      // Order comes from the comparison defined on Termin.
      result.Sort();

      Logger.IndentLevel--;
      Logger.Log( $"{
         GetType()
           .Name
      }.GetGefiltert()-finisch" );
      return result;
   }

   /// <summary>
   /// Rechnungen has no entry of its own; that type is only reached through the Id 5 branch in
   /// GetGefiltert.
   /// </summary>
   private List<ComboValue> GetTerminarten()
   {
      var result = new List<ComboValue>
      {
         new ComboValue( 0, "<Alle>" ),
         new ComboValue( (int) TerminArten.Aktivitäten, EnumHelper.GetDescription( TerminArten.Aktivitäten ) ),
         new ComboValue( (int) TerminArten.Eichfisten, TerminArten.Eichfisten.GetDescription() ),
         new ComboValue( (int) TerminArten.EigeneTermine, TerminArten.EigeneTermine.GetDescription() ),
         new ComboValue( (int) TerminArten.Lastschriften, TerminArten.Lastschriften.GetDescription() ),
         new ComboValue( (int) TerminArten.Mahnungen, TerminArten.Mahnungen.GetDescription() ),
         new ComboValue( (int) TerminArten.Überweisungen, TerminArten.Überweisungen.GetDescription() ),
         new ComboValue( (int) TerminArten.Vorgänge, TerminArten.Vorgänge.GetDescription() )
      };

      return result;
   }

   private void PeriodeMove(bool next)
   {
      // Custom ranges and "Alle" cannot be stepped.
      if ( PeriodeType is not (PeriodeType.Heute or PeriodeType.AktMonat) ) return;
      try
      {
         // Shifts a single day by one day. For a month, Von moves one month and Bis is recomputed
         // as the day before the next month's start; with Von on the first of a month this gives
         // the last day of the new month, whatever its length.
         var i = next ? 1 : -1;
         // Set without saving the previous value, so after both assignments exactly one
         // FilterChanged runs in the finally block.
         _internalChange = true;
         if ( PeriodeType == PeriodeType.Heute )
         {
            Von = Von.AddDays( i );
            Bis = Bis.AddDays( i );
         }
         else
         {
            Von = Von.AddMonths( i );
            Bis = Von.AddMonths( 1 ).AddDays(-1);
         }
      }
      finally
      {
         _internalChange = false;
         FilterChanged();
      }
   }

   /// <summary>
   /// Open-ended range ending at DateTime.MaxValue, which GetGefiltert detects to avoid overflowing
   /// the date.
   /// </summary>
   private Periode GetPeriodeAll()
   {
      return new Periode( new DateTime( 2000, 1, 1 ), DateTime.MaxValue );
   }

   private void PeriodetypeChanged()
   {
      Logger.Log( $"{
         GetType()
           .Name
      }.PeriodetypeChanged()" );
      Logger.IndentLevel++;

      var intern   = _internalChange;
      Periode periode ;
      var     change = false;

      try
      {
         // The custom range keeps the current Von and Bis, so switching to it never changes the
         // range.
         switch ( PeriodeType )
         {
            case PeriodeType.Heute:
               periode = new Periode( DateTime.Today, DateTime.Today );
               break;
            case PeriodeType.AktMonat:
               periode = Periode.GetMonatPeriode( DateTime.Today );
               break;
            case PeriodeType.Alle:
               periode = GetPeriodeAll();
               break;
            default:
               periode = new Periode(Von, Bis);
               break;
         }

         // Assigns Von and Bis only if the new range differs, suppressing the filter in their
         // setters so that at most one FilterChanged follows.
         if ( periode.Von != Von || periode.Bis != Bis )
         {
            if ( !intern ) _internalChange = true;
            Von    = periode.Von;
            Bis    = periode.Bis;
            change = true;
         }
      }
      finally
      {
         if ( !intern )
         {
            _internalChange = false;
            if ( change ) FilterChanged();
         }
      }
      Logger.IndentLevel--;
      Logger.Log( $"{
         GetType()
           .Name
      }.PeriodetypeChanged()-finisch" );
   }

   /// <summary>
   /// Prepends a placeholder with Id 0, used as "all buildings" by the filter and kept by the
   /// building check in GetTermine.
   /// </summary>
   private List<Gebäude> GetGebäuden()
   {
      var gebäudenMgr = new GebäudenManager( _database! );
      var result      = gebäudenMgr.SelectSortiertAktive();
      result.Insert( 0, new Gebäude {Id = 0, Bezeichnung = "<Alle Gebäude>"} );
      return result;
   }

   private List<Wohnung> GetWohnungen()
   {
      var mgr = new WohnungenManager( _database! );
      return mgr.Select();
   }

   private List<Termin> GetTermine()
   {
      Logger.Log( $"{
         GetType()
           .Name
      }.GetTermine()" );
      Logger.IndentLevel++;

      var termineMgr = new TermineManager( _database! );
      var lst        = new List<Termin>();
      // The Mahnungen, Lastschriften and Überweisungen helpers all read the same cached open items
      // together with tenant and owner data.
      lst.AddRange( MahnungenHelper.GetTermine( _mieters!, _eigentümers!, _offenePostens! ) );
      lst.AddRange( LastschriftenHelper.GetTermine( _sepaMandate!, _bankkonten!, _offenePostens!, _mieters!, _eigentümers! ) );
      lst.AddRange( ÜberweisungenHelper.GetTermine( _offenePostens!, _rechnungen!, _mieters!, _eigentümers! ) );
      lst.AddRange( EichfristenHelper.GetTermine( _zählers!, _umlageschlüsseln! ) );

      lst.AddRange( VorgängeHelper.GetTermine( _vorgänge!, _vorgangsarten! ) );
      lst.AddRange( AktivitätenHelper.GetTermine( _aktivitäten!, _vorgängeAll!, _aktivitätsarten! ) );

      // Only the derived entries receive details here, because the stored appointments are added
      // after this call.
      Detailshelper.SetDetails( lst );
      lst.AddRange( termineMgr.Select() );
      var gebäude = Gebäuden.ToList();
      // Keeps only appointments whose GebäudeId is in Gebäuden; thanks to the Id 0 placeholder,
      // appointments without a building remain, while those of buildings not returned by
      // SelectSortiertAktive are dropped.
      var result = lst.FindAll( y => gebäude.Exists( x => x.Id == y.GebäudeId ) );

      Logger.IndentLevel--;
      Logger.Log( $"{
         GetType()
           .Name
      }.GetTermine()-finisch" );
      return result;
   }

   #endregion
}
