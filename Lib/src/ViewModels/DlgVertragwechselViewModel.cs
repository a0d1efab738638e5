/*
 * Holds the state of a dialog that changes the tenant or owner of one flat and turns the input
 * into a VertragwechselParameter. The mode flag sets the title and label, and the address list is
 * loaded when the dialog is built. The constructor subscribes to the static
 * AdressenManager.Inserted event so new addresses appear at the top of the list. Dispose must be
 * called to unsubscribe; otherwise the static event keeps the instance reachable. Choosing a date
 * can prefill the number of persons from the flat's stored figures, and GetParameter validates the
 * input by throwing.
 */
using System;
using System.Collections.ObjectModel;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;

namespace Lib.ViewModels
{
    public class DlgVertragwechselViewModel : BaseViewModel
    {
        private ObservableCollection<Adresse> _adressen;
        private Adresse _adresse;
        private readonly bool _eigentümerWechsel;
        private readonly Database _database;
        private string _title;
        private string _bezeichnung;
        private DateTime? _datum;
        private bool _istLeerstand;
        private double? _anzahlPersonen;

        public DlgVertragwechselViewModel(bool eigentümerWechsel, int wohnungId)
        {
            _database = Global.Database;
            _eigentümerWechsel = eigentümerWechsel;
            WohnungId = wohnungId;
            // The event is static, so this subscription lasts until Dispose calls RemoveEvents.
            AddEvents();
            IniModus();
            FillAdressen();
        }

        private void AddEvents()
        {
            AdressenManager.Inserted += AdressenManager_Inserted;
        }

        private void RemoveEvents()
        {
            AdressenManager.Inserted -= AdressenManager_Inserted;
        }

        private void AdressenManager_Inserted(object sender, EventArgs e)
        {
            // Only an inserted Adresse passed as sender is handled; any other sender is ignored.
            // The address goes in at index 0 so it appears first.
            var adresse = sender as Adresse;
            if (adresse!=null)
            {
                if (Adressen == null) throw new NullReferenceException(nameof(Adressen));
                Adressen.Insert(0, adresse);
            }            
        }

        public VertragwechselParameter GetParameter()
        {
            if(Datum==null) throw new ApplicationException("Bitte geben Sie ein gültiges Datum ein!");
            // Only the date is compared, so any date in year 3000 or later is rejected.
            if(Datum > new DateTime(2999, 12, 31)) throw new ApplicationException("Bitte wählen Sie ein Jahr, das kleiner als 3000 ist!");
            // An address is required only when the flat is not vacant.
            if(Adresse==null && NichtLeerstand) throw new ApplicationException("Bitte wählen Sie eine Adresse aus!");
            // For a vacancy, IstLeerstandChanged has already set the number of persons to 1, so
            // this check passes.
            if(!AnzahlPersonen.HasValue) throw new ApplicationException("Bitte 'Anzahl Personen' ausfüllen!");
            // Adresse is null for a vacancy.
            return new VertragwechselParameter(Adresse, Datum.Value,AnzahlPersonen.Value);
        }

        public void Dispose()
        {
            RemoveEvents();
        }
        public int WohnungId { get; }

        public bool EigentümerWechsel => _eigentümerWechsel;

        public string Title
        {
            get => _title;
            set
            {
                if (value == _title) return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public double? AnzahlPersonen
        {
            get => _anzahlPersonen;
            set
            {
                if (Equals(value, _anzahlPersonen)) return;
                _anzahlPersonen = value;
                OnPropertyChanged(nameof(AnzahlPersonen));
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

        public bool IstLeerstand
        {
            get => _istLeerstand;
            set 
            {
                if (value == _istLeerstand) return;
                _istLeerstand = value;
                OnPropertyChanged(nameof(IstLeerstand));
                OnPropertyChanged(nameof(NichtLeerstand));
                IstLeerstandChanged();
            }
        }

        private void IstLeerstandChanged()
        {
            if (IstLeerstand)
            {                
                // Marking the flat vacant clears the address and sets persons to 1. Unmarking it
                // does not restore the previous values.
                Adresse = null;
                AnzahlPersonen = 1;
            }
        }

        public bool NichtLeerstand => !IstLeerstand;

        public DateTime? Datum
        {
            get => _datum;
            set
            {
                if (Equals(value, _datum)) return;
                _datum = value;
                OnPropertyChanged(nameof(Datum));
                try
                {
                    DatumChanged();
                }
                catch (Exception ex)
                {
                    // Lookup errors are passed to OnException, so setting Datum does not throw.
                    OnException(ex);
                }
            }
        }

        private void DatumChanged()
        {
            // The number of persons is prefilled only when the flat is not vacant and the field is
            // empty, so a value the user entered is never overwritten.
            if (!IstLeerstand && AnzahlPersonen == null)
            {
                // The lookup takes a Personentage entry whose Ab equals the chosen date exactly,
                // including the time part. An entry starting on another date does not match.
                var wohnungsZahl = new WohnungszahlenManager(_database).SelectByWohnung(WohnungId)
                    .Find(x => x.Typ == WohnungszahlTyp.Personentage && x.Ab == Datum);
                if (wohnungsZahl != null)
                {
                    AnzahlPersonen = wohnungsZahl.Anzahl;
                }
            }
        }

        public ObservableCollection<Adresse> Adressen
        {
            get => _adressen;
            set 
            {
                if (Equals(value, _adressen)) return;
                _adressen = value;
                OnPropertyChanged(nameof(Adressen));
            }
        }

        public Adresse Adresse
        {
            get => _adresse;
            set 
            {
                if (Equals(value, _adresse)) return;
                _adresse = value;
                OnPropertyChanged(nameof(Adresse));
            }
        }

        private void IniModus()
        {
            // For example, false gives the label "Neuer Mieter" and the title "Mieterwechsel".
            var type = _eigentümerWechsel ? "Eigentümer" : "Mieter";
            Bezeichnung = "Neuer " + type;
            Title = type + "wechsel";
        }

        private void FillAdressen()
        {
            var liste = new AdressenManager(_database).SelectSortiert();

            Adressen = new ObservableCollection<Adresse>(liste);
        }
    }
}
