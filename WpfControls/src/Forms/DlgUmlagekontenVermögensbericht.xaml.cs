/*
 * Lets the user tick which Umlagekonten of one building belong in the Vermögensbericht. The nested
 * MyViewModel loads the building's label and its Umlagekonten from Global.Database once, in the
 * constructor. The list is bound to the window, and the select-all and deselect-all buttons set
 * each account's Vermögensbericht flag. OK saves only the accounts whose EditState is no longer
 * Unchanged, then closes. A save error is shown and leaves the dialog open.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lib.Annotations;
using Lib.DB;
using Lib;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;

namespace WpfControls.Forms
{
   public partial class DlgUmlagekontenVermögensbericht
   {
      [NotNull]
      private readonly MyViewModel _model;

      public static void ShowMe(Window owner, int gebäudeId)
      {
         var dlg = new DlgUmlagekontenVermögensbericht(gebäudeId) { Owner = owner };
         dlg.ShowDialog();
      }

      public DlgUmlagekontenVermögensbericht(int gebäudeId)
      {
         try
         {
            Mouse.OverrideCursor = Cursors.Wait;

            InitializeComponent();

            SourceInitialized += (sender, args) => WindowExtensions.HideMinimizeAndMaximizeButtons(this);
            _model = new MyViewModel(gebäudeId);
            DataContext = _model;
         }
         finally
         {
            Mouse.OverrideCursor = null;
         }
      }

      private void AlleAuswählen(object sender, RoutedEventArgs e)
      {
         _model.AlleAuswählen();
      }

      private void AlleAbwählen(object sender, RoutedEventArgs e)
      {
         _model.AlleAbwählen();
      }

      private void BtnOk_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            // The wait cursor covers the save and is reset in finally on both success and failure.
            Mouse.OverrideCursor = Cursors.Wait;
            _model.SaveData();
            Close();
         }
         catch (Exception ex)
         {
            ShowException(ex, "Fehler");
         }
         finally
         {
            Mouse.OverrideCursor = null;
         }
      }

      private void BtnCancel_Click(object sender, RoutedEventArgs e)
      {
         Close();
      }

      private void ShowException(Exception ex, string header = "Fehler")
      {
         WpfElements.MessageBoxEx.ShowException(this, ex, header);
      }

      private void ShowHelp()
      {
         Hilfe.Show(HilfeId.UmlagekontenVermögensbericht);
      }

      private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
      {
         if (e.Key == System.Windows.Input.Key.F1)
         {
            e.Handled = true;
            ShowHelp();
         }
      }

      public class MyViewModel : BaseViewModel
      {
         private readonly Database _database;
         private readonly int _gebäudeId;
         private string _gebäudeBezeichnung;

         [NotNull]
         private readonly ObservableCollection<Umlagekonto> _umlagekonten;

         /// <summary>
         /// The building label is filled before the list is loaded. The accounts go through the
         /// list's Sort call and are then wrapped in an ObservableCollection. That collection is
         /// never replaced, so the Umlagekonten binding always points at the same instance.
         /// </summary>
         public MyViewModel(int gebäudeId)
         {
            _database = Global.Database;
            _gebäudeId = gebäudeId;
            FillGebäudeBezeichnung();

            var umlagekonten = new UmlagekontenManager(_database).SelectByGebäude(_gebäudeId);
            umlagekonten.Sort();
            _umlagekonten = new ObservableCollection<Umlagekonto>(umlagekonten);
         }

         /// <summary>
         /// Collects the non-null accounts whose EditState differs from Unchanged and sends them to
         /// UmlagekontenManager.Update in one call; with no changes the database is not touched.
         /// Example: five accounts, two Modified and three Unchanged, give one Update call with the
         /// two modified ones.
         /// </summary>
         public void SaveData()
         {
            var changedUmlagekonten = _umlagekonten.ToList().FindAll(x => x != null && x.EditState != EditState.Unchanged);

            if (changedUmlagekonten.Count > 0)
            {
               new UmlagekontenManager(_database).Update(changedUmlagekonten);
            }
         }

         public void AlleAuswählen()
         {
            Alle(true);
         }

         public void AlleAbwählen()
         {
            Alle(false);
         }

         /// <summary>
         /// Sets Vermögensbericht on every loaded account; SaveData later picks up those whose
         /// EditState is no longer Unchanged.
         /// </summary>
         private void Alle(bool auswählen)
         {
            foreach (var uk in _umlagekonten)
            {
               uk.Vermögensbericht = auswählen;
            }
         }

         public string GebäudeBezeichnung
         {
            get => _gebäudeBezeichnung;
            set
            {
               if (value == _gebäudeBezeichnung)
                  return;
               _gebäudeBezeichnung = value;
               OnPropertyChanged("GebäudeBezeichnung");
            }
         }

         public ObservableCollection<Umlagekonto> Umlagekonten => _umlagekonten;

         /// <summary>
         /// When no building is found, the label becomes null through the null-conditional access.
         /// </summary>
         private void FillGebäudeBezeichnung()
         {
            var gebäude = new GebäudenManager(_database).Select(_gebäudeId, false);
            GebäudeBezeichnung = gebäude?.BezeichnungMitNummer;
         }

      }

   }
}
