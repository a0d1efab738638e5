/*
 * Holds three nullable target ids and an optional amount for one rule line. GetKontoId and
 * BuchungskontoType both pick the first non-null id, checking Mieter, then Eigentümer, then
 * Umlagekonto.
 */
using System;
using Lib.Enums;
using Lib.ViewModels;

namespace Lib.Model;
[Serializable]
public class Buchungsregelverteilung : EditableViewModel
{
    public int BuchungsregelId { get; set; }

    private int? _mieterId;
    public int? MieterId
    {
        get => _mieterId;
        set
        {
            if (value == _mieterId) return;
            _mieterId = value;
            OnPropertyChanged("MieterId");
        }
    }

    private int? _eigentümerId;
    public int? EigentümerId
    {
        get => _eigentümerId;
        set
        {
            if (value == _eigentümerId) return;
            _eigentümerId = value;
            OnPropertyChanged("EigentümerId");
        }
    }

    private int? _umlagekontoId;
    public int? UmlagekontoId
    {
        get => _umlagekontoId;
        set
        {
            if (value == _umlagekontoId) return;
            _umlagekontoId = value;
            OnPropertyChanged("UmlagekontoId");
        }
    }

    private double? _betrag;
    public double? Betrag
    {
        get => _betrag;
        set
        {
            // Nullable Equals treats null as equal to null and a number as unequal to null, so
            // switching between null and a number always notifies.
            if (value.Equals(_betrag)) return;
            _betrag = value;
            OnPropertyChanged("Betrag");
        }
    }

    public int? GetKontoId()
    {
        // Precedence example: with MieterId 4 and UmlagekontoId 9 both set, the result is 4. Null
        // is returned only when all three ids are null.
        if (_mieterId != null)
            return MieterId;
        if (_eigentümerId != null)
            return EigentümerId;
        if (_umlagekontoId != null) return UmlagekontoId;
        return null;
    }

    public BuchungskontoType BuchungskontoType
    {
        get
        {
            if (_mieterId != null)
                return BuchungskontoType.Mieter;
            // Falls back to Umlagekonto even when all ids are null, so only GetKontoId returning
            // null shows that no account is set.
            return _eigentümerId != null
                ? BuchungskontoType.Eigentümer
                : BuchungskontoType.Umlagekonto;
        }
    }
}
