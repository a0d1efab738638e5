/*
 * Models one calendar appointment: a building or flat reference, kind, subject, start and end,
 * priority, completion date and an all-day flag, each with change notification. It also carries
 * read-only calendar identifiers. It has plain unnotified properties for due dates, sums, users
 * and meter data, plus an optional child list that turns it into a collective appointment. The
 * constructor gives each instance a fresh GUID as MyId. GetNewTermin fills in defaults for new
 * entries, and GetItemZumSpeichern hands out a shallow copy for saving. Sorting and GetPeriode
 * both use Von.
 */
using System;
using System.Collections.Generic;
using Lib.Enums;
using Lib.ViewModels;

namespace Lib.Model
{
    public class Termin : EditableViewModel, IComparable<Termin>
    {
        private int _gebäudeId;
        private int _wohnungId;
        private TerminArten _art;
        private string _betreff;
        private DateTime _von;
        private DateTime _bis;
        private string _details;
        private bool _istPrio;
        private string _ort;
        private DateTime? _erledigtAm;
        private bool _ganztägig;

        /// <summary>
        /// Every new instance gets its own GUID string as MyId and starts as kind EigeneTermine.
        /// Both owning ids are fixed here because their properties have no setter.
        /// </summary>
        public Termin()
        {
            MyId = Guid.NewGuid().ToString();
            Art = TerminArten.EigeneTermine;
            OwningResourceId = "own1";
            OwningCalendarId = "cal1";
        }

        public int GebäudeId
        {
            get => _gebäudeId;
            set
            {
                if (value == _gebäudeId) return;
                _gebäudeId = value;
                OnPropertyChanged();
            }
        }

        public int WohnungId
        {
            get => _wohnungId;
            set
            {
                if (value == _wohnungId) return;
                _wohnungId = value;
                OnPropertyChanged();
            }
        }

        public TerminArten Art
        {
            get => _art;
            set
            {
                if (value == _art) return;
                _art = value;
                OnPropertyChanged();
            }
        }

        public string Betreff
        {
            get => _betreff;
            set
            {
                if (value == _betreff) return;
                _betreff = value;
                OnPropertyChanged();
            }
        }

        public DateTime Von
        {
            get => _von;
            set
            {
                if (value.Equals(_von)) return;
                _von = value;
                OnPropertyChanged();
            }
        }

        public DateTime Bis
        {
            get => _bis;
            set
            {
                // object.Equals boxes both DateTime values and compares them by value, giving the
                // same result as the value.Equals check used for Von.
                if (Equals(value, _bis)) return;
                _bis = value;
                OnPropertyChanged();
            }
        }

        public string Details
        {
            get => _details;
            set
            {
                if (value == _details) return;
                _details = value;
                OnPropertyChanged();
            }
        }

        public bool IstPrio
        {
            get => _istPrio;
            set
            {
                if (value == _istPrio) return;
                _istPrio = value;
                OnPropertyChanged();
            }
        }

        public string Ort
        {
            get => _ort;
            set
            {
                if (value == _ort) return;
                _ort = value;
                OnPropertyChanged();
            }
        }

        public DateTime? ErledigtAm
        {
            get => _erledigtAm;
            set
            {
                if (Nullable.Equals(value, _erledigtAm)) return;
                _erledigtAm = value;
                OnPropertyChanged();
            }
        }

        public bool Ganztägig
        {
            get => _ganztägig;
            set
            {
                if (value == _ganztägig) return;
                _ganztägig = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Get-only, so it is set once in the constructor. A MemberwiseClone copy keeps the same
        /// MyId.
        /// </summary>
        public string MyId { get; }

        public string OwningResourceId { get; }
        public string OwningCalendarId { get; }
        public bool IsTimeZoneNeutral => true;

        public string Fälligbezeichnung { get; set; }
        public int OriginalId { get; set; }

        /// <summary>
        /// Keyed only on the list reference: an empty but non-null Termine list still counts as a
        /// collective appointment.
        /// </summary>
        public bool IsSammelTermin => Termine != null;


        public double Summe { get; set; }
        public string EinnahmeArt { get; set; }

        public DateTime FälligAm { get; set; }

        public string Nutzer { get; set; }

        public string Zählernummer { get; set; }

        public string Zählertyp { get; set; }

        public string Montageort { get; set; }

        public List<Termin> Termine { get; set; }

        /// <summary>
        /// MemberwiseClone copies the fields shallowly, so the copy shares the Termine list and the
        /// MyId string with this instance. EditState is then written onto the copy from this
        /// instance.
        /// </summary>
        public Termin GetItemZumSpeichern()
        {
            var neu = (Termin)MemberwiseClone();
            neu.EditState = EditState;
            return neu;
        }

        /// <summary>
        /// True when either end carries a time of day. Example: Von at 00:00 and Bis at 14:30 gives
        /// Bis.Date != Bis, so the result is true. Both at midnight give false.
        /// </summary>
        public bool IstZeitVorhanden()
        {
            return Von.Date != Von || Bis.Date != Bis;
        }

        /// <summary>
        /// Each missing bound falls back to its own DateTime.Now call, so with both null, Bis can
        /// be a few ticks later than Von. GebäudeId is set to 0 explicitly.
        /// </summary>
        public static Termin GetNewTermin(DateTime? von = null, DateTime? bis = null)
        {
            var termin = new Termin { GebäudeId = 0 };
            termin.Von = von ?? DateTime.Now;
            termin.Bis = bis ?? DateTime.Now;
            termin.Art = TerminArten.EigeneTermine;
            return termin;
        }

        public int CompareTo(Termin other)
        {
            return Von.CompareTo(other.Von);
        }

        /// <summary>
        /// When Von lies after Bis, a period of zero length at Von is returned, so Periode never
        /// receives an end before its start.
        /// </summary>
        public Periode GetPeriode()
        {
            if (Von > Bis)
                return new Periode(Von, Von);
            return new Periode(Von, Bis);
        }

        public override string ToString()
        {
            return $"'{Betreff}':{Von}:{Bis},  id={Id}, myId={MyId}";
        }
    }
}
