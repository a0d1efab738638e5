/*
 * Read-only letter data per contract: building id and label, name, address, apartment label, Von,
 * and a nullable Bis; distinct from Lib.Model.IVertrag.
 */
using System;

namespace Lib.Reports.Serienbriefe
{
    public interface IVertrag
    {
        int GebäudeId { get; }
        string Firma { get; }
        string Nachname { get; }
        string Vorname { get;}
        string Straße { get; }
        string Plz { get; }
        string Ort { get; }
        DateTime Von { get; }
        DateTime? Bis { get; }
        string GebäudeBezeichnung { get; }
        string WohnungBezeichnung { get; }
    }
}
