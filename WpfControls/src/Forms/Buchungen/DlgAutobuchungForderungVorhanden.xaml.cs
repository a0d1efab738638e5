/*
 * Asks, in a modal dialog, whether to book automatically when a receivable already exists. The
 * answer is recorded as two flags on the view model's Args: Buchen (book or not) and DontAskAgain.
 * Each of the four buttons sets both flags and closes, while closing the window any other way
 * leaves them unchanged.
 */
using System.Windows;
using Lib.Annotations;
using Lib.Events;
using Lib.ViewModels.frmBuchungen;

namespace WpfControls.Forms.Buchungen;

public partial class DlgAutobuchungForderungVorhanden
{
	[NotNull]
	private readonly AutobuchungFrageViewModel _model;

	public static void SetAntwort(Window owner, [NotNull] ForderungVorhandenEventArgs e)
	{
		var dlg = new DlgAutobuchungForderungVorhanden(e) { Owner = owner };
		dlg.ShowDialog();
	}

	public DlgAutobuchungForderungVorhanden([NotNull] ForderungVorhandenEventArgs e)
	{
		InitializeComponent();
		_model = new AutobuchungFrageViewModel(e);
		DataContext = _model;
	}

	private void BtnJa(object sender, RoutedEventArgs e)
	{
		_model.Args.DontAskAgain = false;
		_model.Args.Buchen = true;

		Close();
	}

	private void BtnJaImmer_OnClick(object sender, RoutedEventArgs e)
	{
		// Yes, always: books this time and sets the flag to suppress further questions.
		_model.Args.DontAskAgain = true;
		_model.Args.Buchen = true;

		Close();
	}

	private void BtnNein(object sender, RoutedEventArgs e)
	{
		_model.Args.DontAskAgain = false;
		_model.Args.Buchen = false;

		Close();
	}

	private void BtnNeinNie(object sender, RoutedEventArgs e)
	{
		_model.Args.DontAskAgain = true;
		_model.Args.Buchen = false;

		Close();
	}
}
