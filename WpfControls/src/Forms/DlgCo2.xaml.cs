/*
 * Shows a modal dialog for one building's CO2 cost split between landlord and tenants, and saves
 * the chosen settings back to the building. The nested view model loads the building, hands it to
 * Co2Helper, and copies the helper's fixed figures and amounts into bindable properties. Changing
 * the tax type, the building flags or the landlord share recalculates the amounts through the
 * helper, in the order the setters chain them. A share entered by hand is checked against the
 * computed share before the building is updated inside a database transaction. Errors raised
 * inside the setters are reported to the dialog through the ExceptionPassiert event and shown in a
 * message box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Helpers.Co2;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using WpfElements;
// ReSharper disable UseStringInterpolation

namespace WpfControls.Forms
{
    public partial class DlgCo2
    {
        /// <summary>
        /// Created in the constructor for the given building and used as the DataContext.
        /// </summary>
        private readonly MyViewModel _model;

        public static void ShowMe(Window owner, int gebäudeId)
        {
            var dialog = new DlgCo2(gebäudeId) { Owner = owner };
            dialog.ShowDialog();
        }

        public DlgCo2(int gebäudeId)
        {
            try
            {
                // The view model reads the building and its CO2 figures from the database while
                // the wait cursor is shown; the finally block resets the cursor even if the
                // building is not found.
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                SourceInitialized += (sender, args) => { this.HideMinimizeAndMaximizeButtons(); };
                
                _model = new MyViewModel(gebäudeId);
                // Errors caught inside the view model's recalculations arrive here, because
                // setters called by bindings cannot pass them to a button handler.
                _model.ExceptionPassiert += _model_ExceptionPassiert;
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void _model_ExceptionPassiert(object sender, ExceptionEventArgs e)
        {
            ShowException(e.Exception);
        }

        /// <summary>
        /// Returns false only when saving throws. A save with no changes returns without an
        /// exception, so the OK button still closes the dialog.
        /// </summary>
        private bool DatenSpeichern()
        {
            var success = false;

            try
            {
                _model.Speichern();
                success = true;
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }

            return success;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (DatenSpeichern())
            {
                Close();
            }
        }

        private void BtnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        private void ShowHelp()
        {            
            Hilfe.Show(HilfeId.Co2Dialog);
        }


        private void DlgCo2_OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F1)
            {
                // The key is marked as handled before the help page is opened, so no other handler
                // reacts to F1.
                e.Handled = true;
                ShowHelp();
            }
        }

        #region My Viewmodel
        /// <summary>
        /// Wraps the building and a Co2Helper. The helper computes the amounts; this class passes
        /// inputs to it in the right order and copies the results into properties that notify the
        /// view.
        /// </summary>
        public class MyViewModel : BaseViewModel
        {
            private readonly Database _database;
            private readonly Co2Helper _co2Helper;
            private Gebäude _gebäude;
            /// <summary>
            /// True when the landlord share is entered by hand instead of computed from the
            /// building flags; on saving this decides whether Co2AnteilVermieter is stored or set
            /// to null.
            /// </summary>
            private bool _anteilVermieterIstIndividuell;
            private int _anteilMieter;
            private double _betragVermieter;
            private double _betragMieter;
            private int _anteilVermieter;
            /// <summary>
            /// Stays true while the constructor sets the properties, so VermieteranteilBerechnen
            /// does not overwrite the stored share with a computed one before every value has been
            /// loaded.
            /// </summary>
            private readonly bool _iniChange;
            private double _co2KostenBrutto;
            private double _mwstBetrag;            
            private double _mwstProzent;


            public MyViewModel(int gebäudeId)
            {
                try
                {
                    _iniChange = true;
                    _database = Global.Database;
                    _gebäude = new GebäudenManager(_database).Select(gebäudeId, false);
                    
                    // An unknown id stops the constructor, so the dialog cannot open without a
                    // building.
                    if(_gebäude == null) throw new Exception($"Gebäude mit Id=={gebäudeId} existiert nicht!");
                    
                    // A stored share on the building means the user entered the share by hand.
                    AnteilVermieterIstIndividuell = _gebäude.Co2AnteilVermieter.HasValue;
                    MwstTypen = SteuertypManager.Select();
                    // The helper must exist before the figures below are read from it and before
                    // any setter calls into it.
                    _co2Helper = new Co2Helper(_database, _gebäude);
                    Emissionsfaktor = _co2Helper.Emissionsfaktor;
                    Energiegehalt = _co2Helper.Energiegehalt;
                    Wohnfläche = _co2Helper.Wohnfläche;
                    Co2Ausstoß = _co2Helper.Co2Ausstoß;
                    Co2ProMeter = _co2Helper.Co2ProMeter;
                    Co2KostenNetto = _co2Helper.BetragGebäudeNetto;
                    IstFernwärme = _co2Helper.IstFernwärme;

                    if (_gebäude.Co2AnteilVermieter != null)
                    {
                        AnteilVermieterIstIndividuell = true;
                        // Setting the share here calls AnteilVermieterChanged, so the helper and
                        // the tenant share are updated at once.
                        AnteilVermieter = _gebäude.Co2AnteilVermieter.Value;
                    }

                    // Called again here so the helper and both amounts are set even when no share
                    // was stored and the setter above did not run.
                    AnteilVermieterChanged();
                    // The value equals what the building already holds, so the setter returns
                    // early; SetNewMwstTypId is therefore called after the finally block.
                    MwstTypId = _gebäude.MwstTypId;
                }
                finally
                {
                    _iniChange = false;
                }

                // Runs after _iniChange has become false, so VermieteranteilBerechnen can now fill
                // in the computed share when the share was not entered by hand.
                SetNewMwstTypId();
            }

            #region Properties
            /// <summary>
            /// The tax types offered for choice; MwstTypId holds the selected value.
            /// </summary>
            public List<ComboStringvalue> MwstTypen { get; }

            public double Emissionsfaktor { get; }
            public double Energiegehalt { get; }
            public double Co2Ausstoß { get; }
            public double Wohnfläche { get; }
            public double Co2ProMeter { get; }
            public double Co2KostenNetto { get; }


            public double MwstProzent
            {
                get => _mwstProzent;
                private set
                {
                    if (value.Equals(_mwstProzent)) return;
                    _mwstProzent = value;
                    OnPropertyChanged(nameof(MwstProzent));
                }
            }

            public double MwstBetrag
            {
                get => _mwstBetrag;
                private set
                {
                    if (value.Equals(_mwstBetrag)) return;
                    _mwstBetrag = value;
                    OnPropertyChanged(nameof(MwstBetrag));
                }
            }

            public double Co2KostenBrutto
            {
                get => _co2KostenBrutto;
                private set
                {
                    if (value.Equals(_co2KostenBrutto)) return;
                    _co2KostenBrutto = value;
                    OnPropertyChanged(nameof(Co2KostenBrutto));
                }
            }


            public int MwstTypId
            {
                
                // The value is read from and written to the building itself, so saving the
                // building also saves the tax type.
                get => _gebäude.MwstTypId;
                set
                {
                    if (Equals(value, _gebäude.MwstTypId)) return;
                    _gebäude.MwstTypId = value;
                    OnPropertyChanged(nameof(MwstTypId));
                    SetNewMwstTypId();
                }
            }

            /// <summary>
            /// The order matters: the helper first gets the new tax type, then the tax and gross
            /// figures are read, then the landlord share is recalculated, and only then are the
            /// split amounts read, so they use the new gross amount and the new share.
            /// </summary>
            private void SetNewMwstTypId()
            {
                _co2Helper.SetNewMwstTypId(MwstTypId);
                MwstProzent = _co2Helper.MwstProzent;
                MwstBetrag = _co2Helper.MwstBetrag;                
                Co2KostenBrutto = _co2Helper.BetragGebäudeBrutto;
                VermieteranteilBerechnen();
                BetragVermieter = _co2Helper.BetragAlleVermieter;
                BetragMieter = _co2Helper.BetragAlleMieter;
            }

            public Gebäude Gebäude
            {
                get => _gebäude;
                set
                {
                    if (Equals(value, _gebäude)) return;
                    _gebäude = value;
                    OnPropertyChanged(nameof(Gebäude));
                }
            }

            public bool IstFernwärme { get; }


            public int AnteilVermieter
            {
                get => _anteilVermieter;
                set
                {
                    if (value == _anteilVermieter) return;
                    _anteilVermieter = value;
                    OnPropertyChanged(nameof(AnteilVermieter));
                    AnteilVermieterChanged();
                }
            }

            public int AnteilMieter
            {
                get => _anteilMieter;
                private set
                {
                    if (value == _anteilMieter) return;
                    _anteilMieter = value;
                    OnPropertyChanged(nameof(AnteilMieter));
                }
            }
 

            public double BetragVermieter
            {
                get => _betragVermieter;
                set
                {
                    if (value.Equals(_betragVermieter)) return;
                    _betragVermieter = value;
                    OnPropertyChanged(nameof(BetragVermieter));
                }
            }

            public double BetragMieter
            {
                get => _betragMieter;
                set
                {
                    if (value.Equals(_betragMieter)) return;
                    _betragMieter = value;
                    OnPropertyChanged(nameof(BetragMieter));
                }
            }


            public bool IstGewerbe
            {
                // Each building flag is written to the building and then changes the computed
                // landlord share, unless the share is entered by hand or the constructor is still
                // running.
                get => Gebäude.IstGewerbe;
                set
                {
                    if (value == Gebäude.IstGewerbe) return;
                    Gebäude.IstGewerbe = value;
                    VermieteranteilBerechnen();
                    OnPropertyChanged(nameof(IstGewerbe));
                }
            }

            public bool EnergetischVerbessert
            {
                get => Gebäude.EnergetischVerbessert;
                set
                {
                    if (value == Gebäude.EnergetischVerbessert) return;
                    Gebäude.EnergetischVerbessert = value;
                    VermieteranteilBerechnen();
                    OnPropertyChanged(nameof(EnergetischVerbessert));
                }
            }

            public bool HeizanlageVerbessert
            {
                get => Gebäude.HeizanlageVerbessert;
                set
                {
                    if (value == Gebäude.HeizanlageVerbessert) return;
                    Gebäude.HeizanlageVerbessert = value;
                    VermieteranteilBerechnen();
                    OnPropertyChanged(nameof(HeizanlageVerbessert));
                }
            }

            public bool FernwärmeAb2023
            {
                get => Gebäude.FernwärmeAb2023;
                set
                {
                    if (value == Gebäude.FernwärmeAb2023) return;
                    Gebäude.FernwärmeAb2023 = value;
                    VermieteranteilBerechnen();
                    OnPropertyChanged(nameof(FernwärmeAb2023));
                }
            }

            public bool AnteilVermieterIstIndividuell
            {
                get => _anteilVermieterIstIndividuell;
                set
                {
                    if (value == _anteilVermieterIstIndividuell) return;
                    _anteilVermieterIstIndividuell = value;                    
                    // Switching back from a share entered by hand to the computed share
                    // recalculates it at once from the current flags.
                    VermieteranteilBerechnen();
                    OnPropertyChanged(nameof(AnteilVermieterIstIndividuell));                    
                }
            }
            #endregion

            #region Public Methods
            public bool Speichern()
            {
                var success = false;

                // The manual share is written to the building before DataChanged, so DataChanged
                // can judge this field through the building's EditState as well.
                Gebäude.Co2AnteilVermieter = AnteilVermieterIstIndividuell ? AnteilVermieter : (int?)null;

                // Returns false without writing anything when nothing has changed; DataOk throws
                // instead of returning false when the data are invalid.
                if (DataChanged() && DataOk())
                {
                    try
                    {
                        _database.BeginTransaction();

                        success = Speichern_();

                        _database.Commit();
                    }
                    catch
                    {
                        // Any failure during the update rolls back the transaction and is thrown
                        // again, so the dialog shows it and stays open.
                        _database.Rollback();
                        throw;
                    }                    
                }

                return success;
            }

            public bool DataChanged()
            {
                return Gebäude.EditState != EditState.Unchanged;
            }

            #endregion

            /// <summary>
            /// Exceptions are passed to OnException instead of being thrown, because this runs
            /// inside property setters that are called from bindings.
            /// </summary>
            private void VermieteranteilBerechnen()
            {
                try
                {
                    if (!_iniChange)
                    {
                        if (!AnteilVermieterIstIndividuell)
                        {
                            // Setting the property runs AnteilVermieterChanged, which updates the
                            // helper, the tenant share and both amounts.
                            AnteilVermieter = GetAnteilVermieterBerechnet();
                        }
                    }
                }
                catch (Exception e)
                {
                    OnException(e);
                }
            }

            private int GetAnteilVermieterBerechnet()
            {
                var vermieterAnteil = _co2Helper.GetVermieterAnteilBerechnet(IstGewerbe, HeizanlageVerbessert, EnergetischVerbessert, FernwärmeAb2023);
                // The helper returns the share as a fraction, which is turned into whole percent:
                // for example, 0.7 becomes 70, and Convert.ToInt32 rounds to the nearest whole
                // number.
                var vermieterAnteil2 = Convert.ToInt32(vermieterAnteil * 100);
                return vermieterAnteil2;
            }

            private void AnteilVermieterChanged()
            {
                try
                {
                    _co2Helper.SetVermieterAnteil(AnteilVermieter);
                    // The two shares always add up to 100, so a landlord share of 70 gives a
                    // tenant share of 30.
                    AnteilMieter = 100 - AnteilVermieter;
                    BetragVermieter = _co2Helper.BetragAlleVermieter;
                    BetragMieter = _co2Helper.BetragAlleMieter;
                }
                catch (Exception e)
                {
                    OnException(e);
                }
            }

            private bool Speichern_()
            {
                var m = new GebäudenManager(_database);
                m.Update(_gebäude);
                // Returns true whenever Update does not throw; Speichern passes this value on.
                return true;
            }

            private bool DataOk()
            {
                if (AnteilVermieterIstIndividuell)
                {
                    var actual = AnteilVermieter;
                    var berechnet = GetAnteilVermieterBerechnet();

                    // A share entered by hand may be higher than the computed share but not lower:
                    // with a computed share of 40, entering 30 is rejected, while 50 is accepted.
                    if (actual < berechnet)
                    {
                        var text = string.Format("Der individuelle Vermieteranteil darf nicht kleiner als gesetzlich errechnete Vermieteranteil {0}% sein!", berechnet);
                        throw new ApplicationException(text);
                    }
                }

                return true;
            }
        }
        #endregion

    }
}
