/*
 * A tree row for a building and its apartments; Browsable(false) hides Id and IsExpanded from
 * grids and designers that honor it.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Lib.ViewModels.frmAdresse
{
    public class GebäudeView
    {
        [Browsable( false )]
        public int    Id { get; set; }

        [Browsable( false )]
        public bool   IsExpanded { get; set; }

        public string Bezeichnung { get; set; }
        public List<WohnungView> Wohnungen { get; set; }
    }
}
