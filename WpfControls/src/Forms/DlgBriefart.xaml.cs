/*
 * A small dialog for creating one new letter type (Briefart) with a name and a description. Its
 * view model loads the existing letter types when the dialog opens and checks the new name against
 * them on saving; only a valid entry is written through BriefartenManager.UpdateTrans. The window
 * closes only after a successful save, otherwise the error is shown and the input stays editable.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.DB;
using Lib.Enums;
using Lib.Manager.Serienbriefe;
using Lib.Model.Serienbirefe;
using Lib.ViewModels;
using WpfControls.Elements;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaktionslogik für DlgBriefart.xaml
    /// </summary>
    public partial class DlgBriefart
    {
        #region Instance-Variables

        private readonly MyViewModel _model;

        #endregion

        #region Constructors

        /// <summary>
        /// Takes the database from the caller instead of a global, so the new letter type is stored
        /// in the same database the opener uses.
        /// </summary>
        public DlgBriefart(Database database)
        {
            try
            {
                // The wait cursor covers loading of the existing letter types; finally resets it
                // even on failure.
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                _model = new MyViewModel(database);
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        #endregion

        #region Events-Handlers

        private void BtnAbbrechen(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Close is reached only if Speichern did not throw, so an invalid or duplicate name keeps
        /// the dialog open with its input.
        /// </summary>
        private void BtnSpeichern(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.Speichern();
                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Vorlage speichern");
            }
        }

        #endregion

        #region private methods

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        private void ShowHelp()
        {
            // Unlike the save handler this has no try/catch, so an exception from the help call is
            // not caught here.
            Hilfe.Show(HilfeId.SerienbriefeNeu);
        }

        private void DlgBriefart_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }
        #endregion

        #region MyViewModel

        public class MyViewModel : BaseViewModel
        {
            #region Instance-Variables

            private readonly Database _database;
            private string _bezeichnung;
            private string _beschreibung;
            /// <summary>
            /// Snapshot of the letter types taken when the dialog opens, used only for the
            /// duplicate-name check.
            /// </summary>
            private readonly System.Collections.Generic.List<Briefart> _briefarten;

            #endregion

            #region Constructors

            public MyViewModel(Database database)
            {
                _database = database;
                var mgr = new BriefartenManager(_database);
                _briefarten = mgr.Select();
            }

            #endregion

            #region public Methoden

            public void Speichern()
            {
                // IsNullOrEmpty rejects null and "" but lets a name of only spaces through.
                if (string.IsNullOrEmpty(Bezeichnung))
                {
                    throw new ApplicationException("Die Bezeichnung darf nicht leer sein!");
                }

                // Exact, case-sensitive comparison against the snapshot, e.g. "Mahnung" blocks
                // "Mahnung" but not "mahnung".
                if (_briefarten.Exists(x => x != null && x.Bezeichnung == Bezeichnung))
                {
                    throw new ApplicationException("Die Bezeichnung '" + Bezeichnung + "' existiert schon!");
                }

                // A new object is built from the two bound properties and passed to the manager;
                // nothing is added to the snapshot list.
                var item = new Briefart
                {
                    Bezeichnung = Bezeichnung, Beschreibung = Beschreibung
                };
                var mgr = new BriefartenManager(_database);
                mgr.UpdateTrans(item);
            }

            #endregion

            #region public Properties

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

            public string Beschreibung
            {
                get => _beschreibung;
                set
                {
                    if (value == _beschreibung) return;
                    _beschreibung = value;
                    OnPropertyChanged();
                }
            }

            #endregion
        }

        #endregion
    }
}
