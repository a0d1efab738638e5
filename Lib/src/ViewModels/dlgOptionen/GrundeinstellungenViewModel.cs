/*
 * View model for the basic-settings dialog. The constructor opens a database, loads system data
 * and reminder fees, and copies configuration values from Global.Konfig into bindable properties.
 * Save writes those values back to Konfig and updates each of the two records only when its
 * EditState is not Unchanged. Each setter raises a change notification only when the value
 * actually differs. The start screen is held as an int that matches the values in StartmaskenList.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Extensions;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.dlgOptionen
{
    public class GrundeinstellungenViewModel : BaseViewModel
    {
        private bool                 _dashboardFree;
        private bool                 _useWord;
        private int                  _startmaske;
        private int _zahlungsziel;
        private OptionenTabs _selectedTab;
        private List<ComboValue> _startmaskenList;
        private bool _fensterSpeichern;

        public GrundeinstellungenViewModel()
        {
            // The connection is used only for loading and is disposed when the constructor
            // finishes.
            using (var db = DatabaseFactory.CreateDatabase())
            {
                db.Open();
                Systemdata = new SystemdataManager(db).SelectById();
                Mahngebühren = new MahngebührenManager(db).SelectById();
                // The list is built before Startmaske is assigned, so a combo bound to both
                // already has its options when the selection arrives.
                StartmaskenList = GetStartmaskenList();
                UseWord = Global.Konfig.UseWord;
                FensterSpeichern = Global.Konfig.FensterSpeichern;
                // A stored Terminplaner choice becomes Dashboard when the planner is not allowed,
                // so the selection does not point at an option that GetStartmaskenList omitted.
                Startmaske = (int)GetStartmaske(Global.Konfig.Startmaske);
                Zahlungsziel = Global.Konfig.MieterabrechnungZahlungsziel;
            }
        }

        /// <summary>
        /// Each option pairs the enum's int value with a display label. Terminplaner is added only
        /// when the planner is allowed.
        /// </summary>
        private List<ComboValue> GetStartmaskenList()
        {
            var list = new List<ComboValue>();
            list.Add(new ComboValue(((int)Startmasken.Keine), "Keine"));
            list.Add(new ComboValue(((int)Startmasken.Aktuelles), "Aktuelles"));
            list.Add(new ComboValue(((int)Startmasken.Arbeitshilfen), "Arbeitshilfen"));
            list.Add(new ComboValue(((int)Startmasken.Dashboard), "Dashboard"));
            if(TerminplanerHelper.TerminplanerErlaubt())
            {
                list.Add(new ComboValue(((int)Startmasken.Terminplaner), "Terminplaner"));
            }
            return list;
        }

        private Startmasken GetStartmaske(Startmasken startmaske)
        {
            var maske = startmaske;
            if(startmaske == Startmasken.Terminplaner && !TerminplanerHelper.TerminplanerErlaubt())
            {
                maske = Startmasken.Dashboard;
            }

            return maske;
        }

        /// <summary>
        /// Only the Allgemein tab has a help page. Mahnwesen and Mieterabrechnung map to Nichts,
        /// and any other tab throws.
        /// </summary>
        public HilfeId GetHilfeId()
        {
            switch(SelectedTab)
            {
                case OptionenTabs.Allgemein: return HilfeId.OptionenAllgemein;
                case OptionenTabs.Mahnwesen: return HilfeId.Nichts;
                case OptionenTabs.Mieterabrechnung: return HilfeId.Nichts;
                default: throw new ApplicationException("Für die Seite existiert keine Hilfe!");
            }
        }

        public OptionenTabs SelectedTab
        {
            get => _selectedTab;
            set
            {
                if(Equals(value, _selectedTab))
                {
                    return;
                }

                _selectedTab = value;
                OnPropertyChanged(nameof(SelectedTab));
            }
        }

        /// <summary>
        /// Both records are set once in the constructor and are edited through their own
        /// properties. Save checks their EditState to decide whether to write them.
        /// </summary>
        [NotNull]
        public Mahngebühren Mahngebühren { get; }

        [NotNull]
        public Systemdata Systemdata { get; }

        public List<ComboValue> StartmaskenList
        {
            get => _startmaskenList;
            set
            {
                // Equals compares list references here, so assigning a new list with the same
                // items still raises a notification.
                if(Equals(value, _startmaskenList))
                {
                    return;
                }

                _startmaskenList = value;
                OnPropertyChanged(nameof(StartmaskenList));
            }
        }

        public int Startmaske
        {
            get => _startmaske;
            set
            {
                if(value == _startmaske)
                {
                    return;
                }

                _startmaske = value;
                OnPropertyChanged(nameof(Startmaske));
            }
        }

        public bool UseWord
        {
            get => _useWord;
            set
            {
                if(value == _useWord)
                {
                    return;
                }

                _useWord = value;
                OnPropertyChanged(nameof(UseWord));
            }
        }

        public bool FensterSpeichern
        {
            get => _fensterSpeichern;
            set
            {
                if(value == _fensterSpeichern)
                {
                    return;
                }

                _fensterSpeichern = value;
                OnPropertyChanged(nameof(FensterSpeichern));
            }
        }

        public bool DashboardFree
        {
            get => _dashboardFree;
            set
            {
                if(value == _dashboardFree)
                {
                    return;
                }

                _dashboardFree = value;
                OnPropertyChanged(nameof(DashboardFree));
            }
        }

        public int Zahlungsziel
        {
            get => _zahlungsziel;
            set
            {
                if(value == _zahlungsziel)
                {
                    return;
                }

                _zahlungsziel = value;
                OnPropertyChanged(nameof(Zahlungsziel));
            }
        }

        /// <summary>
        /// Opens a separate connection just for the write and disposes it afterwards.
        /// </summary>
        public void Save()
        {
            using (var db = DatabaseFactory.CreateDatabase())
            {
                db.Open();
                Save(db);
            }
        }

        private void Save(Database db)
        {
            // The configuration values are written every time, whether or not they changed.
            Global.Konfig.UseWord = UseWord;
            Global.Konfig.FensterSpeichern = FensterSpeichern;
            // The int is cast back to the enum without checking that it is a defined value.
            Global.Konfig.Startmaske = (Startmasken)Startmaske;
            Global.Konfig.MieterabrechnungZahlungsziel = Zahlungsziel;
            // A record whose EditState is Unchanged is skipped, so an unedited dialog issues no
            // record updates.
            if(Systemdata.EditState != EditState.Unchanged)
            {
                new SystemdataManager(db).Update(Systemdata);
            }
            if(Mahngebühren.EditState != EditState.Unchanged)
            {
                new MahngebührenManager(db).Update(Mahngebühren);
            }
        }
    }
}
