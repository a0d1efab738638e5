namespace WpfControls.CtrlDataGrid
{
    /// <summary>
    /// Grid of the reserve costs of a flat; it edits the list of the view model it inherits as
    /// DataContext.
    /// </summary>
    public partial class CtrlEditWohnungskostenRücklage
    {
        public CtrlEditWohnungskostenRücklage()
        {
            InitializeComponent();
        }
    }
}
