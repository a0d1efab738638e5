namespace Lib.Parameters
{
	/// <summary>
	/// Diese Klasse speichert die Ist- und die Soll-Kosten eines Eigentümers bezogen auf ein Wohnung 
	/// und eine Gebäudekonto.
	/// </summary>
	public class EigentümerKosten
	{
		/// <summary>
		/// The ids are fixed at construction; the four amounts start at zero and are filled in
		/// afterwards through their setters.
		/// </summary>
		public EigentümerKosten(int eigentümerId, int wohnungId, int gebäudekontoId)
		{
			GebäudekontoId = gebäudekontoId;
			WohnungId = wohnungId;
			EigentümerId = eigentümerId;
		}

		public int GebäudekontoId { get; }

		public int WohnungId { get; }

		public int EigentümerId { get; }

		public double Ist { get; set; }

		public double IstSonder { get; set; }

		public double Soll { get; set; }

		public double SollSonder { get; set; }
	}
}
