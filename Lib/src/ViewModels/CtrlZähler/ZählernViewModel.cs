/*
 * Holds the state of a screen that lists either meters or cost allocations of one building,
 * narrowed to one flat and, in meter mode, to a meter type. Ini loads the allocation keys and then
 * the active buildings. Selecting a building cascades: GebäudeChanged sets the heat-meter label
 * and visibility and reloads the flats, and selecting a flat or changing the filter reloads the
 * rows through FillZählern. FillZählern filters by the building's hot-water distribution type and
 * then by GetGefiltert, wraps each entity in a ZählerViewModel and sorts the rows. Handlers on
 * static manager events rebuild the data after outside changes, so Dispose must be called to
 * unsubscribe.
 */
using Lib.Annotations;
using Lib.Constants;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Lib.ViewModels.CtrlZähler
{
    public class ZählernViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Public delegate field, raised from the Zähler setter on every change of the selected
        /// row, including the reset to null at the start of each FillZählern.
        /// </summary>
        public EventHandler<EventArgs> ZählerChanged;

        private readonly Database _database;
        private ObservableCollection<Gebäude> _gebäuden;
        private Gebäude _gebäude;
        private ObservableCollection<Wohnung> _wohnungen;
        private Wohnung _wohnung;
        private ObservableCollection<ZählerViewModel> _zählern;
        private ZählerViewModel _zähler;
        /// <summary>
        /// Cache of all allocation keys, refreshed on any key insert, update or delete; FillZählern
        /// throws if it has not been loaded yet.
        /// </summary>
        private List<Umlageschlüssel> _umlageschlüssels;
        private ZählertypFilter _zählertypFilter;
        private string _wärmezählerbezeichnung;

        #endregion

        #region Constructors

        /// <summary>
        /// The flag fixes the mode for the lifetime of the instance: true lists meters, false lists
        /// cost allocations. The constructor subscribes to static events but loads nothing; Ini
        /// must be called to fill the lists.
        /// </summary>
        public ZählernViewModel(bool istZähler)
        {
            IstZähler = istZähler;
            _database = Global.Database;

            AddEvents();
        }

        #endregion


        #region Properties


        public bool WärmezählerVisible
        {
            get { return _wärmezählerVisible; }
            set
            {
                if (value == _wärmezählerVisible) return;
                _wärmezählerVisible = value;
                OnPropertyChanged(nameof(WärmezählerVisible));
            }
        }

        public string Wärmezählerbezeichnung
        {
            get { return _wärmezählerbezeichnung; }
            set
            {
                if (value == _wärmezählerbezeichnung) return;
                _wärmezählerbezeichnung = value;
                OnPropertyChanged(nameof(Wärmezählerbezeichnung));
            }
        }

        /// <summary>
        /// A changed filter reloads the rows; errors go to OnException instead of reaching the
        /// binding that set the value.
        /// </summary>
        public ZählertypFilter ZählertypFilter
        {
            get { return _zählertypFilter; }
            set
            {
                if (value == _zählertypFilter) return;
                _zählertypFilter = value;
                OnPropertyChanged(nameof(ZählertypFilter));

                try
                {
                    ZählertypFilterChanged();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }
        }

        public bool IstZähler { get; }

        /// <summary>
        /// Column caption for the date, switched by mode.
        /// </summary>
        public string EinbaudatumBezeichnung => IstZähler ? "Einbaudatum" : "Aktiv Ab";
        private bool _wärmezählerVisible;

        public bool RibbonVisible
        {
            get { return _ribbonVisible; }
            set
            {
                if (value == _ribbonVisible) return;
                _ribbonVisible = value;
                OnPropertyChanged(nameof(RibbonVisible));
            }
        }

        public bool IstKostenumlage => !IstZähler;

        /// <summary>
        /// True while no flat or the "&lt;Alle&gt;" placeholder is selected, because FillWohnungen
        /// gives that placeholder no Id and the check treats it as 0.
        /// </summary>
        public bool WohnungVisible => (Wohnung?.Id ?? 0) == 0;

        private bool _ribbonVisible;

        public ObservableCollection<Gebäude> Gebäuden
        {
            get { return _gebäuden; }
            set
            {
                if (Equals(value, _gebäuden)) return;
                _gebäuden = value;
                OnPropertyChanged(nameof(Gebäuden));
            }
        }

        /// <summary>
        /// Setting a different building starts the chain GebäudeChanged → FillWohnungen → Wohnung
        /// setter → FillZählern. Assigning an equal value does nothing, which is why
        /// GebäudenManager_Updated calls GebäudeChanged directly.
        /// </summary>
        public Gebäude Gebäude
        {
            get { return _gebäude; }
            set
            {
                if (Equals(value, _gebäude)) return;
                _gebäude = value;
                OnPropertyChanged(nameof(Gebäude));

                try
                {
                    GebäudeChanged();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }
        }

        public ObservableCollection<Wohnung> Wohnungen
        {
            get { return _wohnungen; }
            set
            {
                if (Equals(value, _wohnungen)) return;
                _wohnungen = value;
                OnPropertyChanged(nameof(Wohnungen));
            }
        }

        /// <summary>
        /// WohnungVisible depends on this value, so its change is raised here as well, before the
        /// rows are reloaded.
        /// </summary>
        public Wohnung Wohnung
        {
            get { return _wohnung; }
            set
            {
                if (Equals(value, _wohnung)) return;
                _wohnung = value;
                OnPropertyChanged(nameof(Wohnung));
                OnPropertyChanged(nameof(WohnungVisible));

                try
                {
                    WohnungChanged();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }
        }

        public ObservableCollection<ZählerViewModel> Zählern
        {
            get { return _zählern; }
            set
            {
                if (Equals(value, _zählern)) return;
                _zählern = value;
                OnPropertyChanged(nameof(Zählern));
            }
        }

        /// <summary>
        /// Every assignment of a different row, including null, notifies ZählerChanged subscribers.
        /// </summary>
        public ZählerViewModel Zähler
        {
            get { return _zähler; }
            set
            {
                if (Equals(value, _zähler)) return;
                _zähler = value;
                OnPropertyChanged(nameof(Zähler));
                ZählerChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Order matters: the keys must be cached first, because FillGebäuden selects a building,
        /// and that cascade ends in FillZählern, which throws while _umlageschlüssels is null.
        /// </summary>
        public void Ini()
        {
            FillUmlageschlüssels();
            FillGebäuden();
        }

        /// <summary>
        /// The subscribed events are static, so they keep a reference to this instance until
        /// RemoveEvents runs.
        /// </summary>
        private void AddEvents()
        {
            Logger.Log("ZählernViewModel.AddEvents()");

            DatabaseFactory.DatabaseChanged += DatabaseFactory_DatabaseChanged;

            BaseManager<Zähler>.Inserted += ZählerManager_Inserted;
            BaseManager<Zähler>.Updated += ZählerManager_Updated;
            BaseManager<Zähler>.Deleted += ZählerManager_Deleted;
            BaseManager<Umlageschlüssel>.Deleted += UmlageschlüsselManager_Deleted;
            BaseManager<Umlageschlüssel>.Inserted += UmlageschlüsselManager_Inserted;
            BaseManager<Umlageschlüssel>.Updated += UmlageschlüsselManager_Updated;
            BaseManager<Gebäude>.Updated += GebäudenManager_Updated;
        }

        private void RemoveEvents()
        {
            Logger.Log("ZählernViewModel.RemoveEvents()");

            DatabaseFactory.DatabaseChanged -= DatabaseFactory_DatabaseChanged;

            BaseManager<Zähler>.Inserted -= ZählerManager_Inserted;
            BaseManager<Zähler>.Updated -= ZählerManager_Updated;
            BaseManager<Zähler>.Deleted -= ZählerManager_Deleted;
            BaseManager<Umlageschlüssel>.Deleted -= UmlageschlüsselManager_Deleted;
            BaseManager<Umlageschlüssel>.Inserted -= UmlageschlüsselManager_Inserted;
            BaseManager<Umlageschlüssel>.Updated -= UmlageschlüsselManager_Updated;
            BaseManager<Gebäude>.Updated -= GebäudenManager_Updated;
        }

        /// <summary>
        /// After a database switch every list is loaded again from the new database.
        /// </summary>
        private void DatabaseFactory_DatabaseChanged(object sender, EventArgs e)
        {
            Ini();
        }

        /// <summary>
        /// Reacts only when the updated building is the selected one. GebäudeChanged recomputes
        /// label, visibility and flats even though the selection reference did not change, and
        /// FillGebäuden then rebuilds the building list and may assign Gebäude again.
        /// </summary>
        private void GebäudenManager_Updated(object sender, EventArgs e)
        {
            Logger.Log("ZählernViewModel.GebäudenManager_Updated()");
            Logger.IndentLevel++;

            var gebäude = sender as Gebäude;
            if ((gebäude != null) && (Gebäude != null) && (gebäude.Id == Gebäude.Id))
            {
                GebäudeChanged();
                FillGebäuden();
            }

            Logger.IndentLevel--;
            Logger.Log("ZählernViewModel.GebäudenManager_Updated()-finisch");
        }

        /// <summary>
        /// No Id is passed, so after a deletion the list is reloaded without a selected row.
        /// </summary>
        private void ZählerManager_Deleted(object sender, EventArgs e)
        {
            FillZählern(null);
        }

        /// <summary>
        /// The sender is the updated Zähler entity; its row is selected again after the reload.
        /// </summary>
        private void ZählerManager_Updated(object sender, EventArgs e)
        {
            var manager = sender as Zähler;
            if (manager != null)
                FillZählern(manager.Id);
        }

        private void ZählerManager_Inserted(object sender, EventArgs e)
        {
            var zähler = sender as Zähler;
            if (zähler != null)
                FillZählern(zähler.Id);
        }

        /// <summary>
        /// A key change can alter the consumption type and the key name shown in the rows, so both
        /// the cache and the rows are rebuilt. The Id is read first because FillZählern sets Zähler
        /// to null before reloading. With no row selected, nothing is refreshed here.
        /// </summary>
        private void UmlageschlüsselManager_Updated(object sender, EventArgs e)
        {
            if (Zähler != null)
            {
                var zählerId = Zähler.Original.Id;

                FillUmlageschlüssels();
                FillZählern(zählerId);
            }
        }

        /// <summary>
        /// Only the cache is refreshed; the rows already shown keep the key data they were built
        /// with.
        /// </summary>
        private void UmlageschlüsselManager_Inserted(object sender, EventArgs e)
        {
            FillUmlageschlüssels();
        }

        private void UmlageschlüsselManager_Deleted(object sender, EventArgs e)
        {
            FillUmlageschlüssels();
        }

        /// <summary>
        /// A null Id or an Id not found among the loaded buildings leaves the selection as it is;
        /// Gebäuden must already be filled by Ini.
        /// </summary>
        public void SetGebäude(int? gebäudeId)
        {
            if (gebäudeId == null) return;

            var gebäude = Gebäuden.FirstOrDefault(x => x.Id == gebäudeId.Value);
            if (gebäude != null)
            {
                Gebäude = gebäude;
            }
        }

        /// <summary>
        /// Picks the help topic by mode.
        /// </summary>
        public HilfeId GetHilfeId()
        {
            return IstZähler ? HilfeId.Zählern : HilfeId.Kostenumlagen;
        }

        /// <summary>
        /// Only unsubscribes from the static events.
        /// </summary>
        public void Dispose()
        {
            RemoveEvents();
        }

        /// <summary>
        /// Deletion is a state change: the entity is marked Deleted and handed to Update. This
        /// method does not reload the list itself. It throws if no row is selected.
        /// </summary>
        public void ZählerLöschen()
        {
            if (Zähler == null)
                throw new NullReferenceException(nameof(Zähler));

            var zähler = Zähler.Original;

            zähler.EditState = EditState.Deleted;

            var zählerManager = new ZählerManager(_database);
            zählerManager.Update(zähler);
        }

        /// <summary>
        /// Returns null when no flats are loaded or the Id is not among them.
        /// </summary>
        public string GetWohnungBezeichnung(int wohnungId)
        {
            var wohnung = Wohnungen?.FirstOrDefault(x => (x != null) && (x.Id == wohnungId));
            return wohnung?.BezeichnungMitNummer;
        }

        /// <summary>
        /// Either returns true or throws an ApplicationException carrying the message for the user;
        /// it never returns false. Example: a building with BenutzeGlobalWmz, flat "&lt;Alle&gt;"
        /// (Id 0) and Verbrauchsart.Strom gives istGlobaleWmz false and throws "Wählen Sie bitte
        /// eine Wohnung!"; the same situation with Wärmezähler passes this check.
        /// </summary>
        public bool ZählerNeuDarf(Verbrauchsart verbrauchsart)
        {
            if (Gebäude == null)
                throw new NullReferenceException(nameof(Gebäude));
            if (Wohnung == null)
                throw new NullReferenceException(nameof(Wohnung));

            // Used only to word the error message below.
            var istGanzeGlobalWmz = Gebäude.BenutzeGlobalWmz;
            var istWmz = verbrauchsart == Verbrauchsart.Wärmezähler;
            var istGlobaleWmz = istWmz && Gebäude.BenutzeGlobalWmz;

            if ((Wohnung.Id == 0) && (!istGlobaleWmz))
                throw new ApplicationException("Wählen Sie bitte eine Wohnung!");

            if (verbrauchsart == Verbrauchsart.Wärmezähler)
            {
                // Heat meters may only be created for buildings whose distribution type is global
                // or per flat.
                if ((Gebäude.WwVerteilungTyp != WwVerteilungDb.WärmezählerGlobal) && (Gebäude.WwVerteilungTyp != WwVerteilungDb.WärmezählerProWohnung))
                    throw new ApplicationException("Anlage des Wärmezählers ist nur bei der Verteilung nach Wärmezähler erlaubt!");


                // Checks every entry of the building, independent of the selected flat and the
                // type filter.
                if (GibtEsEinGültigerWärmezähler())
                {
                    var globalWm = istGanzeGlobalWmz ? "globalen" : "";
                    throw new ApplicationException($"Die Eichfrist vom aktuellen {globalWm} Wärmezähler noch nicht erreicht. Eine Neuanlage ist erst möglich, wenn die Eichfrist überschritten ist.");
                }
            }

            return true;
        }

        /// <summary>
        /// Queries the database, not the rows shown, for heat-key entries whose calibration period
        /// has not expired. With a global heat meter it counts the entries without a flat,
        /// otherwise those of the selected flat. The Zählern null check requires that a list has
        /// been loaded at least once.
        /// </summary>
        private bool GibtEsEinGültigerWärmezähler()
        {
            if (Gebäude == null)
                throw new NullReferenceException(nameof(Gebäude));
            if (Zählern == null)
                throw new NullReferenceException(nameof(Zählern));
            if (Wohnung == null)
                throw new NullReferenceException(nameof(Wohnung));

            var manager = new ZählerManager(_database);
            var list = manager.SelectByGebäude(Gebäude.Id).FindAll(x => x != null
                                                     && x.UmlageschlüsselId == UmlageschlüsselIds.Wärmezähler
                                                     && !x.EichfristAbgelafuen);
            var gefilterteList = Gebäude.BenutzeGlobalWmz
                                     ? list.FindAll(x => x != null && x.WohnungId == null)
                                     : list.FindAll(x => x != null && x.WohnungId == Wohnung.Id);


            return gefilterteList.Count > 0;
        }

        private void GebäudeChanged()
        {
            // The label follows BenutzeGlobalWmz while the visibility follows the distribution
            // type; both are read independently from the building.
            Wärmezählerbezeichnung = (Gebäude?.BenutzeGlobalWmz ?? false) ? "Globaler Wärmezähler" : "Wärmezähler pro Wohnung";
            WärmezählerVisible = (Gebäude != null) && ((Gebäude.WwVerteilungTyp == WwVerteilungDb.WärmezählerGlobal) || (Gebäude.WwVerteilungTyp == WwVerteilungDb.WärmezählerProWohnung));

            // Runs even when no building is selected, so the rows are still cleared.
            FillWohnungen();
        }

        private void WohnungChanged()
        {
            FillZählern();
        }

        private void ZählertypFilterChanged()
        {
            FillZählern();
        }

        private void FillUmlageschlüssels()
        {
            var manager = new UmlageschlüsselManager(_database);
            _umlageschlüssels = manager.Select();
        }

        private void FillGebäuden()
        {
            var manager = new GebäudenManager(_database);
            var gebäudenList = manager.SelectSortiertAktive();

            Gebäuden = new ObservableCollection<Gebäude>(gebäudenList);

            if (Gebäuden.Count > 0)
                Gebäude = Global.GebäudeId == null
                    ? Gebäuden[0]
                    : Gebäuden.FirstOrDefault(x => (x != null) && (x.Id == Global.GebäudeId));
        }

        /// <summary>
        /// The flats are sorted, and a placeholder "&lt;Alle&gt;" is put in front of them. The
        /// first real flat is selected if one exists, otherwise the placeholder. If Gebäude is
        /// null, the old Wohnungen collection stays in place.
        /// </summary>
        private void FillWohnungen()
        {
            if (Gebäude != null)
            {
                var manager = new WohnungenManager(_database);
                var list = manager.SelectByGebäude(Gebäude.Id, false);

                list.Sort();

                // The placeholder gets no Id; FillZählern and WohnungVisible compare it against 0
                // to mean the whole building.
                list.Insert(0, new Wohnung { Bezeichnung = "<Alle>" });

                Wohnungen = new ObservableCollection<Wohnung>(list);
                Wohnung = list.Count > 1 ? Wohnungen[1] : Wohnungen[0];
            }

            // Needed because the Wohnung setter skips its reload when the new flat equals the old
            // one; when it does differ, the rows are loaded twice.
            WohnungChanged();
        }

        /// <summary>
        /// Clears the selection first so that no row from the old list stays selected. Flat Id 0
        /// loads the whole building. The distribution filter then works as follows: without
        /// heat-meter distribution, heat-key entries are dropped; with a global one, only heat-key
        /// entries without a flat remain; with a per-flat one, only heat-key entries with a flat
        /// remain. Other keys always pass.
        /// </summary>
        private void FillZählern(int? zählerId = null)
        {
            Zähler = null;

            if (Gebäude != null)
            {
                var manager = new ZählerManager(_database);
                var zählerList = Wohnung != null && Wohnung.Id != 0 ? manager.SelectByWohnung(Wohnung.Id) : manager.SelectByGebäude(Gebäude.Id);

                if ((Gebäude.WwVerteilungTyp != WwVerteilungDb.WärmezählerGlobal &&
                    Gebäude.WwVerteilungTyp != WwVerteilungDb.WärmezählerProWohnung))
                {
                    // Kostenumlage
                    zählerList = zählerList.FindAll(x => x != null && x.UmlageschlüsselId != UmlageschlüsselIds.Wärmezähler);
                }
                else if (Gebäude.WwVerteilungTyp == WwVerteilungDb.WärmezählerGlobal)
                {
                    // Kostenumlage && Wärmezähler Global
                    zählerList =
                        zählerList.FindAll(x =>
                                               x != null && ((x.UmlageschlüsselId != UmlageschlüsselIds.Wärmezähler) ||
                                               (x.UmlageschlüsselId == UmlageschlüsselIds.Wärmezähler && x.WohnungId == null)));
                }
                else if (Gebäude.WwVerteilungTyp == WwVerteilungDb.WärmezählerProWohnung)
                {
                    // Kostenumlage && Wärmezähler
                    zählerList = zählerList.FindAll(x => x != null && ((x.UmlageschlüsselId != UmlageschlüsselIds.Wärmezähler) || (x.WohnungId != null)));
                }


                // The mode and type filter are applied after the distribution filter, so both must
                // accept an entry for it to be shown.
                var filteredZählerList = GetGefiltert(zählerList);

                if (Wohnungen == null)
                    throw new NullReferenceException(nameof(Wohnungen));
                if (_umlageschlüssels == null)
                    throw new NullReferenceException(nameof(_umlageschlüssels));

                // Each row gets the Nummer of its flat; building-level entries and entries whose
                // flat is missing from Wohnungen get null.
                var list = ZählerViewModel.GetList(filteredZählerList, Wohnungen.ToList(), _umlageschlüssels);

                list.Sort();

                Zählern = new ObservableCollection<ZählerViewModel>(list);
                // Reselects by entity Id; if the entry was filtered out, Zähler stays null.
                if (zählerId != null)
                {
                    Zähler = Zählern.FirstOrDefault(x => (x != null) && (x.Original.Id == zählerId.Value));
                }
            }
        }

        [NotNull]
        private List<Zähler> GetGefiltert([NotNull]List<Zähler> list)
        {
            ZählerManager.FillVerbrauchsart(list, _umlageschlüssels);

            if (IstZähler)
            {
                switch (ZählertypFilter)
                {
                    case ZählertypFilter.Heizung:
                        return list.FindAll(x => x != null && x.Verbrauchsart == Verbrauchsart.Heizung);
                    case ZählertypFilter.Wärmezähler:
                        return list.FindAll(x => x != null && x.Verbrauchsart == Verbrauchsart.Wärmezähler);
                    case ZählertypFilter.Strom:
                        return list.FindAll(x => x != null && x.Verbrauchsart == Verbrauchsart.Strom);
                    case ZählertypFilter.Wasser:
                        return list.FindAll(x => x != null && (x.Verbrauchsart == Verbrauchsart.Warmwasser || x.Verbrauchsart == Verbrauchsart.Kaltwasser));
                    case ZählertypFilter.Benutzerdefiniert:
                        return list.FindAll(x => x != null && x.Verbrauchsart == Verbrauchsart.Benutzerdefiniert);
                    default:
                        return list.FindAll(x => x != null && x.Verbrauchsart != Verbrauchsart.Kostenumlage);
                }
            }

            return list.FindAll(x => x != null && x.Verbrauchsart == Verbrauchsart.Kostenumlage);
        }

        #endregion

        #region ZählerViewModel
        /// <summary>
        /// Read-only row wrapper that exposes entity values for display; the type text comes from
        /// the key's Verbrauchsart, not from the entity.
        /// </summary>
        public class ZählerViewModel : IComparable<ZählerViewModel>
        {
            #region Fields

            [NotNull]
            private readonly Zähler _zähler;

            #endregion

            #region Constructors
            /// <summary>
            /// wohnungBezeichnung is the flat Nummer passed by GetList and may be null.
            /// </summary>
            public ZählerViewModel([NotNull]Zähler zähler, string wohnungBezeichnung, [NotNull] Umlageschlüssel umlageschlüssel)
            {
                _zähler = zähler;
                Umlageschlüssel = umlageschlüssel;

                Wohnung = wohnungBezeichnung;
                Zählertyp = umlageschlüssel.Verbrauchsart.ToString();
            }

            #endregion

            #region Properties

            [NotNull]
            public Zähler Original => _zähler;
            public string Wohnung { get;  }
            public string Zählertyp { get;  }
            public string UmlageschlüsselName => Umlageschlüssel.Bezeichnung;
            public string Nummer => _zähler.Nummer;
            public string Bezeichnung => _zähler.Bezeichnung;
            public string Montageort => _zähler.Montageort;
            /// <summary>
            /// True only for the ZählerArt fortlaufend.
            /// </summary>
            public bool Kumulierend => _zähler.Art == ZählerArt.fortlaufend;
            public bool Inaktiv => _zähler.Inaktiv;
            public DateTime? Einbaudatum => _zähler.Einbaudatum;
            public double Anfangsbestand => _zähler.Anfangsstand;
            public double Umrechnungsfaktor => _zähler.Umrechnungsfaktor;
            public DateTime? Eichfrist => _zähler.EichfristAblauf;
            public string Status => _zähler.EichfristText;
            /// <summary>
            /// Green only for the exact text "Ok"; any other status, including null, is red.
            /// </summary>
            public Brush EichfristTextColor => _zähler.EichfristText == "Ok" ? Brushes.Green : Brushes.Red;
            public DateTime? InaktivAb => _zähler.InaktivAb;
            public string Bemerkung => _zähler.Bemerkung;
            [NotNull]
            public Umlageschlüssel Umlageschlüssel { get; }


            #endregion

            #region Static Methods

            [NotNull]
            public static List<ZählerViewModel> GetList(
                [NotNull] List<Zähler> zählern,
                [NotNull]List<Wohnung> wohnungen,
                [NotNull]List<Umlageschlüssel> umlageschlüsseln)
            {

                var result = new List<ZählerViewModel>();
                foreach (var zähler in zählern.Where(x => x != null))
                {
                    var wohnung = wohnungen.Find(x => (x != null) && (x.Id == zähler.WohnungId));
                    var umlageschlüssel = umlageschlüsseln.Find(x => x?.Id == zähler.UmlageschlüsselId);
                    if (umlageschlüssel == null)
                    {
                        throw new NullReferenceException($"Schlüssel mit id={zähler.UmlageschlüsselId} wurde nicht gefunden!");
                    }
                    result.Add(new ZählerViewModel(zähler, wohnung?.Nummer, umlageschlüssel));

                }



                return result;
            }
            #endregion
            #region Implementation of IComparable<in ZählerViewModel>

            /// <summary>
            /// Orders rows by flat text, then by name, using current-culture comparison;
            /// string.Compare sorts null before any string, so rows without a flat come first.
            /// </summary>
            public int CompareTo([NotNull]ZählerViewModel other)
            {
                var result = string.Compare(Wohnung, other.Wohnung, StringComparison.CurrentCulture);
                if (result == 0)
                {
                    result = string.Compare(Bezeichnung, other.Bezeichnung, StringComparison.CurrentCulture);
                }

                return result;
            }
            #endregion
        }
        #endregion
    }
}
