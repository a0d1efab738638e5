/*
 * Creates or edits one Zählerstand of a given Zähler. Without an id, the view model builds a new
 * record dated today, prefilled with the previous-period stand unless the Zähler is a
 * KostenUmlage. With an id, it loads the record and fails if none is found. Changing Stichtag or
 * Stand writes through to Main and recomputes AltStand, Verbrauch and, for a Zähler with a
 * WohnungId, the Mieter and Eigentümer whose period contains the date. OK validates, throwing
 * ApplicationException on a broken rule, and writes only a new or changed record, while errors the
 * view model reports arrive through ExceptionPassiert, unsubscribed once the window has closed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms.Zählersachen
{
  /// <summary>
  /// Interaktionslogik für DlgZählerstand.xaml
  /// </summary>
  public partial class DlgZählerstand
  {
    [NotNull] private readonly MyViewModel _model;

    public static void ShowMe(Window owner, [NotNull] Zähler zähler, int? zählerstandId, [NotNull] List<Mieter> mieters,
      [NotNull] List<Eigentümer> eigentümers)
    {
      // Construction throws when zählerstandId names no stored record, so no dialog is shown in
      // that case.
      var dlg = new DlgZählerstand(zähler, zählerstandId, mieters, eigentümers) { Owner = owner };
      dlg.ShowDialog();
    }

    public DlgZählerstand([NotNull] Zähler zähler, int? zählerstandId, [NotNull] List<Mieter> mieters,
      [NotNull] List<Eigentümer> eigentümers)
    {
      InitializeComponent();
      SourceInitialized += delegate { this.HideMinimizeAndMaximizeButtons(); };

      _model = new MyViewModel(zähler, zählerstandId, mieters, eigentümers);
      AddEvents();
      DataContext = _model;
    }

    private void AddEvents()
    {
      _model.ExceptionPassiert += _model_ExceptionPassiert;
    }

    private void RemoveEvents()
    {
      _model.ExceptionPassiert -= _model_ExceptionPassiert;
    }

    private void _model_ExceptionPassiert(object sender, [NotNull] ExceptionEventArgs e)
    {
      ShowException(e.Exception);
    }

    private void BtnOk_OnClick(object sender, RoutedEventArgs e)
    {
      try
      {
        // Save's result is ignored. The dialog closes whether or not a record was written, and
        // stays open only when Save throws.
        _model.Save();
        Close();
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    private void BtnClose_OnClick(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void DlgZählerstand_OnClosed(object sender, EventArgs e)
    {
      RemoveEvents();
    }

    private void ShowException(Exception ex, string header = "Fehler")
    {
      MessageBoxEx.ShowException(this, ex, header);
    }

    private void ShowHelp()
    {
      // IstZähler selects the help topic, so a Kostenumlage record opens the KostenumlageAnteil
      // topic.
      Hilfe.Show(_model.IstZähler ? HilfeId.Zählerstand : HilfeId.KostenumlageAnteil);
    }

    private void DlgZählerstand_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
    {
      if (e.Key == Key.F1)
      {
        e.Handled = true;
        ShowHelp();
      }
    }

    public class MyViewModel : BaseViewModel
    {
      private readonly Database _database = Global.Database;
      private string _bezeichnung;
      private Zählerstand _main;
      [NotNull] private readonly Zähler _zähler;
      [NotNull] private readonly List<Mieter> _mieters;
      [NotNull] private readonly List<Eigentümer> _eigentümers;
      public string Title { get; }
      public string StandBezeichnung { get; }
      public string ZählerstandMaske { get; }
      public bool IstZähler { get; }
      private string _mieter;
      private string _eigentümer;
      private double _altStand;
      private double _verbrauch;

      public MyViewModel([NotNull] Zähler zähler, int? zählerstandId, [NotNull] List<Mieter> mieters,
        [NotNull] List<Eigentümer> eigentümers)
      {
        _zähler = zähler;
        _mieters = mieters;
        _eigentümers = eigentümers;
        Bezeichnung = zähler.Bezeichnung;
        Title = zähler.IstKostenumlage ? "Kostenumlage-Anteil" : "Zählerstand";
        StandBezeichnung = zähler.IstKostenumlage ? "Anteil" : "Stand";
        // The two masks differ only by a leading '-', which is used when the Zähler is a
        // Kostenumlage.
        ZählerstandMaske = zähler.IstKostenumlage ? "-nnn,nnn.nnnn" : "nnn,nnn.nnnn";
        // Setting Main already runs RefreshBerechneteFelder, which reads _zähler, _mieters and
        // _eigentümers, so those must be assigned before this line.
        Main = GetZählerstand(zählerstandId);
        // IstZähler follows IstKostenumlage, while GetZählerstandNeu and ResetVisible test Art
        // instead.
        IstZähler = !zähler.IstKostenumlage;
      }

      [NotNull]
      private Zählerstand GetZählerstand(int? zählerstandId)
      {
        var zählerstand = zählerstandId == null
          ? GetZählerstandNeu()
          : new ZählerständeManager(_database).Select(zählerstandId.Value, false);
        if (zählerstand == null)
        {
          // Reached only when a given id was not found by Select. The message names that id.
          throw new NullReferenceException($"Mit der Id={zählerstandId} wurde in der Datenbank kein Zählerstand gefunden!");
        }

        return zählerstand;
      }

      [NotNull]
      private Zählerstand GetZählerstandNeu()
      {
        // MitReset starts true only for Kaltwasser, the same case in which ResetVisible is true.
        Zählerstand newMain = new Zählerstand
        {
          ZählerId = _zähler.Id,
          Stichtag = DateTime.Today,
          MitReset = _zähler.Art == ZählerArt.Kaltwasser
        };
        // For other kinds, the new record starts at the previous-period stand, so its first
        // computed Verbrauch is zero as long as the helper returns the same value for the same
        // date. A KostenUmlage record starts at 0.
        if (_zähler.Art != ZählerArt.KostenUmlage)
        {
          double standVorperiode = ZählerverbrauchHelper.GetStandVorperiode(_zähler, newMain.Stichtag);
          newMain.Stand = standVorperiode;
        }
        return newMain;
      }

      /// <summary>
      /// Returns true only when validation passes and Main was new or changed. Validation failures
      /// throw rather than return false.
      /// </summary>
      public bool Save()
      {
        bool ret = false;
        if (DataOk())
        {
          if (Main.EditState != EditState.Unchanged)
          {
            // Update is used for both new and loaded records.
            new ZählerständeManager(Global.Database).Update(Main);
            ret = true;
          }
        }

        return ret;
      }

      public bool ResetVisible => _zähler.Art == ZählerArt.Kaltwasser;

      public string Bezeichnung
      {
        get => _bezeichnung;
        set
        {
          if (value == _bezeichnung) return;
          _bezeichnung = value;
          OnPropertyChanged();
        }
      }

      [NotNull]
      public Zählerstand Main
      {
        get => _main;
        set
        {
          if (Equals(value, _main)) return;
          Logger.Log("DlgZählerstand: Main wird gesetzt");
          _main = value;
          OnPropertyChanged();
          // ResetVisible depends only on _zähler, but it is raised again so its binding is re-read
          // for the new record.
          OnPropertyChanged(nameof(ResetVisible));
          RefreshBerechneteFelder();
        }
      }


      /// <summary>
      /// Stichtag and Stand keep no field of their own. They read and write Main, and each change
      /// recomputes the derived values.
      /// </summary>
      public DateTime Stichtag
      {
        get => Main.Stichtag;
        set
        {
          if (value.Equals(Main.Stichtag)) return;
          Main.Stichtag = value;
          OnPropertyChanged();
          RefreshBerechneteFelder();
        }
      }

      public double Stand
      {
        get => Main.Stand;
        set
        {
          // Double.Equals treats NaN as equal to NaN, so setting NaN twice also returns early.
          if (value.Equals(Main.Stand))
          {
            return;
          }
          Main.Stand = value;
          OnPropertyChanged();
          RefreshBerechneteFelder();
        }
      }

      public string Mieter
      {
        get => _mieter;
        set
        {
          if (value == _mieter) return;
          _mieter = value;
          OnPropertyChanged();
        }
      }

      public string Eigentümer
      {
        get => _eigentümer;
        set
        {
          if (value == _eigentümer) return;
          _eigentümer = value;
          OnPropertyChanged();
        }
      }

      public double AltStand
      {
        get => _altStand;
        set
        {
          if (value.Equals(_altStand)) return;
          _altStand = value;
          OnPropertyChanged();
        }
      }

      public double Verbrauch
      {
        get => _verbrauch;
        set
        {
          if (value.Equals(_verbrauch)) return;
          _verbrauch = value;
          OnPropertyChanged();
        }
      }

      private void RefreshBerechneteFelder()
      {
        try
        {
          DateTime stichtag = Main.Stichtag;
          // Without a WohnungId, the Mieter and Eigentümer texts are left as they were.
          if (_zähler.WohnungId != null)
          {
            // Find returns the first non-null entry whose period contains the date, or null, which
            // clears the shown text.
            var mieter = _mieters.Find(x => x != null && x.Periode.IstInPeriode(stichtag));
            var eigentümer = _eigentümers.Find(x => x != null && x.Periode.IstInPeriode(stichtag));
            Mieter = mieter?.Bezeichnung;
            Eigentümer = eigentümer?.Bezeichnung;
          }

          AltStand = ZählerverbrauchHelper.GetStandVorperiode(_zähler, Main.Stichtag);
          // Example: Stand 1250.5, AltStand 1200 and Umrechnungsfaktor 2 give Verbrauch (1250.5 -
          // 1200) * 2 = 101.
          Verbrauch = (Main.Stand - AltStand) * _zähler.Umrechnungsfaktor;
        }
        catch (Exception ex)
        {
          // Errors are reported through OnException rather than thrown, so the setters that call
          // this method do not fail because of it.
          OnException(ex);
        }
      }

      /// <summary>
      /// Checks run in order and stop at the first violation by throwing. The method never returns
      /// false.
      /// </summary>
      private bool DataOk()
      {
        if (Main.Stichtag == DateTime.MinValue)
        {
          throw new ApplicationException("Bitte den Stichtag ausfüllen!");
        }

        if (_zähler.Einbaudatum != null && Main.Stichtag < _zähler.Einbaudatum.Value)
        {
          throw new ApplicationException("Der Stichtag darf nicht kleiner als Zähler-Einbaudatum sein!");
        }

        // InaktivAb is exclusive: a Stichtag on that day is rejected and the day before is
        // accepted, while a Stichtag on the Einbaudatum itself is allowed.
        if (_zähler.InaktivAb != null && Main.Stichtag >= _zähler.InaktivAb.Value)
        {
          throw new ApplicationException("Der Stichtag darf nicht gleich oder größer als Zähler-'inaktiv ab' sein!");
        }

        if (_zähler.Zählerstände == null) throw new NullReferenceException("_zähler.Zählerstände");
        // Excluding Main.Id lets an edited record keep its own date without clashing with itself.
        if (_zähler.Zählerstände.Exists(x => x != null && x.Stichtag == Main.Stichtag && x.Id != Main.Id))
        {
          throw new ApplicationException("Es gibt schon eine Ablesung mit diesem Stichtag!");
        }

        return true;
      }
    }
  }
}
