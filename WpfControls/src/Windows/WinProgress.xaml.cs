/*
 * Progress window whose displayed message comes from a nested view model set as DataContext, so
 * ProgressMeldung updates the text through data binding.
 */
using Lib.ViewModels;

namespace WpfControls.Windows
{
    public partial class WinProgress
    {
        #region Construct

        public WinProgress()
        {
            InitializeComponent();
            _model = new MyViewModel();
            // Bindings created by InitializeComponent resolve against this model once it becomes
            // the DataContext.
            DataContext = _model;
        }

        #endregion

        #region Fields

        private readonly MyViewModel _model;

        #endregion

        #region Public methods

        public void ProgressMeldung(string meldung)
        {
            _model.ProgressMeldung = meldung;
        }

        #endregion

        public class MyViewModel : BaseViewModel
        {
            public MyViewModel()
            {
            }

            #region Fields

            private string _progressMeldung;

            #endregion

            #region Properties

            public string ProgressMeldung
            {
                get => _progressMeldung;
                set
                {
                    // Equal text raises no change notification, so repeated messages cause no
                    // binding update.
                    if (value == _progressMeldung) return;
                    _progressMeldung = value;
                    OnPropertyChanged(nameof(ProgressMeldung));
                }
            }

            #endregion
        }
    }
}
