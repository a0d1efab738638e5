/*
 * Wraps a mail-merge template for binding. Each editable property reads and writes straight
 * through to the wrapped Vorlage and raises PropertyChanged. Renames go through the static
 * BezeichnungChange handler, which receives the template and the proposed name and may cancel the
 * rename. The colour flags combine whether the file exists with whether the template has a
 * non-zero Id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Lib.Annotations;
using Lib.Enums;
using Lib.Model.Serienbirefe;

namespace Lib.ViewModels.Serienbriefe
{
    /// <summary>
    /// Cancel starts false; a handler sets it to veto the rename.
    /// </summary>
    public class VorlageChangeEventArgs : CancelEventArgs
    {
        #region Properties

        public Vorlage Vorlage { get; }

        public string NewBezeichnung { get; }

        #endregion

        public VorlageChangeEventArgs(Vorlage vorlage, string newBezeichnung) : base()
        {
            Vorlage = vorlage;
            NewBezeichnung = newBezeichnung;
        }
    }

    public class VorlageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so one handler list serves all instances. All handlers share one args object, so
        /// the last value written to Cancel wins.
        /// </summary>
        public static EventHandler<VorlageChangeEventArgs> BezeichnungChange; 

        #region Properties

        public int Id => Original.Id;

        [NotNull]
        public Vorlage Original { get; }

        public string Bezeichnung
        {
            get => Original.Bezeichnung;
            set
            {
                if (value == Original.Bezeichnung)
                    return;
                bool abbrechen = false;
                if (BezeichnungChange != null)
                {
                    var change = new VorlageChangeEventArgs(Original, value);
                    BezeichnungChange(this, change);
                    abbrechen = change.Cancel;
                }
                if(!abbrechen)
                    Original.Bezeichnung = value;
                // Raised even when the rename was cancelled, so a bound editor re-reads and shows
                // the unchanged name.
                OnPropertyChanged();
            }
        }

        public Empfängerkreis EmpfängerkreisId
        {
            get => Original.EmpfängerkreisId;
            set
            {
                if (value == Original.EmpfängerkreisId) 
                    return;
                Original.EmpfängerkreisId = value;
                OnPropertyChanged();
            }
        }

        public int? BriefartId
        {
            get => Original.BriefartId;
            set
            {
                if (value == Original.BriefartId) 
                    return;
                Original.BriefartId = value;
                OnPropertyChanged();
            }
        }

        public string Dateiname
        {
            get => Original.Dateiname;
            set
            {
                if (value == Original.Dateiname) 
                    return;
                Original.Dateiname = value;
                OnPropertyChanged();
                // IstWord is announced as well, so views re-read it after the file name changes.
                OnPropertyChanged("IstWord");
            }
        }

        public string Beschreibung
        {
            get => Original.Beschreibung;
            set
            {
                if (value == Original.Beschreibung) 
                    return;
                Original.Beschreibung = value;
                OnPropertyChanged();
            }
        }

        public bool Aktiv
        {
            get => Original.Aktiv;
            set
            {
                if (value == Original.Aktiv) 
                    return;
                Original.Aktiv = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Uses the short date pattern of the current culture, or empty text when no date is set.
        /// </summary>
        public string Bezugsdatum => Original.Bezugsdatum?.ToString("d") ?? "";

        /// <summary>
        /// An Id of 0 marks a template that is not registered.
        /// </summary>
        public bool RegistrierungVorhanden => Id != 0;

        public bool IstWord => Original.IstWord;

        /// <summary>
        /// Green means file and registration, yellow means file only, and red means registration
        /// only. A template with neither gets none of the three flags.
        /// </summary>
        public bool IstGrün => Original.DateiVorhanden && RegistrierungVorhanden;
        public bool IstGelb => Original.DateiVorhanden && !RegistrierungVorhanden;
        public bool IstRot => !Original.DateiVorhanden && RegistrierungVorhanden;

        #endregion

        public VorlageViewModel([NotNull] Vorlage vorlage)
        {
            Original = vorlage;
        }

        #region Methods

        /// <summary>
        /// Ruft OnPropertyChanged auf
        /// </summary>
        /// <remarks>alternativ sollte hier das CallerMemberName von dem ViewModel verwendet werden. 
        /// Da die ViewModels die Bezeichnung für OnPropertyChanged zum Teil selber
        /// verwalten, wird diese public Methode geschaffen, damit man den Name dort auch angeben kann.
        /// </remarks>
        public void PropertyChangedCall(string property)
        {
            OnPropertyChanged(property);
        }

        [NotNull]
        public static List<VorlageViewModel> GetList([NotNull] List<Vorlage> vorlagen)
        {
            // Null entries are skipped, so the result can be shorter than the input.
            var modelsM = vorlagen.Where(x => x != null);

            var list = new List<VorlageViewModel>();
            foreach (var ewertung in modelsM)
            {
                list.Add(new VorlageViewModel(ewertung));
            }

            return list;
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
