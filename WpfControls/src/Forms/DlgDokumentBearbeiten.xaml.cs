/*
 * Edits one document in a modal dialog whose bindings go to a DokumentBearbeitenViewModel built
 * from the given Dokument. The file picker only fills the view model's path, and the view model
 * does the saving. The window closes only after Save succeeds; otherwise the error is shown and
 * the dialog stays open.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib.Annotations;
using Lib.Enums;
using Lib.Model;
using Lib.ViewModels;
using Microsoft.Win32;
using WpfControls.Helpers;
using WpfElements;

namespace WpfControls.Forms
{
   /// <summary>
   /// Interaktionslogik für DlgDokumentBearbeiten.xaml
   /// </summary>
   public partial class DlgDokumentBearbeiten
   {
      [NotNull] private readonly DokumentBearbeitenViewModel _model;

      /// <summary>
      /// Callers create and show this dialog themselves. The wait cursor is cleared in finally even
      /// if initialization throws.
      /// </summary>
      public DlgDokumentBearbeiten(Dokument dokument)
      {
         try
         {
            Mouse.OverrideCursor = Cursors.Wait;
            InitializeComponent();
            SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();
            _model = new DokumentBearbeitenViewModel(dokument);
            DataContext = _model;
         }
         finally
         {
            Mouse.OverrideCursor = null;
         }
      }

      private void BtnOpenFile(object sender, RoutedEventArgs e)
      {
         try
         {
            var dialog = new OpenFileDialog();
            var result = dialog.ShowDialog(this);
            // ShowDialog returns a nullable bool, so cancelling or closing the picker leaves Pfad
            // unchanged.
            if (result == true)
            {
               _model.Pfad = dialog.FileName;
            }
         }
         catch (Exception ex)
         {
            ShowException(ex);
         }
      }

      /// <summary>
      /// Close follows Save inside the try, so a failed save shows its message under the "Dokument
      /// bearbeiten" header and keeps the user's edits on screen.
      /// </summary>
      private void BtnSave(object sender, [NotNull] RoutedEventArgs e)
      {
         try
         {
            _model.Save();
            Close();
         }
         catch (Exception ex)
         {
            ShowException(ex, "Dokument bearbeiten");
         }
      }

      private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
      {
         Close();
      }

      private void ShowHelp()
      {
         Hilfe.Show(HilfeId.DokumentBearbeiten);
      }

      private void DlgDokumentBearbeiten_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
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
   }
}
