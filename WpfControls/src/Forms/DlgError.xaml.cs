/*
 * Shows an exception in full and lets the user either keep the program running or end it.
 * ProgrammWeiter opens the dialog modally and returns true only when the continue button was
 * pressed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Lib.Annotations;
using Lib.Enums;
using WpfControls.Helpers;

namespace WpfControls.Forms
{
   /// <summary>
   /// Interaktionslogik für DlgError.xaml
   /// </summary>
   public partial class DlgError
   {
      private bool _weiter;

      public static bool ProgrammWeiter([NotNull] Exception ex)
      {
         var dlgOptions = new DlgError(ex);
         dlgOptions.ShowDialog();
         return dlgOptions._weiter;
      }

      /// <summary>
      /// The close and minimize buttons are hidden so the choice goes through the two buttons. Any
      /// other way of closing leaves _weiter at its default of false.
      /// </summary>
      public DlgError([NotNull] Exception ex)
      {
         InitializeComponent();
         WindowBehavior.SetHideCloseButton(this, true);
         SourceInitialized += (sender, args) =>
         {
            WindowExtensions.HideMinimizeButton(this);
         };
         var model = new MyViewModel(ex);
         DataContext = model;
      }

      private void BtnProgrammBeenden_Click(object sender, RoutedEventArgs e)
      {

         _weiter = false;
         Close();
      }

      private void BtnProgrammWeiter_Click(object sender, RoutedEventArgs e)
      {

         _weiter = true;
         Close();
      }

   private void ShowHelp()
      {
         Hilfe.Show(HilfeId.BackupCreate);
      }

      private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
      {
         if (e.Key == Key.F1)
         {
            e.Handled = true;
            ShowHelp();
         }
      }

      public class MyViewModel
      {
         public MyViewModel([NotNull] Exception ex)
         {
            // Exception.ToString includes the type, message, inner exceptions and stack trace, not
            // just the message.
            ErrorText = ex.ToString();
         }

         public string ErrorText { get; set; }
      }
   }
}
