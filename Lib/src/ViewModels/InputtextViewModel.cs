/*
 * Backs a text input dialog whose fields bind to the view; each setter raises PropertyChanged only
 * when the value actually changes.
 */
namespace Lib.ViewModels
{
    public class InputtextViewModel : BaseViewModel
    {
        string _title;
        string _prompt;
        string _inputText;
        int _maxLength;
        private bool _buttonBestellenIstVisible;
        private string _promptFett;

        /// <summary>
        /// Fills the dialog in one call; the bold prompt and the button visibility are left as they
        /// were.
        /// </summary>
        public void SetEingabe(string title, string prompt, string defaultInput, int maxLength)
        {
            Title = title;
            Prompt = prompt;
            InputText = defaultInput;
            MaxLength = maxLength;
        }

        public string Title { get => _title; set { if (value == _title) return; _title = value; OnPropertyChanged(nameof(Title)); } }

        public string Prompt { get => _prompt; set { if (value == _prompt) return; _prompt = value; OnPropertyChanged(nameof(Prompt)); } }

        public string PromptFett { get => _promptFett; set { if (value == _promptFett) return; _promptFett = value; OnPropertyChanged(nameof(PromptFett)); } }

        public string InputText { get => _inputText; set { if (value == _inputText) return; _inputText = value; OnPropertyChanged(nameof(InputText)); } }
        
        /// <summary>
        /// This value is only stored and passed on to the view; InputText is not cut to this length
        /// here.
        /// </summary>
        public int MaxLength { get => _maxLength; set { if (value == _maxLength) return; _maxLength = value; OnPropertyChanged(nameof(MaxLength)); } }
        
        public bool ButtonBestellenIstVisible { get => _buttonBestellenIstVisible; set { if (value == _buttonBestellenIstVisible) return; _buttonBestellenIstVisible = value; OnPropertyChanged(nameof(ButtonBestellenIstVisible)); } }
    }
}
