/*
 * Recalculates open items inside one database transaction, either for the given building or, when
 * AktuellesGebäude is off, with a null building id.
 */
using System;
using Lib.Annotations;
using Lib.DB;
using Lib.Tasks;

namespace Lib.ViewModels
{
    public class OffenenpostenBerechnenViewModel : BaseViewModel
    {
        private bool _aktuellesGebäude;

        [NotNull] private readonly Database _database;
        private readonly int _gebäudeId;

        public OffenenpostenBerechnenViewModel(int gebäudeId)
        {
            AktuellesGebäude = true;
            _gebäudeId = gebäudeId;
            // Fails at construction when Global.Database is null, so Berechnen can rely on
            // _database.
            _database = Global.Database ?? throw new NullReferenceException("Global.Database");
        }

        public bool AktuellesGebäude
        {
            get => _aktuellesGebäude;
            set
            {
                if (value == _aktuellesGebäude)
                {
                    return;
                }
                _aktuellesGebäude = value;
                OnPropertyChanged(nameof(AktuellesGebäude));
            }
        }

        public void Berechnen()
        {
            try
            {
                _database.BeginTransaction();
                OffenepostenRefresh task= new OffenepostenRefresh(_database);
                // The cast to int? gives both branches of the conditional the same type; when the
                // flag is false, null is passed instead of _gebäudeId.
                task.DoWork(AktuellesGebäude ? (int?) _gebäudeId:null);
                _database.Commit();
            }
            catch (Exception)
            {
                // Undoes any partial changes before rethrowing; the bare throw keeps the original
                // stack trace.
                _database.Rollback();
                throw;
            }
        }
    }
}
