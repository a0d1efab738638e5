/*
 * Holds one booking as an editable model that reports its own changes, and derives several values
 * from its fields: whether it counts toward open items and with which sign, net amounts from
 * MwstSatz, and which fixed "SALDO" carry-over and closing entries it is, matched by exact text
 * and type. Each setter returns early on an equal value and otherwise raises OnPropertyChanged, so
 * listeners see only real changes. Copies are made with MemberwiseClone, either as a new record
 * with Id 0 or as a reversal with negated amounts. There are two orderings: CompareTo sorts newest
 * first, while UmlageComparer sorts oldest first and puts the automatic start entry first on equal
 * dates.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.Enums;
using Lib.Extensions;
using Lib.Helpers;
using Lib.ViewModels;

namespace Lib.Model
{
    [Serializable]
    public class Buchung : EditableViewModel, IComparable<Buchung>
    {
        private int _gebäudeId;
        /// <summary>
        /// Nullable account references. Which of them are set decides PersonIsNull, IstEigentümer,
        /// KontoIstLeer and HatGleichesKonto.
        /// </summary>
        private int? _mieterId;
        private int? _eigentümerId;
        private int? _umlagekontoId;
        private int? _bankkontoId;
        private int? _gebäudekontoId;
        private DateTime _buchungsdatum;
        private DateTime _erfassungsdatum;
        private double _betrag;
        /// <summary>
        /// Null when no total is set. NettoGesamt treats null as 0, and a reversal keeps it null.
        /// </summary>
        private double? _gesamtbetrag;
        private double _menge;
        private string _buchungstext;
        private Buchungstyp _buchungstyp;
        private EinnahmeArt _einnahmeart;
        private string _beleg;
        /// <summary>
        /// False marks a payment. IstZahlung is its negation, and OffenPostenBetrag uses it to
        /// choose the sign.
        /// </summary>
        private bool _istForderung;
        private int _hndType;
        private double? _hndValue;
        private EinnahmeArt _einnahmeartSonderumlage;
        private int? _buchungszielId;
        private bool _storniert;

        /// <summary>
        /// Both income kinds start at Sonstiges, so a fresh record counts as IstTypeless unless its
        /// Buchungstyp is set to Sonderbuchung.
        /// </summary>
        public Buchung()
        {
            Einnahmeart = EinnahmeArt.Sonstiges;
            EinnahmeartSonderumlage = EinnahmeArt.Sonstiges;
        }

        public int GebäudeId
        {
            get => _gebäudeId;
            set
            {
                // Returning on an equal value keeps OnPropertyChanged from firing, so listeners
                // and edit tracking react only to real changes.
                if (value == _gebäudeId)
                    return;
                _gebäudeId = value;
                OnPropertyChanged();
            }
        }

        public int? MieterId
        {
            get => _mieterId;
            set
            {
                if (value == _mieterId)
                    return;
                _mieterId = value;
                OnPropertyChanged();
            }
        }

        public int? EigentümerId
        {
            get => _eigentümerId;
            set
            {
                if (value == _eigentümerId) return;
                _eigentümerId = value;
                OnPropertyChanged();
            }
        }

        public int? UmlagekontoId
        {
            get => _umlagekontoId;
            set
            {
                if (value == _umlagekontoId) return;
                _umlagekontoId = value;
                OnPropertyChanged();
            }
        }

        public int? BankkontoId
        {
            get => _bankkontoId;
            set
            {
                if (value == _bankkontoId) return;
                _bankkontoId = value;
                OnPropertyChanged();
            }
        }

        public int? GebäudekontoId
        {
            get => _gebäudekontoId;
            set
            {
                if (value == _gebäudekontoId)
                    return;
                _gebäudekontoId = value;
                OnPropertyChanged();
            }
        }

        public int? BuchungszielId
        {
            get => _buchungszielId;
            set
            {
                if (value == _buchungszielId)
                    return;
                _buchungszielId = value;
                OnPropertyChanged();
            }
        }

        public bool Storniert
        {
            get => _storniert;
            set
            {
                if (value == _storniert) return;
                _storniert = value;
                OnPropertyChanged();
            }
        }

        public DateTime Buchungsdatum
        {
            get => _buchungsdatum;
            set
            {
                // DateTime.Equals compares ticks, so any difference in the time of day counts as a
                // change.
                if (value.Equals(_buchungsdatum))
                    return;
                _buchungsdatum = value;
                OnPropertyChanged();
            }
        }

        public DateTime Erfassungsdatum
        {
            get => _erfassungsdatum;
            set
            {
                if (value.Equals(_erfassungsdatum))
                    return;
                _erfassungsdatum = value;
                OnPropertyChanged();
            }
        }

        public double Betrag
        {
            get => _betrag;
            set
            {
                // double.Equals treats NaN as equal to NaN, unlike ==, so setting NaN twice raises
                // only one notification.
                if (value.Equals(_betrag))
                    return;
                _betrag = value;
                OnPropertyChanged();
            }
        }

        public double? Gesamtbetrag
        {
            get => _gesamtbetrag;
            set
            {
                // Nullable Equals counts two nulls as equal, and a null against a number as
                // different.
                if (value.Equals(_gesamtbetrag))
                    return;
                _gesamtbetrag = value;
                OnPropertyChanged();
            }
        }

        public double Menge
        {
            get => _menge;
            set
            {
                if (value.Equals(_menge))
                    return;
                _menge = value;
                OnPropertyChanged();
            }
        }

        public string Buchungstext
        {
            get => _buchungstext;
            set
            {
                if (value == _buchungstext)
                    return;
                _buchungstext = value;
                OnPropertyChanged();
            }
        }

        public Buchungstyp Buchungstyp
        {
            get => _buchungstyp;
            set
            {
                if (value == _buchungstyp)
                    return;
                _buchungstyp = value;
                OnPropertyChanged();
            }
        }

        public EinnahmeArt Einnahmeart
        {
            get => _einnahmeart;
            set
            {
                if (value == _einnahmeart)
                    return;
                _einnahmeart = value;
                OnPropertyChanged();
            }
        }

        public EinnahmeArt EinnahmeartSonderumlage
        {
            get => _einnahmeartSonderumlage;
            set
            {
                if (value == _einnahmeartSonderumlage)
                    return;
                _einnahmeartSonderumlage = value;
                OnPropertyChanged();
            }
        }

        public string Beleg
        {
            get => _beleg;
            set
            {
                if (value == _beleg)
                    return;
                _beleg = value;
                OnPropertyChanged();
            }
        }

        public bool IstForderung
        {
            get => _istForderung;
            set
            {
                if (value == _istForderung)
                    return;
                _istForderung = value;
                OnPropertyChanged();
            }
        }

        public int HndType
        {
            get => _hndType;
            set
            {
                if (value == _hndType)
                    return;
                _hndType = value;
                OnPropertyChanged();
            }
        }

        public double? HndValue
        {
            get => _hndValue;
            set
            {
                if (value.Equals(_hndValue))
                    return;
                _hndValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Has no setter of its own: every record that is not a claim counts as a payment.
        /// </summary>
        public bool IstZahlung => !IstForderung;
        public bool IstEigentümer => EigentümerId.HasValue;

        public DateTime BuchungsdatumMwstRelevant
        {
            get
            {
                // The match is an exact string comparison that includes the trailing spaces of
                // AutomaticAnfangsstandText. Such entries are moved one day earlier, so an entry
                // on the first of a month counts for the last day of the month before.
                if (Buchungstext == AutomaticAnfangsstandText)
                    return Buchungsdatum.AddDays(-1);
                return Buchungsdatum;
            }
        }

        public bool OffenePostenRelevant
        {
            get
            {
                // The rules are tried in order and the first match excludes the record.
                // Sollstellung entries and Bank income never count toward open items.
                if (Buchungstyp == Buchungstyp.Sollstellung)
                    return false;
                if (Einnahmeart == EinnahmeArt.Bank)
                    return false;
                // A Sonderbuchung counts only if it names a tenant or owner id or has a bank
                // account.
                if (Buchungstyp == Buchungstyp.Sonderbuchung 
                    && PersonIsNull
                    && BankkontoId == null)
                    return false;
                // Reserve payments (Einnahme, payment, Rücklage) without a person are excluded.
                // With a MieterId or EigentümerId they still count.
                if (Buchungstyp == Buchungstyp.Einnahme && IstZahlung
                    && Einnahmeart == EinnahmeArt.Rücklage
                    && PersonIsNull)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// True only when both MieterId and EigentümerId are null; UmlagekontoId is not considered.
        /// </summary>
        private bool PersonIsNull => !MieterId.HasValue && !EigentümerId.HasValue;

        public double OffenPostenBetrag
        {
            get
            {
                // Claims add and payments subtract. A claim of 500 gives 500, a payment of 500
                // gives -500, and an excluded record gives 0.
                if (!OffenePostenRelevant)
                    return 0;
                if (IstForderung)
                    return Betrag;
                return -Betrag;
            }
        }

        /// <summary>
        /// Removes the percentage in MwstSatz from the gross amount. Betrag 119 with MwstSatz 19
        /// gives 119 * 100 / 119 = 100, and with MwstSatz 0 the amount is unchanged.
        /// </summary>
        public double Netto => Betrag * 100 / (100 + MwstSatz);

        /// <summary>
        /// Uses the same formula on Gesamtbetrag, with a missing total giving 0.
        /// </summary>
        public double NettoGesamt => (Gesamtbetrag ?? 0) * 100 / (100 + MwstSatz);

        /// <summary>
        /// These auto-properties do not raise OnPropertyChanged when set.
        /// </summary>
        public double MwstSatz { get; set; }

        public string Buchungsregel { get; set; }

        public string Info { get; set; }

        /// <summary>
        /// True for every record whose Einnahmeart is Sonstiges, except Sonderbuchung records.
        /// </summary>
        public bool IstTypeless =>
            Buchungstyp != Buchungstyp.Sonderbuchung && Einnahmeart == EinnahmeArt.Sonstiges;

        /// <summary>
        /// Unlike PersonIsNull, this also requires UmlagekontoId to be empty. BankkontoId and
        /// GebäudekontoId are not checked.
        /// </summary>
        public bool KontoIstLeer => MieterId == null && EigentümerId == null && UmlagekontoId == null;

        /// <summary>
        /// The trailing spaces are part of the value, and IstAutomaticAnfangsstand and
        /// BuchungsdatumMwstRelevant compare against it exactly.
        /// </summary>
        public static string AutomaticAnfangsstandText => "Autom.Anfangsbestand  ";

        /// <summary>
        /// These checks recognise fixed carry-over entries by Beleg "SALDO" plus exact text, kind
        /// and type. Any changed text or a set claim flag makes them fail.
        /// </summary>
        public bool IstSaldenübertrag => Beleg == "SALDO" && Buchungstext == "Saldenübertrag" &&
                                         Einnahmeart == EinnahmeArt.Sonstiges &&
                                         Buchungstyp == Buchungstyp.Sollstellung && !IstForderung;

        public bool IstAutomaticAnfangsstand => Beleg == "SALDO" && Buchungstext == AutomaticAnfangsstandText &&
                                                Einnahmeart == EinnahmeArt.Sonstiges &&
                                                Buchungstyp == Buchungstyp.Sollstellung && !IstForderung;

        public bool IstSaldenvortragRücklage => Beleg == "SALDO" && Buchungstext == "Saldenvortrag Rücklage" &&
                                                Einnahmeart == EinnahmeArt.Rücklage &&
                                                Buchungstyp == Buchungstyp.Einnahme && !IstForderung;

        public bool IstAnfangsbestandRücklage => Beleg == "SALDO" && Buchungstext == "Anfangsbestand Rücklage" &&
                                                 Einnahmeart == EinnahmeArt.Rücklage &&
                                                 Buchungstyp == Buchungstyp.Einnahme && !IstForderung;

        /// <summary>
        /// Unlike the checks above, these two look only at Beleg, the text and the claim flag, not
        /// at Buchungstyp or Einnahmeart.
        /// </summary>
        public bool IstJahresabschlussForderungNk =>
            Beleg == "SALDO" && Buchungstext == "Jahresabschluss" && IstForderung;

        public bool IstJahresabschlussForderungNutzer => Beleg == "SALDO" &&
                                                         (Buchungstext == "Rückzahlung lt. Abrechnung" ||
                                                          Buchungstext == "Nachzahlungsforderung lt. Abrechnung") &&
                                                         IstForderung;

        /// <summary>
        /// Resets Id to 0 and marks the copy New so it is stored as a separate record. Reference
        /// fields are shared with the source because the copy is shallow.
        /// </summary>
        [NotNull]
        public Buchung GetNewCopy()
        {
            var result = ShallowCopy();
            result.Id = 0;
            result.EditState = EditState.New;
            return result;
        }

        /// <summary>
        /// MemberwiseClone copies every field value, including Storniert and all ids, and keeps the
        /// source's Id and EditState.
        /// </summary>
        [NotNull]
        public Buchung ShallowCopy()
        {
            return (Buchung)MemberwiseClone();
        }

        /// <summary>
        /// liefert eine Storno-Kopie (mit Text STORNO...) wenn die Buchung per se auf storniert gesetzt ist und noch nicht durch eine STORNO-Buchung storniert wurde.
        /// In allen anderen Fällen wird null geliefert!
        /// </summary>
        /// <returns></returns>
        public Buchung GetStornoBuchung()
        {
            // The STORNO prefix check stops a reversal from being reversed again, so calling this
            // on the returned record gives null.
            if (Storniert && !Buchungstext.StartsWithEx("STORNO"))
            {
                Buchung storno = ShallowCopy();
                storno.Id = 0;
                // Amount, total and quantity are negated so that the pair sums to zero. A null
                // Gesamtbetrag stays null.
                storno.Betrag = -storno.Betrag;
                storno.Gesamtbetrag = -storno.Gesamtbetrag;
                storno.Menge = -storno.Menge;
                storno.Storniert = true;
                // The prefix is added before SubstringMax(50) is applied, so a long text loses its
                // end, not the prefix.
                storno.Buchungstext = ("STORNO: " + storno.Buchungstext).SubstringMax(50);
                storno.EditState = EditState.Unchanged; // man muss nun die storno-buchungen noch setzen
                storno.Constructed();
                return storno;
            }

            return null;
        }

        /// <summary>
        /// The comparison is reversed (other against this), so sorting puts the latest
        /// Buchungsdatum first. On equal dates the later Erfassungsdatum comes first.
        /// </summary>
        public int CompareTo([NotNull] Buchung other)
        {
            var result = other.Buchungsdatum.CompareTo(Buchungsdatum);
            if (result == 0)
                result = other.Erfassungsdatum.CompareTo(Erfassungsdatum);
            return result;
        }
        
        public bool HatGleichesKonto([NotNull] Buchung other)
        {
            // A match needs a non-null id on this record that equals the same id on other; two
            // nulls never match. MieterId, EigentümerId and UmlagekontoId are tried in that order.
            if (MieterId != null && MieterId == other.MieterId) return true;
            if (EigentümerId != null && EigentümerId == other.EigentümerId) return true;
            if (UmlagekontoId != null && UmlagekontoId == other.UmlagekontoId) return true;
            return false;
        }

        /// <summary>
        /// Shows only the Id and the three account ids that HatGleichesKonto uses. GetString gives
        /// building, voucher, amount, date and income kind instead.
        /// </summary>
        public override string ToString()
        {
            return $"Id={Id},Mieter={MieterId}, Eig={EigentümerId}, Uml={UmlagekontoId}";
        }

        public string GetString()
        {
            return
                $"gebId={GebäudeId}, beleg='{Beleg}', Betrag={Betrag}, datum={Buchungsdatum}, art={Einnahmeart}";
        }

        /// <summary>
        /// Sorts ascending by Buchungsdatum, unlike CompareTo. On equal dates an automatic start
        /// entry goes before other records, and two records of the same kind compare as 0.
        /// </summary>
        public class UmlageComparer : IComparer<Buchung>
        {
            public int Compare(Buchung x, Buchung y)
            {
                // Null arguments throw ApplicationException instead of being ordered.
                if (x == null || y == null)
                    throw new ApplicationException("Ich kann nicht Null-Buchungen vergleichen!");
                var result = x.Buchungsdatum.CompareTo(y.Buchungsdatum);
                if (result == 0)
                {
                    if (x.IstAutomaticAnfangsstand && !y.IstAutomaticAnfangsstand)
                        result = -1;
                    else if (y.IstAutomaticAnfangsstand && !x.IstAutomaticAnfangsstand)
                        result = 1;
                }
                return result;
            }
        }
    }
}
