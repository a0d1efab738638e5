/*
 * Holds a label text and a directory path for choosing a directory, each raising a change
 * notification only when its value really changes.
 */
namespace Lib.ViewModels
{
    public class SelectVerzeichnisViewModel : BaseViewModel
    {
        private string _verzeichnis;
        private string _labelText;

        public SelectVerzeichnisViewModel(string labelText, string defaultVerzeichnis)
        {
            // The constructor goes through the setters; because the fields start as null, a null
            // argument raises no notification.
            LabelText = labelText;
            Verzeichnis = defaultVerzeichnis;
        }

        public string LabelText
        {
            get { return _labelText; }
            set
            {
                if (value == _labelText)
                {
                    return;
                }
                _labelText = value;
                OnPropertyChanged(nameof(LabelText));
            }
        }

        public string Verzeichnis
        {
            get { return _verzeichnis; }
            set
            {
                if (value == _verzeichnis)
                {
                    return;
                }
                _verzeichnis = value;
                OnPropertyChanged(nameof(Verzeichnis));
            }
        }
    }
}
