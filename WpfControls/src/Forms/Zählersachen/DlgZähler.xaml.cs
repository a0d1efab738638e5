/*
 * Edits one meter or cost allocation record in a modal dialog. The nested view model picks the
 * record, works out the calibration status text and colour, and loads the building's allocation
 * keys of the matching consumption type. OK calls Speichern, which writes key and type into Main,
 * validates, and then updates either Main alone or one copy per apartment of the building. Any
 * exception from these steps is shown in a message box and leaves the dialog open. Cancel asks for
 * confirmation unless the record is still Unchanged.
 */
using Lib.Annotations;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;
using WpfElements;
using Lib;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Cursors = System.Windows.Input.Cursors;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxEx = WpfElements.MessageBoxEx;
using MessageBoxResult = System.Windows.MessageBoxResult;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Lib.DB;
using Lib.Enums;

namespace WpfControls.Forms.Zählersachen
{
    public partial class DlgZähler
    {
        [NotNull]
        private readonly MyViewModel _model;

        public static void ShowMe(Window owner, [NotNull] Zähler zähler, Verbrauchsart verbrauchsart, string gebäude, string wohnung)
        {
            // The constructor can throw, for example when the building has no matching allocation
            // key, and then no dialog is shown.
            DlgZähler dlgDatabaseConn = new DlgZähler(zähler, verbrauchsart, gebäude, wohnung) { Owner = owner };
            dlgDatabaseConn.ShowDialog();
        }

        public DlgZähler([NotNull] Zähler zähler, Verbrauchsart verbrauchsart, string gebäude, string wohnung)
		{
		    try
		    {
		        Mouse.OverrideCursor = Cursors.Wait;
				InitializeComponent();
				// SourceInitialized fires once the window's native source exists, which happens
				// after the constructor, so the helper runs at that point.
				SourceInitialized += (sender, args) => WindowExtensions.HideMinimizeAndMaximizeButtons(this);
				_model = new MyViewModel(zähler, verbrauchsart, gebäude, wohnung);
                DataContext = _model;
            }
            finally
            {
                // The wait cursor is reset here even when the view model constructor throws.
                Mouse.OverrideCursor = null;
            }
        }

		private void BtnClose_OnClick(object sender, RoutedEventArgs e)
	    {
	        try
	        {
                var close = true;
                // A record still in the Unchanged state closes without asking; any other state asks
                // before its changes are dropped.
                if (_model.Main.EditState != EditState.Unchanged)
                {
                    string subject = _model.IstZähler ? "Der Zähler" : "Die Kostenumlage";
                    string msg = "Möchten Sie den Vorgang jetzt abbrechen? " + subject + " wird dann nicht gespeichert.";
	                // Only an explicit Yes closes the dialog; No keeps the edits open.
	                var res = MessageBoxEx.Show(this, msg, "Abbrechen", MessageBoxButton.YesNo, MessageBoxImage.Question);
		            close = res == MessageBoxResult.Yes;
		        }

                if (close)
		        {
		            Close();
		        }
	        }
	        catch (System.Exception ex)
	        {
	            ShowException(ex);
	        }
        }

	    private void BtnOk_OnClick(object sender, RoutedEventArgs e)
	    {
	        try
	        {
                // Close is reached only if Speichern returns; a validation error lands in the
                // catch, and the user can correct the input.
                _model.Speichern();
	            Close();
	        }
	        catch (System.Exception ex)
	        {
	            ShowException(ex);
	        }
	    }

        private void ShowException(System.Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        private void ShowHelp()
        {
            Hilfe.Show(_model.IstZähler ? HilfeId.Zähler : HilfeId.KostenumlageSchlüssel);
        }

        private void DlgZähler_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }

        public class MyViewModel : BaseViewModel
        {
            private readonly Database _database;

            /// <summary>
            /// Backing field for the key list offered in the dialog.
            /// </summary>
            private List<Umlageschlüssel> _umlageschlüsseln;

            public MyViewModel([NotNull] Zähler zähler, Verbrauchsart verbrauchsart, string gebäude, string wohnung)
            {
                _database = Global.Database;
                // Every consumption type except Kostenumlage counts as a meter, and the titles,
                // labels and help topics depend on this flag.
                IstZähler = verbrauchsart != Verbrauchsart.Kostenumlage;
                // The enum name itself is shown as the meter type.
                Zählertyp = verbrauchsart.ToString();
                Gebäude = gebäude;
                Wohnung = wohnung;
                // A record in state New is used as passed in; any other record is fetched again by
                // Id, and Main is the fetched object.
                Zähler myZähler = zähler.EditState == EditState.New ? zähler : new ZählerManager(_database).Select(zähler.Id, false);
                if (myZähler == null)
                {
                    throw new System.InvalidOperationException($"Zähler mit Id={zähler.Id} wurde in der Datenbank nicht gefunden!");
                }
                Main = myZähler;
                // The setter of EichfristAblauf is not used on load, so the status text and colour
                // are computed once here.
                EichfristChanged();
                IsKumulierend = Main.Art == ZählerArt.Kumuliert;
                // Copying to all apartments is offered only for a new record that belongs to an
                // apartment.
                AlleWohnungenVisible = zähler.EditState == EditState.New && zähler.WohnungId != null;
                // This runs last because it reads Main.GebäudeId and Main.UmlageschlüsselId, and
                // it throws when no key exists.
                FillUmlageschüssel(verbrauchsart);
            }

            /// <summary>
            /// Key and type are always written to Main, but only records not in the Unchanged state
            /// reach the database.
            /// </summary>
            public void Speichern()
            {
                // The selection is null when the stored key Id was not found among the filtered
                // keys.
                if (Umlageschlüssel == null)
                    throw new System.NullReferenceException("Umlageschlüssel");
                Main.UmlageschlüsselId = Umlageschlüssel.Id;
                if (IstZähler)
                {
                    // For meters the checkbox decides between cumulative and normal; cost
                    // allocations always get their own type.
                    Main.Art = IsKumulierend ? ZählerArt.Kumuliert : ZählerArt.Normal;
                }
                else
                {         
                    Main.Art = ZählerArt.Kostenumlage;
                }

                if (Main.EditState != EditState.Unchanged)
                {
                    // DataOk either returns true or throws, so a failed check always ends in an
                    // exception, not a skipped save.
                    if (DataOk())
                    {
                        if (InAlleWohnungenÜbernehmen)
                        {
                            // Main itself is not saved on its own here; each apartment gets its
                            // own copy.
                            List<Zähler> zl = GetZählerFürAlleWohnungen();
                            new ZählerManager(_database).Update(zl);
                        }
                        else
                        {
                            new ZählerManager(_database).Update(Main);
                        }
                    }
                }
            }

            [NotNull]
            private List<Zähler> GetZählerFürAlleWohnungen()
            {
                List<Zähler> result = new List<Zähler>();
                List<Lib.Model.Wohnung> wohnungen = new WohnungenManager(_database).SelectByGebäude(Main.GebäudeId, false);
                foreach (Lib.Model.Wohnung wohnung in wohnungen.Where(x => x != null))
                {
                    Zähler myZähler = Main.ShallowCopy();
                    myZähler.WohnungId = wohnung.Id;
                    result.Add(myZähler);
                }
                return result;
            }

            public string BezeichnungÜbernehmen => Title + " in alle Wohnungen zu diesem Gebäude übernehmen";
            public string Title => IstZähler ? "Zähler" : "Kostenumlage";
            public bool IstZähler { get; }

            public string EinbaudatumBezeichnung => IstZähler ? "Einbaudatum" : "Aktiv Ab";

            public string Zählertyp { get; }

            private bool _isKumulierend;
            public bool IsKumulierend
            {
                get => _isKumulierend;
                set
                {
                    if (value == _isKumulierend) return;
                    _isKumulierend = value;
                    OnPropertyChanged();
                }
            }

            private Brush _eichfristTextColor;
            public Brush EichfristTextColor
            {
                get => _eichfristTextColor;
                set
                {
                    if (Equals(value, _eichfristTextColor)) return;
                    _eichfristTextColor = value;
                    OnPropertyChanged();
                }
            }

            private string _eichfristText;
            public string EichfristText
            {
                get => _eichfristText;
                set
                {
                    if (value == _eichfristText) return;
                    _eichfristText = value;
                    OnPropertyChanged();
                }
            }
                                   
            /// <summary>
            /// Reads and writes go straight through to Main, and each real change recomputes the
            /// calibration status.
            /// </summary>
            public DateTime? EichfristAblauf
            {
                get => Main.EichfristAblauf;
                set
                {
                    // Nullable equality also covers null, so clearing an already empty date raises
                    // nothing.
                    if (value.Equals(Main.EichfristAblauf)) return;
                    Main.EichfristAblauf = value;
                    OnPropertyChanged();
                    EichfristChanged();
                }
            }

            private void EichfristChanged()
            {
                try
                {
                    // With today's date as expiry the text is "Ok", with yesterday's it is
                    // "Abgelaufen", and with no date it is "Ungültig".
                    EichfristText = EichfristAblauf == null ? "Ungültig" : EichfristAblauf.Value >= DateTime.Today ? "Ok" : "Abgelaufen";
                    // Only "Ok" shows in green; both other states show in red.
                    EichfristTextColor = EichfristText == "Ok" ? Brushes.Green : Brushes.Red;
                }
                catch (Exception e)
                {
                    OnException(e);
                }
            }

            public string Gebäude { get; }
            public string Wohnung { get; }

            [NotNull]
            public Zähler Main { get; }
            /// <summary>
            /// Set once in the constructor and used to show or hide the copy-to-all option.
            /// </summary>
            public bool AlleWohnungenVisible { get; }

            private bool _inAlleWohnungenÜbernehmen;
            public bool InAlleWohnungenÜbernehmen
            {
                get => _inAlleWohnungenÜbernehmen;
                set
                {
                    if (value == _inAlleWohnungenÜbernehmen) return;
                    _inAlleWohnungenÜbernehmen = value;
                    OnPropertyChanged();
                }
            }

            public List<Umlageschlüssel> Umlageschlüsseln
            {
                get => _umlageschlüsseln;
                set
                {
                    if (Equals(value, _umlageschlüsseln)) return;
                    _umlageschlüsseln = value;
                    OnPropertyChanged();
                }
            }

            private Umlageschlüssel _umlageschlüssel;
            public Umlageschlüssel Umlageschlüssel
            {
                get => _umlageschlüssel;
                set
                {
                    if (Equals(value, _umlageschlüssel)) return;
                    _umlageschlüssel = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Returns true or throws an ApplicationException whose message describes the first
            /// rule that failed.
            /// </summary>
            private bool DataOk()
            {
                if (string.IsNullOrEmpty(Main.Bezeichnung))
				{
					throw new System.ApplicationException("Die Bezeichnung darf nicht leer sein!");
				}

	            if (InAlleWohnungenÜbernehmen)
	            {
		            // When copying to all apartments, any existing meter in the building with the
		            // same name blocks the save.
		            List<Zähler> exist = new ZählerManager(_database).SelectByGebäude(Main.GebäudeId).FindAll(x => x != null && x.Bezeichnung == Main.Bezeichnung);
					if (exist.Count > 0)
						throw new System.ApplicationException("Es existieren schon Zähler mit der Bezeichnung '" + Main.Bezeichnung + "'!");
	            }

	            // Records in state New skip the reading checks against dates.
	            if (Main.InaktivAb != null && Main.EditState != EditState.New)
	            {
		            // A reading dated exactly on InaktivAb also counts as conflicting, because the
		            // comparison is >=.
		            List<Zählerstand> stände = new ZählerständeManager(_database).SelectByZähler(Main.Id).FindAll(x => x != null && x.Stichtag >= Main.InaktivAb);
					if (stände.Count > 0)
					{
						// The suffix forms the plural, so one reading gives "Zählerstand" and
						// three give "Zählerstände".
						string s = stände.Count == 1 ? "" : "e";
						throw new System.ApplicationException($"Das Datum 'Inaktiv ab' ist ungültig, da {stände.Count} Zählerständ{s} nach diesem Datum existieren!");
					}
	            }

				if (Main.Einbaudatum != null && Main.EditState != EditState.New)
				{
		            // Here the comparison is strict, so a reading dated exactly on the install
		            // date is allowed.
		            List<Zählerstand> stände = new ZählerständeManager(_database).SelectByZähler(Main.Id).FindAll(x => x != null && x.Stichtag < Main.Einbaudatum);
					if (stände.Count > 0)
					{
						string s = stände.Count == 1 ? "" : "e";
						throw new System.ApplicationException($"Das Einbaudatum ist ungültig, da {stände.Count} Zählerständ{s} vor diesem Datum existieren!");
					}
				}

				return true;
            }

		    private void FillUmlageschüssel(Verbrauchsart verbrauchsart)
		    {
		        // Only keys of the same building and the same consumption type are offered.
		        List<Umlageschlüssel> list = new UmlageschlüsselManager(_database).SelectByGebäude(Main.GebäudeId).FindAll(x => x != null && x.Verbrauchsart == verbrauchsart);
		        if (list.Count == 0)
		        {
		            throw new System.ApplicationException("Bitte legen Sie zuerst einen Umlageschlüssel über 'Umlageschlüssel verwalten' an.");
		        }
		        // The list is sorted with the key type's default ordering before it is bound, so
		        // the first entry is stable.
		        list.Sort();
		        Umlageschlüsseln = list;
		        // A UmlageschlüsselId of 0 selects the first sorted key; otherwise the stored Id
		        // is used, for example 7 selects the key with Id 7.
		        int myKey = Main.UmlageschlüsselId == 0 ? list[0].Id : Main.UmlageschlüsselId;
		        // If the stored Id is not in the list, the selection stays null and Speichern
		        // throws.
		        Umlageschlüssel = Umlageschlüsseln.Find(x => x != null && x.Id == myKey);
		    }
        }
    }
}
