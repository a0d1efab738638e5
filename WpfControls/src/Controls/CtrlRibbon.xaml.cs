/*
 * Wraps an Infragistics ribbon so that callers can add tabs to it after construction through
 * SetRibbon.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using Infragistics.Windows.Ribbon;

namespace WpfControls.Controls
{
    /// <summary>
    /// Interaction logic for CtrlRibbon.xaml
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public partial class CtrlRibbon
    {
        public CtrlRibbon()
        {
            this.InitializeComponent();
        }

        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        public void SetRibbon(RibbonTabItem? tab)
        {
            // Null-conditional access skips the call when the ribbon or its tab collection is
            // missing.
            this.MyRibbon?.Tabs?.Add(tab);
        }

    }
}
