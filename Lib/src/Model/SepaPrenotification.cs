/*
 * Carries the data for one SEPA pre-notification: the payer's name, address and bank details, the
 * amount and due date, a reference, and the Gläubiger id, name and address.
 */
using System;
using Lib.ViewModels;

namespace Lib.Model;

[Serializable]
public class SepaPrenotification : EditableViewModel
{
    public string Kontoinhaber { get; set; }

    public string Strasse { get; set; }

    public string Plz { get; set; }

    public string Ort { get; set; }

    public double Amount { get; set; }

    /// <summary>
    /// A plain flag with no logic attached in this class.
    /// </summary>
    public bool DauerPn { get; set; }

    public DateTime FälligAm { get; set; }

    public string Bic { get; set; }

    public string Iban { get; set; }

    public string Institut { get; set; }

    public string Referenznummer { get; set; }

    /// <summary>
    /// The Gläubiger fields are stored separately from the payer fields above, so both sets of
    /// details travel together.
    /// </summary>
    public string GläubigerId { get; set; }

    public string GläubigerName { get; set; }

    public string GläubigerStrasse { get; set; }

    public string GläubigerPlz { get; set; }

    public string GläubigerOrt { get; set; }
}
