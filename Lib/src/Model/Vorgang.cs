/*
 * Models one case or task of a building. It can optionally be tied to a flat, tenant or owner, and
 * carries a kind id, label, description, priority, due and completion dates, and an appointment
 * flag. Every setter stores and notifies only on a real change. The nullable foreign keys use
 * lifted ==, so re-assigning null raises nothing. GetNewVorgang is the factory that presets normal
 * priority.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Lib.Enums;
using Lib.ViewModels;

namespace Lib.Model
{
    public class Vorgang : EditableViewModel
    {
        private int _vorgangsartId;
        private int _gebäudeId;
        /// <summary>
        /// Null means no flat is linked. The same applies to _mieterId and _eigentümerId below,
        /// while _gebäudeId and _vorgangsartId are always present as plain ints.
        /// </summary>
        private int? _wohnungId;
        private int? _mieterId;
        private int? _eigentümerId;
        private string _bezeichnung;
        private string _beschreibung;
        private VorgangPrio _priorität;
        private DateTime? _fälligAm;
        private DateTime? _erledigtAm;
        private bool _istTermin;

        public int VorgangsartId
        {
            get => _vorgangsartId;
            set
            {
                if (value == _vorgangsartId) return;
                _vorgangsartId = value;
                OnPropertyChanged();
            }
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

        public int? WohnungId
        {
            get => _wohnungId;
            set
            {
                if (value == _wohnungId) return;
                _wohnungId = value;
                OnPropertyChanged();
            }
        }

        public int? MieterId
        {
            get => _mieterId;
            set
            {
                if (value == _mieterId) return;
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

        /// <summary>
        /// DataAnnotations length limit of 40. The setter itself accepts longer text, and only code
        /// that evaluates the attribute applies the limit.
        /// </summary>
        [MaxLength(40)]
        public string Bezeichnung
        {
            get => _bezeichnung;
            set
            {
                if (value == _bezeichnung) return;
                _bezeichnung = value;
                OnPropertyChanged();
            }
        }

        public string Beschreibung
        {
            get => _beschreibung;
            set
            {
                if (value == _beschreibung) return;
                _beschreibung = value;
                OnPropertyChanged();
            }
        }

        public VorgangPrio Priorität
        {
            get => _priorität;
            set
            {
                if (value == _priorität) return;
                _priorität = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Nullable.Equals treats two nulls as equal and otherwise compares the dates, so clearing
        /// an already empty due date stays silent.
        /// </summary>
        public DateTime? FälligAm
        {
            get => _fälligAm;
            set
            {
                if (Nullable.Equals(value, _fälligAm)) return;
                _fälligAm = value;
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

        public bool IstTermin
        {
            get => _istTermin;
            set
            {
                if (value == _istTermin) return;
                _istTermin = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Only Priorität is set. All other fields keep their defaults: ids 0 or null, text null,
        /// IstTermin false.
        /// </summary>
        public static Vorgang  GetNewVorgang()
        {
            return new Vorgang { Priorität = VorgangPrio.Normal };
        }
    }
}
