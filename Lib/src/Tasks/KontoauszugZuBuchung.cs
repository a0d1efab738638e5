/*
 * Turns a bank statement position and a matching booking rule into bookings for the bank account
 * that owns the statement. The constructor loads the statement and resolves its IBAN to exactly
 * one general bank account, whose Id every booking receives. GetBuchungen validates the rule and
 * builds one booking per distribution entry through GetBuchung, which derives amount, sign, type
 * and text.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using Lib.Extensions;
using Lib.Enums;

namespace Lib.Tasks
{
    public class KontoauszugZuBuchung
    {
        [NotNull]
        private readonly Bankkonto _bankkonto;

        public KontoauszugZuBuchung(Database database, int kontoauszugId)
        {
            var kontoauszug = new KontoauszugManager(database).Select(kontoauszugId);
            if(kontoauszug == null)
                throw new NullReferenceException($"Kontoauszug mit Id={kontoauszugId} wurde in der Datebank nicht gefunden!");

            // Finde in der Datenbank das zugehörige Buchungskonto
            var kontos = new BankkontenManager(database).SelectAllgemeineKontenByIban(kontoauszug.Iban);
            // Both zero accounts and several accounts with this IBAN are rejected, so the target
            // account is never ambiguous.
            if (kontos.Count == 0)
                throw new ApplicationException($"Für die IBAN={kontoauszug.Iban} existiert kein Bankkonto mit Online Banking!");
            if (kontos.Count > 1)
                throw new ApplicationException($"Für die IBAN={kontoauszug.Iban} existieren {kontos.Count} Bankkonten, " +
                                               "es darf aber nur ein Bankkonto mit dieser IBAN vorhanden sein. Bitte berichtigen Sie ihre Bankkonten!");
            var bankkonto = kontos[0];
            _bankkonto = bankkonto ?? throw new NullReferenceException("Erste Bankkonto list[0] ist null!");
        }

        [NotNull]
        public List<Buchung> GetBuchungen([NotNull] KontoauszugPosition position, [NotNull] Buchungsregel regel)
        {
            var buchungs = new List<Buchung>();
            // With split, the distribution amounts must add up to the bank amount within 0.001.
            // Without split, every distribution entry gets the full position amount.
            if (regel.MitSplit && Math.Abs(regel.VerteilungenSumme - position.Betrag) > 0.001)
                throw new ApplicationException($"Bei der Regel mit Split '{regel.Bezeichnung}' die Regel-Summe '{regel.VerteilungenSumme:C}' " +
                                               $"ist ungleich der Kontoauszug-Summe '{position.Betrag:C}' ");
            if (regel.Verteilungen == null)
                throw new NullReferenceException("regel.Verteilungen sind nicht initialisiert!");
            foreach (var verteilung in regel.Verteilungen)
            {
                buchungs.Add(GetBuchung(position, regel, verteilung));
            }

            return buchungs;
        }

        public Buchung GetBuchung([NotNull] KontoauszugPosition position, [NotNull] Buchungsregel regel, [NotNull] Buchungsregelverteilung verteilung)
        {
            // A split entry must carry a non-zero amount. Without split, the entry only supplies
            // the owner, tenant and UmlagekontoId values.
            if (regel.MitSplit && (!verteilung.Betrag.HasValue || verteilung.Betrag.Value.Equals(0)))
                throw new ApplicationException($"Bei der Regel mit Split '{regel.Bezeichnung}'  gibt es leeres Betrag!");
            var betrag = regel.MitSplit ? verteilung.Betrag.GetValueOrDefault() : position.Betrag;
            var buchung = new Buchung{
                Buchungsregel = regel.Bezeichnung };

            // The booking text is the purpose cut to 60 minus the suffix length, followed by the
            // suffix with the bank amount. Example: a 15-character suffix leaves 45 characters for
            // the purpose.
            var bankBegleitMessage = $" (Bank {position.Betrag:C})";
            var buchungstextMitBegleit = position.Verwendungszweck.SubstringMaxOhneLineBreak(60 - bankBegleitMessage.Length);
            buchung.GebäudeId = regel.GebäudeId;
            buchung.EigentümerId = verteilung.EigentümerId;
            buchung.MieterId = verteilung.MieterId;
            buchung.UmlagekontoId = verteilung.UmlagekontoId;
            buchung.IstForderung = false;
            buchung.Buchungstext = buchungstextMitBegleit + bankBegleitMessage;
            buchung.Beleg = "Import";
            buchung.BankkontoId = _bankkonto.Id;
            buchung.Buchungsdatum = position.Buchungsdatum;
            buchung.Erfassungsdatum = position.Zahlungsdatum;

            // For Umlagekonto rules the sign is flipped and the booking is an expense, so a bank
            // amount of -100 becomes Betrag 100 as Ausgabe. Otherwise the sign is kept and decides
            // the type: -100 gives Sonderbuchung with Zahlung, while 100 or 0 gives Einnahme.
            if (regel.BuchungskontoType == BuchungskontoType.Umlagekonto)
            {
                buchung.Buchungstyp = Buchungstyp.Ausgabe;
                buchung.Einnahmeart = EinnahmeArt.Sonstiges;
                buchung.Betrag = -betrag;
            }
            else
            {
                buchung.Betrag = betrag;
                if (betrag < 0)
                {
                    buchung.Buchungstyp = Buchungstyp.Sonderbuchung;
                    buchung.Einnahmeart = EinnahmeArt.Zahlung; // Ausgabebuchungen werden üblicherweise als 'Zahlung' verbucht.
                }
                else
                {
                    buchung.Buchungstyp = Buchungstyp.Einnahme;
                    buchung.Einnahmeart = EinnahmeArt.Sonstiges;
                }
            }
            buchung.Gesamtbetrag = buchung.Betrag;

            return buchung;
        }
    }
}
