/*
 * Survey prompt with three buttons, each of which records the user's choice in Konfig and closes
 * the window. Taking part opens AppSettings.FragebogenUrl through the shell and moves UmfrageDatum
 * to the next survey date. Remind later stores the date UmfrageHelper gives for a later reminder.
 * Never again turns UmfrageAnzeigen off.
 */
using System.Diagnostics;
using System.Windows;
using static Lib.Global;
using Lib.Helpers;
using Lib.ViewModels;
using WpfControls.Properties;

namespace WpfControls.Forms {
/// <summary>
/// Interaction logic for DlgUmfrage.xaml
/// </summary>
public partial class DlgUmfrage : Window {

    public static DlgUmfrage ShowMe(Window owner) {

        var dlg = new DlgUmfrage { Owner = owner };

        dlg.ShowDialog();

        return dlg;
    }

	public DlgUmfrage() {
		
		InitializeComponent();

        var model = new DlgUmfrageViewModel();
        
        this.DataContext = model;
	}

    private void BtnJetztTeilnehmen(object sender, RoutedEventArgs e) {

        Process.Start(AppSettings.FragebogenUrl ?? "");
        
        Konfig.UmfrageDatum = UmfrageHelper.GetDatumNächsteUmfrage();

        Close();
    }

    private void BtnSpäterErinnern(object sender, RoutedEventArgs e) {

        Konfig.UmfrageDatum = UmfrageHelper.GetDatumSpäterErinnern();

        Close();
    }

    private void BtnNichtMehrErinnern(object sender, RoutedEventArgs e) {

        Konfig.UmfrageAnzeigen = false;

        Close();
    }
}
}
