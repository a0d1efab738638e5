/*
 * Lists all Umlageschlüssel of one kind in a modal dialog, with new, edit and delete actions. The
 * view model filters, sorts and wraps the keys, labelling each with its building name or "<Alle>".
 * It subscribes to the static Inserted, Updated and Deleted events of UmlageschlüsselManager and
 * rebuilds the whole list on each one. Because of this, saves made in the DlgUmlageschlüssel
 * editor show up without an explicit reload. The window's Closed handler must call Dispose to drop
 * these static subscriptions. Otherwise the static events keep the view model alive and it keeps
 * reloading after the window is gone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using Infragistics.Windows.DataPresenter;
using WpfElements;

namespace WpfControls.Forms.Zählersachen;

public partial class DlgUmlageschlüsseln
{
    /// <summary>
    /// Created in the constructor and disposed in the Closed handler; one instance lives for the
    /// whole window.
    /// </summary>
    [NotNull] private readonly MyViewModel _model;

    public static void ShowMe(Window owner, bool istKostenumlage)
    {
        var dlg = new DlgUmlageschlüsseln(istKostenumlage) { Owner = owner };
        dlg.ShowDialog();
    }

    public DlgUmlageschlüsseln(bool istKostenumlage)
    {
        InitializeComponent();
        SourceInitialized += (_, _) => this.HideMinimizeAndMaximizeButtons();
        _model = new MyViewModel(istKostenumlage);
        DataContext = _model;
    }

    private void Grid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        Edit();
    }

    private void Edit()
    {
        try
        {
            // Guards both the double-click and the button path, since either can fire without a
            // selected row.
            if (_model.Umlageschlüssel == null)
            {
                throw new ApplicationException(@"Wählen Sie bitte erst ein Umlageschlüssel!");
            }
            // Hands the underlying key to the editor rather than the row wrapper; the editor saves
            // it through the manager, whose Updated event refreshes this list.
            DlgUmlageschlüssel.ShowMe(this, _model.Umlageschlüssel.Original, _model.IstKostenumlage);
        }
        catch (Exception ex)
        {
            ShowException(ex, @"Fehler");
        }
    }

    private void Edit_OnClick(object sender, RoutedEventArgs e)
    {
        Edit();
    }

    private void New_Onclick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Passing null makes the editor create a new key of this dialog's kind.
            DlgUmlageschlüssel.ShowMe(this, null, _model.IstKostenumlage);
        }
        catch (Exception ex)
        {
            ShowException(ex,@"Fehler");
        }
    }

    private void Delete_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // With no row selected the name shows as empty quotes; Delete then throws, so nothing
            // is removed.
            var text = $@"Möchten Sie den angezeigten Umlageschlüssel '{_model.Umlageschlüssel?.Bezeichnung}' jetzt endgültig löschen?";
            var result = MessageBoxEx.Show(this, text ,@"Umlageschlüssel löschen",MessageBoxButton.YesNo,MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                _model.Delete();
            }
        }
        catch (Exception ex)
        {
            ShowException(ex, @"Umlageschlüssel löschen");
        }
    }

    /// <summary>
    /// Runs on the window's Closed event and removes the static event subscriptions made in the
    /// view model constructor.
    /// </summary>
    private void DlgUmlageschlüsselZählerVerwalten_OnClosed(object sender, EventArgs e)
    {
        _model.Dispose();
    }

    private void ShowHelp()
    {
        Hilfe.Show(HilfeId.KostenumlageSchlüsseln);
    }

    private void Dlg_OnKeyDown(object sender, [NotNull]KeyEventArgs e)
    {
        if (e.Key == Key.F1)
        {
            e.Handled = true;
            ShowHelp();
        }
    }

    private void ShowException(Exception ex, string header = @"Fehler")
    {
        MessageBoxEx.ShowException(this, ex, header);
    }

    #region Helper

    public class MyViewModel : BaseViewModel
    {
        #region Properties

        private readonly Database _database;
        private ObservableCollection<UmlageschlüsselViewModel> _umlageschlüsseln;
        /// <summary>
        /// Loaded once with Select and used only to turn a key's GebäudeId into a display label.
        /// </summary>
        private readonly List<Gebäude> _gebäudes;

        public MyViewModel(bool istKostenumlage)
        {
            _database = Global.Database;
            IstKostenumlage = istKostenumlage;
            _gebäudes = new GebäudenManager(_database).Select();
            Title = istKostenumlage
                ? @"Umlageschlüssel für Kostenumlage verwalten"
                : @"Umlageschlüssel für benutzerdefinierte Zähler verwalten";
            FillUmlageschlüsseln();
            // Subscribes only after the first fill, so the list exists before any event can
            // replace it.
            AddEvents();
        }

        private void AddEvents()
        {
            UmlageschlüsselManager.Inserted += UmlageschlüsselManager_Inserted;
            UmlageschlüsselManager.Updated += UmlageschlüsselManager_Updated;
            UmlageschlüsselManager.Deleted += UmlageschlüsselManager_Deleted;
        }

        private void RemoveEvents()
        {
            UmlageschlüsselManager.Inserted -= UmlageschlüsselManager_Inserted;
            UmlageschlüsselManager.Updated -= UmlageschlüsselManager_Updated;
            UmlageschlüsselManager.Deleted -= UmlageschlüsselManager_Deleted;
        }

        private void UmlageschlüsselManager_Deleted(object sender, EventArgs e)
        {
            FillUmlageschlüsseln();
        }

        private void UmlageschlüsselManager_Updated(object sender, EventArgs e)
        {
            FillUmlageschlüsseln();
        }

        private void UmlageschlüsselManager_Inserted(object sender, EventArgs e)
        {
            FillUmlageschlüsseln();
        }

        #endregion

        #region Methoden

        /// <summary>
        /// Must be called once the window closes. Static events hold a reference to this instance
        /// until the handlers are removed.
        /// </summary>
        public void Dispose()
        {
            RemoveEvents();
        }

        /// <summary>
        /// Refuses to delete while any meter uses the key, or while any Umlagekonto refers to it in
        /// either key slot. Otherwise the key is marked Deleted and handed to Update, which
        /// performs the removal based on that state.
        /// </summary>
        public void Delete()
        {
            if (Umlageschlüssel == null)
            {
                throw new ApplicationException(@"Wählen Sie bitte erst ein Umlageschlüssel!");
            }
            var orig = Umlageschlüssel.Original;
            //vorhandene Zähler, die diesen Schlüssel benutzen
            var zählers = new ZählerManager(_database).SelectByUmlageschlüssel(orig.Id);
            if (zählers.Count > 0)
            {
                throw new ApplicationException($@"Es existieren schon {zählers.Count} Zähler, die diesen Umlageschlüssel benutzen!");
            }
            //vorhandene Umlagekonten, die diesen Schlüssel benutzen
            var umlagekontens = new UmlagekontenManager(_database).Select().FindAll(x => x != null && (x.UmlageschlüsselId1 == orig.Id || x.UmlageschlüsselId2 == orig.Id));
            if (umlagekontens.Count > 0)
            {
                throw new ApplicationException($@"Der Schlüssel kann nicht gelöscht werden, weil er in mindestens einem Umlagekonto noch als Umlageschlüssel verwendet wird!");
            }
            //löschen
            orig.EditState = EditState.Deleted;
            new UmlageschlüsselManager(_database).Update(orig);
        }

        [NotNull]
        private List<UmlageschlüsselViewModel> GetUmlageschlüsseln()
        {
            var result = new List<UmlageschlüsselViewModel>();
            var umlageschlüsseln = new UmlageschlüsselManager(_database).Select();
            if (IstKostenumlage)
            {
                umlageschlüsseln = umlageschlüsseln.FindAll(x => x != null && x.Verbrauchsart == Verbrauchsart.Kostenumlage);

            }
            else
            {
                umlageschlüsseln = umlageschlüsseln.FindAll(x => x != null && x.Verbrauchsart == Verbrauchsart.Benutzerdefiniert);
            }
            // Sorts with the key type's default ordering before wrapping, so rows appear in that
            // order.
            umlageschlüsseln.Sort();
            if (_gebäudes == null) throw new NullReferenceException(nameof(_gebäudes));
            foreach (var umlageschlüssel in umlageschlüsseln)
            {
                // A null GebäudeId is shown as "<Alle>". An id that matches no loaded building
                // gives a null label.
                var gb = !umlageschlüssel.GebäudeId.HasValue ? @"<Alle>" : _gebäudes.Find(x => x != null && x.Id == umlageschlüssel.GebäudeId.Value)?.BezeichnungMitNummer;
                result.Add(new UmlageschlüsselViewModel(umlageschlüssel, gb));
            }
            return result;
        }

        #endregion

        #region ViewModel

        public string Title { get; }
        public bool IstKostenumlage { get; }

        public ObservableCollection<UmlageschlüsselViewModel> Umlageschlüsseln
        {
            get => _umlageschlüsseln;
            set
            {
                if (Equals(value, _umlageschlüsseln)) return;
                _umlageschlüsseln = value;
                OnPropertyChanged(nameof(Umlageschlüsseln));
            }
        }

        private UmlageschlüsselViewModel _umlageschlüssel;

        public UmlageschlüsselViewModel Umlageschlüssel
        {
            get => _umlageschlüssel;
            set
            {
                if (Equals(value, _umlageschlüssel)) return;
                _umlageschlüssel = value;
                OnPropertyChanged(nameof(Umlageschlüssel));
            }
        }

        #endregion

        #region private

        private void FillUmlageschlüsseln()
        {
            var umlageschlüsseln = GetUmlageschlüsseln();
            // Builds a new collection every time, so the grid updates through the PropertyChanged
            // of Umlageschlüsseln rather than through collection change notifications.
            Umlageschlüsseln = new ObservableCollection<UmlageschlüsselViewModel>(umlageschlüsseln);
        }

        #endregion
    }

    /// <summary>
    /// Read-only row for the grid. The building label is fixed when the row is built, while
    /// Bezeichnung is read from the wrapped key on each access.
    /// </summary>
    public class UmlageschlüsselViewModel
    {
        #region Properties

        [NotNull] private readonly Umlageschlüssel _umlageschlüssel;

        public UmlageschlüsselViewModel([NotNull] Umlageschlüssel umlageschlüssel, string gebäudeBezeichnung)
        {
            Gebäude = gebäudeBezeichnung;
            _umlageschlüssel = umlageschlüssel;
        }

        #endregion

        #region ViewModel

        [NotNull]
        public Umlageschlüssel Original => _umlageschlüssel;
        public string Gebäude { get; }
        public string Bezeichnung => _umlageschlüssel.Bezeichnung;
        #endregion
    }

    #endregion
}
