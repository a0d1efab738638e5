/*
 * Builds the payment overview for one building or for all active buildings, as a list of sections,
 * one per PaymentTyp entry. For each building it picks a bank account, fetches the SEPA payments
 * from ZahlungenHelper and sorts them into sections by index: person transfers (negative open
 * items), supplier invoices from RechnungManager, and direct debits (positive open items paid by
 * Lastschrift). Each section is split into groups per tenant, per owner or per invoice recipient.
 * Each group holds Payment objects built by the GetPayment overloads. The constructor flag decides
 * whether apartment names carry the building number as a prefix.
 */
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;
using Lib.ViewModels.frmZahlunsverkehr;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lib.ViewModels.frmPayments
{
    public class PaymentHelper
    {
        private readonly Database _database;
        private readonly bool _mitGebäudeNr;

        public PaymentHelper(Database database, bool mitGebäudeNr)
        {
            _database = database;
            _mitGebäudeNr = mitGebäudeNr;
        }

        [NotNull]
        public List<Paymentsection> GetPayments(int? gebäudeId, Bankkonto bankkonto)
        {
            Logger.Log("PaymentHelper.GetPayments()");
            Logger.IndentLevel++;

            var res = new List<Paymentsection>();
            // Sections are created in the order EnumHelper returns the PaymentTyp values, and are
            // later filled by position, so that order determines which label sits over which
            // payments.
            var comboValues = EnumHelper.GetListFromEnum(typeof(PaymentTyp));
            foreach (var comboValue in comboValues)
            {
                var paymentsection = new Paymentsection
                {
                    IsExpanded = true,
                    Bezeichnung = comboValue.Bezeichnung
                };
                res.Add(paymentsection);
            }

            var gebäudenManager = new GebäudenManager(_database);
            List<Gebäude> gebäudeList;
            // A null id and an id of 0 are treated alike: both select every active building,
            // sorted.
            if (gebäudeId != null && gebäudeId.Value != 0)
            {
                gebäudeList = new List<Gebäude>();
                gebäudeList.Add(gebäudenManager.Select(gebäudeId.Value));
            }
            else
                gebäudeList = gebäudenManager.SelectSortiertAktive();

            foreach (var gebäude in gebäudeList)
            {
                // A given account is used for every building; if none is given, each building
                // falls back to its main account, and a building with no main account is skipped
                // entirely.
                var bk = bankkonto ?? GebäudeHelper.GetHauptBankkonto(_database, gebäude.Id);
                if (bk is null)
                    continue;

                var zahlungenHelper = new ZahlungenHelper(_database, gebäude.Id);
                var sepaZahlungs = zahlungenHelper.GetSepaZahlungen(bk.GläubigerId);
                // Outgoing amounts are stored as negative open items, so Betrag < 0 picks out
                // transfers to persons. Zero amounts land in no section.
                var zahlungs = sepaZahlungs.FindAll(x => x is not null && x.GebäudeId == gebäude.Id && x.OffenePosten.Betrag < 0);

                if (res[0] is null) throw new NullReferenceException("res[0]");
                if (res[1] is null) throw new NullReferenceException("res[1]");
                if (res[2] is null) throw new NullReferenceException("res[2]");

                // Index 0 takes person transfers, 1 supplier invoices, 2 direct debits; this
                // relies on there being at least three sections.
                res[0].KontoPayments.AddRange(GetPaymentsAusZahlungen(zahlungs, gebäude, bk, PaymentTyp.ÜberweisungPerson));
                res[1].KontoPayments.AddRange(GetPaymentsAusRechnungen(gebäude.Id, gebäude.BezeichnungMitNummer, bk));
                
                // Direct debits need a positive open item and the Lastschrift payment method; a
                // positive amount paid some other way is left out.
                zahlungs = sepaZahlungs.FindAll(x => x is not null && x.GebäudeId == gebäude.Id && x.OffenePosten.Betrag > 0 && x.ZahlungsartId == (int)ZahlungsartEnum.Lastschrift);
                res[2].KontoPayments.AddRange(GetPaymentsAusZahlungen(zahlungs, gebäude, bk, PaymentTyp.Lastschrift));
            }

            Logger.IndentLevel--;
            Logger.Log("PaymentHelper.GetPayments()-finisch");
            return res;
        }

        [NotNull]
        private List<Paymentgruppe> GetPaymentsAusZahlungen([NotNull] List<SepaZahlung> zahlungen, Gebäude gebäude, [NotNull] Bankkonto bankkonto, PaymentTyp paymentTyp)
        {
            var res = new List<Paymentgruppe>();

            // SepaZahlung.MieterId is the open item's MieterId, so the filter and the selected key
            // read the same value. Distinct gives one group per tenant, and the same is done below
            // for owners.
            var mieterIdlist = zahlungen.FindAll(x => x is not null && x.MieterId.HasValue).Select(x => x.OffenePosten.MieterId).Distinct().ToList();
            var eigentümerIdlist = zahlungen.FindAll(x => x is not null && x.EigentümerId.HasValue).Select(x => x.OffenePosten.EigentümerId).Distinct().ToList();

            foreach (var mieterId in mieterIdlist)
            {
                var z = zahlungen.FindAll(x => x is not null && x.OffenePosten.MieterId == mieterId);
                var gruppe = GetGruppe(z, gebäude, bankkonto, paymentTyp);
                res.Add(gruppe);
            }
            foreach (var eigentümerId in eigentümerIdlist)
            {
                var z = zahlungen.FindAll(x => x is not null && x.OffenePosten.EigentümerId == eigentümerId);
                var gruppe = GetGruppe(z, gebäude, bankkonto, paymentTyp);
                res.Add(gruppe);
            }

            // Groups from tenants and owners are merged and sorted by their account holder name; a
            // null group sorts first.
            res = res.OrderBy(x => x?.Bezeichnung).ToList();
            return res;
        }

        [NotNull]
        private List<Paymentgruppe> GetPaymentsAusRechnungen(int? gebäudeId, string gebBezeichnung, [NotNull] Bankkonto bankkonto)
        {
            var rechnungManager = new RechnungManager(_database);
            // A null id loads the invoices of every building; the calls in this class always pass
            // a concrete building id.
            var rechnungen = gebäudeId == null
                                 ? rechnungManager.Select()
                                 : rechnungManager.SelectByGebäude(gebäudeId.Value);

            var res = new List<Paymentgruppe>();

            // Tuple compares by value, so invoices with the same recipient, supplier and IBAN end
            // up in a single group, for example three invoices from one supplier to one IBAN
            // become one Paymentgruppe.
            var gruppen = rechnungen.GroupBy(rechnung => new Tuple<string, string, string>(rechnung.Empfänger, rechnung.Lieferant, rechnung.Iban));
            foreach (var group in gruppen)
            {
                var lr = group.ToList();
                res.Add(GetGruppe(lr, gebBezeichnung, bankkonto));
            }

            res = res.OrderBy(x => x?.Bezeichnung).ToList();
            return res;
        }

        /// <summary>
        /// Turns one tenant's or owner's payments into a group. The first entry supplies the ids,
        /// the account holder name and the apartment; null entries are skipped when payments are
        /// built.
        /// </summary>
        private Paymentgruppe GetGruppe([NotNull] List<SepaZahlung> zahlungs, Gebäude gebäude, [NotNull] Bankkonto bankkonto,
                                        PaymentTyp paymentTyp)
        {
            var zahlungen = new System.Collections.ObjectModel.ObservableCollection<Payment>();
            foreach (var zahlung in zahlungs.Where(x => x is not null))
                zahlungen.Add(GetPayment(zahlung, bankkonto, paymentTyp));

            if (zahlungs[0] is null) throw new NullReferenceException("zahlungs[0]");
            
            var bezeichnung = gebäude.BezeichnungMitNummer;
            var gruppe = new Paymentgruppe(zahlungen)
            {
                MieterId = zahlungs[0].MieterId,
                EigentümerId = zahlungs[0].EigentümerId,
                Gebäude = bezeichnung,
                Bezeichnung = GetKontobezeichnung(zahlungs[0]),
                Wohnung = _mitGebäudeNr ? gebäude.Nummer + "-" + zahlungs[0].WohnungBezeichnung : zahlungs[0].WohnungBezeichnung,
            };
            return gruppe;
        }

        /// <summary>
        /// Invoices have no apartment, so the group shows "&lt;Keine&gt;" and takes its name from
        /// the first invoice.
        /// </summary>
        private Paymentgruppe GetGruppe([NotNull] List<Rechnung> rechnungen, string gebBezeichnung, [NotNull] Bankkonto bankkonto)
        {
            var zahlungen = new System.Collections.ObjectModel.ObservableCollection<Payment>();
            foreach (var rechnung in rechnungen.Where(x => x is not null))
                zahlungen.Add(GetPayment(rechnung, bankkonto));

            if (rechnungen[0] is null) throw new NullReferenceException("rechnungen[0]");
            
            var gruppe = new Paymentgruppe(zahlungen)
            {
                Gebäude = gebBezeichnung,
                Bezeichnung = GetKontobezeichnung(rechnungen[0]),
                Wohnung = "<Keine>",
            };
            return gruppe;
        }

        private string GetKontobezeichnung([NotNull] SepaZahlung zahlung)
        {
            // Prefers the trimmed account holder, then the address's bank name, then an empty
            // string; the first two checks differ, so a whitespace-only bank name is still
            // returned.
            if (!string.IsNullOrWhiteSpace(zahlung.Bankkonto?.Kontoinhaber))
                return zahlung.Bankkonto.Kontoinhaber.Trim();
            if (!string.IsNullOrEmpty(zahlung.Adresse?.BezeichnungFürBank))
                return zahlung.Adresse.BezeichnungFürBank;

            return string.Empty;
        }
        
        private Payment GetPayment([NotNull] SepaZahlung zahlung, [NotNull] Bankkonto bankkonto, PaymentTyp paymentTyp)
        {
            // The amount is made positive, so an open item of -120.50 becomes a payment of 120.50;
            // the purpose text comes from the item's income type.
            var payment = new Payment(bankkonto, Math.Abs(zahlung.OffenePosten.Betrag), zahlung.OffenePosten.EinnahmeartString())
            {
                PaymentTyp = paymentTyp,
                SepaZahlung = zahlung,
                OffenePosten = zahlung.OffenePosten,
                Fällig = zahlung.OffenePosten.FälligAm,
            };

            // Preselected only if the open item is marked for payment handling and the Payment
            // reports e-banking as possible.
            payment.Ausgewählt = zahlung.OffenePosten.InZahlungsverkehrSelektiert && payment.EbankingIstPossible;

            if (payment.PaymentTyp == PaymentTyp.Lastschrift)
                payment.Prenotifikation = zahlung.SepaMandat?.FirstUsageDate == null
                        ? PrenotifikationTypen.JaDauer
                        : PrenotifikationTypen.Nein;

            // Set only after every other property has been assigned.
            payment.Constructed = true;
            return payment;
        }
        private Payment GetPayment([NotNull] Rechnung rechnung, [NotNull] Bankkonto bankkonto)
        {
            // Invoices always become supplier transfers, and e-banking counts as possible exactly
            // when the invoice has no blocking reason.
            var payment = new Payment(bankkonto, Math.Abs(rechnung.Betrag), "Rechnung")
            {
                PaymentTyp = PaymentTyp.ÜberweisungLieferant,
                Rechnung = rechnung,
                EbankingIstPossible = rechnung.EbankingSperrgrund == null,
                Fällig = rechnung.FälligAm,
            };

            payment.Ausgewählt = rechnung.Zahlungsverkehr && payment.EbankingIstPossible;

            payment.Constructed = true;
            return payment;
        }

        private string GetKontobezeichnung([NotNull] Rechnung rechnung)
        {
            // Uses the recipient unless it is blank, in which case it falls back to the supplier.
            if (!string.IsNullOrWhiteSpace(rechnung.Empfänger))
                return rechnung.Empfänger;

            return rechnung.Lieferant;
        }
    }
}
