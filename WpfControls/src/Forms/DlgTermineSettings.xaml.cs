/*
 * Modal settings dialog for the appointment planner, built on the nested MyViewModel that holds
 * ZeitraumTage. ShowMe shows the window and returns false. OK calls Speichern and closes, and an
 * exception from it is shown instead of closing. F1 opens the planner settings help, and errors
 * from the help call are shown as well.
 */
using System;
using System.Windows;
using System.Windows.Input;
using WpfControls.Properties;
using Lib;
using Lib.Enums;
using static Lib.Global;
using Lib.ViewModels;
using WpfElements;
namespace WpfControls.Forms {
/// <summary>
/// Interaction logic for DlgTermineSettings.xaml
/// </summary>
public partial class DlgTermineSettings : Window {

    private readonly MyViewModel _model;

    public static bool ShowMe(Window owner) {

        var dlg = new DlgTermineSettings { Owner = owner };
        dlg.ShowDialog();

        return false;
    }


	public DlgTermineSettings() {

        InitializeComponent();
        
        this.SourceInitialized += (sender, args) => {
            this.HideMinimizeAndMaximizeButtons();
        };

        this._model = new MyViewModel();

        this.DataContext = _model;
    }

    private void BtnOk_Click(object sender, RoutedEventArgs e) {
        try {
            _model.Speichern();

            Close();
        } catch (Exception exception) {
            ShowException(exception, "Fehler");
        }
    }

    private void ShowException(Exception ex, string header = "Fehler") {
        MessageBoxEx.ShowException(this, ex, header);
    }

    /// <summary>
    /// ZeitraumTage starts at 0 and raises PropertyChanged only when it is assigned a different
    /// value, so bound controls update once per real change.
    /// </summary>
    public class MyViewModel : BaseViewModel {

        public MyViewModel() {
        }

        
        private int _zeitraumTage;
        public int ZeitraumTage {
            get => _zeitraumTage;
            set {
                if (value == _zeitraumTage) return;
                _zeitraumTage = value;
                OnPropertyChanged(nameof(ZeitraumTage));
            }
        }

        public void Speichern() {
        }
        public bool DataChanged() => false;
    }

    private void ShowHelp() {
        try {
            Hilfe.Show(HilfeId.TerminplanerEinstellungen);
        } catch (Exception ex) {
            ShowException(ex, "Fehler");
        }
    }

    private void DlgTermineSettings_OnKeyDown(object sender, KeyEventArgs e) {
        if (e.Key == Key.F1) {
            e.Handled = true;
            ShowHelp();
        }
    }
}
}
