/*
 * Represents an invoice to be paid for a building, with a recipient, purpose lines, due date,
 * amount, quantity, supplier and receipt. Bank account data and SEPA capability come from
 * BankkontoBase. Every setter stores its value and raises a property change only when the value
 * really differs, so bound editors get no spurious updates. Two derived properties choose the
 * account holder and explain why the invoice cannot go to e-banking. Both are read fresh on each
 * access and are not covered by change notifications of their own.
 */
using System;
using Lib.Enums;

namespace Lib.Model;

public class Rechnung : BankkontoBase
{
    private int _gebäudeId;

    private int? _umlagekontoId;

    private bool _zahlungsverkehr;

    private double _betrag;

    private string? _empfänger;

    private string? _verwendungszweck1;

    private string? _verwendungszweck2;

    private DateTime _fälligAm;

    private string _buchungstext;

    private double _menge;

    private string? _lieferant;

    private string? _beleg;

    private HndType _hndType;

    private double? _hndValue;

    private int? _buchungsvorlageId;

    public int GebäudeId
    {
        get
        {
            return _gebäudeId;
        }
        set
        {
            // The same change-only pattern is used by all setters below: it compares with ==,
            // Equals or != and then notifies using the property's own name.
            if (value != _gebäudeId)
            {
                _gebäudeId = value;
                OnPropertyChanged("GebäudeId");
            }
        }
    }

    public int? UmlagekontoId
    {
        get
        {
            return _umlagekontoId;
        }
        set
        {
            if (!(value == _umlagekontoId))
            {
                _umlagekontoId = value;
                OnPropertyChanged("UmlagekontoId");
            }
        }
    }

    public int? BuchungsvorlageId
    {
        get
        {
            return _buchungsvorlageId;
        }
        set
        {
            if (!(value == _buchungsvorlageId))
            {
                _buchungsvorlageId = value;
                OnPropertyChanged("BuchungsvorlageId");
            }
        }
    }

    public bool Zahlungsverkehr
    {
        get
        {
            return _zahlungsverkehr;
        }
        set
        {
            if (value != _zahlungsverkehr)
            {
                _zahlungsverkehr = value;
                OnPropertyChanged("Zahlungsverkehr");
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
            if (!value.Equals(_betrag))
            {
                _betrag = value;
                OnPropertyChanged("Betrag");
            }
        }
    }

    public string? Empfänger
    {
        get
        {
            return _empfänger;
        }
        set
        {
            if (!(value == _empfänger))
            {
                _empfänger = value;
                OnPropertyChanged("Empfänger");
            }
        }
    }

    public string? Verwendungszweck1
    {
        get
        {
            return _verwendungszweck1;
        }
        set
        {
            if (!(value == _verwendungszweck1))
            {
                _verwendungszweck1 = value;
                OnPropertyChanged("Verwendungszweck1");
            }
        }
    }

    public string? Verwendungszweck2
    {
        get
        {
            return _verwendungszweck2;
        }
        set
        {
            if (!(value == _verwendungszweck2))
            {
                _verwendungszweck2 = value;
                OnPropertyChanged("Verwendungszweck2");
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

    public string? Buchungstext
    {
        get
        {
            return _buchungstext;
        }
        set
        {
            if (!(value == _buchungstext))
            {
                _buchungstext = value;
                OnPropertyChanged("Buchungstext");
            }
        }
    }

    public double Menge
    {
        get
        {
            return _menge;
        }
        set
        {
            if (!value.Equals(_menge))
            {
                _menge = value;
                OnPropertyChanged("Menge");
            }
        }
    }

    public string? Lieferant
    {
        get
        {
            return _lieferant;
        }
        set
        {
            if (!(value == _lieferant))
            {
                _lieferant = value;
                OnPropertyChanged("Lieferant");
            }
        }
    }

    public string? Beleg
    {
        get
        {
            return _beleg;
        }
        set
        {
            if (!(value == _beleg))
            {
                _beleg = value;
                OnPropertyChanged("Beleg");
            }
        }
    }

    public HndType HndType
    {
        get
        {
            return _hndType;
        }
        set
        {
            if (value != _hndType)
            {
                _hndType = value;
                OnPropertyChanged("HndType");
            }
        }
    }

    public double? HndValue
    {
        get
        {
            return _hndValue;
        }
        set
        {
            // Nullable Equals treats null as equal to null and compares values otherwise, so going
            // from null to 0 still notifies.
            if (!value.Equals(_hndValue))
            {
                _hndValue = value;
                OnPropertyChanged("HndValue");
            }
        }
    }

    public string? Kontoinhaber
    {
        get
        {
            // The supplier takes precedence. An empty Lieferant falls back to Empfänger, which may
            // itself be null or empty.
            if (!string.IsNullOrEmpty(Lieferant))
            {
                return Lieferant;
            }
            return Empfänger;
        }
    }

    public string? EbankingSperrgrund
    {
        get
        {
            // The checks run in order, so a missing account holder is reported even when the
            // account is also not SEPA-capable. A null result means nothing blocks e-banking.
            if (string.IsNullOrEmpty(Kontoinhaber))
            {
                return "Kontoinhaber ist nicht ausgefüllt";
            }
            // IstSepaFähig is inherited from BankkontoBase.
            if (!IstSepaFähig)
            {
                return "Konto ist nicht Sepa-fähig";
            }
            return null;
        }
    }
}
