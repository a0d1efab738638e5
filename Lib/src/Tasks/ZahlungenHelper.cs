/*
 * Prepares SEPA payments for the open items of one building. The constructor reads every list
 * once: open items, tenants and owners with completed addresses, apartments, bank accounts and
 * active, currently valid mandates. GetSepaZahlungen then works only on these lists. For each open
 * item, GetNutzer resolves the payer, the item is judged for direct debit, and it becomes a
 * SepaZahlung when it is a payout or a direct debit. The result is ordered by due date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.frmPayments;

namespace Lib.Tasks
{
    public class ZahlungenHelper
    {
        [NotNull]
        private readonly List<SepaMandat> _sepaMandate;
        [NotNull]
        private readonly List<OffenePosten> _offenePostens;
        [NotNull]
        private readonly List<Mieter> _mieters;
        [NotNull]
        private readonly List<Eigentümer> _eigentümers;
        [NotNull]
        private readonly List<Wohnung> _wohnungen;
        [NotNull]
        private readonly List<Bankkonto> _bankkontos;

        /// <summary>
        /// Database changes made after construction are not seen; a new instance is needed to pick
        /// them up. Bank accounts and mandates are loaded for all buildings, the other lists only
        /// for gebäudeId.
        /// </summary>
        public ZahlungenHelper(Database database, int gebäudeId)
        {
            _bankkontos = new BankkontenManager(database).Select();
            MieterManager mieterManager = new MieterManager(database);
            EigentümerManager eigentümerManager = new EigentümerManager(database);
            _offenePostens = new OffenepostenManager(database).SelectByGebäude(gebäudeId);
            _mieters = mieterManager.SelectByGebäude(gebäudeId);
            _eigentümers = eigentümerManager.SelectByGebäude(gebäudeId);
            _wohnungen = new WohnungenManager(database).SelectByGebäude(gebäudeId, false);
            mieterManager.KomplettiereAdressen(_mieters, false);
            eigentümerManager.KomplettiereAdressen(_eigentümers, false);
            _sepaMandate = new SepamandateManager(database).SelectMitPrüfung();
            // Only mandates whose AktivUndZeitlichGültig is true are kept. The pattern also drops
            // null entries, so GetNutzer never attaches an inactive mandate.
            _sepaMandate = _sepaMandate.FindAll(f => f is { AktivUndZeitlichGültig: true});
        }


        [NotNull]
        public List<SepaZahlung> GetSepaZahlungen(string gläubigerId)
        {
            Logger.Log($"ZahlungenHelper.GetSepaZahlungen(GläubigerId=={gläubigerId})");
            Logger.IndentLevel++;

            List<SepaZahlung> result = new List<SepaZahlung>();
            foreach (OffenePosten posten in _offenePostens)
            {
                Nutzer? nutzer = GetNutzer(posten);
                if (nutzer == null) {
                    continue;
                }

                // Direct debit needs all of: a positive amount, a non-empty creditor id, a payer
                // mandate whose GläubigerId equals it, and payment type Lastschrift. Every open
                // item gets a fresh Nutzer, so the flag never carries over.
                nutzer.IstLastschrift =
                    posten.Betrag > 0
                    && !string.IsNullOrEmpty(gläubigerId)
                    && nutzer.SepaMandat is
                    {
                        GläubigerId: var gid
                    }
                    && nutzer.ZahlungsartId == (int)ZahlungsartEnum.Lastschrift
                    && gid == gläubigerId;

                // Negative amounts (payouts) are included whatever the payment type, positive ones
                // only as direct debit, and zero amounts never. Example: -50 is included with
                // IstLastschrift false, while 120 without a matching mandate is skipped.
                if (posten.Betrag < 0 || nutzer.IstLastschrift) {
                    // An included item whose payer has no apartment in this building ends the
                    // whole call with an exception instead of being skipped.
                    if (nutzer.Wohnung == null) {
                        throw new NullReferenceException("nutzer.Wohnung");
                    }

                    SepaZahlung sepaZahlung =
                        new SepaZahlung(posten, nutzer.Adresse, nutzer.Wohnung, nutzer.Bankkonto,
                            nutzer.SepaMandat, nutzer.ZahlungsartId);
                    result.Add(sepaZahlung);
                }
            }

            // Latest due date comes first.
            result = result.OrderByDescending(x => x?.OffenePosten.FälligAm).ToList();

            Logger.IndentLevel--;
            Logger.Log("ZahlungenHelper.GetSepaZahlungen()-finisch");

            return result;
        }


        class Nutzer
        {
            public Nutzer(Bankkonto? bankkonto, Adresse adresse, Wohnung? wohnung, int? zahlungsartId, SepaMandat? sepamandat)
            {
                Bankkonto = bankkonto;
                Adresse = adresse;
                Wohnung = wohnung;
                ZahlungsartId = zahlungsartId;
                SepaMandat = sepamandat;
            }

            public bool IstLastschrift { get; set; }
            public Adresse Adresse { get; }
            public Bankkonto? Bankkonto { get; }
            public Wohnung? Wohnung { get; }
            public SepaMandat? SepaMandat { get; }
            public int? ZahlungsartId { get; }

            public override string ToString()
            {
                return $"adr={Adresse}, bk={Bankkonto}";
            }
        }

        /// <summary>
        /// An owner reference is tried before a tenant reference. If the owner is not in this
        /// building's list, the tenant is tried, and null (which makes the caller skip the item) is
        /// returned when neither resolves. Bank account, apartment and mandate are each null when
        /// not found, and the person's first active mandate is used.
        /// </summary>
        private Nutzer? GetNutzer(OffenePosten posten)
        {
            if (posten.EigentümerId != null)
            {
                Eigentümer? eigentümer = _eigentümers.Find(x => x.Id == posten.EigentümerId);
                if (eigentümer != null)
                {
                    return new Nutzer(_bankkontos.Find(x => x.Id == eigentümer.BankkontoId), eigentümer.Adresse,
                        _wohnungen.Find(x => x.Id == eigentümer.WohnungId),
                        eigentümer.ZahlungsartId, _sepaMandate.Find(x => x.EigentümerId == eigentümer.Id));
                }
            }

            if (posten.MieterId != null)
            {
                Mieter? mieter = _mieters.Find(x => x is not null && x.Id == posten.MieterId);
                if (mieter != null)
                {
                    return new Nutzer(_bankkontos.Find(x => x is not null && x.Id == mieter.BankkontoId), mieter.Adresse,
                        _wohnungen.Find(x => x is not null && x.Id == mieter.WohnungId),
                        mieter.ZahlungsartId, _sepaMandate.Find(x => x is not null && x.MieterId == mieter.Id));
                }
            }

            return null;
        }
    }
}
