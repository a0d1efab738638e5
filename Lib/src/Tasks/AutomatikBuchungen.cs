/*
 * Creates automatic claim and payment bookings for one building over a month, quarter, half-year
 * or year. The constructor validates the period number. DoWork then checks the remaining
 * parameters, loads the building's data on first use and walks the selected months one at a time.
 * In each month it books tenant and owner claims first, then turns that month's open items into
 * payments. Every booking is handed to the shared Buchungshelper, whose SaveChanges is reached
 * through SaveChanges here. When a person already has a claim of the same kind in a month, the
 * ForderungVorhanden event decides whether to book another, and that answer can be kept for the
 * rest of the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Extensions;
using Lib.Manager;
using Lib.Parameters;
using Lib.ViewModels.frmBooking;
using Lib.Model;

namespace Lib.Tasks
{
    /// <summary>
    /// Klasse zum Erstellen von automatischen Buchungen.
    /// </summary>
    public partial class AutomatikBuchungen
    {
        /// <summary>
        /// Centgrenze für Differenzbeträge
        /// </summary>
        private const double _Toleranz = 0.0001;
        /// <summary>
        /// Whether the next duplicate claim raises ForderungVorhanden; starts true and is cleared
        /// once a handler sets DontAskAgain.
        /// </summary>
        private bool _ereignisWennForderungVorhanden;
        /// <summary>
        /// Last answer to a duplicate-claim question; starts false, so with no handler attached an
        /// existing claim blocks a second one of the same kind.
        /// </summary>
        private bool _buchenBeiForderungVorhanden;
        private readonly Database _database;

        /// <summary>
        /// Validation runs first, so an invalid GebäudeId or ZeitraumNr throws ApplicationException
        /// before any field is set. Nothing is loaded here; data comes from LoadData or from the
        /// public list properties.
        /// </summary>
        public AutomatikBuchungen(Database database, AutomatikbuchungenParameter parameter)
        {
            TestParameter(parameter);
            this._parameter = parameter;
            this._database = database;
            this._ereignisWennForderungVorhanden = true;
            this._buchenBeiForderungVorhanden = false;
            _helper = new Buchungshelper(database);
        }

        /// <summary>
        /// Never returns false: after the helper's own check, each missing list throws
        /// ApplicationException instead.
        /// </summary>
        private bool DatenOk()
        {
            _helper.DatenOk();
            if (Wohnungen == null) throw new ApplicationException("Wohnungen sind nicht geladen");
            if (Wohnungskostens == null) throw new ApplicationException("Wohnungskosten sind nicht geladen!");
            if (Gebäudekontos == null) throw new ApplicationException("Gebäudekonten sind nicht geladen!");
            return true;
        }

        /// <summary>
        /// ZeitraumNr must fit the period type: exactly 1 for a year, 1 to 2 for a half-year, 1 to
        /// 4 for a quarter, 1 to 12 for a month. A ZeitraumTyp matched by no case passes here but
        /// makes GetStartUndEndMonat throw later.
        /// </summary>
        private void TestParameter(AutomatikbuchungenParameter parameter)
        {
            if (parameter.GebäudeId < 1) throw new ApplicationException("GebäudeId ist nicht ausgefüllt!");

            switch (parameter.ZeitraumTyp)
            {
                case ZeitraumTyp.Jahr:
                    if (parameter.ZeitraumNr != 1)
                    {
                        throw new ApplicationException("Für ein Jahr ZeitraumNr kann nur 1 sein!");
                    }
                    break;
                case ZeitraumTyp.Halbjahr:
                    if (parameter.ZeitraumNr < 1 || parameter.ZeitraumNr > 2)
                    {
                        throw new ApplicationException("Für ein Halbjahr die ZeitraumNr kann nur 1 oder 2 sein!");
                    }
                    break;
                case ZeitraumTyp.Quartal:
                    if (parameter.ZeitraumNr < 1 || parameter.ZeitraumNr > 4)
                    {
                        throw new ApplicationException("Für ein Quartal die ZeitraumNr muss zwischen 1 und 4 sein!");
                    }
                    break;
                case ZeitraumTyp.Monat:
                    if (parameter.ZeitraumNr < 1 || parameter.ZeitraumNr > 12)
                    {
                        throw new ApplicationException("Für ein Monat die ZeitraumNr muss zwischen 1 und 12 sein!");
                    }
                    break;
            }
        }

        /// <summary>
        /// Methode fragt vor den Buchungen noch fehlende Daten aus der Datenbank ab!
        /// </summary>
        public bool DoWork()
        {
            // ParameterOk throws ApplicationException on every failed check instead of returning
            // false.
            if (!ParameterOk())
            {
                return false;
            }

            // Loading happens only while the helper has no tenant list, so lists the caller
            // assigned beforehand are kept. If only Mieters was set, the other lists stay unloaded
            // and DatenOk rejects missing flats, flat costs or building accounts.
            if (DatenNichtGeladen()) LoadData();
            if (!DatenOk()) return false;

            // Example: Quartal 2 gives months 4 to 6, so the loop runs three times, each time for
            // a single month of _parameter.Jahr.
            var startUndEndMonat = GetStartUndEndMonat(this._parameter.ZeitraumTyp, _parameter.ZeitraumNr);
            var startMonat = startUndEndMonat.Item1;
            var endMonat = startUndEndMonat.Item2;

            for (var monat = startMonat; monat <= endMonat; monat++)
            {
                var periode = Periode.GetMonatPeriode(_parameter.Jahr, monat);
                // Only people whose own period shares at least one day with this month take part
                // in its claims; the payment step uses the full lists.
                var mieters = _helper.Mieters.FindAll(x => x != null && x.Periode.HatGemeinsameTage(periode));
                var eigentümers = _helper.Eigentümers.FindAll(x => x != null && x.Periode.HatGemeinsameTage(periode));

                var forderungen = _parameter.Forderungen;
                // Tenant claims are built only when a tenant kind is selected and owner claims
                // only for Hausgeld or Rücklage; both run before DoZahlungen for the same month.
                if (forderungen.Miete || forderungen.Garage || forderungen.Nebenkosten || forderungen.Heizkosten)
                {
                    // Für Mieter
                    DoForderungen(periode, mieters);
                }

                if (forderungen.Hausgeld || forderungen.Rücklage)
                {
                    // Für Eigentümer
                    DoForderungen(periode, eigentümers);
                }

                DoZahlungen(periode);
            }

            return true;
        }

        public bool SaveChanges()
        {
            return _helper.SaveChanges();
        }

        /// <summary>
        /// Methode die Buchungen für Zahlungen erstellt.
        ///
        /// 1. Holen aller OffenenPosten für diesen Monat.
        /// 2. Loopen durch Mieter und Eigentümer
        ///     selektieren der Bestimmten OffenenPosten
        ///     für jede Position die Buchung erstellen.
        /// </summary>
        /// <param name="periode">Periode für die die Zahlungen ermittelt werden sollen.</param>
        private void DoZahlungen(Periode periode)
        {
            // Open items are matched on MonatDatum equal to the month's first day (periode.Von),
            // then split per person; DoZahlung filters each person's list again by kind.
            var offenePostens = OffenePostens.FindAll(x => x != null && x.MonatDatum == periode.Von);
            var zahlungen = _parameter.Zahlungen;

            // Unlike the claim step, every loaded tenant and owner is visited here whatever their
            // period; those without open items in the month produce no booking.
            foreach (var mieter in Mieters)
            {
                var mieterOffenePostens = offenePostens.FindAll(x => x != null && x.MieterId == mieter.Id);
                if (zahlungen.Miete) DoZahlung(EinnahmeArt.Miete, mieter.Id, "Mietzahlung", mieterOffenePostens);
                if (zahlungen.Garage) DoZahlung(EinnahmeArt.Garage, mieter.Id, "Garagenzahlung", mieterOffenePostens);
                if (zahlungen.Nebenkosten)
                    DoZahlung(EinnahmeArt.Nebenkosten, mieter.Id, "Nebenkostenzahlung", mieterOffenePostens);
                if (zahlungen.Heizkosten)
                    DoZahlung(EinnahmeArt.Heizkosten, mieter.Id, "Heizkostenzahlung", mieterOffenePostens);
            }

            foreach (var eigentümer in Eigentümers)
            {
                var eigentümerOffenePostens = offenePostens.FindAll(x => x != null && x.EigentümerId == eigentümer.Id);
                if (zahlungen.Hausgeld)
                    DoZahlung(EinnahmeArt.Hausgeld, eigentümer.Id, "Hausgeldzahlung", eigentümerOffenePostens);
                if (zahlungen.Rücklage)
                    DoZahlung(EinnahmeArt.Rücklage, eigentümer.Id, "Rücklagenzahlung", eigentümerOffenePostens);
            }
        }

        /// <summary>
        /// Turns each open item of one person and kind into a payment booking. The booking takes
        /// the item's amount, building account and month date, the parameter's Zahlungsdatum as
        /// entry date and its BankkontoId. Hausgeld and Rücklage are owner kinds and match on
        /// EigentümerId; every other kind matches on MieterId.
        /// </summary>
        private void DoZahlung(EinnahmeArt einnahmeart, int personId, string caption, List<OffenePosten> offenePostens)
        {
            var istEigentümerForderung = einnahmeart == EinnahmeArt.Hausgeld || einnahmeart == EinnahmeArt.Rücklage;
            var operPostList = istEigentümerForderung
                ? offenePostens.FindAll(x => x != null && x.EigentümerId == personId && x.Einnahmeart == einnahmeart)
                : offenePostens.FindAll(x => x != null && x.MieterId == personId && x.Einnahmeart == einnahmeart);

            foreach (var offenPost in operPostList)
            {
                var buchung = new Buchung
                {
                    GebäudeId = offenPost.GebäudeId,
                    Buchungsdatum = offenPost.MonatDatum,
                    Erfassungsdatum = _parameter.Zahlungsdatum,
                    IstForderung = false,
                    Buchungstyp = Buchungstyp.Einnahme,
                    Beleg = "AUTO",
                    Einnahmeart = einnahmeart,
                    Betrag = offenPost.Betrag,
                    Buchungstext = caption + " " + offenPost.Monat,
                    BankkontoId = this._parameter.BankkontoId,
                    GebäudekontoId = offenPost.GebäudekontoId,
                };
                if (istEigentümerForderung)
                {
                    buchung.EigentümerId = personId;
                }
                else
                {
                    buchung.MieterId = personId;
                }

                if (Math.Abs(buchung.Betrag) > _Toleranz) // Buchungen ohne Betrag nicht zulassen
                {
                    _helper.DoBuchung(buchung);
                }
            }
        }

        /// <summary>
        /// Methode legt Mieterforderungen fest
        /// </summary>
        private void DoForderungen(Periode periode, List<Mieter> pMieters)
        {
            // Vacant entries (Leerstand) get no claims. tagenAnteil comes from Periode.TagenAnteil
            // for the tenant's period and scales every amount; a value of zero or less skips the
            // tenant.
            foreach (var mieter in pMieters.FindAll(x => x != null && !x.Leerstand))
            {
                var tagenAnteil = periode.TagenAnteil(mieter.Periode);
                if (tagenAnteil <= 0d) continue;

                // The tenant's existing claim bookings in this month, which DoForderung uses to
                // detect a second claim of the same kind.
                var buchungen = GetKontoBuchungen(mieter.Id, periode, false);
                var forderungen = _parameter.Forderungen;
                // Konto carries id, name, flat and owner flag, so one DoForderung serves both
                // tenants and owners.
                var konto = new Konto(mieter.Id, mieter.Bezeichnung, mieter.WohnungId, false);

                if (forderungen.Miete) DoForderung(EinnahmeArt.Miete, "Mietforderung", konto, periode, tagenAnteil, buchungen);
                if (forderungen.Garage) DoForderung(EinnahmeArt.Garage, "Garagenforderung", konto, periode, tagenAnteil, buchungen);
                if (forderungen.Nebenkosten) DoForderung(EinnahmeArt.Nebenkosten, "Nebenkostenforderung", konto, periode, tagenAnteil, buchungen);
                if (forderungen.Heizkosten) DoForderung(EinnahmeArt.Heizkosten, "Heizkostenforderung", konto, periode, tagenAnteil, buchungen);
            }
        }

        /// <summary>
        /// Methode legt Eigentümerforderungen fest
        /// </summary>
        private void DoForderungen(Periode periode, List<Eigentümer> eigentümers)
        {
            // Owners are not filtered for vacancy. Rücklage goes through DoRücklageForderungen
            // because it is booked once per building account rather than once per kind.
            foreach (var eigentümer in eigentümers.Where(x => x != null))
            {
                var tagenAnteil = periode.TagenAnteil(eigentümer.Periode);
                if (tagenAnteil <= 0d) continue;

                var buchungen = GetKontoBuchungen(eigentümer.Id, periode, true);
                var forderungen = _parameter.Forderungen;
                var konto = new Konto(eigentümer.Id, eigentümer.Bezeichnung, eigentümer.WohnungId, true);

                if (forderungen.Hausgeld) DoForderung(EinnahmeArt.Hausgeld, "Hausgeldforderung", konto, periode, tagenAnteil, buchungen);
                if (forderungen.Rücklage) DoRücklageForderungen(eigentümer, periode, tagenAnteil, buchungen);
            }
        }

        private void DoRücklageForderungen(Eigentümer eigentümer, Periode periode, double faktor, List<Buchung> pBuchungen)
        {
            // Each active Rücklage cost of the owner's flat at the month start yields its own
            // claim tied to its building account. The duplicate check is also per building
            // account, so an existing claim on one account does not block another.
            var rücklageKosten = WohnungskostenHelper.GetAktiveRücklagekostens(Wohnungskostens, eigentümer.WohnungId, periode.Von);
            var einnahmeart = EinnahmeArt.Rücklage;

            foreach (var wohnungskosten in rücklageKosten)
            {
                var forderungVorhanden = true;
                var gebäudeKonto = Gebäudekontos.Find(x => x != null && x.Id == wohnungskosten.GebäudekontoId);

                var gefiltertePbuchungen = pBuchungen.FindAll(x => x != null && x.Einnahmeart == einnahmeart && x.GebäudekontoId == gebäudeKonto.Id);
                if (gefiltertePbuchungen.Count > 0)
                {
                    var wohnung = Wohnungen.Find(x => x != null && x.Id == eigentümer.WohnungId);
                    var monat = periode.Von.ToString("MM.yyyy");
                    var konto = $"Eigentümer: {eigentümer.Bezeichnung}";
                    forderungVorhanden = OnForderungVorhanden(konto, wohnung.BezeichnungMitNummer, monat, einnahmeart.ToString());
                }

                if (forderungVorhanden)
                {
                    // Example: a cost of 100 with a factor of 0.5 gives 50 before Round is
                    // applied.
                    var betrag = (wohnungskosten.Betrag * faktor).Round();
                    var buchung = new Buchung
                    {
                        GebäudeId = _parameter.GebäudeId,
                        EigentümerId = eigentümer.Id,
                        GebäudekontoId = gebäudeKonto.Id,
                        Buchungsdatum = periode.Von,
                        Erfassungsdatum = _parameter.Zahlungsdatum,
                        IstForderung = true,
                        Buchungstyp = Buchungstyp.Einnahme,
                        Beleg = "AUTO",
                        Einnahmeart = einnahmeart,
                        Betrag = betrag,
                        Buchungstext = GetRücklageCaption(gebäudeKonto.Bezeichnung ?? "", periode.Von),
                    };
                    if (Math.Abs(buchung.Betrag) > _Toleranz) // Buchungen ohne Betrag nicht zulassen
                    {
                        _helper.DoBuchung(buchung);
                    }
                }
            }
        }

        /// <summary>
        /// Cuts the account name to at most 42 characters and appends month and year, so "Rücklage
        /// Dach" becomes "Rücklage Dach " followed by the MM.yyyy of datum.
        /// </summary>
        private string GetRücklageCaption(string bezeichnung, DateTime datum)
        {
            var caption = bezeichnung.Substring(0, Math.Min(bezeichnung.Length, 42));
            caption = $"{caption} {datum:MM.yyyy}";
            return caption;
        }

        /// <summary>
        /// Narrows the helper's bookings to one person, by EigentümerId or MieterId, then to
        /// claim-type income bookings dated inside the period with both ends included.
        /// </summary>
        private List<Buchung> GetKontoBuchungen(int personId, Periode periode, bool istEigentümer)
        {
            return (istEigentümer
                ? _helper.Buchungen.FindAll(x => x != null && x.EigentümerId == personId)
                : _helper.Buchungen.FindAll(x => x != null && x.MieterId == personId))
                .FindAll(x => x != null
                              && x.Buchungsdatum >= periode.Von
                              && x.Buchungsdatum <= periode.Bis
                              && x.IstForderung
                              && x.Buchungstyp == Buchungstyp.Einnahme);
        }

        /// <summary>
        /// Books one claim of one kind for a tenant or owner. If pBuchungen already holds that
        /// kind, OnForderungVorhanden decides; otherwise booking goes ahead. The amount is the
        /// flat's cost of that kind, looked up with the period's end date, times faktor and
        /// rounded. Results within _Toleranz of zero are skipped, as in the other booking methods.
        /// </summary>
        private void DoForderung(EinnahmeArt einnahmeart, string caption, Konto konto, Periode periode, double faktor, List<Buchung> pBuchungen)
        {
            var forderungVorhanden = true;
            if (pBuchungen.FindAll(x => x != null && x.Einnahmeart == einnahmeart).Count > 0)
            {
                var wohnung = Wohnungen.Find(x => x != null && x.Id == konto.WohnungId);
                var monat = periode.Von.ToString("MM.yyyy");
                var buchungskonto = $"{(konto.IstEigentümer ? "Eigentümer" : "Mieter")}: {konto.Bezeichnung}";
                forderungVorhanden = OnForderungVorhanden(buchungskonto, wohnung.BezeichnungMitNummer, monat, einnahmeart.ToString());
            }

            if (forderungVorhanden)
            {
                var wohnungskosten = WohnungskostenHelper.GetWohnungskosten(Wohnungskostens, konto.WohnungId, periode.Bis, einnahmeart);
                wohnungskosten = (wohnungskosten * faktor).Round();

                var buchung = new Buchung
                {
                    GebäudeId = this._parameter.GebäudeId,
                    Buchungsdatum = periode.Von,
                    Erfassungsdatum = this._parameter.Zahlungsdatum,
                    IstForderung = true,
                    Buchungstyp = Buchungstyp.Einnahme,
                    Beleg = "AUTO",
                    Einnahmeart = einnahmeart,
                    EinnahmeartSonderumlage = EinnahmeArt.Sonstiges,
                    Betrag = wohnungskosten,
                    Buchungstext = $"{caption} {periode.Von:MM.yyyy}",
                };
                if (konto.IstEigentümer)
                {
                    buchung.EigentümerId = konto.Id;
                }
                else
                {
                    buchung.MieterId = konto.Id;
                }

                if (Math.Abs(buchung.Betrag) > _Toleranz) // Buchungen ohne Betrag nicht zulassen
                {
                    _helper.DoBuchung(buchung);
                }
            }
        }

        /// <summary>
        /// Raises the event only while a handler is attached and asking is still enabled, passing
        /// the last decision as the default. The handler's Buchen becomes the new decision and
        /// DontAskAgain turns asking off. For example, answering Buchen together with DontAskAgain
        /// books every later duplicate without another event. The stored decision is returned in
        /// either case.
        /// </summary>
        private bool OnForderungVorhanden(string konto, string wohnung, string monat, string buchart)
        {
            if (ForderungVorhanden != null && _ereignisWennForderungVorhanden)
            {
                var e = new ForderungVorhandenEventArgs(konto, wohnung, monat, buchart, _buchenBeiForderungVorhanden);
                ForderungVorhanden(this, e);
                _buchenBeiForderungVorhanden = e.Buchen;
                _ereignisWennForderungVorhanden = !e.DontAskAgain;
            }

            return this._buchenBeiForderungVorhanden;
        }

        /// <summary>
        /// Filters apply by precedence. A MieterId keeps just that tenant and no owners; otherwise
        /// an EigentümerId keeps just that owner and no tenants; otherwise a WohnungId keeps
        /// tenants and owners of that flat. A ZahlungsartId then narrows whatever remains.
        /// </summary>
        private void LoadPersonen()
        {
            if (this._parameter.MieterId != null && this._parameter.EigentümerId != null)
            {
                throw new ApplicationException("Es darf entweder MieterId oder EigentümerId ausgefüllt sein, aber nicht beides!");
            }

            var mieters = new MieterManager(this._database).SelectByGebäudeKomplett(_parameter.GebäudeId);
            var eigentümers = new EigentümerManager(this._database).SelectByGebäudeKomplett(_parameter.GebäudeId);

            // Needs Wohnungen, which is why LoadData fills the flats before calling this method.
            mieters = WohnungenManager.SetAktivePeriode(Wohnungen, mieters);
            eigentümers = WohnungenManager.SetAktivePeriode(Wohnungen, eigentümers);

            if (this._parameter.MieterId.HasValue)
            {
                mieters = mieters.FindAll(x => x != null && x.Id == this._parameter.MieterId.Value);
                eigentümers = new List<Eigentümer>();
            }
            else if (this._parameter.EigentümerId != null)
            {
                mieters = new List<Mieter>();
                eigentümers = eigentümers.FindAll(x => x != null && x.Id == this._parameter.EigentümerId.Value);
            }
            else if (this._parameter.WohnungId != null)
            {
                mieters = mieters.FindAll(x => x != null && x.WohnungId == this._parameter.WohnungId);
                eigentümers = eigentümers.FindAll(x => x != null && x.WohnungId == this._parameter.WohnungId);
            }

            if (this._parameter.ZahlungsartId != null)
            {
                mieters = mieters.FindAll(x => x != null && x.ZahlungsartId == this._parameter.ZahlungsartId);
                eigentümers = eigentümers.FindAll(x => x != null && x.ZahlungsartId == this._parameter.ZahlungsartId);
            }

            _helper.Mieters = mieters;
            _helper.Eigentümers = eigentümers;
        }

        /// <summary>
        /// Loads every list for the building in one pass. The only order that matters is that flats
        /// come before LoadPersonen. Calling it again assigns fresh lists, including the helper's
        /// tenant and owner lists.
        /// </summary>
        public void LoadData()
        {
            Wohnungen = new WohnungenManager(_database).SelectByGebäude(_parameter.GebäudeId, false);
            LoadPersonen();
            _helper.Buchungen = new BuchungenManager(_database).SelectByGebäude(_parameter.GebäudeId, true);
            _helper.OffenePostens = new OffenepostenManager(_database).SelectByGebäude(_parameter.GebäudeId);
            _helper.Bankkonten = new BankkontenManager(_database).SelectGlobale();
            _helper.Mahngebühren = new MahngebührenManager(_database).SelectById();
            Wohnungskostens = new WohnungskostenManager(_database).SelectByGebäude(_parameter.GebäudeId);
            // Only Rücklage building accounts are loaded; DoRücklageForderungen looks up accounts
            // from this list.
            Gebäudekontos = new GebäudekontenManager(_database).SelectByGebäude(_parameter.GebäudeId, GebäudekontoTyp.Rücklage, false);
        }

        /// <summary>
        /// Takes the helper's tenant list as the sign of whether loading has happened.
        /// </summary>
        private bool DatenNichtGeladen()
        {
            return this._helper.Mieters == null;
        }

        /// <summary>
        /// Maps a period type and number to its first and last month. Examples: Quartal 3 gives
        /// start 7 and end 9, Halbjahr 2 gives 7 and 12, and Jahr ignores numer. The range of numer
        /// is checked by TestParameter, not here; any unhandled type throws.
        /// </summary>
        [NotNull]
        public static Tuple<int, int> GetStartUndEndMonat(ZeitraumTyp zeitraumTyp, int numer)
        {
            int startMonat;
            int endMonat;

            switch (zeitraumTyp)
            {
                case ZeitraumTyp.Monat:
                    startMonat = numer;
                    endMonat = startMonat;
                    break;
                case ZeitraumTyp.Quartal:
                    endMonat = numer * 3;
                    startMonat = endMonat - 2;
                    break;
                case ZeitraumTyp.Halbjahr:
                    endMonat = numer * 6;
                    startMonat = endMonat - 5;
                    break;
                case ZeitraumTyp.Jahr:
                    startMonat = 1;
                    endMonat = 12;
                    break;
                default:
                    throw new ApplicationException("ZeitraumTyp ist nicht vorhanden");
            }

            return new Tuple<int, int>(startMonat, endMonat);
        }

        /// <summary>
        /// Methode gibt das Von- und das Bis-Datum für den ZeitraumTyp zurück
        /// </summary>
        public Periode GetAktivePeriode()
        {
            var startUndEndMonat = GetStartUndEndMonat(this._parameter.ZeitraumTyp, this._parameter.ZeitraumNr);
            var startMonat = startUndEndMonat.Item1;
            var endMonat = startUndEndMonat.Item2;

            // bis is the first of the end month plus one month minus one day, which is the end
            // month's last day whatever its length; Halbjahr 1 ends on the last day of month 6.
            var von = new DateTime(this._parameter.Jahr, startMonat, 1);
            var bis = new DateTime(this._parameter.Jahr, endMonat, 1).AddMonths(1).AddDays(-1);
            return new Periode(von, bis);
        }

        /// <summary>
        /// Methode testet die Parameter auf ihre Richtigkeit/Gültigkeit
        /// </summary>
        private bool ParameterOk()
        {
            // Each failed check throws ApplicationException, so the method only ever returns true.
            // A bank account is required only when at least one payment kind is selected.
            if (this._parameter.Jahr < 1900)
            {
                throw new ApplicationException("Bitte wählen Sie zunächst ein Kalenderjahr aus!");
            }

            if (this._parameter.Zahlungsdatum == DateTime.MinValue)
            {
                throw new ApplicationException("Bitte wählen Sie zunächst ein Zahlungsdatum aus!");
            }

            if (this._parameter.KeineOptionAusgewählt)
            {
                throw new ApplicationException("Sie haben keinen Zahlungs-/Forderungstypen angegeben! Es werden keine Buchungen erzeugt.");
            }

            if (!this._parameter.Zahlungen.KeineOptionAusgewählt)
            {
                if (!this._parameter.BankkontoId.HasValue)
                {
                    throw new ApplicationException("Bitte wählen Sie für die Zahlungen zunächst ein Bankkonto aus!");
                }
            }

            if (this._parameter.MieterId.HasValue && this._parameter.EigentümerId.HasValue)
            {
                throw new ApplicationException("Es darf entweder MieterId oder EigentümerId ausgefüllt sein, aber nicht beides!");
            }

            return true;
        }

        /// <summary>
        /// Read-only bundle of the values DoForderung needs from either a tenant or an owner.
        /// </summary>
        private class Konto
        {
            public Konto(int id, string bezeichnung, int wohnungId, bool istEigentümer)
            {
                Id = id;
                Bezeichnung = bezeichnung;
                WohnungId = wohnungId;
                IstEigentümer = istEigentümer;
            }

            public int Id { get; }
            public string Bezeichnung { get; }
            public int WohnungId { get; }
            public bool IstEigentümer { get; }
        }
    }
}
