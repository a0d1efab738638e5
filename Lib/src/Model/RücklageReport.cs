/*
 * Holds one reserve-fund line for a period, with an amount, a type code and a label, and sorts
 * each line into a report group.
 */
using System;

namespace Lib.Model;

[Serializable]
public class RücklageReport
{
    public DateTime Von { get; set; }

    public DateTime Bis { get; set; }

    public double Betrag { get; set; }

    public int Typ { get; set; }

    public string Bezeichnung { get; set; }

    public string Gruppe => GetGruppe();

    private string GetGruppe()
    {
        // Only 0 and 1 have their own groups. Every other value, including negatives, falls into
        // the expenses group.
        switch (Typ)
        {
            case 0:
                return "Guthaben zum Anfang des Jahres";
            case 1:
                return "Einnahmen während des Jahres";
            default:
                return "Ausgaben während des Jahres";
        }
    }
}
