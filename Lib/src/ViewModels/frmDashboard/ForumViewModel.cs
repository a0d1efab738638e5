/*
 * Holds a bindable search text that raises a change notification only when it differs.
 */
namespace Lib.ViewModels.frmDashboard;

public class ForumViewModel : BaseViewModel
{
	private string _suchtext;

	public string Suchtext
	{
		get => _suchtext;
		set
		{
			if (value == _suchtext) return;
			_suchtext = value;
			OnPropertyChanged(nameof(Suchtext));
		}
	}
}
