/*
 * Edits the Rücklagekosten entries of one Wohnung by forwarding all work to a view model bound as
 * DataContext. The host must call SetWohnung first, because the add and Bestände buttons do
 * nothing until a Wohnung is set. The change check, validation, save and current-cost queries are
 * passed straight through, so the host form can treat this control like its other editors. The
 * buttons add entries through a dialog, delete them after confirmation and show the balances for
 * the Wohnung.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Lib.Annotations;
using Lib.ViewModels.wohnung;
using WpfControls.Forms.Wohnung;
using WpfElements;

namespace WpfControls.Controls
{
    /// <summary>
    /// Interaktionslogik für CtrlRücklagekosten.xaml
    /// </summary>
    public partial class CtrlRücklagekosten : IDisposable
    {
        [NotNull]
        private readonly CtrlRücklagekostenViewModel _model;

        public CtrlRücklagekosten()
        {
            this.InitializeComponent();

            _model = new CtrlRücklagekostenViewModel();
            this.DataContext = _model;
        }

        public void Dispose()
        {
            _model.Dispose();
        }

        /// <summary>
        /// BtnAdd and BtnBestände rely on the Wohnung set here and skip their work while it is
        /// null.
        /// </summary>
        public void SetWohnung(Lib.Model.Wohnung wohnung)
        {
            _model.SetWohnung(wohnung);
        }

        public bool DataChanged()
        {
            return _model.DataChanged();
        }

        public bool DataOk()
        {
            return _model.DataOk();
        }

        public bool SaveData()
        {
            return _model.SaveData();
        }

        public double GetAktuelleKosten()
        {
            return _model.GetAktuelleKosten();
        }

        private void BtnAdd(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_model.Wohnung != null)
                {
                    // Id 0 marks a Wohnung that has not been saved yet, so no entries can be
                    // attached to it.
                    if (_model.Wohnung.Id == 0)
                        throw new ApplicationException("Speichern Sie erst die Wohnung!");

                    // A null account list is treated as an error and an empty one as a message to
                    // the user; the dialog receives the accounts as a new list.
                    if (_model.Gebäudekonten == null) throw new NullReferenceException("_model.Gebäudekonten");
                    if (_model.Gebäudekonten.Count == 0)
                    {
                        throw new ApplicationException("Die Rücklagenkonten sind nicht ausgefüllt!");
                    }

                    // The dialog returns null when cancelled, and then nothing is added.
                    Lib.Model.Wohnungskosten? kosten = DlgRücklagekostenNeu.GetKosten(Window.GetWindow(this), _model.Wohnung.Id, _model.Gebäudekonten.ToList());
                    if (kosten != null)
                    {
                        _model.Add(kosten);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private void BtnDelete(object sender, RoutedEventArgs e)
        {
            try
            {
                string tmp = @"Sollen die Kosten aus Rücklagekosten wirklich gelöscht werden?";
                MessageBoxResult dr = MessageBoxEx.Show(Window.GetWindow(this), tmp, "Kosten löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None);
                // Only an explicit Yes removes the entry; No or closing the box leaves the entries
                // unchanged.
                if (dr == MessageBoxResult.Yes)
                {
                    _model.Remove();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        private void BtnBestände(object sender, RoutedEventArgs e)
        {
            try
            {
                // Does nothing while no Wohnung is set.
                if (_model.Wohnung != null) Forms.DlgRücklagenbestände.ShowMe(Window.GetWindow(this), _model.Wohnung.Id);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
        }

    }
}
