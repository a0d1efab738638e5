/*
 * Wraps a Briefart record so a view can bind to it and edit it. The Bezeichnung and Beschreibung
 * setters write straight through to the wrapped object and raise PropertyChanged. A rename is
 * first offered to the static BezeichnungChange handlers, and any of them can cancel it through
 * the shared CancelEventArgs. GetList wraps a whole list of records in one call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Lib.Annotations;
using Lib.Extensions;
using Lib.Model.Serienbirefe;

namespace Lib.ViewModels.Serienbriefe
{
    /// <summary>
    /// Carries the record being renamed and the proposed name. A handler vetoes the rename by
    /// setting Cancel.
    /// </summary>
    public class BriefartChangeEventArgs : CancelEventArgs
    {
        #region properties

        public Briefart Briefart { get;  }
        public string NewBezeichnung { get;  }

        #endregion

        #region ctor

        public BriefartChangeEventArgs(Briefart briefart, string newBezeichnung)
        {
            this.Briefart = briefart;
            this.NewBezeichnung = newBezeichnung;
        }
        #endregion
    }
    public class BriefartViewModel : INotifyPropertyChanged
    {
        #region statics

        /// <summary>
        /// Static, so it is shared by all instances: one subscriber receives the rename requests of
        /// every BriefartViewModel.
        /// </summary>
        public static EventHandler<BriefartChangeEventArgs> BezeichnungChange;

        #endregion


        #region ctor

        public BriefartViewModel(Briefart briefart)
        {
            Original = briefart;
        }

        #endregion

        #region properties
        public Briefart Original { get; }
        public int Id { get { return this.Original.Id; } }

        public string Bezeichnung
        {
            get { return Original.Bezeichnung; }
            set
            {
                // An unchanged value returns early, so no handler is asked and no notification is
                // raised.
                if (value == Original.Bezeichnung) return;
                var cancel = false;
                if (BezeichnungChange != null)
                {
                    var args = new BriefartChangeEventArgs(this.Original, value);
                    BezeichnungChange(this, args);
                    // Every handler gets the same args object, so the outcome is whatever Cancel
                    // holds after the last handler has run.
                    cancel = args.Cancel;
                }

                if (!cancel) Original.Bezeichnung = value;
                // The notification is raised even when the rename is cancelled, so a bound control
                // reads the getter again and goes back to the unchanged name.
                OnPropertyChanged(nameof(this.Bezeichnung));
            }
        }

        public string Beschreibung
        {
            get { return Original.Beschreibung; }
            set
            {
                if (value == Original.Beschreibung) return;
                Original.Beschreibung = value;
                OnPropertyChanged(nameof(this.Beschreibung));
            }
        }

        #endregion


        #region statics

        /// <summary>
        /// Builds one wrapper per record, in input order.
        /// </summary>
        public static List<BriefartViewModel> GetList(List<Briefart> list)
        {
            var listToReturn = new List<BriefartViewModel>();
            foreach (var briefart in list)
            {
                listToReturn.Add(new BriefartViewModel(briefart));
            }

            return listToReturn;
        }
        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        #endregion
    }
}
