/*
 * Moves an expense posting, in full or in part, onto another Umlagekonto of the same building.
 * ShowMe opens the dialog modally. The constructor builds MyViewModel, which loads the posting,
 * fills the list of target accounts and sets the allowed amount range on itself and on the numeric
 * editor. The Buchen button calls MyViewModel.Buchen, which checks the input and then writes
 * everything in one database transaction; the dialog closes only after that succeeds. Errors
 * raised through the view model's ExceptionPassiert event, or thrown by Buchen, are shown in a
 * message box.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using Lib;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;
using Lib.ViewModels;
using Lib.Annotations;
using WpfElements;

namespace WpfControls.Forms.Buchungen
{
  public partial class DlgAusgabenUmbuchen
  {
    #region Fields

    /// <summary>
    /// Created once in the constructor and used as DataContext; the click handler relies on it
    /// being set.
    /// </summary>
    [NotNull]
    private readonly MyViewModel _model;		

    #endregion

    #region Public Methods

    public static void ShowMe(Window owner, int buchungId)
    {
      var dlg = new DlgAusgabenUmbuchen(buchungId) { Owner = owner };
      dlg.ShowDialog();
    }
		
    #endregion

    #region Constructors

    public DlgAusgabenUmbuchen(int buchungId)
    {
      try
      {
        // The wait cursor stays on while the view model constructor loads the posting and the
        // accounts; the finally block resets it even if loading throws.
        Mouse.OverrideCursor = Cursors.Wait;
        InitializeComponent();

        SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();

        // The editor is passed in so the view model can set on it the same min/max limits that
        // DataOk checks later.
        _model = new MyViewModel(buchungId, MyNumericEditor);
        _model.ExceptionPassiert += _model_ExceptionPassiert;
        DataContext = _model;
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }

    #endregion

    #region Event-Handling

    private void _model_ExceptionPassiert(object sender, ExceptionEventArgs e)
    {
      ShowException(e.Exception);
    }

    private void BtnBuchen_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Buchen throws on invalid input or a failed write, which skips the success message and
        // Close, so the dialog stays open for correction.
        _model.Buchen();
        MessageBoxEx.Show(this, "Die Umbuchung war erfolgreich.");
        Close();
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }
    #endregion

    #region Help/Exception

    private void ShowException(Exception ex, string header = "Fehler")
    {
      MessageBoxEx.ShowException(this, ex, header);
    }

    private void ShowHelp()
    {
      try
      {
        Hilfe.Show(HilfeId.AusgabenUmbuchen);
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    /// <summary>
    /// F1 opens the AusgabenUmbuchen help topic and is marked handled so it goes no further.
    /// </summary>
    private void DlgAusgabenUmbuchen_OnKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.F1)
      {
        e.Handled = true;
        ShowHelp();
      }
    }
    #endregion

    #region MyViewModel
    /// <summary>
    /// Holds the posting being rebooked, the target accounts on offer and the amount to move;
    /// BetragBleibt is what stays on the original posting.
    /// </summary>
    public class MyViewModel : BaseViewModel
    {
      #region Fields

      private readonly Database _database;

      private ObservableCollection<Umlagekonto> _umlagekonten;
      private string _kontoAktuell;
      private Umlagekonto _umlagekonto;
      private double _betrag;
      private readonly double _minValue;
      private readonly double _maxValue;

      private bool _betragIstEditierbar;
      
      #endregion

      #region Public Methods

      public MyViewModel(int buchungId, XamNumericEditor numericEditor)
      {
        _database = Global.Database;
        Buchung = new BuchungenManager(_database).Select(buchungId);
        FillUmlagekonten();
        Betrag = Buchung.Betrag;
        // The range depends on the sign: with Betrag 100 the allowed amount is 0.01 to 100, and
        // with Betrag -50 it is -50 to -0.01, so the moved amount keeps the original sign.
        _minValue = Betrag > 0 ? 0.01 : Betrag;
        _maxValue = Betrag > 0 ? Betrag : -0.01;
        numericEditor.ValueConstraint = new ValueConstraint { MinInclusive = _minValue, MaxInclusive = _maxValue };
      }

      /// <summary>
      /// DataOk throws an ApplicationException rather than returning false, so an invalid entry
      /// reaches the caller as an exception carrying the message text.
      /// </summary>
      public void Buchen()
      {
        if (!DataOk())
          return;

        Buchen_();
      }

      private void Buchen_()
      {
        // The new posting starts from the object that GetNewCopy returns and gets the chosen
        // account and the entered amount.
        var buchung = Buchung.GetNewCopy();
        buchung.UmlagekontoId = Umlagekonto.Id;
        buchung.Betrag = Betrag;
        {
          try
          {
            // Both branches run in one transaction; any exception rolls it back and is rethrown so
            // the dialog can show it.
            _database.BeginTransaction();

            // Amounts within half a cent count as equal. Moving the full amount reverses the
            // original posting and books the new one through Buchungshelper, which first loads the
            // building's data.
            if (Math.Abs(Betrag - Buchung.Betrag) < 0.005)
            {
              var hlpr = new Buchungshelper(_database);
              hlpr.LoadData(Buchung.GebäudeId);

              hlpr.DoStorno(Buchung.Id);
              hlpr.DoBuchung(buchung);

              hlpr.SaveChanges();
            }
            else
            {
              var manager = new BuchungenManager(_database);
              // When the original Betrag equals its Gesamtbetrag (a null Gesamtbetrag counts as
              // 0), each posting gets a Gesamtbetrag equal to its own new Betrag.
              if (Math.Abs(Buchung.Betrag - (Buchung.Gesamtbetrag ?? 0)) < 0.005)
              {
                buchung.Gesamtbetrag = buchung.Betrag;
                // BetragBleibt is Buchung.Betrag minus Betrag, so it must be read before
                // Buchung.Betrag changes below; reading it afterwards would give a different
                // value.
                Buchung.Gesamtbetrag = BetragBleibt;
              }

              // Example: original 100 and Betrag 30 give BetragBleibt 70, so the original posting
              // is updated to 70 and the new one to 30 on the chosen account.
              Buchung.Betrag = BetragBleibt;
              manager.Update(Buchung);
              manager.Update(buchung);
            }
              
            _database.Commit();
          }
          catch
          {
            _database.Rollback();
            throw;
          }
        }
      }

      /// <summary>
      /// Checks that an account is chosen and that Betrag lies within the range set in the
      /// constructor.
      /// </summary>
      private bool DataOk()
      {
        if (Umlagekonto == null) throw new ApplicationException("Wählen Sie ein Umlagekonto!");

        if (Betrag > _maxValue) throw new ApplicationException(string.Format("Betrag darf nicht größer als {0} sein!",_maxValue));
        if (Betrag < _minValue) throw new ApplicationException(string.Format("Betrag darf nicht kleiner als {0} sein!",_minValue));

        return true;
      }
      #endregion

      #region Properties

      public Buchung Buchung { get; set; }

      public bool BetragIstEditierbar
      {
        get { return _betragIstEditierbar; }
        set
        {
          if (value == _betragIstEditierbar) return;
          _betragIstEditierbar = value;
          OnPropertyChanged("BetragIstEditierbar");
        }
      }

      public ObservableCollection<Umlagekonto> Umlagekonten
      {
        get { return _umlagekonten; }
        set
        {
          if (Equals(value, _umlagekonten)) return;
          _umlagekonten = value;
          OnPropertyChanged("Umlagekonten");
        }
      }

      public Umlagekonto Umlagekonto
      {
        get { return _umlagekonto; }
        set
        {
          if (Equals(value, _umlagekonto)) return;
          _umlagekonto = value;
          OnPropertyChanged("Umlagekonto");
        }
      }

      public string KontoAktuell
      {
        get { return _kontoAktuell; }
        set
        {
          if (value == _kontoAktuell) return;
          _kontoAktuell = value;
          OnPropertyChanged("KontoAktuell");
        }
      }

      /// <summary>
      /// This value is derived, so the Betrag setter raises a change notice for it as well.
      /// </summary>
      public double BetragBleibt
      {
        get { return Buchung.Betrag - Betrag; }
      }

      public double Betrag
      {
        get { return _betrag; }
        set
        {
          if (value.Equals(_betrag)) return;
          _betrag = value;
          OnPropertyChanged("Betrag");
          OnPropertyChanged("BetragBleibt");
        }
      }

      #endregion

      #region Private-Methods

      /// <summary>
      /// Offers the building's Umlagekonten, leaving out those with IstWegEinnahme set; null
      /// entries also fail the pattern. The list is then sorted.
      /// </summary>
      private void FillUmlagekonten()
      {
        var manager = new UmlagekontenManager(_database);
        var umlagekonten = manager.SelectByGebäude(Buchung.GebäudeId).FindAll(x=>x is {IstWegEinnahme:false});
        umlagekonten.Sort();

        // The posting's current account is removed from the choices and named in KontoAktuell. If
        // it is not in the filtered list, neither happens and BetragIstEditierbar keeps its
        // default of false.
        var aktuellesUmlagekonto = umlagekonten.Find(x => x.Id == Buchung.UmlagekontoId);
        if (aktuellesUmlagekonto != null)
        {
          KontoAktuell = "Auf Umlagekonto '"+aktuellesUmlagekonto.BezeichnungMitNummer + "' verbleibender Betrag";
          umlagekonten.Remove(aktuellesUmlagekonto);
          // If the current account is Lagerfähig, the amount cannot be edited and only other
          // Lagerfähig accounts are offered.
          BetragIstEditierbar = !aktuellesUmlagekonto.Lagerfähig;
          if (aktuellesUmlagekonto.Lagerfähig)
          {
            umlagekonten = umlagekonten.FindAll(x => x.Lagerfähig);
          }
        }

        Umlagekonten = new ObservableCollection<Umlagekonto>(umlagekonten);
        // The first account is preselected. With an empty list Umlagekonto stays null, and DataOk
        // rejects the booking.
        if (umlagekonten.Count > 0)
        {
          Umlagekonto = Umlagekonten[0];
        }
      }

      #endregion
    }
    #endregion

  }
}
