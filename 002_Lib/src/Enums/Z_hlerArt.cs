using System.ComponentModel;

namespace Lib.Enums
{
    public enum ZählerArt
    {
        /// <summary>
        /// resetbar is described as not cumulative and fortlaufend as cumulative. anteile has no
        /// Description.
        /// </summary>
        [Description("nicht kumulierend")]
        resetbar,

        [Description("kumulierend")]
        fortlaufend,

        anteile,
    }
}
