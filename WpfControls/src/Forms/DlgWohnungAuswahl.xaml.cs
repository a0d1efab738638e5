/*
 * Code-behind for a modal picker in which the user chooses a Gebäude and optionally a Wohnung
 * through WohnungauswahlViewModel, with optional preselected ids. The static helpers build the
 * dialog, show it modally and read the result properties afterward. OK copies the model's
 * selection into AusgewählteGebäude and AusgewähtleWohnung and updates Global.GebäudeId and
 * Global.WohnungId. Abbrechen closes without setting either property, so both stay null.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Enums;
using Lib.Model;
using Lib.Parameters;
using Lib.Tasks;
using Lib.ViewModels;
using Lib.ViewModels.dlgWohnungAuswahl;
using Lib.Annotations;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaktionslogik für DlgWohnungAuswahl.xaml
    /// </summary>
    public partial class DlgWohnungAuswahl
    {
        private readonly WohnungauswahlViewModel _model;

        public Lib.Model.Wohnung AusgewähtleWohnung { get; private set; }
        public Gebäude AusgewählteGebäude { get; private set; }

        /// <summary>
        /// Returns null when the dialog was closed without OK, or when the model returned no
        /// Wohnung.
        /// </summary>
        public static Lib.Model.Wohnung SelektiereWohnung(Window owner, int? gebäudeId, int? wohnungId, WohnungauswahlTyp wohnungauswahlTyp)
        {
            var dlg = new DlgWohnungAuswahl(gebäudeId, wohnungId, wohnungauswahlTyp) { Owner = owner };
            dlg.ShowDialog();

            return dlg.AusgewähtleWohnung;
        }

        /// <summary>
        /// Always returns a new GebäudeWohnung, even after a cancel, in which case both of its
        /// parts are null; callers must check the parts, not the object.
        /// </summary>
        [NotNull]
        public static GebäudeWohnung SelektiereObjekt(Window owner, int? gebäudeId, int? wohnungId, WohnungauswahlTyp wohnungauswahlTyp)
        {
            var dlg = new DlgWohnungAuswahl(gebäudeId, wohnungId, wohnungauswahlTyp) { Owner = owner };
            dlg.ShowDialog();

            var objekt = new GebäudeWohnung(dlg.AusgewählteGebäude, dlg.AusgewähtleWohnung);
            return objekt;
        }

        public DlgWohnungAuswahl(int? gebäudeId, int? wohnungId, WohnungauswahlTyp wohnungauswahlTyp)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();

                _model = new WohnungauswahlViewModel(gebäudeId, wohnungId, wohnungauswahlTyp);
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            if (_model == null)
                throw new NullReferenceException(nameof(_model));

            AusgewählteGebäude = _model.GetAusgewählteGebäude();
            AusgewähtleWohnung = _model.GetAusgewählteWohnung();

            // A selected Wohnung takes precedence: both global ids come from it, using its own
            // GebäudeId rather than the Gebäude returned separately. Only when no Wohnung was
            // chosen is the Gebäude id written, and Global.WohnungId keeps its old value. With
            // nothing selected, neither global changes, but the dialog still closes.
            if (AusgewähtleWohnung != null)
            {
                Global.GebäudeId = AusgewähtleWohnung.GebäudeId;
                Global.WohnungId = AusgewähtleWohnung.Id;
            }
            else if (AusgewählteGebäude != null)
            {
                Global.GebäudeId = AusgewählteGebäude.Id;
            }

            Close();
        }

        private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.WohnungAuswahl);
        }

        private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }
    }
}
