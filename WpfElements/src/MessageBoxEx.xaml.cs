/*
 * Replacement for the standard message box. Every Show overload funnels into one method. That
 * method picks an owner and presets the result returned when the box closes without a button
 * click. It then shows the window modally and returns the stored _result. A nested view model
 * turns text, button set and icon into bound properties: size limits, which of OK, Yes, No and
 * Cancel are visible, which is the default, and a system icon. Two optional extra buttons raise
 * the static ZusatzoperationClick event with id 1 or 2. ShowException routes exceptions into the
 * same box and logs all except InfoException.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Lib;
using Lib.Events;
using Lib.Extensions;
using Lib.ViewModels;

namespace WpfElements
{
    public partial class MessageBoxEx : Window
    {
        /// <summary>
        /// Preset by Show to the default result and overwritten by whichever standard button is
        /// clicked. Closing the window any other way returns the preset value.
        /// </summary>
        private MessageBoxResult _result;

        /// <summary>
        /// Static, so each subscriber receives clicks from every box. The sender is the message box
        /// window and the id is 1 or 2.
        /// </summary>
        public static event EventHandler<IdEventArgs> ZusatzoperationClick;

        /// <summary>
        /// The shorter overloads fill in an empty title, the OK button and no icon.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string message)
        {
            return Show(owner, message, "", MessageBoxButton.OK, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(Window owner, string message, string title)
        {
            return Show(owner, message, title, MessageBoxButton.OK, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(Window owner, string message, string title, MessageBoxButton buttons)
        {
            return Show(owner, message, title, buttons, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(Window owner, string message, string title, MessageBoxButton buttons, MessageBoxImage image, MessageBoxResult result = MessageBoxResult.None, string zusatzoperation = null, string zusatzoperation2 = null)
        {
            // Damit der Cursor auch im Dialog verwendet wird.
            Cursor restoreForCursor = Mouse.OverrideCursor;
            // The caller's override cursor is saved here and put back only after ShowDialog
            // returns, so the wait state resumes afterwards.
            Mouse.OverrideCursor = null;

            // Fallback
            Window owner2 = owner == null && Application.Current.MainWindow != null && Application.Current.MainWindow.Visibility == Visibility.Visible
                ? Application.Current.MainWindow
                : owner;

            // With buttons OKCancel or YesNoCancel and no explicit result, Cancel becomes the
            // preset, so closing via the title bar reports Cancel. With OK or YesNo it stays None.
            // An explicit result is always used unchanged.
            MessageBoxResult defaultResult = result == MessageBoxResult.None
                                             && (buttons == MessageBoxButton.OKCancel ||
                                                 buttons == MessageBoxButton.YesNoCancel)
                ? MessageBoxResult.Cancel
                : result;
            MessageBoxEx messageBox;
            try
            {
                // If setting Owner in this initializer throws, the catch builds a fresh box with
                // the same content and preset result but no owner.
                messageBox = new MessageBoxEx(message, title, buttons, image, zusatzoperation, zusatzoperation2)
                {
                    Owner = owner2,
                    _result = defaultResult
                };
            }
            catch // ignore would fail with exception if owner is not visible
            {
                messageBox = new MessageBoxEx(message, title, buttons, image, zusatzoperation, zusatzoperation2)
                {
                    _result = defaultResult
                };
            }

            // ShowDialog blocks until a button handler or the window itself closes the box.
            messageBox.ShowDialog();

            Mouse.OverrideCursor = restoreForCursor;

            return messageBox._result;
        }

        public MessageBoxEx(string message, string title, MessageBoxButton buttons, MessageBoxImage image, string zusatzoperation, string zusatzoperation2)
        {
            InitializeComponent();

            // The view model is created per box and holds the display data; the window keeps only
            // _result.
            var model = new MyViewModel(message, title, buttons, image, zusatzoperation, zusatzoperation2);
            DataContext = model;
        }

        public class MyViewModel : BaseViewModel
        {
            private double _maxWidth;
            private MessageBoxButton? _buttons;
            private bool _showOk;
            private bool _showYes;
            private bool _showNo;
            private bool _showCancel;

            public MyViewModel(string message, string title, MessageBoxButton buttons, MessageBoxImage image, string zusatzoperation, string zusatzoperation2)
            {
                Ini(message, title, buttons, image);

                Zusatzoperation = zusatzoperation;
                Zusatzoperation2 = zusatzoperation2;
            }

            private void Ini(string message, string title, MessageBoxButton buttons, MessageBoxImage image)
            {
                // Keeps tall messages on screen: for example, a work-area height of 1040 gives a
                // limit of 890.
                MaxHeight = SystemParameters.WorkArea.Height - 150;
                // A 300-character single line gets 500. Text containing Environment.NewLine, or
                // longer than 400 characters, gets 1000. The setter then caps the value at the
                // work-area width minus 100, so a 1024-wide area gives 924.
                MaxWidth = message.Contains(Environment.NewLine) ||
                           message.Length > 400
                    ? 1000
                    : 500;
                Title = title;
                Message = message;
                // Since _buttons starts as null, this first assignment always differs and runs
                // ButtonsChanged, which derives visibility and default flags.
                Buttons = buttons;
                MessageIcon = GetIcon(image);
                // False whenever GetIcon maps the image to null, for example MessageBoxImage.None.
                ShowIcon = MessageIcon != null;
            }


            public string Zusatzoperation { get;  }
            public bool ZusatzoperationVisible => !string.IsNullOrEmpty(Zusatzoperation);

            public string Zusatzoperation2 { get; }
            public bool Zusatzoperation2Visible => !string.IsNullOrEmpty(Zusatzoperation2);

            public ImageSource MessageIcon { get; set; }

            public bool ShowIcon { get; set; }

            public double MaxHeight { get; set; }

            public double MaxWidth
            {
                get => _maxWidth;
                // Every assignment passes through this cap, not only the one in Ini.
                set => _maxWidth = Math.Min(SystemParameters.WorkArea.Width - 100, value);
            }

            public string Title { get; set; }

            public string Message { get; set; }

            public MessageBoxButton? Buttons
            {
                get => _buttons;
                set
                {
                    // Nullable comparison: an unchanged value skips the notification and
                    // ButtonsChanged.
                    if (value == _buttons)
                    {
                        return;
                    }

                    _buttons = value;
                    OnPropertyChanged();

                    ButtonsChanged();
                }
            }

            public bool ShowOk
            {
                get => _showOk;
                set
                {
                    if (value == _showOk)
                    {
                        return;
                    }

                    _showOk = value;
                    OnPropertyChanged();
                }
            }

            public bool ShowYes
            {
                get => _showYes;
                set
                {
                    if (value == _showYes)
                    {
                        return;
                    }

                    _showYes = value;
                    OnPropertyChanged();
                }
            }

            public bool ShowNo
            {
                get => _showNo;
                set
                {
                    if (value == _showNo)
                    {
                        return;
                    }

                    _showNo = value;
                    OnPropertyChanged();
                }
            }

            public bool ShowCancel
            {
                get => _showCancel;
                set
                {
                    if (value == _showCancel)
                    {
                        return;
                    }

                    _showCancel = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// The Default flags raise no change notification. They are set during construction,
            /// before the view model becomes the DataContext.
            /// </summary>
            public bool DefaultOk { get; set; }

            public bool DefaultYes { get; set; }

            public bool DefaultNo { get; set; }

            public bool DefaultCancel { get; set; }

            /// <summary>
            /// OK shows Ok as default. OKCancel shows Ok and Cancel with Cancel as default. YesNo
            /// shows Yes and No with Yes as default. YesNoCancel shows all three with Cancel as
            /// default.
            /// </summary>
            private void ButtonsChanged()
            {
                ShowOk = Buttons == MessageBoxButton.OK || Buttons == MessageBoxButton.OKCancel;
                ShowYes = ShowNo = Buttons == MessageBoxButton.YesNo || Buttons == MessageBoxButton.YesNoCancel;
                ShowCancel = Buttons == MessageBoxButton.YesNoCancel || Buttons == MessageBoxButton.OKCancel;

                DefaultOk = Buttons == MessageBoxButton.OK;
                DefaultYes = Buttons == MessageBoxButton.YesNo;
                DefaultCancel = ShowCancel;
            }

            private ImageSource GetIcon(MessageBoxImage icon)
            {
                // MessageBoxImage aliases share values, so Information, Error, Stop and Warning
                // hit these cases too; None yields no icon.
                switch (icon)
                {
                    case MessageBoxImage.Asterisk:
                        return GetIcon(SystemIcons.Asterisk);
                    case MessageBoxImage.Hand:
                        return GetIcon(SystemIcons.Error);
                    case MessageBoxImage.Question:
                        return GetIcon(SystemIcons.Question);
                    case MessageBoxImage.Exclamation:
                        return GetIcon(SystemIcons.Warning);
                    default:
                        return null;
                }
            }

            private ImageSource GetIcon(System.Drawing.Icon icon)
            {
                // Converts the GDI icon handle into a WPF bitmap; Int32Rect.Empty takes the whole
                // icon.
                return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            // Each standard button stores its own result before closing, and Show returns that
            // result.
            _result = MessageBoxResult.OK;
            Close();
        }

        private void BtnYes_OnClick(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.Yes;
            Close();
        }

        private void BtnNo_OnClick(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.No;
            Close();
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.Cancel;
            Close();
        }

        private void BtnOperation_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The box closes only after all handlers return without throwing. If one throws,
                // the error is shown and the box stays open.
                ZusatzoperationClick?.Invoke(this, new IdEventArgs(1));
                Close();
            }
            catch (Exception exception)
            {
                ShowException(this, exception);
            }
        }
        
        private void ButtonOperation2_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same as the first extra button, but handlers receive id 2.
                ZusatzoperationClick?.Invoke(this, new IdEventArgs(2));
                Close();
            }
            catch (Exception exception)
            {
                ShowException(this, exception);
            }
        }


        public static void ShowException(Window owner, Exception ex, string title = "Fehler")
        {
            // An exception with a null or empty message is neither shown nor logged, because this
            // return comes before the logging branch.
            if (string.IsNullOrEmpty(ex.Message))
            {
                return;
            }

            // An InfoException is shown without logging, using its own header. Its Type is cast
            // numerically to MessageBoxImage, so its values must line up with that enum.
            if (ex is InfoException infoException)
            {
                Show(owner, infoException.Message, infoException.Header, MessageBoxButton.OK,
                    (MessageBoxImage)infoException.Type);
            }
            else
            {
                // All other exceptions are logged, then shown with the error icon. An AppException
                // supplies its own Title in place of the title argument.
                Logger.LogException(ex);
                var caption = ex is AppException appException ? appException.Title : title;
                Show(owner, ex.GetMessage(), caption, MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }
    }
}
