/*
 * Wraps a Kaution for grid editing. Each setter writes straight through to the wrapped object, and
 * a real change of Betrag raises BetragChanged so KautionenViewModel can recompute its saldo.
 */
using System;
using Lib.Model;

namespace Lib.ViewModels.dlgKautionen;

public class KautionView : BaseViewModel
{
    public EventHandler<EventArgs> BetragChanged;

    public Kaution Original { get; }

    public KautionView(Kaution kaution)
    {
        Original = kaution;
    }

    public KautionView Me => this;

    public int Id => Original.Id;

    public DateTime Datum
    {
        get => Original.Datum;
        set => Original.Datum = value;
    }

    public double Betrag
    {
        get => Original.Betrag;
        set
        {
            // Setting the same amount again raises no event.
            if (value.Equals(Original.Betrag)) return;
            Original.Betrag = value;
            BetragChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public string Bemerkung
    {
        get => Original.Bemerkung;
        set => Original.Bemerkung = value;
    }

    /// <summary>
    /// A row counts as empty when it has no remark and an amount of exactly 0; the date is ignored.
    /// KautionHinzufügen uses this to allow only one blank row.
    /// </summary>
    public bool IsEmpty
    {
        get
        {
            var isEmpty = String.IsNullOrEmpty(Bemerkung);
            isEmpty = isEmpty && Betrag.Equals(0);
            return isEmpty;
        }
    }
}
