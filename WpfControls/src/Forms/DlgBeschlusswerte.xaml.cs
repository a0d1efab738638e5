/*
 * A modal preview of Beschlusswert rows, each with an Übernehmen flag the user can tick. Three
 * checkboxes tick or untick all rows of one category in bulk. Confirming requires at least one
 * ticked row. It then passes the whole row list and the database supplied by the caller to
 * BeschlusswerteHelper, reports success and closes. The rounding method text from the caller is
 * only shown as a label.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Model;
using Lib.Reports.Einzelwirtschaftsplan;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaction logic for DlgBeschlusswerte.xaml
    /// </summary>
    public partial class DlgBeschlusswerte : Window
    {
        /// <summary>
        /// Supplied by the caller and handed to the take-over helper; this window does not open or
        /// dispose it.
        /// </summary>
        private readonly Database _database;

        /// <summary>
        /// Wrapper that gives the XAML a Data property to bind the row list to.
        /// </summary>
        public class MyViewModel
        {
            public MyViewModel(List<BeschlusswertVorschau> data)
            {
                Data = data;
            }

            public List<BeschlusswertVorschau> Data { get; set; }
        }

        private readonly MyViewModel _model;

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        public DlgBeschlusswerte(Database database, [NotNull] List<BeschlusswertVorschau> data, string rundungsmehtode)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                InitializeComponent();
                SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();

                _database = database;
                _model = new MyViewModel(data);
                DataContext = _model;
                // The parameter is shown with a fixed prefix only and plays no part in the
                // take-over.
                TxtRundungsmethode.Text = "Rundungsmethode: " + rundungsmehtode;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnÜbernehmen_OnClick(object sender, RoutedEventArgs e)
        {
            var titel = "Vorauszahlungsbeträge übernehmen";
            try
            {
                // This filtered list only serves the empty check; the next call receives all of
                // _model.Data.
                var list = _model.Data.FindAll(x => x != null && x.Übernehmen);
                if (list.Count == 0)
                {
                    MessageBoxEx.Show(this, "Wählen Sie bitte mindestens ein Datensatz für die Übernahmen", titel, MessageBoxButton.OK);
                    return;
                }

                BeschlusswerteHelper.BeschlusswerteÜbernehmen(_database, _model.Data);
                MessageBoxEx.Show(this, "Die neuen Vorauszahlungsbeträge wurden erfolgreich in die Wohnungen übernommen!", titel, MessageBoxButton.OK);
                // The window closes only after a successful take-over; after an exception it stays
                // open.
                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Beschlusswerte übernehmen");
            }
        }

        private void ChkKonflikted_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null IsChecked (indeterminate checkbox) counts as unticked.
                var b = ChkKonflikted.IsChecked.GetValueOrDefault();
                // Only conflict rows change, and rows outside the category keep their flag. A row
                // that is both conflict and yellow ends with whatever the last clicked of the two
                // checkboxes set.
                var list = _model.Data.FindAll(x => x != null && x.IstKonflikt);
                foreach (var v in list)
                {
                    v.Übernehmen = b;
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void ChkGelb_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var b = ChkGelb.IsChecked.GetValueOrDefault();
                // Same bulk toggle, limited to rows flagged IstGelb.
                var list = _model.Data.FindAll(x => x != null && x.IstGelb);
                foreach (var v in list)
                {
                    v.Übernehmen = b;
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void ChkGreen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var b = ChkGreen.IsChecked.GetValueOrDefault();
                // Same bulk toggle, limited to rows flagged IstGrün.
                var list = _model.Data.FindAll(x => x != null && x.IstGrün);
                foreach (var v in list)
                {
                    v.Übernehmen = b;
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.Beschlusswerte);
        }

        private void DlgBeschlusswerte_OnKeyDown(object sender, [NotNull] System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }
    }
}
