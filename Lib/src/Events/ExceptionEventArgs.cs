/*
 * Defines event payloads: a nullable double that handlers may overwrite, a required exception, and
 * a fixed progress flag with a message.
 */
using System;
using Lib.Annotations;

namespace Lib.Events
{
    public class DoubleEventArgs : EventArgs
    {
        public DoubleEventArgs(double? value)
        {
            this.Value = value;
        }

        public double? Value { get; set; }
    }

    public class ExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// No null check happens here, so the NotNull annotation is only a caller obligation.
        /// </summary>
        public ExceptionEventArgs([NotNull] Exception exception)
        {
            Exception = exception;
        }
        [NotNull]
        public Exception Exception { get; }
    }

    public class HbciProgress : EventArgs
    {
        public HbciProgress(bool progress, string message)
        {
            Progress = progress;
            Message = message;
        }

        public bool Progress { get; }
        public string Message { get; }
    }

}
