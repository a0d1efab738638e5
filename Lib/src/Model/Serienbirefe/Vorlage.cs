/*
 * View model for a letter template file, with stored fields behind change-notifying setters and
 * values computed from the file name. GetDefaultVorlage builds an entry for a given file name, and
 * RegistrierungVorhanden tells whether the entry has a non-zero Id. The computed properties are
 * evaluated on each read and raise no notifications of their own.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels;

namespace Lib.Model.Serienbirefe
{
    public class Vorlage : EditableViewModel
    {
        /// <summary>
        /// Name of the subfolder for user templates. As a const, its value is compiled into every
        /// caller.
        /// </summary>
        public const string VorlagenUnterverzeichnis = "EigeneBriefvorlagen";

        #region Felder

        private bool _aktiv;
        private string _beschreibung;
        private string _bezeichnung;
        private int? _briefartId;
        private Empfängerkreis _empfängerkreisId;
        private string _dateiname;
        private System.DateTime? _bezugsdatum;

        #endregion Felder

        #region Eigenschaften

        /// <summary>
        /// Writes _dateiname directly, which skips the Dateiname setter and its notification, and
        /// derives Bezeichnung from the name, so "Brief.docx" becomes "Brief". The result is marked
        /// as present and aimed at Empfängerkreis.Kontakt.
        /// </summary>
        [NotNull]
        public static Vorlage GetDefaultVorlage([NotNull] string dateiName)
        {
            return new Vorlage
            {
                _dateiname = dateiName,
                Bezeichnung = Path.GetFileNameWithoutExtension(dateiName),
                DateiVorhanden = true,
                EmpfängerkreisId = Empfängerkreis.Kontakt,
            };
        }
        
        public Empfängerkreis EmpfängerkreisId
        {
            get => _empfängerkreisId;
            set
            {
                if (value == _empfängerkreisId) return;
                _empfängerkreisId = value;
                OnPropertyChanged(nameof(EmpfängerkreisId));
            }
        }

        public int? BriefartId
        {
            get => _briefartId;
            set
            {
                if (value == _briefartId) return;
                _briefartId = value;
                OnPropertyChanged(nameof(BriefartId));
            }
        }

        public string Bezeichnung
        {
            get => _bezeichnung;
            set
            {
                if (value == _bezeichnung) return;
                _bezeichnung = value;
                OnPropertyChanged(nameof(Bezeichnung));
            }
        }

        public string Dateiname
        {
            get => _dateiname;
            set
            {
                if (value == _dateiname) return;
                _dateiname = value;
                OnPropertyChanged(nameof(Dateiname));
            }
        }

        public string Beschreibung
        {
            get => _beschreibung;
            set
            {
                if (value == _beschreibung) return;
                _beschreibung = value;
                OnPropertyChanged(nameof(Beschreibung));
            }
        }

        public bool Aktiv
        {
            get => _aktiv;
            set
            {
                if (value == _aktiv) return;
                _aktiv = value;
                OnPropertyChanged(nameof(Aktiv));
            }
        }

        public System.DateTime? Bezugsdatum
        {
            get => _bezugsdatum;
            set
            {
                // Nullable Equals treats two nulls as equal, so clearing an already empty date
                // raises no notification.
                if (value.Equals(_bezugsdatum)) return;
                _bezugsdatum = value;
                OnPropertyChanged(nameof(Bezugsdatum));
            }
        }

        #endregion Eigenschaften

        #region Berechnete Eigenschaften

        public bool IstWord
        {
            // The suffix test is case-sensitive, so "Brief.DOCX" does not count. A null name
            // yields false.
            get { return Dateiname != null && (Dateiname.EndsWith(".doc") || Dateiname.EndsWith(".docx")); }
        }

        /// <summary>
        ///     Dateiname ohne Erweiterung
        /// </summary>
        public string DateinameOhneErweiterung
        {
            // Also drops any directory part. A null Dateiname gives null.
            get { return Path.GetFileNameWithoutExtension(Dateiname); }
        }

        /// <summary>
        ///     Dateiname nur Erweiterung
        /// </summary>
        public string DateinameErweiterung
        {
            // Includes the leading dot, as in ".docx". A name without an extension gives an empty
            // string.
            get { return Path.GetExtension(Dateiname); }
        }

        /// <summary>
        /// Plain flag with no change notification, unlike the stored fields above.
        /// </summary>
        public bool DateiVorhanden { get; set; }

        /// <summary>
        /// True whenever Id is non-zero.
        /// </summary>
        public bool RegistrierungVorhanden => Id != 0;

        #endregion Berechnete Eigenschaften

        #region Base

        public override string ToString()
        {
            // With a file name the text is "Bezeichnung (Dateiname)", for example "Brief
            // (Brief.docx)". Without one it falls back to Bezeichnung, or to an empty string when
            // that is null.
            if (!string.IsNullOrEmpty(Dateiname))
            {
                return Bezeichnung + " (" + Dateiname + ")";
            }
            return Bezeichnung ?? "";
        }

        public Vorlage ShallowCopy()
        {
            return (Vorlage)MemberwiseClone();
        }

        #endregion Base
    }
}
