/*
 * Shows the positions of one bank statement, each with its matching booking rules, and books them
 * either singly or as a stack of all green positions. The constructor loads the statement, fills
 * the list through Refresh and subscribes to the static Inserted event for bookings; Dispose
 * removes that subscription. BuchePositionen turns positions into bookings through their first
 * rule and lets KontoauszugBuchen subscribers review or cancel them. It then saves bookings and
 * positions in one transaction. OnClose writes edited positions and the booked and total counts
 * back to the statement.
 */
using System.Linq;
using Lib.Annotations;

namespace Lib.ViewModels.dlgKontoauszugPositionen
{
    public class KontoauszugpositionenViewModel : BaseViewModel, System.IDisposable
    {
        [NotNull] private readonly global::Lib.DB.Database _database;
        private readonly int _kontoauszugId;
        [NotNull] private readonly global::Lib.Model.Kontoauszug _kontoauszug;
        private global::Lib.Model.KontoauszugPosition _selectedPosition;
        private System.Collections.Generic.List<global::Lib.Model.KontoauszugPosition> _positionen;
        private string _stapelbuttonBezeichnung;
        private bool _stapelbuttonEnabled;

        public KontoauszugpositionenViewModel(int kontoauszugId)
        {
            // A missing global database fails here, not on the first query.
            _database = Global.Database ?? throw new System.NullReferenceException(nameof(Global.Database));
            _kontoauszugId = kontoauszugId;

            var ko = new global::Lib.Manager.KontoauszugManager(_database).Select(kontoauszugId, false);
            // An unknown id stops construction, so _kontoauszug is set for the life of the object.
            _kontoauszug = ko ?? throw new System.Exception($"Die Kontoauszug mit Id =={kontoauszugId} existiert in der Datenbank nicht!");

            Refresh();

            // The event is static, so this subscription keeps the instance reachable until Dispose
            // removes it.
            global::Lib.Manager.BaseManager<global::Lib.Model.Buchung>.Inserted += BuchungenManager_Inserted;
        }

        public System.DateTime Datum => _kontoauszug.Datum;

        public string Iban => _kontoauszug.Iban;

        public System.DateTime Von => _kontoauszug.Von;

        public System.DateTime Bis => _kontoauszug.Bis;

        /// <summary>
        /// Books a single position along the same path as the stack. A null position is ignored.
        /// </summary>
        public void BucheNachVorschrift(global::Lib.Model.KontoauszugPosition position)
        {
            if (position != null)
            {
                var list = new System.Collections.Generic.List<global::Lib.Model.KontoauszugPosition> { position };
                BuchePositionen(list);
            }
        }

        public void BucheStapel()
        {
            if (Positionen == null)
                throw new System.NullReferenceException(nameof(Positionen));

            // Only positions flagged IstGrün go into the stack. With none, nothing is booked and
            // no refresh happens.
            var list = Positionen.FindAll(x => x != null && x.IstGrün);
            if (list.Count > 0)
            {
                BuchePositionen(list);
            }
        }

        /// <summary>
        /// The rule is saved as deleted and the positions are reloaded, so their rule lists no
        /// longer contain it.
        /// </summary>
        public void DeleteRule([NotNull] global::Lib.Model.Buchungsregel buchungsregel)
        {
            buchungsregel.EditState = global::Lib.Enums.EditState.Deleted;
            new global::Lib.Manager.BuchungsregelManager(_database).Update(buchungsregel);
            Refresh();
        }

        /// <summary>
        /// Edited positions are saved before reloading, because GetPositionen replaces the list and
        /// unsaved changes would otherwise be lost.
        /// </summary>
        public void Refresh()
        {
            UpdateList();
            Positionen = GetPositionen();
            RefreshButtons();
        }

        /// <summary>
        /// Persists pending position edits first, then the statement's counters.
        /// </summary>
        public void OnClose()
        {
            UpdateList();
            UpdateKontoauszug();
        }

        public global::Lib.Model.KontoauszugPosition SelectedPosition
        {
            get => _selectedPosition;
            set
            {
                if (Equals(value, _selectedPosition))
                    return;

                // The old position is unsubscribed before the field changes. Only the current
                // selection refreshes the buttons when its properties change.
                RemovePositionEreignisse();

                _selectedPosition = value;
                OnPropertyChanged(nameof(SelectedPosition));

                AddPositionEreignisse();
            }
        }

        public event System.EventHandler<global::Lib.Events.KontoauszugEventArgs> KontoauszugBuchen;

        private void BuchungenManager_Inserted(object sender, System.EventArgs e)
        {
            // A booking inserted anywhere through the manager marks the selected position as
            // booked when BuchungPasst accepts it. Other positions are not checked.
            if (sender is global::Lib.Model.Buchung buchung
                && SelectedPosition != null
                && SelectedPosition.BuchungPasst(buchung))
            {
                SelectedPosition.Gebucht = true;
            }
        }

        private void AddPositionEreignisse()
        {
            if (_selectedPosition != null)
            {
                _selectedPosition.PropertyChanged += _selectedPosition_PropertyChanged;
            }
        }

        private void _selectedPosition_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RefreshButtons();
        }

        private void RemovePositionEreignisse()
        {
            if (_selectedPosition != null)
            {
                _selectedPosition.PropertyChanged -= _selectedPosition_PropertyChanged;
            }
        }

        public System.Collections.Generic.List<global::Lib.Model.KontoauszugPosition> Positionen
        {
            get => _positionen;
            set
            {
                if (Equals(value, _positionen))
                    return;

                _positionen = value;
                OnPropertyChanged(nameof(Positionen));
            }
        }

        public bool StapelbuttonEnabled
        {
            get => _stapelbuttonEnabled;
            set
            {
                if (value == _stapelbuttonEnabled)
                    return;

                _stapelbuttonEnabled = value;
                OnPropertyChanged(nameof(StapelbuttonEnabled));
            }
        }

        public string StapelbuttonBezeichnung
        {
            get => _stapelbuttonBezeichnung;
            set
            {
                if (value == _stapelbuttonBezeichnung)
                    return;

                _stapelbuttonBezeichnung = value;
                OnPropertyChanged(nameof(StapelbuttonBezeichnung));
            }
        }

        private void RefreshButtons()
        {
            if (_positionen != null)
            {
                // For example, four green positions give the label 4 Umsätze (Grün) im Stapel
                // buchen and an enabled button, while zero disables it. With no list, the button
                // state stays as it was.
                int anzahl = _positionen.ToList().FindAll(x => x != null && x.IstGrün).Count;

                StapelbuttonBezeichnung = $"{anzahl} Umsätze (Grün) im Stapel buchen";
                StapelbuttonEnabled = anzahl > 0;
            }
        }

        [NotNull]
        private System.Collections.Generic.List<global::Lib.Model.KontoauszugPosition> GetPositionen()
        {
            // Daten aus der Datenbank holen
            var list = new global::Lib.Manager.KontoauszugpositionManager(_database).SelectByKontoauszug(_kontoauszugId)
                .OrderByDescending(x => x?.Zahlungsdatum)
                .ThenBy(x => x?.Inhaber)
                .ToList();

            // Regeln holen
            var regeln = new global::Lib.Manager.BuchungsregelManager(_database).SelectKomplett();

            // Regeln in die Positionen einsortieren
            global::Lib.Tasks.KontoauszugHelper.FillRegeln(list, regeln);

            return list;
        }

        /// <summary>
        /// Each position is turned into bookings with its first rule, or with an empty rule when
        /// that slot is null. A null rule list throws before anything is saved.
        /// </summary>
        private void BuchePositionen([NotNull] System.Collections.Generic.List<global::Lib.Model.KontoauszugPosition> list)
        {
            var kontoauszug = new global::Lib.Tasks.KontoauszugZuBuchung(_database, _kontoauszugId);
            var helper = GetBuchungshelper(list);

            foreach (var position in list.Where(x => x != null))
            {
                if (position.Buchungsregeln == null)
                    throw new System.NullReferenceException($"Bei Position Id={position.Id} die Buchungsregeln == null!");

                var buchungen = kontoauszug.GetBuchungen(position, position.Buchungsregeln[0] ?? new global::Lib.Model.Buchungsregel());

                foreach (var buchung in buchungen)
                {
                    helper.DoImportBuchung(buchung);
                }
            }

            // Subscribers see the prepared bookings before anything is stored. Setting Cancel
            // returns before the try block, so nothing is saved and no refresh runs.
            if (KontoauszugBuchen != null)
            {
                var e = new global::Lib.Events.KontoauszugEventArgs(helper.GetNewBuchungen());
                KontoauszugBuchen(this, e);
                if (e.Cancel)
                    return;
            }

            // Snapshot of each position's Gebucht flag, used by the catch block to undo the flags
            // set inside the transaction.
            var gebuchtVorher = list.Where(x => x != null).Select(x => new { Position = x, x.Gebucht }).ToList();

            try
            {
                _database.BeginTransaction();

                // die Buchungen in der DB speichern
                helper.SaveChanges();

                // die Positionen in der DB updaten
                foreach (var position in list.Where(x => x != null))
                {
                    position.Gebucht = true;
                }

                if (Positionen == null)
                    throw new System.NullReferenceException(nameof(Positionen));

                // The positions are written only when some entry of the displayed list has a
                // pending edit.
                if (Positionen.FindAll(x => x != null && x.EditState != global::Lib.Enums.EditState.Unchanged).Count > 0)
                {
                    new global::Lib.Manager.KontoauszugpositionManager(_database).Update(list);
                }

                _database.Commit();
            }
            catch
            {
                // Restores the booked flags, rolls back only when the transaction is still open,
                // then rethrows the original error.
                foreach (var vorher in gebuchtVorher)
                {
                    vorher.Position.Gebucht = vorher.Gebucht;
                }

                if (_database.TransactionIsOpen())
                {
                    _database.Rollback();
                }
                throw;
            }
            finally
            {
                // Runs after a commit and after a failure. Refresh saves pending edits and reloads
                // the positions from the database.
                Refresh();
            }
        }

        /// <summary>
        /// For example, ten positions with seven booked set AnzahlGebucht to 7 and AnzahlGesamt to
        /// 10. The statement is written only when its EditState reports Modified afterwards.
        /// </summary>
        private void UpdateKontoauszug()
        {
            if (Positionen != null)
            {
                int anzahlGebucht = Positionen.FindAll(x => x != null && x.Gebucht).Count;
                var manager = new global::Lib.Manager.KontoauszugManager(_database);

                _kontoauszug.AnzahlGebucht = anzahlGebucht;
                _kontoauszug.AnzahlGesamt = Positionen.Count;
                _kontoauszug.IstNeu = false;

                if (_kontoauszug.EditState == global::Lib.Enums.EditState.Modified)
                {
                    manager.Update(_kontoauszug);
                }
            }
        }

        private void UpdateList()
        {
            if (Positionen != null)
            {
                var list = Positionen.FindAll(x => x != null && x.EditState != global::Lib.Enums.EditState.Unchanged);

                if (list.Count > 0)
                {
                    var manager = new global::Lib.Manager.KontoauszugpositionManager(_database);
                    manager.Update(list);
                }
            }
        }

        [NotNull]
        private global::Lib.Tasks.Buchungshelper GetBuchungshelper([NotNull] System.Collections.Generic.List<global::Lib.Model.KontoauszugPosition> list)
        {
            // A stack of exactly one position whose first rule is set passes that rule's GebäudeId
            // to LoadData. For larger stacks or a missing rule, the id is null.
            int? gebaeudeId = list.Count == 1 && list[0]?.Buchungsregeln?[0] != null ? list[0].Buchungsregeln[0].GebäudeId : (int?)null;

            var helper = new global::Lib.Tasks.Buchungshelper(_database);
            helper.LoadData(gebaeudeId);

            return helper;
        }

        /// <summary>
        /// Removes both the static Inserted handler and the handler on the selected position.
        /// </summary>
        public void Dispose()
        {
            global::Lib.Manager.BaseManager<global::Lib.Model.Buchung>.Inserted -= BuchungenManager_Inserted;
            RemovePositionEreignisse();
        }
    }
}
