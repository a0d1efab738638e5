/*
 * Joins an open item with its address, apartment, payer bank account, SEPA mandate and payment
 * method, giving PaymentHelper one object per payable item. Ids and apartment name are read from
 * the wrapped open item and apartment. Blocking reasons come in two levels: EbankingSperrgrund
 * checks only the bank account, and LastschriftSperrgrund adds the mandate checks on top. A null
 * reason means nothing blocks. GetDatumHinweis checks a chosen due date against the bank's lead
 * times and the mandate.
 */
using Lib.Annotations;
using Lib.Enums;
using Lib.Model;
using Lib.Tasks;
using System;

namespace Lib.ViewModels.frmPayments
{
    public class SepaZahlung
    {
        [NotNull] private readonly OffenePosten _offenePosten;
        [NotNull] private readonly Wohnung _wohnung;
        private readonly SepaMandat _sepaMandat;

        public SepaZahlung([NotNull] OffenePosten offenePosten, Adresse adresse, [NotNull] Wohnung wohnung, [CanBeNull] Bankkonto bankkonto, SepaMandat sepaMandat, int? zahlungsartId)
        {
            _offenePosten = offenePosten;
            Adresse = adresse;
            Bankkonto = bankkonto;
            _sepaMandat = sepaMandat;
            ZahlungsartId = zahlungsartId;
            _wohnung = wohnung;
        }

        public int GebäudeId => _offenePosten.GebäudeId;
        
        public int? MieterId => _offenePosten.MieterId;

        public int? EigentümerId => _offenePosten.EigentümerId;

        public string WohnungBezeichnung => _wohnung.BezeichnungMitNummer;
        public string Kontoinhaber
        {
            get
            {
                // Unlike PaymentHelper's own name lookup, this returns the holder untrimmed and
                // falls back to the address name even when that is null or empty.
                if (!string.IsNullOrWhiteSpace(Bankkonto?.Kontoinhaber)) return Bankkonto.Kontoinhaber;

                return Adresse?.BezeichnungFürBank;
            }
        }
        [CanBeNull]
        public Bankkonto Bankkonto { get; }

        public Adresse Adresse { get; }

        public SepaMandat SepaMandat => _sepaMandat;

        [NotNull]
        public OffenePosten OffenePosten => _offenePosten;

        public int? ZahlungsartId { get; }

        public string LastschriftSperrgrund
        {
            get
            {
                var sperrgrund = EbankingSperrgrund;
                // Account problems come first; the mandate is checked only once the account is
                // usable.
                if (!string.IsNullOrEmpty(sperrgrund)) return sperrgrund;

                // A missing mandate also fails here, since null is not Aktiv, which is why the
                // reference number check below can use the mandate directly.
                if (_sepaMandat?.Status != SepamandatState.Aktiv)
                    return "Sepa-Mandat ist nicht aktiv";
                if (!ReferencenumberHelper.ReferenznumberIstOk(_sepaMandat.Referenznummer))
                    return "Sepa-Mandat Referenznummer ist falsch";

                return null;
            }
        }

        public string EbankingSperrgrund
        {
            get
            {
                if (Bankkonto == null)
                    return "Bankkonto ist nicht vorhanden";

                if (!Bankkonto.IstSepaFähig)
                    return "Bankkonto ist nicht Sepa-fähig";

                return null;
            }
        }

        public string GetDatumHinweis(DateTime fällig, [NotNull] Bankkonto bankkonto)
        {
            // Without a mandate there is nothing to check and no hint is given.
            if (_sepaMandat == null) return null;

            // A nonzero result from Sepahelper means the date falls outside the window the bank
            // allows between today and submission.
            var fehler = Sepahelper.EinreichungLastschriftOk(DateTime.Today, fällig, bankkonto.Banktage, bankkonto.BanktageMax);
            var fehl2  = _sepaMandat.IstFälligkeitsdatumValid(fällig);

            // The date check outranks the mandate check; the mandate's own message is not passed
            // on, only a fixed expiry text.
            if (fehler == 0 && fehl2 == null) return null;

            if (fehler != 0)
            {
                // Grammar of the hint: Banktage 1 gives "1 Bankarbeitstag", 2 gives "2
                // Bankarbeitstage"; with BanktageMax 30 the latest line reads "Heute + 30
                // Kalendertage".
                var d = bankkonto.Banktage == 1
                            ? "1 Bankarbeitstag"
                            : $"{bankkonto.Banktage} Bankarbeitstage";

                var msg = $"Bitte geben Sie ein gültiges Fälligkeitsdatum ein.{Environment.NewLine}{Environment.NewLine}" +
                          $"Früheste Möglichkeit: Heute + {d}{Environment.NewLine}" +
                          $"Späteste Möglichkeit: Heute + {bankkonto.BanktageMax} Kalendertage";

                return msg;
            }

            return "Der SEPA-Mandat ist abgelaufen";
        }
    }
}
