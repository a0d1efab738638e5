/*
 * Kinds with explicit values 0 to 3 and 5, so 4 names no member; Keine is described as <Keine>,
 * and Handwerkerleistungen has no Description.
 */
using Lib.Enums;
using Lib.Model;
using System.ComponentModel;


namespace Lib.ViewModels.frmBuchungen

{
    public enum HndTypen
    {
        [Description("<Keine>")]
        Keine = 0,

        [Description("Geringfügige Beschäftigungen")]
        Geringfügige = 1,

        [Description("Sozialversicherungspflichtige Beschäftigungen")]
        Sozialversicherungpflichtige = 2,

        [Description("Haushaltsnahe Dienstleistungen")]
        HaushaltsnaheDienstleistungen = 3,

        Handwerkerleistungen = 5,
    }
}
