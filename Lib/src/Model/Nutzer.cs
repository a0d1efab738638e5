/*
 * Wraps an IPerson for display, keeping the person itself and a label for its kind.
 */
using System;
using System.ComponentModel;
using Lib.Annotations;

namespace Lib.Model;

[Serializable]
public class Nutzer
{
    [Browsable(false)]
    [NotNull]
    public IPerson Original { get; }

    public string Art { get; }

    public Nutzer([NotNull] IPerson person)
    {
        Original = person;
        // The test is for the exact runtime type, so a subclass of Mieter or any other IPerson is
        // labelled "Eigentümer".
        Art = person.GetType() == typeof(Mieter) ? "Mieter" : "Eigentümer";
    }

    [DisplayName("Nutzer")]
    public string Bezeichnung => Original.Bezeichnung;
}
