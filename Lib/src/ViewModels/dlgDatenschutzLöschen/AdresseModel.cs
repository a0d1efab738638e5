/*
 * Holds one address row of the data-protection deletion dialog: the address, its deletable
 * contracts, a deletability flag set by the caller and the user's selection. Selection is linked
 * both ways. Selecting the address selects all its contracts through CheckKinderAuswahl.
 * Deselecting any contract raises AuswahlAufgehoben, which the Verträge setter subscribed to, and
 * that clears the address selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels.dlgDatenschutzLöschen;

public class AdresseModel : BaseViewModel, IComparable<AdresseModel>
{
    [NotNull] private readonly Adresse _adresse;
    private bool _istAusgewählt;
    [NotNull] private List<Vertrag> _verträge;

    public AdresseModel([NotNull] Adresse adresse)
    {
        _adresse = adresse;
        _verträge = new List<Vertrag>();
    }

    [NotNull] public Adresse Adresse => _adresse;

    [NotNull]
    public List<Vertrag> Verträge
    {
        get => _verträge;
        set
        {
            // Equals on two lists compares references, so assigning the same list instance again
            // returns early and does not subscribe its contracts a second time.
            if (Equals(value, _verträge)) return;
            _verträge = value;
            foreach (var vertrag in _verträge.Where(x => x != null))
            {
                vertrag.AuswahlAufgehoben += AuswahlAufgehoben;
            }
            OnPropertyChanged();
        }
    }

    private void AuswahlAufgehoben(object sender, EventArgs eventArgs)
    {
        IstAusgewählt = false;
    }

    public bool IstLöschbar { get; set; }

    public bool IstAusgewählt
    {
        get => _istAusgewählt;
        set
        {
            if (value == _istAusgewählt) return;
            _istAusgewählt = value;
            // Runs after the field is written so CheckKinderAuswahl sees the new value;
            // deselecting the address leaves its contracts as they are.
            CheckKinderAuswahl();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// falls *this* ausgewählt wird, müssen alle Kinder auch ausgewählt werden.
    /// </summary>
    private void CheckKinderAuswahl()
    {
        if (_istAusgewählt)
        {
            foreach (var vertrag in Verträge)
            {
                vertrag.IstAusgewählt = true;
            }
        }
    }

    /// <summary>
    /// Green and red are always opposite and follow IstLöschbar, which LoadData sets only when
    /// every contract of the address is deletable.
    /// </summary>
    public bool IstGrün => IstLöschbar;

    public bool IstRed => !IstLöschbar;

    public string Bezeichnung
    {
        get
        {
            if (!String.IsNullOrWhiteSpace(_adresse.Bezeichnung)) return _adresse.Bezeichnung;
            return "<keine Bezeichnung>";
        }
    }

    public int CompareTo([NotNull] AdresseModel other)
    {
        // Compares the displayed text in the current culture, so addresses without a Bezeichnung
        // sort under the placeholder text.
        return String.Compare(Bezeichnung, other.Bezeichnung, StringComparison.CurrentCulture);
    }

    public override string ToString()
    {
        return _adresse.ToString();
    }
}
