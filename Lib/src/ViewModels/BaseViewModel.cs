/*
 * Abstract base for view models that raises property change notifications and passes exceptions
 * and questions on to whoever subscribes to its events. Questions work synchronously: a helper
 * builds FrageEventArgs, invokes FrageMessage, then reads the answer the handler wrote back into
 * the same args object. With no subscriber, the helpers return a negative default instead of
 * asking.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Lib.Annotations;
using Lib.Enums;
using Lib.Events;

namespace Lib.ViewModels
{
    [Serializable]
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Read and written without raising PropertyChanged, so changing EditState sends no
        /// notification.
        /// </summary>
        private EditState _editState;

        /// <summary>
        /// wird von einem Model abgefragt, wenn es wichtig ist
        /// das ein Model eine frage stellt und dann auf eine Antwort reagiert
        /// </summary>
        public event EventHandler<FrageEventArgs> FrageMessage;

        [Browsable(false)]
        public EditState EditState
        {
            get => _editState;
            set => _editState = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<ExceptionEventArgs> ExceptionPassiert;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call skips the event when nobody is subscribed; propertyName
            // defaults to the calling member's name through CallerMemberName.
            PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(propertyName));
        }

        protected void OnException(Exception exception)
        {
            ExceptionPassiert?.Invoke(this, new ExceptionEventArgs(exception));
        }

        /// <summary>
        /// Liefert true, wenn die gestellte Frage
        /// mit Ja beantwortet wurde
        /// </summary>
        protected virtual bool AntwortIstPositiv(string message, string header=null)
        {
            // Stays false when no handler is attached, so an unanswered question counts as No.
            var istPositiv = false;
            if (FrageMessage != null)
            {
                var e = new FrageEventArgs(message, header, false);
                FrageMessage.Invoke(this,e);
                istPositiv = e.AntwortIstYes;
            }

            return istPositiv;
        }
        protected virtual MessageboxResult Antwort(string message, bool mitCancel, string header = null, bool mitAusrufezeichen = false)
        {
            // Stays None when FrageMessage has no subscriber; otherwise the handler must set
            // Result on the args before it returns.
            var result = MessageboxResult.None;

            if (FrageMessage != null)
            {
                var e = new FrageEventArgs(message, header,mitAusrufezeichen) { MitCancel = mitCancel };
                FrageMessage.Invoke(this, e);
                result = e.Result;
            }
            return result;
        }

        protected virtual MessageboxResult OnFrage(string message, bool ausrufezeichen)
        {
            // Asks without a Cancel option and without a header.
            return Antwort(message, false, null, ausrufezeichen);
        }
    }
}
