/*
 * Base for view models that run database work on a BackgroundWorker thread. StartWorker sets
 * IsInProgress and starts the worker. Worker_DoWork opens a separate database from
 * DatabaseFactory, hands it to the subclass's BackgroundWork and stores any exception it throws.
 * Worker_RunWorkerCompleted clears IsInProgress and rethrows a stored exception wrapped in an
 * ApplicationException. DisposeWorker detaches both handlers.
 */
using System;
using System.ComponentModel;
using Lib.Helpers;
using Lib.DB;

namespace Lib.ViewModels
{
    public abstract class BaseWorkerViewModel : BaseViewModel
    {
        /// <summary>
        /// Written on the worker thread and read in the completed handler. It is reset to null at
        /// the start of every run.
        /// </summary>
        protected Exception BackgroundException;
        protected readonly BackgroundWorker Worker;
        private bool _isInProgress;

        protected abstract void BackgroundWork(Database db);

        protected BaseWorkerViewModel()
        {
            Worker = new BackgroundWorker();
            Worker.DoWork += Worker_DoWork;
            Worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
        }

        public bool IsInProgress
        {
            get
            {
                return _isInProgress;
            }
            set
            {
                if (value == _isInProgress) return;
                _isInProgress = value;
                OnPropertyChanged(nameof(IsInProgress));
            }
        }

        protected void StartWorker()
        {
            // When DisposeDb is set, WorkerHelper.Wait is called on the worker before the busy
            // check below.
            if (DatabaseFactory.DisposeDb)
            {
                WorkerHelper.Wait(Worker);
            }

            // A call made while a run is active is ignored; no second run is queued.
            if (!Worker.IsBusy)
            {
                IsInProgress = true;
                Worker.RunWorkerAsync();
            }
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsInProgress = false;
            if (BackgroundException != null)
            {
                // Only the text of the original exception survives, as the message of the new
                // exception.
                throw new ApplicationException(BackgroundException.ToString());
            }
        }

        protected virtual void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundException = null;
            try
            {
                // With an empty DbPath no work runs, and completion reports no error.
                if (!string.IsNullOrEmpty(DatabaseFactory.DbPath))
                {
                    // Each run opens its own database, which is disposed when the block ends, even
                    // if BackgroundWork throws.
                    using (var db = DatabaseFactory.CreateDatabase())
                    {
                        db.Open();
                        BackgroundWork(db);
                    }
                }
            }
            catch (Exception exception)
            {
                BackgroundException = exception;
            }
        }

        protected void DisposeWorker()
        {
            Worker.DoWork -= Worker_DoWork;
            Worker.RunWorkerCompleted -= Worker_RunWorkerCompleted;
        }
    }
}
