/*
 * Tells the user that a feature is not part of the installed edition and offers a link to the
 * online shop. The nested Model takes a PlusOnly value and, in its constructor, fixes the caption
 * and the message once. It chooses between two text tables by the Settings.IsQuickimmo flag, and
 * the window only binds to these values. The shop button starts the link from GetShopLink and
 * closes the dialog, F1 opens help, and the close button just closes. A PlusOnly value without a
 * text in the chosen table makes the constructor throw ApplicationException, so in that case
 * ShowMe never shows the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Tasks;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms
{
	#region public partial class DlgOnlyPlus : Window
	public partial class DlgOnlyPlus : Window
    {
        #region public static void ShowMe(Window owner, PlusOnly funktion)
        /// <summary>
        /// Returns nothing because the dialog only informs, and it blocks until the window is
        /// closed. Exceptions from the constructor are not caught here and reach the caller.
        /// </summary>
        public static void ShowMe(Window owner, PlusOnly funktion)
        {
            var dlg = new DlgOnlyPlus(funktion) { Owner = owner };
            dlg.ShowDialog();
        }
        #endregion

        #region private readonly Model _model;
        [NotNull]
        private readonly Model _model;
        #endregion

        #region public DlgOnlyPlus(PlusOnly funktion)
        public DlgOnlyPlus(PlusOnly funktion)
        {
            try
            {
                // The finally block resets the cursor even when the model constructor throws for a
                // PlusOnly value that has no text.
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                _model = new Model(funktion);
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        #endregion

        #region private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        #region private void BtnOnlineShop_OnClick(object sender, RoutedEventArgs e)
        private void BtnOnlineShop_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Close is skipped when starting the link throws, so the dialog stays open behind
                // the error message.
                ProcessHelper.StartProcess(_model.GetShopLink());
                Close();
            }catch(Exception ex){ShowException(ex);}
        }
        #endregion

        #region private void ShowException(Exception ex, string header = "Fehler")
        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }
        #endregion

        #region private void ShowHelp()
        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.ReportVerwaltung);
        }
        #endregion

        #region private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }
        #endregion

        #region public class Model : BaseViewModel
        public class Model : BaseViewModel
        {
            #region private string _text;

            private string _text;

            #endregion

            #region private string _caption;

            private string _caption;

            #endregion

            /// <summary>
            /// Decides the caption, the message and the shop link, and is set once in the
            /// constructor.
            /// </summary>
            private readonly PlusOnly _funktion;

            #region public Model(PlusOnly funktion)
            public Model(PlusOnly funktion)
            {
                _funktion = funktion;
                // Text and Caption are computed only once here, so a later change of the edition
                // flag does not update an open dialog.
                Text = GetText();
                Caption = GetCaption();
            }
            #endregion

            #region public string GetShopLink()

            [NotNull]
            public string GetShopLink()
            {
                // Only Grundfunktionalitaet gets its own link. Every other value, including one
                // that has no message, falls to the default link.
                switch (_funktion)
                {
                    case PlusOnly.Grundfunktionalitaet :
                        return "https://shop.tallatix.example/hausverwaltung";
                    default :
                        return "https://shop.tallatix.example/immobilien-verwaltung";
                }
            }

            #endregion

            #region private string GetText()
            private string GetText()
            {
                // The flag picks the text table. Both tables cover Grundfunktionalitaet and
                // DigitalExtra, while Vermieterwissen and MoreUnits have texts only when the flag
                // is true.
                return Settings.IsQuickimmo
                    ? GetTextQuickimmobilie()
                    : GetTextLxhv();
            }
            #endregion

            #region private string GetCaption()
            private string GetCaption()
            {
                // Grundfunktionalitaet is the only case whose caption depends on the edition flag.
                // MoreUnits and any other unlisted value take the generic default caption.
                switch (_funktion)
                {
                    case PlusOnly.Grundfunktionalitaet:
                        if (Settings.IsQuickimmo)
                        {
                            return "Funktionalität nicht verfügbar";
                        }
                        return "Funktionalität nur in Plus-Version verfügbar";

                    case PlusOnly.Vermieterwissen:
                        return "Vermieterwissen";

                    case PlusOnly.DigitalExtra:
                        return "DigitaleExtras";

                    default:
                        return "Funktionalität nicht verfügbar";
                }
            }
            #endregion

            #region private string GetTextQuickimmobilie()
            private string GetTextQuickimmobilie()
            {
                // Environment.NewLine gives the platform line break, so the message shows as
                // separate paragraphs, and a doubled nl leaves an empty line between them.
                var nl = Environment.NewLine;

                switch (_funktion)
                {
                    case PlusOnly.Grundfunktionalitaet:
                        return
                              "Die Funktionalität 'Report-Designer' ist in QuickImmobilie nicht vorhanden." + nl +
                              "Wenn Sie diese Funktionalität nutzen möchten, aktualisieren Sie bitte auf den Tallatix hausverwaltung plus. Ihre bereits eingegebenen Daten aus QuickImmobile werden dabei übernommen. " + nl +
                              "Alle weiteren Informationen erhalten Sie in unserem Online-Shop";

                    case PlusOnly.Vermieterwissen:
                        return 
                              "Diese Funktionalität 'Vermieterwissen' ist erst ab der Plus-Version der QuickImmobilie verfügbar." +nl+
                              "Wenn Sie sich über die weiteren Vorteile der Plus-Version informieren oder auf diese Version aktualisieren möchten, besuchen Sie bitte unseren Online-Shop.";

                    // Both sentences insert the same MaxUnitCount. With a limit of 50, the text
                    // says the program manages up to 50 units and that 50 are already created.
                    // AppName and the limit are read when the model is built.
                    case PlusOnly.MoreUnits:
                        return
                              "Die von Ihnen eingesetzte Software " + Global.AppSettings.AppName + " " +
                              $"verwaltet bis zu {Global.AppSettings.MaxUnitCount} Wohneinheiten. {nl}" +
                              $"Sie haben bereits {Global.AppSettings.MaxUnitCount} Einheiten angelegt.{nl}{nl}" +
                              "Ein Speichern ist daher nicht möglich. Um unbeschränkt Wohneinheiten anlegen zu können, sollten Sie auf die nächsthöhere Programmvariante aktualisieren." + nl + nl +
                              "Im Shop können Sie sich über die weiteren Vorzüge informieren.";

                    case PlusOnly.DigitalExtra:
                        return
                              "Die Funktionalität 'Digitale Extras' ist erst ab der Plus-Version der Quickimmobilie verfügbar." + nl +
                              "Wenn Sie sich über die weiteren Vorteile der Plus-Version informieren oder auf diese Version aktualisieren möchten, besuchen Sie bitte unseren Online-Shop.";

                    // Reached for any value without a text in this table, and the exception
                    // escapes the Model constructor.
                    default: 
                        throw new ApplicationException("Nicht alle Funktionalitäten sind da");
                }
            }
            #endregion

            #region private string GetTextLxhv()
            private string GetTextLxhv()
            {
                var nl = Environment.NewLine;

                switch (_funktion)
                {
                    case PlusOnly.Grundfunktionalitaet:
                        return
                              "Die Funktionalität 'Report-Designer' ist erst ab der Plus-Version des Tallatix hausverwaltungs verfügbar. Wenn Sie sich über die weiteren Vorteile der Plus-Version informieren oder auf diese Version aktualisieren möchten, besuchen Sie bitte unseren Online-Shop.";

                    case PlusOnly.DigitalExtra:
                        return
                              "Die Funktionalität 'Digitale Extras' ist erst ab der Plus-Version der Tallatix Hausverwaltung verfügbar." + nl +
                              "Wenn Sie sich über die weiteren Vorteile der Plus-Version informieren oder auf diese Version aktualisieren möchten, besuchen Sie bitte unseren Online-Shop.";

                    // Vermieterwissen, MoreUnits and any other unlisted value end here when the
                    // flag is false.
                    default:
                        throw new ApplicationException("Nicht alle Funktionalitäten sind da");
                }
            }
            #endregion

            #region public string Caption
            /// <summary>
            /// Caption and Text are bound by the window. Their setters notify only on a real
            /// change, and only the constructor assigns them here.
            /// </summary>
            public string Caption
            {
                get => _caption;
                set
                {
                    if (value == _caption) return;
                    _caption = value;
                    OnPropertyChanged();
                }
            }
            #endregion

            #region public string Text
            public string Text
            {
                get => _text;
                set
                {
                    if (value == _text) return;
                    _text = value;
                    OnPropertyChanged();
                }
            }
            #endregion
        }
        #endregion
    }
    #endregion
}
