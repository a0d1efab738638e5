/*
 * Report view of the property manager, holding the model manager and a mail-merge Bankkonto built
 * from the given model bank account. Its string properties pass the manager's nullable fields
 * through. KopfLinks and KopfRechts join those fields into multi-line header blocks for printed
 * letters.
 */
namespace Lib.Reports;

using System;
using Serienbriefe;

[Serializable]
public class Verwalter
{
    private readonly Model.Verwalter _verwalter;
    private readonly Bankkonto _bankkonto;

    public Verwalter(Model.Verwalter verwalter, Model.Bankkonto bankkonto)
    {
        _verwalter = verwalter;
        // A null bank account throws an ApplicationException before any wrapper is created.
        _bankkonto = new Bankkonto(bankkonto ?? throw new ApplicationException("Verwalter-Bankkonto darf nicht null sein!"));
    }

    public string? Steuernummer => _verwalter.Steuernummer;

    public string? Firma => _verwalter.Firma;

    public string? Email => _verwalter.Email;

    public string? Mobilfunk => _verwalter.Mobilfunk;

    public string? Nachname => _verwalter.Nachname;

    public string? Ort => _verwalter.Ort;

    public string? Plz => _verwalter.Plz;

    public string? Strasse => _verwalter.Strasse;

    public string? Telefax => _verwalter.Telefax;

    public string? Telefon => _verwalter.Telefon;

    public string? Vorname => _verwalter.Vorname;

    public Bankkonto Bankkonto => _bankkonto;

    [WordNotRelevant(true)]
    public string KopfLinks => Firma + Environment.NewLine + Vorname + " " + Nachname;

    [WordNotRelevant(true)]
    public string KopfRechts =>
        $"{Strasse}{Environment.NewLine}{Plz}{' '}{Ort}{Environment.NewLine}{(string.IsNullOrEmpty(Telefon) ? " " : ("Tel.:          " + Telefon))}{Environment.NewLine}{(string.IsNullOrEmpty(Telefax) ? " " : ("Fax.:         " + Telefax))}{Environment.NewLine}{(string.IsNullOrEmpty(Email) ? " " : ("E-Mail.:     " + Email))}{Environment.NewLine}{(string.IsNullOrEmpty(Mobilfunk) ? " " : ("Mobiltel.:  " + Mobilfunk))}";
}
