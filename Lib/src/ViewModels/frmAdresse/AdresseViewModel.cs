/*
 * Wraps an Adresse for editing: each property reads and writes the wrapped object directly and
 * raises a change notification only when the value differs. Anrede, Firma, Vorname and Nachname
 * feed the generated free salutations, so their setters run a before/after pair. Before the write,
 * it records whether each free salutation still equals its generated text. After the write, it
 * re-announces Bezeichnung and regenerates only the salutations that matched. Hand-edited
 * salutations are thereby kept, while untouched ones follow the name.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels.frmAdresse
{
    public class AdresseViewModel : BaseViewModel
    {
        /// <summary>
        /// The salutation list used to generate free salutations; it is read afresh at each
        /// generation.
        /// </summary>
        private readonly ObservableCollection<Anrede> _anreden;

#region AnredeRelevant

        /// <summary>
        /// Set by AnredeRelevantVorChange just before a name-related field changes. True means that
        /// free salutation matched its generated text and may be rebuilt afterwards.
        /// </summary>
        private bool _freieAnredeIstDefault;
        private bool _freieBriefAnredeIstDefault;

#endregion

        /// <summary>
        /// Every setter changes the given adresse in place, so edits are not buffered and cannot be
        /// discarded through this class.
        /// </summary>
        public AdresseViewModel([NotNull] Adresse  adresse,
                                [NotNull] ObservableCollection<Anrede> anreden)
        {
            Original = adresse;
            _anreden = anreden;
        }

        public Adresse Original { get; }

        /// <summary>
        /// Read from the wrapped Adresse each time and cannot be set here.
        /// </summary>
        public int Id => Original.Id;

        /// <summary>
        /// Must run before the new value is written, because it compares the current free texts
        /// with what the old values generate. For example, if AnredeFrei still equals what
        /// BaueFreieAnrede builds from the old name, its flag becomes true; if the user typed
        /// different text, the flag is false and the text is left alone.
        /// </summary>
        private void AnredeRelevantVorChange()
        {
            var anredenList = _anreden.ToList();
            var neueAnrede = Original.BaueFreieAnrede(anredenList);
            var neueAnredeBrief = Original.BaueFreieBriefanrede(anredenList);

            // Plain string equality, so a null free text and a null generated text also count as
            // matching.
            _freieAnredeIstDefault = AnredeFrei == neueAnrede;
            _freieBriefAnredeIstDefault = BriefanredeFrei == neueAnredeBrief;
        }

        /// <summary>
        /// Runs after the write. Bezeichnung is read from the Adresse and is re-announced after
        /// every name-related change. Each free salutation is rebuilt from the new values only if
        /// its flag was set.
        /// </summary>
        private void AnredeRelevantValueChanged()
        {
            OnPropertyChanged(nameof(Bezeichnung));

            if (_freieAnredeIstDefault)
                AnredeFrei = Original.BaueFreieAnrede(_anreden.ToList());
            if (_freieBriefAnredeIstDefault)
                BriefanredeFrei = Original.BaueFreieBriefanrede(_anreden.ToList());
        }

        public int? AnredeId
        {
            get => Original.AnredeId;
            set
            {
                // Setting the same id, including null to null, does nothing and skips
                // regeneration.
                if (value == Original.AnredeId) return;

                // Order matters: the flags are taken before the write and regeneration happens
                // after it. Swapping the steps would compare the free texts against ones built
                // from the new value.
                AnredeRelevantVorChange();
                Original.AnredeId = value;
                OnPropertyChanged(nameof(AnredeId));
                AnredeRelevantValueChanged();
            }
        }

        public string Firma
        {
            get => Original.Firma;
            set
            {
                // String equality is ordinal, so a change only in letter case still counts and
                // triggers regeneration.
                if (value == Original.Firma) return;


                AnredeRelevantVorChange();
                Original.Firma = value;
                OnPropertyChanged(nameof(Firma));
                AnredeRelevantValueChanged();
            }
        }

        public string Vorname
        {
            get => Original.Vorname;
            set
            {
                // Same before/after sequence as AnredeId.
                if (value == Original.Vorname) return;

                AnredeRelevantVorChange();
                Original.Vorname = value;
                OnPropertyChanged(nameof(Vorname));
                AnredeRelevantValueChanged();
            }
        }

        public string Nachname
        {
            get => Original.Nachname;
            set
            {
                if (value == Original.Nachname) return;
                AnredeRelevantVorChange();
                Original.Nachname = value;
                OnPropertyChanged(nameof(Nachname));
                AnredeRelevantValueChanged();
            }
        }

        /// <summary>
        /// A plain setter: editing the free salutation triggers no regeneration. On the next name
        /// change, a hand-typed text no longer matches the generated one and is left as typed.
        /// </summary>
        public string AnredeFrei
        {
            get => Original.AnredeFrei;
            set
            {
                if (value == Original.AnredeFrei) return;
                Original.AnredeFrei = value;
                OnPropertyChanged(nameof(AnredeFrei));
            }
        }

        public string BriefanredeFrei
        {
            get => Original.BriefanredeFrei;
            set
            {
                if (value == Original.BriefanredeFrei) return;
                Original.BriefanredeFrei = value;
                OnPropertyChanged(nameof(BriefanredeFrei));
            }
        }

        /// <summary>
        /// Only stored on the Adresse; no other property here reads it.
        /// </summary>
        public bool FreieAnredenEditieren
        {
            get => Original.FreieAnredenEditieren;
            set
            {
                if (value == Original.FreieAnredenEditieren) return;
                Original.FreieAnredenEditieren = value;
                OnPropertyChanged(nameof(FreieAnredenEditieren));
            }
        }

        /// <summary>
        /// A read-only pass-through whose change is announced from AnredeRelevantValueChanged.
        /// </summary>
        public string Bezeichnung => Original.Bezeichnung;

        public string Einschränkungen
        {
            get => Original.Einschränkungen;
            set
            {
                if (value == Original.Einschränkungen) return;
                Original.Einschränkungen = value;
                OnPropertyChanged(nameof(Einschränkungen));
                // EinschränkungVorhanden is derived from this text, so it is raised as well; null
                // and empty both count as no restriction.
                OnPropertyChanged(nameof(EinschränkungVorhanden));
            }
        }

        /// <summary>
        /// Restrictions can be entered only once a consent signing date exists; the setter of
        /// EinwilligungUnterschriebenAm raises this flag.
        /// </summary>
        public bool EinschränkungenEnabled => EinwilligungUnterschriebenAm != null;

        public bool EinschränkungVorhanden => !string.IsNullOrEmpty(Einschränkungen);

        /// <summary>
        /// The address and contact fields for both sets are plain pass-throughs with the same
        /// equality guard and no side effects.
        /// </summary>
        public string Strasse1
        {
            get => Original.Strasse1;
            set
            {
                if (value == Original.Strasse1) return;
                Original.Strasse1 = value;
                OnPropertyChanged(nameof(Strasse1));
            }
        }

        public string Plz1
        {
            get => Original.Plz1;
            set
            {
                if (value == Original.Plz1) return;
                Original.Plz1 = value;
                OnPropertyChanged(nameof(Plz1));
            }
        }

        public string Ort1
        {
            get => Original.Ort1;
            set
            {
                if (value == Original.Ort1) return;
                Original.Ort1 = value;
                OnPropertyChanged(nameof(Ort1));
            }
        }

        public string Land1
        {
            get => Original.Land1;
            set
            {
                if (value == Original.Land1) return;
                Original.Land1 = value;
                OnPropertyChanged(nameof(Land1));
            }
        }

        /// <summary>
        /// Phone, mobile, fax, mail and web are stored exactly as given, without validation or
        /// formatting.
        /// </summary>
        public string Telefon1
        {
            get => Original.Telefon1;
            set
            {
                if (value == Original.Telefon1) return;
                Original.Telefon1 = value;
                OnPropertyChanged(nameof(Telefon1));
            }
        }

        public string Mobil1
        {
            get => Original.Mobil1;
            set
            {
                if (value == Original.Mobil1) return;
                Original.Mobil1 = value;
                OnPropertyChanged(nameof(Mobil1));
            }
        }

        public string Telefax1
        {
            get => Original.Telefax1;
            set
            {
                if (value == Original.Telefax1) return;
                Original.Telefax1 = value;
                OnPropertyChanged(nameof(Telefax1));
            }
        }

        public string Email1
        {
            get => Original.Email1;
            set
            {
                if (value == Original.Email1) return;
                Original.Email1 = value;
                OnPropertyChanged(nameof(Email1));
            }
        }

        public string Web1
        {
            get => Original.Web1;
            set
            {
                if (value == Original.Web1) return;
                Original.Web1 = value;
                OnPropertyChanged(nameof(Web1));
            }
        }

        public string TelefonGeschäftlich1
        {
            get => Original.TelefonGeschäftlich1;
            set
            {
                if (value == Original.TelefonGeschäftlich1) return;
                Original.TelefonGeschäftlich1 = value;
                OnPropertyChanged(nameof(TelefonGeschäftlich1));
            }
        }

        public string EmailGeschäftlich1
        {
            get => Original.EmailGeschäftlich1;
            set
            {
                if (value == Original.EmailGeschäftlich1) return;
                Original.EmailGeschäftlich1 = value;
                OnPropertyChanged(nameof(EmailGeschäftlich1));
            }
        }

        /// <summary>
        /// The second set mirrors the first, field for field.
        /// </summary>
        public string Strasse2
        {
            get => Original.Strasse2;
            set
            {
                if (value == Original.Strasse2) return;
                Original.Strasse2 = value;
                OnPropertyChanged(nameof(Strasse2));
            }
        }

        public string Plz2
        {
            get => Original.Plz2;
            set
            {
                if (value == Original.Plz2) return;
                Original.Plz2 = value;
                OnPropertyChanged(nameof(Plz2));
            }
        }

        public string Ort2
        {
            get => Original.Ort2;
            set
            {
                if (value == Original.Ort2) return;
                Original.Ort2 = value;
                OnPropertyChanged(nameof(Ort2));
            }
        }

        public string Land2
        {
            get => Original.Land2;
            set
            {
                if (value == Original.Land2) return;
                Original.Land2 = value;
                OnPropertyChanged(nameof(Land2));
            }
        }

        public string Telefon2
        {
            get => Original.Telefon2;
            set
            {
                if (value == Original.Telefon2) return;
                Original.Telefon2 = value;
                OnPropertyChanged(nameof(Telefon2));
            }
        }

        public string Mobil2
        {
            get => Original.Mobil2;
            set
            {
                if (value == Original.Mobil2) return;
                Original.Mobil2 = value;
                OnPropertyChanged(nameof(Mobil2));
            }
        }

        public string Telefax2
        {
            get => Original.Telefax2;
            set
            {
                if (value == Original.Telefax2) return;
                Original.Telefax2 = value;
                OnPropertyChanged(nameof(Telefax2));
            }
        }

        public string Email2
        {
            get => Original.Email2;
            set
            {
                if (value == Original.Email2) return;
                Original.Email2 = value;
                OnPropertyChanged(nameof(Email2));
            }
        }

        public string Web2
        {
            get => Original.Web2;
            set
            {
                if (value == Original.Web2) return;
                Original.Web2 = value;
                OnPropertyChanged(nameof(Web2));
            }
        }

        public string TelefonGeschäftlich2
        {
            get => Original.TelefonGeschäftlich2;
            set
            {
                if (value == Original.TelefonGeschäftlich2) return;
                Original.TelefonGeschäftlich2 = value;
                OnPropertyChanged(nameof(TelefonGeschäftlich2));
            }
        }

        public string EmailGeschäftlich2
        {
            get => Original.EmailGeschäftlich2;
            set
            {
                if (value == Original.EmailGeschäftlich2) return;
                Original.EmailGeschäftlich2 = value;
                OnPropertyChanged(nameof(EmailGeschäftlich2));
            }
        }

        public string Notiz
        {
            get => Original.Notiz;
            set
            {
                if (value == Original.Notiz) return;
                Original.Notiz = value;
                OnPropertyChanged(nameof(Notiz));
            }
        }

        /// <summary>
        /// Consent, confidentiality and disclosure are tracked as dates, with printing and signing
        /// kept as separate dates.
        /// </summary>
        public DateTime? EinwilligungGedrucktAm
        {
            get => Original.EinwilligungGedrucktAm;
            set
            {
                // Nullable DateTime.Equals compares values, so two nulls, or two equal dates,
                // count as no change.
                if (value.Equals(Original.EinwilligungGedrucktAm)) return;
                Original.EinwilligungGedrucktAm = value;
                OnPropertyChanged(nameof(EinwilligungGedrucktAm));
            }
        }

        public DateTime? EinwilligungUnterschriebenAm
        {
            get => Original.EinwilligungUnterschriebenAm;
            set
            {
                if (value.Equals(Original.EinwilligungUnterschriebenAm)) return;
                // Clearing this date to null disables restriction entry, while any existing
                // Einschränkungen text stays stored.
                Original.EinwilligungUnterschriebenAm = value;
                OnPropertyChanged(nameof(EinwilligungUnterschriebenAm));
                OnPropertyChanged(nameof(EinschränkungenEnabled));
            }
        }

        /// <summary>
        /// The remaining date fields are guarded the same way and raise only their own name.
        /// </summary>
        public DateTime? VerschwiegenheitGedrucktAm
        {
            get => Original.VerschwiegenheitGedrucktAm;
            set
            {
                if (value.Equals(Original.VerschwiegenheitGedrucktAm)) return;
                Original.VerschwiegenheitGedrucktAm = value;
                OnPropertyChanged(nameof(VerschwiegenheitGedrucktAm));
            }
        }

        public DateTime? VerschwiegenheitUnterschriebenAm
        {
            get => Original.VerschwiegenheitUnterschriebenAm;
            set
            {
                if (value.Equals(Original.VerschwiegenheitUnterschriebenAm)) return;
                Original.VerschwiegenheitUnterschriebenAm = value;
                OnPropertyChanged(nameof(VerschwiegenheitUnterschriebenAm));
            }
        }

        public DateTime? AuskunftErteiltAm
        {
            get => Original.AuskunftErteiltAm;
            set
            {
                if (value.Equals(Original.AuskunftErteiltAm)) return;
                Original.AuskunftErteiltAm = value;
                OnPropertyChanged(nameof(AuskunftErteiltAm));
            }
        }


        /// <summary>
        /// A plain pass-through like the address fields.
        /// </summary>
        public string Steuernummer
        {
            get => Original.Steuernummer;
            set
            {
                if (value == Original.Steuernummer) return;
                Original.Steuernummer = value;
                OnPropertyChanged(nameof(Steuernummer));
            }
        }
    }
}
