/*
 * Describes an existing Forderung by Konto, Wohnung, Monat and Buchart strings. A handler answers
 * through the settable Buchen and DontAskAgain flags, and Buchen starts at the caller's value.
 */
using System;

namespace Lib.Events;
public class ForderungVorhandenEventArgs : EventArgs
{
    public string Konto { get; }
    public string Wohnung { get; }
    public string Monat { get; }
    public string Buchart { get; }

    public bool Buchen { get; set; }
    public bool DontAskAgain { get; set; }

    public ForderungVorhandenEventArgs(string konto, string wohnung, string monat, string buchart, bool buchen)
    {
        Konto = konto;
        Wohnung = wohnung;
        Monat = monat;
        Buchart = buchart;
        Buchen = buchen;
    }
}
