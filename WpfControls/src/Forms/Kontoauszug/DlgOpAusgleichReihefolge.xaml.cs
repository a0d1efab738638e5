/*
 * Edits the stored option with key OpSortierung. The constructor reads the option, or the default
 * string when none is stored, and parses it into an OpSortierung. It then splits the Einnahmearten
 * list: entries 0 to 3 become the Mieter list, entries 4 and 5 become the Eigentümer list as
 * EigentümerEinnahmeart, and the two flags are copied. The list boxes reorder these collections in
 * place through BtnVerschieben_Click. OK reassembles the lists in the same order, converts the
 * result back to a string and writes it to the option, while Abbrechen closes without writing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms.Kontoauszug
{
  /// <summary>
  /// Interaction logic for DlgOpAusgleichReihefolge.xaml
  /// </summary>
  public partial class DlgOpAusgleichReihefolge
  {
    /// <summary>
    /// Values are converted to and from EinnahmeArt by their underlying number, so an EinnahmeArt
    /// of 10 shows as Hausgeld and 11 as Rücklage.
    /// </summary>
    public enum EigentümerEinnahmeart
    {
      Hausgeld = 10,
      Rücklage = 11
    };

    [NotNull] private readonly MyViewModel _model;

    public static void ShowMe(Window parent)
    {
      var dlg = new DlgOpAusgleichReihefolge { Owner = parent };
      dlg.ShowDialog();
    }

    public DlgOpAusgleichReihefolge()
    {
      InitializeComponent();
      SourceInitialized += delegate { this.HideMinimizeAndMaximizeButtons(); };

      _model = new MyViewModel();
      DataContext = _model;
    }

    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        _model.SaveData();
        Close();
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    private void BtnAbbrechen_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Moves the selected entry of the list named in Tag by the step in CommandParameter (-1 up, 1 down).
    /// </summary>
    private void BtnVerschieben_Click(object sender, RoutedEventArgs e)
    {
      var button = (System.Windows.Controls.Button)sender;
      var listBox = (System.Windows.Controls.ListBox)button.Tag;
      var list = (System.Collections.IList)listBox.ItemsSource;
      int i = listBox.SelectedIndex;
      // CommandParameter must be a string holding an integer and Tag must be the ListBox,
      // otherwise the casts or the parse throw. Example: items A,B,C,D with B selected (i = 1) and
      // step "-1" give j = 0. Removing B and inserting it at 0 yields B,A,C,D with index 0
      // selected.
      int j = i + int.Parse((string)button.CommandParameter);
      // With nothing selected, i is -1. Moving the first entry up or the last entry down puts j
      // out of range. In either case the list stays unchanged.
      if (i < 0 || j < 0 || j >= list.Count) return;
      var item = list[i];
      // Working through IList changes the bound collection itself, so both the view and the view
      // model see the new order.
      list.RemoveAt(i);
      list.Insert(j, item);
      listBox.SelectedIndex = j;
    }

    private void ShowHelp()
    {
      Hilfe.Show(HilfeId.OptionenOpAusgleich);
    }

    private void DlgOpAusgleichReihefolge_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
    {
      if (e.Key == Key.F1)
      {
        e.Handled = true;
        ShowHelp();
      }
    }

    private void ShowException(Exception ex, string header = "Fehler")
    {
      MessageBoxEx.ShowException(this, ex, header);
    }

    public class MyViewModel : BaseViewModel
    {
      [NotNull] private ObservableCollection<EinnahmeArt> _einnahmeartenMieter;
      [NotNull] private ObservableCollection<EigentümerEinnahmeart> _einnahmeartenEigentümer;
      private bool _erstEinnahmeart;
      private bool _datumAbsteigend;
      private Option _option;
      private readonly Database _database;

      public MyViewModel()
      {
        _database = Global.Database;

        OptionenManager mgr = new OptionenManager(_database);
        _option = mgr.SelectByKey("OpSortierung", false);
        // _option stays null when nothing is stored, and SaveData later uses that to create a new
        // Option.
        string value = _option == null ? OpSortierung.GetDefaultString() : _option.Value;
        OpSortierung op = OpSortierung.GetFromString(value);

        List<EinnahmeArt> einnahmeartenMieter = new List<EinnahmeArt>();
        // Indexes 0 to 5 are read, so the parsed list must hold at least six entries or the
        // indexing fails.
        for (int i = 0; i < 4; i++)
        {
          einnahmeartenMieter.Add(op.Einnahmearten[i]);
        }
        _einnahmeartenMieter = new ObservableCollection<EinnahmeArt>(einnahmeartenMieter);

        List<EigentümerEinnahmeart> einnahmeartenEigentümer = new List<EigentümerEinnahmeart>();
        for (int i = 4; i < 6; i++)
        {
          einnahmeartenEigentümer.Add((EigentümerEinnahmeart)op.Einnahmearten[i]);
        }
        _einnahmeartenEigentümer = new ObservableCollection<EigentümerEinnahmeart>(einnahmeartenEigentümer);

        ErstEinnahmeart = op.ErstEinnahmeart;
        DatumAbsteigend = op.DatumAbsteigend;
      }

      public void SaveData()
      {
        var str = KonvertToString();
        if (_option == null)
        {
          // A new Option carries only the key and is passed to Update just like a loaded one.
          _option = new Option { Key = "OpSortierung" };
        }

        _option.Value = str;
        new OptionenManager(_database).Update(_option);
      }

      public bool ErstEinnahmeart
      {
        get => _erstEinnahmeart;
        set
        {
          if (value == _erstEinnahmeart) return;
          _erstEinnahmeart = value;
          OnPropertyChanged();
        }
      }

      public bool DatumAbsteigend
      {
        get => _datumAbsteigend;
        set
        {
          if (value == _datumAbsteigend) return;
          _datumAbsteigend = value;
          OnPropertyChanged();
        }
      }

      [NotNull]
      public ObservableCollection<EinnahmeArt> EinnahmeartenMieter
      {
        get => _einnahmeartenMieter;
        set
        {
          // ObservableCollection does not override Equals, so this compares references, and only a
          // different collection instance raises the change.
          if (Equals(value, _einnahmeartenMieter)) return;
          _einnahmeartenMieter = value;
          OnPropertyChanged("EinnahmeartenMieter");
        }
      }

      [NotNull]
      public ObservableCollection<EigentümerEinnahmeart> EinnahmeartenEigentümer
      {
        get => _einnahmeartenEigentümer;
        set
        {
          if (Equals(value, _einnahmeartenEigentümer)) return;
          _einnahmeartenEigentümer = value;
          OnPropertyChanged("EinnahmeartenEigentümer");
        }
      }

      private string KonvertToString()
      {
        var op = GetParameter();
        var ret = op.KonvertToString();
        return ret;
      }

      [NotNull]
      private OpSortierung GetParameter()
      {
        // Mieter entries come first and Eigentümer entries are appended after them, matching the
        // split in the constructor. For example, Mieter a,b,c,d and Eigentümer Rücklage,Hausgeld
        // give a,b,c,d,11,10.
        var res = new OpSortierung(EinnahmeartenMieter.ToList());
        foreach (var art in EinnahmeartenEigentümer.ToList())
        {
          res.Einnahmearten.Add((EinnahmeArt)art);
        }
        res.DatumAbsteigend = DatumAbsteigend;
        res.ErstEinnahmeart = ErstEinnahmeart;
        return res;
      }
    }
  }
}
