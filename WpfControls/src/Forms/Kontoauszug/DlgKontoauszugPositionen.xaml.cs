/*
 * Shows the positions of one bank statement and lets the user post them, one at a time or as a
 * batch, and manage the booking rules that match each position. The view model loads the positions
 * by statement id. When it raises KontoauszugBuchen, this window shows DlgKontoauszugBuchen and
 * writes the user's answer back into the event args. Each row has a rule button. Its context menu
 * is rebuilt when the mouse enters and opened on click. Its menu items carry the position or rule
 * in Tag, and their handlers read it back, call the model and mostly refresh it. Manual posting is
 * passed on through the Buchen event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Model;
using Lib.ViewModels.dlgKontoauszugPositionen;
using WpfElements;
using Cursors = System.Windows.Input.Cursors;
using Key = System.Windows.Input.Key;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Mouse = System.Windows.Input.Mouse;

namespace WpfControls.Forms.Kontoauszug
{
    public partial class DlgKontoauszugPositionen : Window
    {
        /// <summary>
        /// Created only in the constructor; the handlers still check it for null and throw, so the
        /// error lands in their catch and is shown.
        /// </summary>
        readonly KontoauszugpositionenViewModel _model;

        public DlgKontoauszugPositionen(int kontoauszugId)
        {
            this.InitializeComponent();
            this.SourceInitialized += (sender, args) => this.HideMinimizeButton();

            _model = new KontoauszugpositionenViewModel(kontoauszugId);
            // Subscribed before the model is used, so a posting request from the model always
            // reaches the confirmation dialog below.
            _model.KontoauszugBuchen += _model_KontoauszugBuchen;
            this.DataContext = _model;
        }

        private void _model_KontoauszugBuchen(object sender, [NotNull] Lib.Events.KontoauszugEventArgs e)
        {
            try
            {
                // The confirmation dialog uses the shared Global.Database, not a database passed
                // to this window.
                var dlg = new DlgKontoauszugBuchen(Global.Database, e.Buchungen) { Owner = this };
                dlg.ShowDialog();
                // Cancel ends up true unless the user clicked Buchen; closing the dialog any other
                // way counts as cancel.
                e.Cancel = !dlg.Ok;
            }
            catch (Exception ex)
            {
                // On an error the posting is cancelled and the full exception text is shown, not
                // just its message.
                e.Cancel = true;
                MessageBoxEx.Show(this, ex.ToString());
            }
        }

        private void BtnBuchungsvorschriftenVerwalten_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var buchungsdlg = new DlgBuchungsregeln(Global.Database);
                buchungsdlg.Owner = this;
                buchungsdlg.ShowDialog();
                if (_model == null) throw new NullReferenceException("_model");
                // Refreshed whether or not rules were changed, because the rule dialog's result is
                // not checked.
                _model.Refresh();
            }
            catch (Exception ex)
            {
                this.ShowException(ex, "Buchungsvorschriften verwalten click");
            }
        }

        private void BtnStapelBuchen_OnClick(object sender, RoutedEventArgs e)
        {
            // The cursor is reset after the catch, not in a finally. This still works because
            // every exception from BucheStapel is caught above it.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                if (_model == null) throw new NullReferenceException("_model");
                _model.BucheStapel();
            }
            catch (Exception ex)
            {
                this.ShowException(ex, "Stapel buchen");
            }

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Raised only by MnuBuchenManuell_Click, with the position to post by hand. With no
        /// subscriber, nothing happens.
        /// </summary>
        public event EventHandler<KontoauszugpositionEventArgs> Buchen;

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                this.ShowException(ex);
            }
        }

        /// <summary>
        /// The tooltip and context menu are built again on every mouse enter, so they show the
        /// position's current rules and booked state. A button whose Tag is not a
        /// KontoauszugPosition is left unchanged.
        /// </summary>
        private void Regel_OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                if (sender is Button b)
                {
                    var position = b.Tag as KontoauszugPosition;
                    if (position != null)
                    {
                        // For example, a position with 2 rules gives "Für diese Position gibt es 2
                        // Regeln."
                        b.ToolTip = $"Für diese Position gibt es {GetRegelString(position.BuchungsregelnCount)}. " +
                                    $"Für weitere Infos wählen Sie das Kontextmenü mit der rechten Maustaste.";

                        ContextMenu dropDown = new ContextMenu();
                        dropDown.Items.Add(new MenuItem() { Header = position.Gebucht });
                        b.ContextMenu = CreateContextMenu(position);
                    }
                }
            }
            catch (Exception ex)
            {
                this.ShowException(ex);
            }
        }

        /// <summary>
        /// Left click opens the menu built on mouse enter. If none has been built yet, the click
        /// does nothing.
        /// </summary>
        private void BtnRegel_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (sender is Button b)
                {
                    if (b.ContextMenu != null)
                    {
                        b.ContextMenu.IsOpen = true;
                    }
                }
            }
            catch (Exception ex)
            {
                this.ShowException(ex);
            }
        }

        /// <summary>
        /// Turns a count into German text: 0 gives "keine Regeln", 1 gives "eine Regel", and 3
        /// gives "3 Regeln".
        /// </summary>
        private string GetRegelString(int count)
        {
            if (count == 0)
            {
                return "keine Regeln";
            }
            else if (count == 1)
            {
                return "eine Regel";
            }

            return $"{count} Regeln";
        }

        /// <summary>
        /// The menu has two parts. The Buchen submenu appears only for positions not yet posted.
        /// The Buchungsvorschriften submenu always appears, with Hinzufügen first and then one
        /// entry per rule, each with Bearbeiten and Löschen.
        /// </summary>
        private ContextMenu CreateContextMenu([NotNull] KontoauszugPosition position)
        {
            var contextMenu = new ContextMenu();

            if (!position.Gebucht)
            {
                var mnuBuchen = new MenuItem() { Header = "Buchen" };

                var mnuBuchenManuell = new MenuItem() { Header = "Manuell", Name = "mnuBuchenManuell", Tag = position };
                mnuBuchenManuell.Click += MnuBuchenManuell_Click;
                mnuBuchen.Items.Add(mnuBuchenManuell);

                if (position.Buchungsregeln != null)
                {
                    // Posting by rule is offered only when exactly one rule matches. With none or
                    // several, Manuell is the only way to post.
                    if (position.Buchungsregeln.Count == 1)
                    {
                        var regel = position.Buchungsregeln[0];
                        if (regel != null)
                        {
                            var mnuBuchenNachVorschrift = new MenuItem()
                            {
                                Header = $"Nach der Buchungsvorschrift '{regel.Bezeichnung}'",
                                Name = "mnuBuchenNachVorschrift",
                                Tag = position
                            };
                            mnuBuchenNachVorschrift.Click += MnuBuchenNachVorschrift_Click;
                            mnuBuchen.Items.Add(mnuBuchenNachVorschrift);
                        }
                    }
                }

                contextMenu.Items.Add(mnuBuchen);
            }

            var mnuBuchungsvorschriften = new MenuItem() { Header = "Buchungsvorschriften" };

            // The position goes into Tag, so MnuVorschriftAdd_Click can prefill the new rule from
            // it.
            var mnuAddRule = new MenuItem() { Header = "Hinzufügen", Name = "mnuVorschriftAdd", Tag = position };
            mnuAddRule.Click += MnuVorschriftAdd_Click;
            mnuBuchungsvorschriften.Items.Add(mnuAddRule);

            if (position.Buchungsregeln != null)
            {
                foreach (var r in position.Buchungsregeln)
                {
                    var mnuBuchungsvorschrift = new MenuItem() { Header = r.Bezeichnung  };

                    // Edit and delete items carry the rule itself in Tag, not the position.
                    var mnuEdit = new MenuItem() { Header = "Bearbeiten", Name = "mnuRegelEdit", Tag = r };
                    mnuEdit.Click += MnuRegelEdit_Click;
                    mnuBuchungsvorschrift.Items.Add(mnuEdit);

                    var mnuDelete = new MenuItem() { Header = "Löschen", Name = "mnuRegelDelete", Tag = r };
                    mnuDelete.Click += MnuRegelDelete_Click;
                    mnuBuchungsvorschrift.Items.Add(mnuDelete);

                    mnuBuchungsvorschriften.Items.Add(mnuBuchungsvorschrift);
                }
            }

            contextMenu.Items.Add(mnuBuchungsvorschriften);

            return contextMenu;
        }

        private void MnuRegelDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_model == null) throw new NullReferenceException("_model");

                // The direct cast throws if the sender is not a MenuItem; the catch below shows
                // that error.
                var mnu = (MenuItem)sender;
                if (mnu != null)
                {
                    var r = mnu.Tag as Buchungsregel;
                    if (r != null)
                    {
                        _model.DeleteRule(r);
                    }
                }
            }
            catch (Exception ex)
            {
                this.ShowException(ex, "Buchungsregel löschen");
            }
        }

        private void MnuRegelEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_model == null) throw new NullReferenceException("_model");

                var mnu = (MenuItem)sender;
                if (mnu != null)
                {
                    var r = mnu.Tag as Buchungsregel;
                    if (r != null)
                    {
                        var dlg = new DlgBuchungsregel(null);
                        // Here the dialog is filled from an existing rule. MnuVorschriftAdd_Click
                        // instead fills it from a position to start a new one.
                        dlg.FillRule(r);
                        dlg.Owner = this;
                        dlg.ShowDialog();
                        // The model is refreshed after the dialog closes, whether it was saved or
                        // cancelled.
                        _model.Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
                this.ShowException(ex);
            }
        }

        private void MnuVorschriftAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_model == null) throw new NullReferenceException("_model");

                var mnu = (MenuItem)sender;
                if (mnu != null)
                {
                    var position = mnu.Tag as KontoauszugPosition;
                    if (position != null)
                    {
                        var dlg = new DlgBuchungsregel(null);
                        dlg.FillRule(position);
                        dlg.Owner = this;
                        dlg.ShowDialog();
                        _model.Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
                this.ShowException(ex);
            }
        }

        private void MnuBuchenNachVorschrift_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor covers the posting by rule and is reset after the catch, so it is
            // cleared even on failure.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                if (_model == null) throw new NullReferenceException("_model");

                if (sender is MenuItem mnu)
                {
                    if (mnu.Tag is KontoauszugPosition position)
                    {
                        _model.BucheNachVorschrift(position);
                    }
                }
            }
            catch (Exception ex)
            {
                this.ShowException(ex, "Buchen nach Vorschrift");
            }

            Mouse.OverrideCursor = null;
        }

        private void MnuBuchenManuell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_model == null) throw new NullReferenceException("_model");

                MenuItem mnu = (MenuItem)sender;
                
                if (mnu != null)
                {
                    if (sender is MenuItem s)
                    {
                        if (s.Tag is KontoauszugPosition position)
                        {
                            // The position is selected in the model before Buchen is raised, so
                            // subscribers and bindings see the same position.
                            _model.SelectedPosition = position;
                            this.Buchen?.Invoke(this, new KontoauszugpositionEventArgs(position));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ShowException(ex, "Buchen manuell");
            }
        }

        private void DlgKontoauszugPositionen_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (_model == null) throw new NullReferenceException("_model");
                // OnClose runs while the window is closing. An error is shown, but the close is
                // not stopped, because e.Cancel is left as it is.
                _model.OnClose();
            }
            catch (Exception ex)
            {
                this.ShowException(ex, "Closing");
            }
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.ZahlungenKontoauszug);
        }

        private void DlgKontoauszugPositionen_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            // ReSharper disable once InvertIf
            if (e.Key == Key.F1)
            {
                // Marking the key as handled keeps F1 from reaching other handlers after the help
                // opens.
                e.Handled = true;
                this.ShowHelp();
            }
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }
    }
}
