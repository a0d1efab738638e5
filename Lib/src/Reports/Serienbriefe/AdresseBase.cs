/*
 * Wraps a model Adresse and exposes its fields as read-only string properties for the mail-merge
 * designer. Each getter reads the wrapped object on every access, so later changes to it show
 * through. Every property except AnredeReport turns a null field into an empty string.
 */
using System.ComponentModel;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Reports.Serienbriefe;

using Adresse = Lib.Model.Adresse;

/// <summary>
/// Werden angezeigt im Serienbriefdesigner. Sollten mit denen von mrParamsReportgenerator.cs im realen Import übereinstimmen!!!
/// </summary>
public class AdresseBase
{
    [NotNull] private readonly Adresse _adresse;

    /// <summary>
    /// The reference is stored without a runtime check; NotNull is only an annotation.
    /// </summary>
    public AdresseBase([NotNull] Adresse adresse)
    {
        _adresse = adresse;
    }

    /// <summary>
    /// Passes AnredeFrei through unchanged, so unlike its neighbours this property can return null.
    /// </summary>
    public string AnredeReport => _adresse.AnredeFrei;
    public string Anrede => _adresse.Anrede ?? "";
    public string Briefanrede => _adresse.BriefanredeFrei ?? "";
    public string Firma => _adresse.Firma ?? "";
    public string Vorname => _adresse.Vorname ?? "";

    [Wordbezeichnung("Name")]
    public string Nachname => _adresse.Nachname ?? "";

    public string Strasse1 => _adresse.Strasse1 ?? "";
    /// <summary>
    /// DisplayName gives an all-caps label "PLZ1" where the property name differs only in casing;
    /// the EMail entries below do the same.
    /// </summary>
    [DisplayName("PLZ1")]
    public string Plz1 => _adresse.Plz1 ?? "";
    public string Ort1 => _adresse.Ort1 ?? "";
    public string Land1 => _adresse.Land1 ?? "";
    public string Telefon1 => _adresse.Telefon1 ?? "";
    public string TelefonGeschäftlich1 => _adresse.TelefonGeschäftlich1 ?? "";
    public string Mobil1 => _adresse.Mobil1 ?? "";
    public string Telefax1 => _adresse.Telefax1 ?? "";
    [DisplayName("EMail1")]
    public string Email1 => _adresse.Email1 ?? "";
    [DisplayName("EMailGeschäftlich1")]
    public string EmailGeschäftlich1 => _adresse.EmailGeschäftlich1 ?? "";
    public string Web1 => _adresse.Web1 ?? "";

    /// <summary>
    /// The second address block mirrors the first one property for property.
    /// </summary>
    public string Strasse2 => _adresse.Strasse2 ?? "";
    [DisplayName("PLZ2")]
    public string Plz2 => _adresse.Plz2 ?? "";
    public string Ort2 => _adresse.Ort2 ?? "";
    public string Land2 => _adresse.Land2 ?? "";
    public string Telefon2 => _adresse.Telefon2 ?? "";
    public string TelefonGeschäftlich2 => _adresse.TelefonGeschäftlich2 ?? "";
    public string Mobil2 => _adresse.Mobil2 ?? "";
    public string Telefax2 => _adresse.Telefax2 ?? "";
    [DisplayName("EMail2")]
    public string Email2 => _adresse.Email2 ?? "";
    [DisplayName("EMailGeschäftlich2")]
    public string EmailGeschäftlich2 => _adresse.EmailGeschäftlich2 ?? "";
    public string Web2 => _adresse.Web2 ?? "";
    public string Notiz => _adresse.Notiz ?? "";
}
