/*
 * Blocks the caller until a BackgroundWorker finishes, while still running queued dispatcher work
 * such as the worker's completion callbacks.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using Lib.Annotations;

namespace Lib.Helpers
{
    public static class WorkerHelper
    {
        public static void Wait([NotNull] BackgroundWorker worker)
        {
            while (worker.IsBusy)
            {
                // Invoking an empty delegate at Background priority lets all higher-priority
                // queued work run first, on each pass of the loop.
                Dispatcher.CurrentDispatcher
                          .Invoke(DispatcherPriority.Background, new ThreadStart(delegate {}));
            }
        }
    }
}
