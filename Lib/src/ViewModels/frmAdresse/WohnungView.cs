/*
 * A tree row for one apartment, with two visible boolean columns, Mieter and Eigentümer;
 * Browsable(false) hides WohnungId and IsExpanded.
 */
using System.ComponentModel;

namespace Lib.ViewModels.frmAdresse
{
    public class WohnungView
    {
        [Browsable(false)]
        public int WohnungId { get; set; }

        [Browsable( false )]
        public bool IsExpanded { get; set; }

        public string Bezeichnung { get; set; }
        public bool   Mieter { get; set; }
        public bool   Eigentümer { get; set; }
    }
}
