/*
 * Describes a booking rule for a building. For each of IBAN, BIC, holder, subject and amount it
 * stores a value together with a BuchungsvorschriftRelevanz, and it keeps a list of Verteilungen
 * that split the booking. Setters skip equal values and raise OnPropertyChanged. Changing
 * GebäudeId, Betrag or MitSplit also raises its own event after that notification, so subscribers
 * can react to those edits. GetDefaultRegel yields a rule with every relevance set to Beliebig,
 * and rules sort by Bezeichnung.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.Enums;
using Lib.Events;
using Lib.ViewModels;

namespace Lib.Model
{
    [Serializable]
    public class Buchungsregel : EditableViewModel, IComparable<Buchungsregel>
    {
        private int _gebäudeId;
        private string _bezeichnung;
        private string _iban;
        private BuchungsvorschriftRelevanz _ibanRelevanz;
        private string _bic;
        private BuchungsvorschriftRelevanz _bicRelevanz;
        private string _inhaber;
        private BuchungsvorschriftRelevanz _inhaberRelevanz;
        private string _betreff;
        private BuchungsvorschriftRelevanz _betreffRelevanz;
        private double? _betrag;
        private BuchungsvorschriftRelevanz _betragRelevanz;
        private bool _mitSplit;


        /// <summary>
        /// Each event fires only when its property really changes, and after OnPropertyChanged. No
        /// event is raised for IBAN, BIC, holder, subject or the relevance settings.
        /// </summary>
        public event EventHandler<IntCancelEventArgs> GebäudeGeändert;
        public event EventHandler<EventArgs> SplitGeändert;
        public event EventHandler<EventArgs> BetragGeändert;

        public int GebäudeId
        {
            get => _gebäudeId;
            set
            {
                if (value == _gebäudeId)
                    return;
                _gebäudeId = value;
                OnPropertyChanged();
                // Passes the new id and an empty string in IntCancelEventArgs.
                GebäudeGeändert?.Invoke(this, new IntCancelEventArgs(_gebäudeId, ""));
            }
        }

        public string Bezeichnung
        {
            get => _bezeichnung;
            set
            {
                if (value == _bezeichnung)
                    return;
                _bezeichnung = value;
                OnPropertyChanged();
            }
        }

        public string Iban
        {
            get => _iban;
            set
            {
                if (value == _iban) return;
                _iban = value;
                OnPropertyChanged();
            }
        }

        public BuchungsvorschriftRelevanz IbanRelevanz
        {
            get => _ibanRelevanz;
            set
            {
                if (value == _ibanRelevanz) return;
                _ibanRelevanz = value;
                OnPropertyChanged();
            }
        }

        public string Bic
        {
            get => _bic;
            set
            {
                if (value == _bic) return;
                _bic = value;
                OnPropertyChanged();
            }
        }

        public BuchungsvorschriftRelevanz BicRelevanz
        {
            get => _bicRelevanz;
            set
            {
                if (value == _bicRelevanz) return;
                _bicRelevanz = value;
                OnPropertyChanged();
            }
        }

        public string Inhaber
        {
            get => _inhaber;
            set
            {
                if (value == _inhaber) return;
                _inhaber = value;
                OnPropertyChanged();
            }
        }

        public BuchungsvorschriftRelevanz InhaberRelevanz
        {
            get => _inhaberRelevanz;
            set
            {
                if (value == _inhaberRelevanz) return;
                _inhaberRelevanz = value;
                OnPropertyChanged();
            }
        }

        public string Betreff
        {
            get => _betreff;
            set
            {
                // Compares through the Betreff getter, which returns _betreff, so the early return
                // works as in the other setters.
                if (value == Betreff)
                    return;
                _betreff = value;
                OnPropertyChanged();
            }
        }

        public BuchungsvorschriftRelevanz BetreffRelevanz
        {
            get => _betreffRelevanz;
            set
            {
                if (value == _betreffRelevanz) return;
                _betreffRelevanz = value;
                OnPropertyChanged();
            }
        }

        public double? Betrag
        {
            get => _betrag;
            set
            {
                // Nullable Equals treats two nulls as equal, so clearing an already empty amount
                // raises neither notification.
                if (value.Equals(_betrag))
                    return;
                _betrag = value;
                OnPropertyChanged();
                BetragGeändert?.Invoke(this, EventArgs.Empty);
            }
        }

        public BuchungsvorschriftRelevanz BetragRelevanz
        {
            get => _betragRelevanz;
            set
            {
                if (value == _betragRelevanz) return;
                _betragRelevanz = value;
                OnPropertyChanged();
            }
        }

        public bool MitSplit
        {
            get => _mitSplit;
            set
            {
                if (value == _mitSplit)
                    return;
                _mitSplit = value;
                OnPropertyChanged();
                SplitGeändert?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Does not raise change notifications. BuchungskontoType and VerteilungenSumme handle a
        /// null list and an empty list alike.
        /// </summary>
        public List<Buchungsregelverteilung> Verteilungen { get; set; }

        public BuchungskontoType BuchungskontoType
        {
            get
            {
                // Only the first distribution decides the account type. With no distributions the
                // rule defaults to Mieter.
                if (Verteilungen != null && Verteilungen.Count > 0)
                    return Verteilungen[0].BuchungskontoType;
                return BuchungskontoType.Mieter;
            }
        }

        public double VerteilungenSumme
        {
            get
            {
                double result = 0;
                if (Verteilungen != null && Verteilungen.Count > 0)
                    result = Verteilungen.Sum(x => x?.Betrag ?? 0);
                return result;
            }
        }

        /// <summary>
        /// Display texts that do not raise change notifications.
        /// </summary>
        public string Kontobezeichnung { get; set; }
        public string Gebäudebezeichnung { get; set; }

        [NotNull]
        public static Buchungsregel GetDefaultRegel()
        {
            // A new rule with all five relevances set to Beliebig. All other fields keep their
            // defaults, so Verteilungen stays null.
            var result = new Buchungsregel
            {
                IbanRelevanz = BuchungsvorschriftRelevanz.Beliebig,
                BicRelevanz = BuchungsvorschriftRelevanz.Beliebig,
                InhaberRelevanz = BuchungsvorschriftRelevanz.Beliebig,
                BetreffRelevanz = BuchungsvorschriftRelevanz.Beliebig,
                BetragRelevanz = BuchungsvorschriftRelevanz.Beliebig
            };
            return result;
        }

        public int CompareTo([NotNull] Buchungsregel other)
        {
            // Orders by Bezeichnung using the current culture; string.Compare sorts null before
            // any text.
            return string.Compare(Bezeichnung, other.Bezeichnung, StringComparison.CurrentCulture);
        }
    }

}
