/*
 * Shows a modal dialog that lets the user pick contracts from a given list and hands the picked
 * ones back to the caller. The static entry point builds the dialog, shows it, then reads
 * `_verträge`, which only the OK and cancel handlers write. OK copies the view model's selection
 * and closes the dialog only if at least one entry is chosen. An empty or missing selection
 * reaches the caller as null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels.Serienbriefe;
using Lib.Reports.Serienbriefe;
using WpfElements;

namespace WpfControls.Forms.Serienbriefe;


public partial class DlgMieterAuswahl
{
    [NotNull] private readonly DlgMieterAuswahlViewModel _model;
    /// <summary>
    /// Null until OK is pressed, and set back to null by cancel; read by GetSelektierteVerträge
    /// once ShowDialog returns.
    /// </summary>
    private List<VertragViewModel> _verträge;

    public static List<VertragViewModel>? GetSelektierteVerträge(Window owner, [NotNull]List<VertragViewModel> alleVerträge, bool istMieter)
    {
        var dlg = new DlgMieterAuswahl(alleVerträge, istMieter) { Owner = owner };
        dlg.ShowDialog();
        // Closing through the window frame without OK leaves the field null. A rejected OK leaves
        // an empty list, which is also mapped to null, so callers only need a null check.
        return (dlg._verträge == null || dlg._verträge.Count == 0) ? null : dlg._verträge;
    }

    public DlgMieterAuswahl([NotNull] List<VertragViewModel> list, bool istMieter)
    {
        InitializeComponent();
        SourceInitialized += (_, _) => this.HideMinimizeAndMaximizeButtons();
        _model = new DlgMieterAuswahlViewModel(list, istMieter);
        // Clears any application-wide cursor override set before the dialog opened, so the dialog
        // does not keep showing it.
        Mouse.OverrideCursor = null;
        DataContext = _model;
    }

    private void BtnOk_OnClick(object sender, RoutedEventArgs e)
    {
        var ok = true;
        try
        {
            // The selection is stored even when it is empty; the dialog then stays open, and a
            // later close by the frame gives the caller null.
            _verträge = _model.GetSelektierteVerträge();  
            if (_verträge.Count == 0)
            {
                MessageBoxEx.Show(this, @"Bitte wählen Sie mindestens eine Adresse aus!", @"Keine Adresse gewählt", MessageBoxButton.OK, MessageBoxImage.Warning);
                ok = false;
            }
        }
        catch (Exception ex)
        {
            ShowException(ex, @"Fehler");
            ok = false;
        }
        if (ok)
            Close();
    }

    private void AlleAuswählen(object sender, RoutedEventArgs e)
    {
        try
        {
            _model.SelectAll();
        }
        catch (Exception ex)
        {
            ShowException(ex, @"Fehler");
        }
    }

    private void AlleAbwählen(object sender, RoutedEventArgs e)
    {
        try
        {
            _model.SelectNothing();
        }
        catch (Exception ex)
        {
            ShowException(ex, @"Fehler");
        }
    }

    private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
    {
        _verträge = null;
        Close();
    }

    private void ShowHelp()
    {
        Hilfe.Show(HilfeId.SerienbriefeDrucken);
    }

    private void DlgMieterAuswahl_OnKeyDown(object sender, [NotNull]KeyEventArgs e)
    {
        if (e.Key == Key.F1)
        {
            // Marking the key as handled stops F1 from being processed further once help is shown.
            e.Handled = true;
            ShowHelp();
        }
    }

    private void ShowException(Exception ex, string header = @"Fehler")
    {
        MessageBoxEx.ShowException(this, ex, header);
    }
}
