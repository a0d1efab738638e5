/*
 * Represents one tenancy or ownership linked to an address in the deletion dialog. It carries the
 * person, address Id, display text, deletability and selection. Clearing the selection raises
 * AuswahlAufgehoben, which AdresseModel uses to deselect the owning address.
 */
using System;
using Lib.Model;

namespace Lib.ViewModels.dlgDatenschutzLöschen;

public class Vertrag : BaseViewModel
{
    private bool _istAusgewählt;
    public EventHandler<EventArgs> AuswahlAufgehoben;

    public Vertrag(IPerson person, int adresseId, string bezeichnung)
    {
        AdresseId = (adresseId);
        Bezeichnung = bezeichnung;
        Person = (person);
    }

    public bool IstAusgewählt
    {
        get => _istAusgewählt;
        set
        {
            if (value == _istAusgewählt) return;
            _istAusgewählt = value;
            if (!_istAusgewählt) AuswahlAufgehoben?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged();
        }
    }

    public IPerson Person { get; }
    public int PersonId => Person.Id;
    public int? AdresseId { get; }
    /// <summary>
    /// Compares runtime types exactly, so only an instance whose type is exactly Mieter counts;
    /// LöscheDaten_ handles every other person as an owner.
    /// </summary>
    public bool IstMieter => Person.GetType() == typeof(Mieter);
    public bool IstLöschbar { get; set; }
    public string Bezeichnung { get; }
}
