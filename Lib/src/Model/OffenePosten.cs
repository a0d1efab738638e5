/*
 * Models one open item: an amount owed for a month, tied to a tenant or an owner account, together
 * with its due date, dunning state and payment-run selection. Each setter stores its value and
 * raises a property change only on a real change, so a bound grid stays in sync. A few read-only
 * members derive values from this state: the month as a date, whether the item is due, and a
 * display text for its income kind. The nested comparer orders items by kind, for example when
 * splitting a partial payment.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels;

namespace Lib.Model;

public class OffenePosten : EditableViewModel
{
    /// <summary>
    /// Ranks items by a fixed order of income kinds: Heizkosten first, then Nebenkosten, Garage,
    /// Miete, Rücklage, Hausgeld and Sonstiges.
    /// </summary>
    public class TeilzahlungenComparer : IComparer<OffenePosten>
    {
        public int Compare(OffenePosten? x, OffenePosten? y)
        {
            if (x == null || y == null)
            {
                return -1;
            }
            var list = new List<int>
            {
                (int)EinnahmeArt.Heizkosten,
                (int)EinnahmeArt.Nebenkosten,
                (int)EinnahmeArt.Garage,
                (int)EinnahmeArt.Miete,
                (int)EinnahmeArt.Rücklage,
                (int)EinnahmeArt.Hausgeld,
                (int)EinnahmeArt.Sonstiges
            };
            // Kinds missing from the list, such as Zahlung or Sonderumlage, get index -1 and so
            // sort before Heizkosten, which has index 0.
            var rangX = list.IndexOf((int)x.Einnahmeart);
            var rangY = list.IndexOf((int)y.Einnahmeart);
            return rangX.CompareTo(rangY);
        }
    }

    private int? _mieterId;

    private int? _eigentümerId;

    private int? _gebäudekontoId;

    private double _betrag;

    private string _monat;

    private EinnahmeArt _einnahmeart;

    private DateTime _fälligAm;

    private int _mahnstufe;

    private DateTime _mahndatum;

    private DateTime _lastMahndatum;

    private bool _inZahlungsverkehrSelektiert;

    /// <summary>
    /// Names the sub-kind of a Sonderumlage item and is only read by EinnahmeartString when
    /// Einnahmeart is Sonderumlage.
    /// </summary>
    private EinnahmeArt _einnahmeartSonderumlage;

    private int? _buchungszielId;

    public int GebäudeId { get; set; }

    public int? MieterId
    {
        get
        {
            return _mieterId;
        }
        set
        {
            if (!(value == _mieterId))
            {
                _mieterId = value;
                OnPropertyChanged("MieterId");
            }
        }
    }

    public int? EigentümerId
    {
        get
        {
            return _eigentümerId;
        }
        set
        {
            if (!(value == _eigentümerId))
            {
                _eigentümerId = value;
                OnPropertyChanged("EigentümerId");
            }
        }
    }

    public int? GebäudekontoId
    {
        get
        {
            return _gebäudekontoId;
        }
        set
        {
            if (!(value == _gebäudekontoId))
            {
                _gebäudekontoId = value;
                OnPropertyChanged("GebäudekontoId");
            }
        }
    }

    public int? BuchungszielId
    {
        get
        {
            return _buchungszielId;
        }
        set
        {
            if (!(value == _buchungszielId))
            {
                _buchungszielId = value;
                OnPropertyChanged("BuchungszielId");
            }
        }
    }

    public double Betrag
    {
        get
        {
            return _betrag;
        }
        set
        {
            // double.Equals treats NaN as equal to NaN, so assigning NaN a second time raises no
            // notification.
            if (!value.Equals(_betrag))
            {
                _betrag = value;
                OnPropertyChanged("Betrag");
            }
        }
    }

    public string Monat
    {
        get
        {
            return _monat;
        }
        set
        {
            if (!(value == _monat))
            {
                _monat = value;
                OnPropertyChanged("Monat");
            }
        }
    }

    public EinnahmeArt Einnahmeart
    {
        get
        {
            return _einnahmeart;
        }
        set
        {
            if (value != _einnahmeart)
            {
                _einnahmeart = value;
                OnPropertyChanged("Einnahmeart");
            }
        }
    }

    public EinnahmeArt EinnahmeartSonderumlage
    {
        get
        {
            return _einnahmeartSonderumlage;
        }
        set
        {
            if (value != _einnahmeartSonderumlage)
            {
                _einnahmeartSonderumlage = value;
                OnPropertyChanged("EinnahmeartSonderumlage");
            }
        }
    }

    public DateTime FälligAm
    {
        get
        {
            return _fälligAm;
        }
        set
        {
            if (!value.Equals(_fälligAm))
            {
                _fälligAm = value;
                OnPropertyChanged("FälligAm");
            }
        }
    }

    public int Mahnstufe
    {
        get
        {
            return _mahnstufe;
        }
        set
        {
            if (value != _mahnstufe)
            {
                _mahnstufe = value;
                OnPropertyChanged("Mahnstufe");
            }
        }
    }

    public DateTime Mahndatum
    {
        get
        {
            return _mahndatum;
        }
        set
        {
            if (!value.Equals(_mahndatum))
            {
                _mahndatum = value;
                OnPropertyChanged("Mahndatum");
            }
        }
    }

    public DateTime LastMahndatum
    {
        get
        {
            return _lastMahndatum;
        }
        set
        {
            if (!value.Equals(_lastMahndatum))
            {
                _lastMahndatum = value;
                OnPropertyChanged("LastMahndatum");
            }
        }
    }

    public bool InZahlungsverkehrSelektiert
    {
        get
        {
            return _inZahlungsverkehrSelektiert;
        }
        set
        {
            if (value != _inZahlungsverkehrSelektiert)
            {
                _inZahlungsverkehrSelektiert = value;
                OnPropertyChanged("InZahlungsverkehrSelektiert");
            }
        }
    }

    public DateTime MonatDatum
    {
        get
        {
            if (!string.IsNullOrEmpty(Monat))
            {
                // Prefixes day 01 and parses with the current culture, so a Monat of the form
                // MM.yyyy becomes the first day of that month. A text that cannot be parsed makes
                // Parse throw.
                return DateTime.Parse("01." + Monat);
            }
            return default(DateTime);
        }
    }

    /// <summary>
    /// Today is midnight, so an item due later on the current day counts as not due yet. An unset
    /// FälligAm (DateTime.MinValue) is always due.
    /// </summary>
    public bool IstFällig => FälligAm <= DateTime.Today;

    public OffenePosten()
    {
        // The value goes through the setter, which raises a notification only if Sonstiges differs
        // from the enum's default value.
        EinnahmeartSonderumlage = EinnahmeArt.Sonstiges;
    }

    public bool HatGleichesKonto([NotNull] OffenePosten another)
    {
        // An id must be set on this item to count. Two items that both lack a MieterId and an
        // EigentümerId do not match. For example, MieterId 5 on both sides gives true.
        if ((MieterId.HasValue && MieterId == another.MieterId) || (EigentümerId.HasValue && EigentümerId == another.EigentümerId))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Uses the same tenant-or-owner matching as the overload above, this time against a booking.
    /// </summary>
    public bool HatGleichesKonto([NotNull] Buchung another)
    {
        if ((MieterId.HasValue && MieterId == another.MieterId) || (EigentümerId.HasValue && EigentümerId == another.EigentümerId))
        {
            return true;
        }
        return false;
    }

    [NotNull]
    public string EinnahmeartString()
    {
        // A Zahlung of zero or more is labelled "Nachzahlung", and only a negative Betrag is
        // labelled "Rückzahlung".
        if (Einnahmeart == EinnahmeArt.Zahlung)
        {
            if (!(Betrag < 0.0))
            {
                return "Nachzahlung";
            }
            return "Rückzahlung";
        }
        if (Einnahmeart == EinnahmeArt.Sonderumlage)
        {
            // The sub-kind Sonstiges is shown as "sonstige", giving "Sonderumlage sonstige". Any
            // other sub-kind uses its enum name, for example "Sonderumlage Heizkosten".
            var arg = ((EinnahmeartSonderumlage == EinnahmeArt.Sonstiges) ? "sonstige" : EinnahmeartSonderumlage.ToString());
            return $"{Einnahmeart} {arg}";
        }
        return Einnahmeart.ToString();
    }

    public override string ToString()
    {
        return $"{Betrag}, mieter={MieterId}, eig={EigentümerId} id={Id}";
    }
}
