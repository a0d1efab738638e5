/*
 * Computes three payment totals for each active building: invoices, transfers owed to its Mieter
 * and Eigentümer, and direct debits due from them. LoadData reads every needed table once from the
 * given database. KomplettiereData then attaches each user's SEPA-capable account and Wohnung, and
 * only after that are the per-building totals built. The result is cached, so later
 * GetZahlaufträge calls return the first collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Enums;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;
using Gebäude = Lib.Model.Gebäude;

namespace Lib.ViewModels.frmDashboard;

public class ZahlauftragHelper
{
	private readonly Database _database;
	private List<Mieter> _mieters;
	private List<Eigentümer> _eigentümers;
	private List<Gebäude> _gebäuden;
	private List<OffenePosten> _offenePostens;
	private List<Rechnung> _rechnungen;
	private List<SepaMandat> _sepaMandate;
	private List<Bankkonto> _bankkonten;
	private List<Bankkonto> _bankkontenNutzer;
	private ObservableCollection<Zahlauftrag> _zahlaufträge;

	public ZahlauftragHelper(Database database)
	{
		_database = database;
	}

	public ObservableCollection<Zahlauftrag> GetZahlaufträge()
	{
		// Computed on the first call only; data changed afterwards is not reflected by this helper
		// instance.
		if (_zahlaufträge == null) _zahlaufträge = BerechneZahlaufträge();
		return _zahlaufträge;
	}

	private ObservableCollection<Zahlauftrag> BerechneZahlaufträge()
	{
		LoadData();
		KomplettiereData();
		ObservableCollection<Zahlauftrag> ret = new ObservableCollection<Zahlauftrag>();

		foreach (Gebäude gebäude in _gebäuden)
		{
			// When DisposePlease is set, the loop stops and the buildings processed so far are
			// returned.
			if (_database.DisposePlease) break;
			Zahlauftrag zahlauftrag = GetZahlauftrag(gebäude);
			ret.Add(zahlauftrag);
		}

		return ret;
	}

	private Zahlauftrag GetZahlauftrag(Gebäude gebäude)
	{
		Zahlauftrag ret = new Zahlauftrag(gebäude)
		{
			ÜberweisungenLieferanten = GetRechnungssumme(gebäude.Id),
		};
		// Wohnung is read here, so KomplettiereData must already have filled it for every
		// remaining Mieter and Eigentümer.
		List<Mieter> mieters = _mieters
			.FindAll(x => x.Wohnung.GebäudeId == gebäude.Id);
		List<Eigentümer> eigentümers = _eigentümers
			.FindAll(x => x.Wohnung.GebäudeId == gebäude.Id);
		ret.ÜberweisungenNutzer = GetÜberweisungSumme(mieters, eigentümers);
		ret.LastschriftenNutzer = GetLastschriftSumme(mieters, eigentümers);
		return ret;
	}

	private double GetLastschriftSumme(List<Mieter> mieters, List<Eigentümer> eigentümers)
	{
		double ret = 0;

		foreach (Mieter mieter in mieters)
		{
			// Users whose account has no mandate leading to a global account are left out of the
			// debit total.
			var bankkonto = GetZuständigeGlobalBankkonto(mieter.Bankkonto);
			if (bankkonto == null) continue;

			var opa = _offenePostens
				.FindAll(x => x.MieterId == mieter.Id && x.Betrag > 0);
			opa = GetFälligeOffenePosten(bankkonto, opa);
			double summe = opa.Sum(x => x.Betrag);
			ret += summe;
		}

		foreach (Eigentümer eigentümer in eigentümers)
		{
			var bankkonto = GetZuständigeGlobalBankkonto(eigentümer.Bankkonto);
			if (bankkonto == null) continue;

			var opa = _offenePostens
				.FindAll(x => x.EigentümerId == eigentümer.Id && x.Betrag > 0);
			opa = GetFälligeOffenePosten(bankkonto, opa);
			double summe = opa.Sum(x => x.Betrag);
			ret += summe;
		}

		return ret;
	}

	private List<OffenePosten> GetFälligeOffenePosten(Bankkonto bankkonto, List<OffenePosten> list)
	{
		List<OffenePosten> ret = new List<OffenePosten>();
		DateTime heute = DateTime.Today;

		foreach (OffenePosten opa in list)
		{
			int bankTage = Sepahelper.EinreichungLastschriftOk(
				heute, opa.FälligAm, bankkonto.Banktage, bankkonto.BanktageMax);

			// Only a result of 0 keeps the item; the bank-day limits come from the creditor's
			// global account, not from the user's account.
			if (bankTage==0) ret.Add(opa);
		}

		return ret;
	}

	/// <summary>
	/// Returns the first global account whose GläubigerId matches any active mandate on the user's
	/// account, in list order, or null when none matches.
	/// </summary>
	private Bankkonto GetZuständigeGlobalBankkonto(Bankkonto bankkonto)
	{
		foreach (SepaMandat mandat in _sepaMandate
			         .FindAll(x => x.BankkontoId == bankkonto.Id))
		{
			foreach (Bankkonto bk in _bankkonten)
			{
				if (bk.GläubigerId == mandat.GläubigerId) return bk;
			}
		}

		return null;
	}

	private double GetÜberweisungSumme(List<Mieter> mieters, List<Eigentümer> eigentümers)
	{
		double ret = 0;

		foreach (Mieter mieter in mieters)
		{
			double summe = _offenePostens
				.FindAll(x => x.MieterId == mieter.Id && x.Betrag < 0)
				.Sum(x => x.Betrag);
			ret += summe;
		}

		foreach (Eigentümer eigentümer in eigentümers)
		{
			double summe = _offenePostens
				.FindAll(x => x.EigentümerId == eigentümer.Id && x.Betrag < 0)
				.Sum(x => x.Betrag);
			ret += summe;
		}

		// Negative items are summed and the sign is flipped, so items of -40 and -10 give 50.
		ret = -ret;
		return ret;
	}

	private double GetRechnungssumme(int gebäudeId)
	{
		return _rechnungen
			.FindAll(x => x.GebäudeId == gebäudeId)
			.Sum(x => x.Betrag);
	}

	/// <summary>
	/// _bankkonten holds SEPA-capable accounts with no address and with online banking, which serve
	/// as creditor accounts; _bankkontenNutzer holds SEPA-capable accounts that have an address,
	/// used for Mieter and Eigentümer.
	/// </summary>
	private void LoadData()
	{
		_gebäuden = new GebäudenManager(_database).SelectSortiertAktive();
		_mieters = new MieterManager(_database).Select();
		_eigentümers = new EigentümerManager(_database).Select();
		_offenePostens = new OffenepostenManager(_database).Select();
		_rechnungen = new RechnungManager(_database).Select();
		_sepaMandate = new SepamandateManager(_database).Select()
			.FindAll(x => x.AktivUndZeitlichGültig);
		var bankkonten = new BankkontenManager(_database).Select().FindAll(x => x.IstSepaFähig);
		_bankkonten = bankkonten.FindAll(x => x.AdresseId == null && x.Onlinebanking);
		_bankkontenNutzer = bankkonten.FindAll(x => x.AdresseId != null);
	}

	private void KomplettiereData()
	{
		// Order matters: accounts are attached first, users without one are dropped, and Wohnungen
		// are filled only for those left.
		NutzerMitBankkontenKomplettieren();
		_mieters = _mieters.FindAll(x => x.Bankkonto != null);
		_eigentümers = _eigentümers.FindAll(x => x.Bankkonto != null);
		var wohnungenManager = new WohnungenManager(_database);
		wohnungenManager.FillWohnungen(_mieters);
		wohnungenManager.FillWohnungen(_eigentümers);
	}

	private void NutzerMitBankkontenKomplettieren()
	{
		foreach (Mieter mieter in _mieters)
		{
			// A BankkontoId that matches no SEPA-capable user account leaves Bankkonto null, which
			// drops that user in KomplettiereData.
			mieter.Bankkonto = _bankkontenNutzer.Find(x => x.Id == mieter.BankkontoId);
		}

		foreach (Eigentümer eigentümer in _eigentümers)
		{
			eigentümer.Bankkonto = _bankkontenNutzer.Find(x => x.Id == eigentümer.BankkontoId);
		}
	}
}
