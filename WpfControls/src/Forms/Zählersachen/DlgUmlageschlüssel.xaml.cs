/*
 * Shows a modal editor for one Umlageschlüssel of either the Kostenumlage or the Benutzerdefiniert
 * kind, creating a new one when none is passed in. The nested view model loads the other keys of
 * the same kind for a name check, plus the active buildings headed by an "<Alle>" entry. OK calls
 * Speichern, which runs DataOk and then copies the name and building onto the key before handing
 * it to UmlageschlüsselManager.Update. DataOk reports every rule break by throwing, so the OK
 * handler shows the message and leaves the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms.Zählersachen;


public partial class DlgUmlageschlüssel
{
    [NotNull] private readonly MyViewModel _model;

    public static void ShowMe(Window owner, Umlageschlüssel umlageschlüssel, bool istKostenumlage)
    {
        var dlg = new DlgUmlageschlüssel(umlageschlüssel, istKostenumlage) { Owner = owner };
        dlg.ShowDialog();
    }

    public DlgUmlageschlüssel(Umlageschlüssel umlageschlüssel, bool istKostenumlage)
    {
        InitializeComponent();
        SourceInitialized += (_, _) => this.HideMinimizeAndMaximizeButtons();
        _model = new MyViewModel(umlageschlüssel, istKostenumlage);
        DataContext = _model;
    }

    private void BtnOk_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            _model.Speichern();
            // Only reached when Speichern did not throw; any validation failure skips Close.
            Close();
        }
        catch (Exception ex)
        {
            ShowException(ex, @"Fehler");
        }
    }

    private void BtnClose_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void ShowHelp()
    {
        Hilfe.Show(HilfeId.KostenumlageSchlüssel);
    }

    private void DlgUmlageschlüssel_OnKeyDown(object sender, [NotNull]KeyEventArgs e)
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

    public class MyViewModel : BaseViewModel
    {
        #region Properties

        [NotNull] private readonly Umlageschlüssel _umlageschlüssel;
        [NotNull] private readonly List<Umlageschlüssel> _umlageschlüssels;
        private readonly Database _database;

        public MyViewModel(Umlageschlüssel umlageschlüssel, bool istKostenumlage)
        {
            _database = Global.Database;
            Title = istKostenumlage
                ? @"Umlageschlüssel für Kostenumlage"
                : @"Umlageschlüssel für benutzerdefinierte Zähler";
            // Loaded once here, so keys written elsewhere while the dialog is open are not seen by
            // the name check in DataOk.
            _umlageschlüssels = GetUmlageschlüsseln(istKostenumlage);
            // A null argument means a new key, whose Verbrauchsart is set from the dialog mode so
            // it lands in the right list.
            _umlageschlüssel = umlageschlüssel ?? GetUmlageschlüsselNeu(istKostenumlage);
            _gebäuden = GetGebäuden();
            // A key without GebäudeId applies to all buildings and is shown as the "<Alle>" entry
            // at index 0. Find yields null if the stored id is not among the listed active
            // buildings, and Speichern then stops at its null check.
            Gebäude = !_umlageschlüssel.GebäudeId.HasValue
                ? Gebäuden[0]
                : Gebäuden.Find(x => x != null && x.Id == _umlageschlüssel.GebäudeId.Value);
            Bezeichnung = _umlageschlüssel.Bezeichnung;
        }

        [NotNull] private List<Umlageschlüssel> GetUmlageschlüsseln(bool istKostenumlage)
        {
            var umlageschlüsseln = new UmlageschlüsselManager(_database).Select();
            return istKostenumlage
                ? umlageschlüsseln.FindAll(x => x != null && x.Verbrauchsart == Verbrauchsart.Kostenumlage)
                : umlageschlüsseln.FindAll(x => x != null && x.Verbrauchsart == Verbrauchsart.Benutzerdefiniert);
        }

        [NotNull]
        private Umlageschlüssel GetUmlageschlüsselNeu(bool istKostenumlage)
        {
            var art = istKostenumlage ? Verbrauchsart.Kostenumlage : Verbrauchsart.Benutzerdefiniert;
            return new Umlageschlüssel { Verbrauchsart = art };
        }

        #endregion

        #region Methoden

        /// <summary>
        /// Returns true only when an update was sent. DataOk either returns true or throws, so
        /// reaching the end with false means the key's EditState was Unchanged and nothing was
        /// written.
        /// </summary>
        public bool Speichern()
        {
            var ok = false;
            if (DataOk())
            {
                if (Gebäude == null) throw new NullReferenceException(nameof(Gebäude));
                _umlageschlüssel.Bezeichnung = Bezeichnung;
                // Id 0 marks the "<Alle>" placeholder and is stored as a null GebäudeId, meaning
                // the key holds for all buildings.
                _umlageschlüssel.GebäudeId = Gebäude.Id == 0 ? null : Gebäude.Id;
                // Only keys whose EditState differs from Unchanged are passed to Update; otherwise
                // no database call is made.
                if (_umlageschlüssel.EditState != EditState.Unchanged)
                {
                    new UmlageschlüsselManager(_database).Update(_umlageschlüssel);
                    ok = true;
                }
            }
            return ok;
        }

        /// <summary>
        /// Returns true or throws ApplicationException. A name may not repeat among keys that can
        /// meet on one building. For example, with building Id 5 chosen, another "Wasser" key for
        /// building 5 or for all buildings conflicts, but one for building 7 does not. With
        /// "&lt;Alle&gt;" chosen, every other key of that name conflicts.
        /// </summary>
        public bool DataOk()
        {
            //alle anderen Umlageschlüssels mit der selben Bezeichnung holen
            if (!string.IsNullOrEmpty(Bezeichnung))
            {
                // Excluding the key's own Id lets an unchanged name pass when an existing key is
                // saved again.
                var umlageschlüssels = _umlageschlüssels.FindAll(x => x != null && x.Bezeichnung == Bezeichnung &&
                                                                      x.Id != _umlageschlüssel.Id);
                //Gebäude holen
                if (Gebäude == null) throw new NullReferenceException(nameof(Gebäude));
                if (Gebäude.Id != 0)
                {
                    //nur Umlageschlüssels fürs selbe Gebäude oder für alle Gebäude suchen
                    umlageschlüssels = umlageschlüssels.FindAll(x => x != null && (!x.GebäudeId.HasValue || x.GebäudeId == Gebäude.Id));
                }
                //gleich bezeichnete Umlageschlüssels gefunden?
                if (umlageschlüssels.Count > 0)
                {
                    throw new ApplicationException($@"Es existieren schon Umlageschlüssel mit der Bezeichnung '{Bezeichnung}'!");
                }
                //Gebäude geändert
                if (_umlageschlüssel.GebäudeId != Gebäude.Id)
                {
                    //auser Alle wählen?
                    if (Gebäude.Id != 0 && _umlageschlüssel.EditState != EditState.New)
                    {
                        // Umlageschlüssel in Zähler benutzt?
                        var zählers = new ZählerManager(_database).Select().FindAll(x => x != null && x.UmlageschlüsselId == _umlageschlüssel.Id);
                        if (zählers.Count != 0)
                        {
                            throw new ApplicationException($@"Es existieren schon {zählers.Count} Zähler, die diesen Umlageschlüssel benutzen! Die Gebäudeänderung ist nicht erlaubt!");
                        }
                    }
                }
                return true;
            }
            // Reached for null or empty names; a name of only spaces passes the check above.
            throw new ApplicationException(@"Die Bezeichnung darf nicht leer sein!");
        }

        [NotNull] private List<Gebäude> GetGebäuden()
        {
            var gebäuden = new GebäudenManager(_database).SelectSortiertAktive();
            // Placeholder at index 0, chosen for keys without a building; its Id is compared with
            // 0 elsewhere to mean all buildings.
            gebäuden.Insert(0, new Gebäude { Bezeichnung = @"<Alle>" });
            return gebäuden;
        }

        #endregion

        #region ViewModel

        public string Title { get; }
        private string _bezeichnung;
        public string Bezeichnung
        {
            get => _bezeichnung;
            set
            {
                if (value == _bezeichnung) return;
                _bezeichnung = value;
                OnPropertyChanged(nameof(Bezeichnung));
            }
        }

        [NotNull] private List<Gebäude> _gebäuden;
        [NotNull]
        public List<Gebäude> Gebäuden
        {
            get => _gebäuden;
            set
            {
                if (Equals(value, _gebäuden)) return;
                _gebäuden = value;
                OnPropertyChanged(nameof(Gebäuden));
            }
        }

        private Gebäude _gebäude;

        public Gebäude Gebäude
        {
            get => _gebäude;
            set
            {
                if (Equals(value, _gebäude)) return;
                _gebäude = value;
                OnPropertyChanged(nameof(Gebäude));
            }
        }

        #endregion
    }
}
