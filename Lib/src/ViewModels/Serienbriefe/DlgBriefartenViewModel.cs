/*
 * Maintains the letter types (Briefart) stored in the template database. When the selection moves
 * away from a modified entry, that entry is saved first; SaveData saves every modified entry, and
 * Löschen deletes an entry only if no template refers to it. The constructor subscribes to static
 * events on BriefartenManager and BriefartViewModel, and Dispose both unsubscribes and disposes
 * the database this class opened. A static event holds a reference to the handler, so the instance
 * stays reachable until Dispose is called. The _interneÄnderung flag suppresses save-on-switch
 * while the class itself is changing the selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Manager.Serienbriefe;
using Lib.Model.Serienbirefe;

namespace Lib.ViewModels.Serienbriefe
{
    public class DlgBriefartenViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Opened by this class through DatabaseFactory and released in Dispose.
        /// </summary>
        private readonly Database _database;

        private ObservableCollection<BriefartViewModel> _briefarten;
        private BriefartViewModel _briefart;
        /// <summary>
        /// While true, BriefartVorDemWechsel does not save the previously selected entry.
        /// </summary>
        private bool _interneÄnderung;

        #endregion Fields

        #region Constructors

        public DlgBriefartenViewModel()
        {
            AddEvents();
            _database = DatabaseFactory.GetVorlagenDatabase();
            Ini();
        }

        #endregion Constructors

        #region Methods

        private void Ini()
        {
            FillBriefarten();
        }

        public void AddEvents()
        {
            BriefartenManager.Inserted += BriefartenManager_Inserted;
            BriefartViewModel.BezeichnungChange += BezeichnungChange;
        }

        public void RemoveEvents()
        {
            BriefartenManager.Inserted -= BriefartenManager_Inserted;
            BriefartViewModel.BezeichnungChange -= BezeichnungChange;
        }

        /// <summary>
        /// Receives rename requests from every BriefartViewModel, because the event is static. It
        /// rejects an empty name, or a name already used by another entry in this list, by setting
        /// e.Cancel and reporting an ApplicationException. Example: renaming Id 5 to a name held by
        /// Id 7 is cancelled, but keeping Id 5's own name passes.
        /// </summary>
        private void BezeichnungChange(object sender, BriefartChangeEventArgs e)
        {
            string strError = null;

            if (string.IsNullOrEmpty(e.NewBezeichnung)) strError = "Die Bezeichnung darf nicht leer sein!";
            if (strError == null)
                if (Briefarten.ToList().Exists(x => (x.Bezeichnung == e.NewBezeichnung) && (x.Original.Id != e.Briefart.Id)))
                    strError = "Die Bezeichnung '" + e.NewBezeichnung + "' existiert schon!";

            if (strError != null)
            {
                e.Cancel = true;
                var ex = new ApplicationException(strError);
                OnException(ex);
            }
        }

        public Database Database => _database;

        /// <summary>
        /// The sender is ignored; the whole list is reloaded from the database.
        /// </summary>
        private void BriefartenManager_Inserted(object sender, EventArgs e)
        {
            FillBriefarten();
        }

        #endregion Methods

        #region Properties

        public ObservableCollection<BriefartViewModel> Briefarten
        {
            get => _briefarten;
            set
            {
                if (Equals(value, _briefarten)) return;
                _briefarten = value;
                OnPropertyChanged(nameof(Briefarten));
            }
        }

        public BriefartViewModel Briefart
        {
            get => _briefart;
            set
            {
                // Saves the old selection before switching. If that save throws, the error goes to
                // OnException and _briefart keeps the old entry.
                if (Equals(value, _briefart)) return;

                try
                {
                    BriefartVorDemWechsel();
                    _briefart = value;
                    OnPropertyChanged(nameof(Briefart));
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }
        }

        private void BriefartVorDemWechsel()
        {
            if (!_interneÄnderung) BriefartVorDemWechsel_();
        }

        private void BriefartVorDemWechsel_()
        {
            // Set for the duration of the save and reset in finally, so a failed save cannot leave
            // the flag stuck.
            _interneÄnderung = true;

            try
            {
                // Unchanged entries are not written; after a successful save the state is reset so
                // the same entry is not written twice.
                if ((_briefart != null) && (_briefart.Original.EditState != EditState.Unchanged))
                {
                    Speichern(_briefart.Original);
                    _briefart.Original.EditState = EditState.Unchanged;
                }
            }
            finally { _interneÄnderung = false; }
        }

        /// <summary>
        /// Runs the same checks as BezeichnungChange but throws instead of cancelling. The record
        /// is then passed to UpdateTrans together with its EditState; Löschen uses the same call
        /// with Deleted.
        /// </summary>
        private void Speichern(Briefart briefart)
        {
            if (string.IsNullOrEmpty(briefart.Bezeichnung)) throw new ApplicationException("Die Bezeichnung darf nicht leer sein!");
            if (Briefarten.ToList().Exists(x => (x.Bezeichnung == briefart.Bezeichnung) && (x.Original.Id != briefart.Id)))
                throw new ApplicationException("Die Bezeichnung '" + briefart.Bezeichnung + "' existiert schon!");

            new BriefartenManager(_database).UpdateTrans(briefart);
        }

        public void Dispose()
        {
            RemoveEvents();
            _database.Dispose();
        }

        public void Löschen()
        {
            if (Briefart == null) throw new ApplicationException("Wählen Sie bitte eine Briefart zum löschen!");

            // Loads all templates and counts those whose BriefartId matches the selected entry;
            // any match blocks deletion.
            var cnt = new VorlagenManager(_database)
                .Select().FindAll(x => x.BriefartId == Briefart.Original.Id).Count;
            if (cnt > 0)
                throw new ApplicationException(
                    $"Mit der Briefart '{Briefart.Bezeichnung}' gibt es noch {cnt} Vorlagen. Löschen ist nicht erlaubt.");

            // The record is deleted only when AntwortIstPositiv returns true.
            if (AntwortIstPositiv("Soll die ausgewählte Briefart '" + Briefart.Bezeichnung + "' wirklich gelöscht werden?", "Briefart löschen"))
            {
                try
                {
                    // Keeps a selection change during removal from trying to save the record that
                    // is being deleted.
                    _interneÄnderung = true;
                    var x = Briefart.Original;
                    x.EditState = EditState.Deleted;
                    new BriefartenManager(_database).UpdateTrans(x);
                    Briefarten.Remove(Briefart);
                }
                finally { _interneÄnderung = false; }            }
        }

        public void SaveData()
        {
            // ToList takes a snapshot. The first entry that fails validation throws, and entries
            // after it stay unsaved with their EditState unchanged.
            var cc = Briefarten.ToList().FindAll(x => x.Original.EditState != EditState.Unchanged);
            foreach (var x in cc)
            {
                Speichern(x.Original);
                x.Original.EditState = EditState.Unchanged;
            }
        }

        private void FillBriefarten()
        {
            var list = new BriefartenManager(_database).Select();
            Briefarten = new ObservableCollection<BriefartViewModel>(BriefartViewModel.GetList(list));
        }

        #endregion Methods
    }
}
