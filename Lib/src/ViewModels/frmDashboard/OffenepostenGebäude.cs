/*
 * Pairs one building with the total of its open items as a bindable row; both properties notify
 * only on real changes.
 */
namespace Lib.ViewModels.frmDashboard;

public class OffenepostenGebäude : BaseViewModel
{
	private Model.Gebäude _gebäude;
	private decimal _summe;

	public OffenepostenGebäude(Model.Gebäude gebäude)
	{
		Gebäude = gebäude;
	}

	public Model.Gebäude Gebäude
	{
		get => _gebäude;
		set
		{
			if (Equals(value, _gebäude)) return;
			_gebäude = value;
			OnPropertyChanged(nameof(Gebäude));
		}
	}

	public decimal Summe
	{
		get => _summe;
		set
		{
			if (value == _summe) return;
			_summe = value;
			OnPropertyChanged(nameof(Summe));
		}
	}
}
