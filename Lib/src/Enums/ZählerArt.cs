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

        // Names under which the dialogs and helpers use the same three kinds.
        verbrauch = resetbar,
        Normal = resetbar,
        Zähler = resetbar,
        Kaltwasser = resetbar,
        Kumuliert = fortlaufend,
        Kostenumlage = anteile,
        KostenUmlage = anteile,
    }
}
