/*
 * Keeps a sort order for allocation accounts as separate boolean flags on a nested view model that
 * serves as DataContext, and turns those flags back into one SortierungUmlagekonten value on
 * request. The starting value is spread into flags when the model is built, the view edits the
 * flags, and GetSortierung folds them back by priority.
 */
using System;
using Lib;
using Lib.ViewModels;

namespace WpfControls.Controls
{
    /// <summary>
    /// Interaktionslogik für CtrlSortierungUmlagekonten.xaml
    /// </summary>
    public partial class CtrlSortierungUmlagekonten
    {
        /// <summary>
        /// Null until Ini runs; it is the only state the control keeps.
        /// </summary>
        private MyViewModel? _model;

        public CtrlSortierungUmlagekonten()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Must run before GetSortierung, which throws while no model exists.
        /// </summary>
        public void Ini(Lib.Enums.SortierungUmlagekonten sortierungUmlagekonten, bool showUmlegbar)
        {
            // Each call builds a fresh model from the given value, so flags edited before it are
            // lost and the view rebinds to the new one.
            _model = new MyViewModel(sortierungUmlagekonten, showUmlegbar);
            this.DataContext = _model;
        }

        public Lib.Enums.SortierungUmlagekonten GetSortierung()
        {
            // Before Ini this throws instead of returning a default sort order.
            if (_model == null) throw new NullReferenceException("_model");
            return _model.GetSortierung();
        }

        /// <summary>
        /// Holds one group flag and one order flag, and maps them to and from the enum. Round trip
        /// for Nummer: SetXaml sets ErstNichtumlegbar and NachNummer; GetSortierung skips both
        /// group checks, sees NachNummer and returns Nummer.
        /// </summary>
        public class MyViewModel : BaseViewModel
        {
            private bool _nachBezeichnung;
            private bool _nachNummer;
            private bool _erstNichtumlegbar;
            private bool _erstUmlegbar;
            private bool _umlegbarNichtBerücksichtigen;

            public MyViewModel(Lib.Enums.SortierungUmlagekonten sortierungUmlagekonten, bool showUmlegbar)
            {
                ShowUmlegbar = showUmlegbar;
                // The flags start false, so each flag SetXaml sets to true raises PropertyChanged
                // for it.
                this.SetXaml(sortierungUmlagekonten);
            }

            /// <summary>
            /// Decides by flag priority: "ignore allocable" wins over "allocable first", and
            /// "non-allocable first" is the fallback when neither is set. Numbers are used only
            /// when NachNummer is set; otherwise it sorts by name. Example: ErstUmlegbar with
            /// NachNummer gives ErstUmlNummer.
            /// </summary>
            public Lib.Enums.SortierungUmlagekonten GetSortierung()
            {
                // Checked first, so this flag wins even when ErstUmlegbar is also set. Example:
                // both set with NachNummer gives NichtumlegbareUndNummer.
                if (UmlegbarNichtBerücksichtigen)
                {
                    if (NachNummer)
                    {
                        return Lib.Enums.SortierungUmlagekonten.NichtumlegbareUndNummer;
                    }
                    return Lib.Enums.SortierungUmlagekonten.NichtumlegbareUndBezeichnung;
                }
                // Reached only when the ignore flag is false.
                if (ErstUmlegbar)
                {
                    if (NachNummer)
                    {
                        return Lib.Enums.SortierungUmlagekonten.UmlegbareUndNummer;
                    }
                    return Lib.Enums.SortierungUmlagekonten.UmlegbareUndBezeichnung;
                }
                // Neither group flag is set here, so ErstNichtumlegbar is not read; it is the
                // fallback either way.
                if (NachNummer)
                {
                    return Lib.Enums.SortierungUmlagekonten.Nummer;
                }
                return Lib.Enums.SortierungUmlagekonten.Bezeichnung;
            }

            /// <summary>
            /// When false, the "allocable first" choice is hidden in the view.
            /// </summary>
            public bool ShowUmlegbar { get; }

            public bool UmlegbarNichtBerücksichtigen
            {
                get => _umlegbarNichtBerücksichtigen;
                set
                {
                    // Writing the same value raises no PropertyChanged, so bound controls are not
                    // notified again. All five flag properties follow this pattern.
                    if (value == _umlegbarNichtBerücksichtigen) return;
                    _umlegbarNichtBerücksichtigen = value;
                    OnPropertyChanged(nameof(this.UmlegbarNichtBerücksichtigen));
                }
            }

            public bool ErstUmlegbar
            {
                get => _erstUmlegbar;
                set
                {
                    if (value == _erstUmlegbar) return;
                    _erstUmlegbar = value;
                    OnPropertyChanged(nameof(this.ErstUmlegbar));
                }
            }

            public bool ErstNichtumlegbar
            {
                get => _erstNichtumlegbar;
                set
                {
                    if (value == _erstNichtumlegbar) return;
                    _erstNichtumlegbar = value;
                    OnPropertyChanged(nameof(this.ErstNichtumlegbar));
                }
            }

            /// <summary>
            /// GetSortierung reads only this flag for the order, so any state with it false gives a
            /// name order, whatever NachBezeichnung holds.
            /// </summary>
            public bool NachNummer
            {
                get => _nachNummer;
                set
                {
                    if (value == _nachNummer) return;
                    _nachNummer = value;
                    OnPropertyChanged(nameof(this.NachNummer));
                }
            }

            /// <summary>
            /// GetSortierung never reads this flag. SetXaml sets it for the name orders, and it is
            /// raised only for the view.
            /// </summary>
            public bool NachBezeichnung
            {
                get => _nachBezeichnung;
                set
                {
                    if (value == _nachBezeichnung) return;
                    _nachBezeichnung = value;
                    OnPropertyChanged(nameof(this.NachBezeichnung));
                }
            }

            /// <summary>
            /// Sets the group flag and the order flag for the given value; every flag starts false,
            /// and a value not listed leaves all flags false, which reads back as
            /// ErstNichtUmlBezeichnung.
            /// </summary>
            private void SetXaml(Lib.Enums.SortierungUmlagekonten sortierungUmlagekonten)
            {
                // Each case sets exactly one group flag and one order flag to true, matching what
                // GetSortierung reads back for that value.
                switch (sortierungUmlagekonten)
                {
                    case Lib.Enums.SortierungUmlagekonten.NichtumlegbareUndNummer:
                        this.UmlegbarNichtBerücksichtigen = true;
                        this.NachNummer = true;
                        break;
                    case Lib.Enums.SortierungUmlagekonten.NichtumlegbareUndBezeichnung:
                        this.UmlegbarNichtBerücksichtigen = true;
                        this.NachBezeichnung = true;
                        break;
                    case Lib.Enums.SortierungUmlagekonten.UmlegbareUndNummer:
                        this.ErstUmlegbar = true;
                        this.NachNummer = true;
                        break;
                    case Lib.Enums.SortierungUmlagekonten.UmlegbareUndBezeichnung:
                        this.ErstUmlegbar = true;
                        this.NachBezeichnung = true;
                        break;
                    // The plain Nummer and Bezeichnung values map to the non-allocable-first
                    // group, the same branch GetSortierung takes when no group flag is read as
                    // true.
                    case Lib.Enums.SortierungUmlagekonten.Nummer:
                        this.ErstNichtumlegbar = true;
                        this.NachNummer = true;
                        break;
                    case Lib.Enums.SortierungUmlagekonten.Bezeichnung:
                        this.ErstNichtumlegbar = true;
                        this.NachBezeichnung = true;
                        break;
                }
            }
        }
    }
}
