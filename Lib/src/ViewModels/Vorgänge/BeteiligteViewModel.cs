/*
 * Pairs a participant's address with the record that links it to a process, for display and
 * binding. The address fields are read-only pass-throughs to the Adresse, while RolleId writes
 * through to the link record and notifies on change. GetList matches link records to addresses by
 * id and returns the pairs sorted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lib.Model;

namespace Lib.ViewModels.Vorgänge
{
    public class BeteiligteViewModel : NotifyPropertyChange, IComparable<BeteiligteViewModel>
    {
        readonly Adresse _adresse;

        public BeteiligteViewModel(Adresse adresse, VorgangAdresse vorgangAdresse )
        {
            _adresse = adresse;

            Original = vorgangAdresse;
            // Overwrites the link's AdresseId with the given address's id, so the passed link
            // object is changed in place.
            Original.AdresseId = adresse.Id;
        }

        public VorgangAdresse Original { get; }

        public Adresse Adresse => _adresse;

        /// <summary>
        /// Plain auto-properties with no change notification. KeinAutoRecord is recomputed on every
        /// read.
        /// </summary>
        public bool IstAutoRecord { get; set; }
        public bool KeinAutoRecord => !IstAutoRecord;

        public string Rolle { get; set; }

        public string Firma => _adresse.Firma;
        public string Nachname => _adresse.Nachname;
        public string Vorname => _adresse.Vorname;
        public string Telefon1 => _adresse.Telefon1;
        public string Mobil1 => _adresse.Mobil1;
        public string Email1 => _adresse.Email1;
        public string Strasse1 => _adresse.Strasse1;
        [DisplayName("PLZ")]
        public string Plz => _adresse.Plz1;
        public string Ort1 => _adresse.Ort1;

        public int? RolleId
        {
            get => Original.RolleId;
            set
            {
                if (value == Original.RolleId) return;

                Original.RolleId = value;

                OnPropertyChanged(nameof(RolleId));
            }
        }

        public static List<BeteiligteViewModel> GetList(List<Adresse> adressen, List<VorgangAdresse> vorgangAdressen)
        {
            var result = new List<BeteiligteViewModel>();

            // This is an inner join. A link whose AdresseId matches no address is dropped, and two
            // addresses with the same id would each pair with that link.
            foreach (var adr in from va in vorgangAdressen
                                join a in adressen
                                    on va.AdresseId equals a.Id
                                select new
                                {
                                    va,
                                    a
                                })
            {
                result.Add(new BeteiligteViewModel(adr.a, adr.va));
            }

            result.Sort();

            return result;
        }

        public int CompareTo(BeteiligteViewModel other)
        {
            // The comparison is culture-aware, and null sorts before any string. For example, firm
            // "A" with last name "Zeller" comes before firm "B" with "Adam", because names are
            // compared only when the firms are equal.
            int compare = String.Compare(Firma, other.Firma, StringComparison.CurrentCulture);
            if (compare == 0)
            {
                compare = String.Compare(Nachname, other.Nachname, StringComparison.CurrentCulture);
                if (compare == 0) compare = String.Compare(Vorname, other.Vorname, StringComparison.CurrentCulture);
            }
            return compare;
        }
    }
}
