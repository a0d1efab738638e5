/*
 * Kinds of resolution valued 1 to 4, so the default 0 names none of them; only
 * Gerichtsentscheidung has no Description text.
 */
using System.ComponentModel;
namespace Lib.Enums.Beschluss
{
    public enum Beschlusstypen
    {
        [Description("Eigentümerversammlung, ordentlich")]
        VersammlungOrdentlich = 1,

        [Description("Eigentümerversammlung, außerordentlich")]
        VersammlungAuserordentlich = 2,
        [Description("Umlaufbeschluss im schriftlichen Verfahren gem. §23 Abs. 3 WEG")]
        Umlaufbeschluss = 3,
        Gerichtsentscheidung = 4,
    }
}
