/*
 * Edits two settings, Zeitraum and Prozent, on the Systemdata record read at construction, and
 * writes the record back in SaveData.
 */
using System;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels
{
    public class MhgViewModel : BaseViewModel
    {
        public MhgViewModel()
        {
            if (Global.Database == null) throw new NullReferenceException(nameof(Global.Database));
            _database = Global.Database;
            _systemdata = new SystemdataManager(_database).SelectById();
        }

        public int Zeitraum
        {
            // The properties read and write the record directly, so there is no copy to sync
            // before saving.
            get => _systemdata.MhgZeitraum;
            set
            {
                if (value == _systemdata.MhgZeitraum) return;
                _systemdata.MhgZeitraum = value;
                OnPropertyChanged(nameof(Zeitraum));
            }
        }

        public double Prozent
        {
            get => _systemdata.MhgProzent;
            set
            {
                if (value.Equals(_systemdata.MhgProzent)) return;
                _systemdata.MhgProzent = value;
                OnPropertyChanged(nameof(Prozent));
            }
        }

        /// <summary>
        /// Writes only when the record's EditState shows a change; CheckData runs first, so an
        /// invalid value throws before anything is stored.
        /// </summary>
        public void SaveData()
        {
            if (_systemdata.EditState != EditState.Unchanged)
            {
                CheckData();
                new SystemdataManager(_database).Update(_systemdata);
            }
        }

        private void CheckData()
        {
            // Values up to 20 pass: 20 is saved, while 21 throws an ApplicationException that
            // carries the message for the user.
            if (_systemdata.MhgZeitraum > 20)
            {
                throw new ApplicationException("Zeitraum dar maximal 20 sein!");
            }
        }

        [field: NotNull]
        private readonly Systemdata _systemdata;
        [field: NotNull]
        private readonly Database _database;
    }
}
