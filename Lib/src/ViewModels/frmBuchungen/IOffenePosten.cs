/*
 * Contract exposing an OffenePosten as Original plus a double Betrag.
 */
using Lib.Model;

namespace Lib.ViewModels.frmBuchungen
{
    public interface IOffenePosten
    {
        OffenePosten Original { get; }
        double Betrag { get; }
    }
}
