/*
 * Lets the user pick a building and the flats in it for a report, and hands the choice on as IDs.
 * The constructor loads the object types once, then fills the building list. It may preselect a
 * building, and setting Gebäude reloads the flat list through GetWohnungen. AlleWohnungen checks
 * or unchecks every loaded flat, and new lists start in the current AlleWohnungen state. DataOk
 * and GetAuswahl read the same selection: DataOk returns an error text or null, and GetAuswahl
 * returns the building ID and the checked flat IDs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;

namespace Lib.ViewModels
{
    public class GebäudeAuswahlViewModel : BaseViewModel
    {
        /// <summary>
        /// Rebuilt as a new list on each building change, never changed in place here.
        /// </summary>
        private BindingList<WohnungAuswahl> _wohnungen;
        private List<GebäudeViewModel> _gebäuden;
        private string _reportBezeichnung;
        private readonly Database _database;
        private GebäudeViewModel _gebäudeAusgewählt;
        private bool _alleWohnungen;
        private bool _wohnungenVisible;
        private bool _nurWohnungen;
        /// <summary>
        /// Cached in the constructor so that each rebuild of the flat list can fill in object types
        /// without a fresh query.
        /// </summary>
        private List<Objekttyp> _objekttypen;

        /// <summary>
        /// The order of steps matters: _nurWohnungen and _objekttypen must be set before
        /// GebäudenFüllen. Preselecting a building there runs GetWohnungen, which reads both
        /// fields.
        /// </summary>
        public GebäudeAuswahlViewModel(Database database, ReportType reportType, int? gebäudeId)
        {
            _database = database;
            ReportBezeichnung = reportType.GetDescription();
            WohnungenVisible = IstWohnungenAuswahlNotwendig(reportType);
            // Set before the buildings are filled, so the first flat list comes up with every
            // entry checked.
            AlleWohnungen = true;

            _nurWohnungen = reportType == ReportType.Abrechnungsinformation;

            _objekttypen = new ObjekttypManager(database).Select(); // speichern, daduch wird nicht immmer abgefragt

            GebäudenFüllen(gebäudeId);
        }

        /// <summary>
        /// Loads no data: _database stays unset and the lists stay null.
        /// </summary>
        public GebäudeAuswahlViewModel()
        {
            WohnungenVisible = true;
        }

        /// <summary>
        /// Only these four report types show the flat list. For any other type the list is still
        /// filled but hidden.
        /// </summary>
        private static bool IstWohnungenAuswahlNotwendig(ReportType reportType)
        {
            switch (reportType)
            {
                case ReportType.Einzelabrechnung:
                case ReportType.Mieterabrechnung:
                case ReportType.HaushaltsnaheDienstleistungen:
                case ReportType.Abrechnungsinformation:
                    return true;
                default:
                    return false;
            }
        }

        public GebäudeViewModel Gebäude
        {
            get => _gebäudeAusgewählt;
            set
            {
                // GebäudeViewModel defines no Equals override here, so only the same instance
                // skips the reload.
                if (Equals(value, _gebäudeAusgewählt))
                {
                    return;
                }

                _gebäudeAusgewählt = value;
                OnPropertyChanged(nameof(Gebäude));

                // Replaces the whole flat list, which drops any manual checks made for the
                // previous building.
                WohnungenFüllen();
            }
        }

        public bool WohnungenVisible
        {
            get => _wohnungenVisible;
            set
            {
                if (value == _wohnungenVisible)
                {
                    return;
                }

                _wohnungenVisible = value;
                OnPropertyChanged(nameof(WohnungenVisible));
            }
        }

        public string ReportBezeichnung
        {
            get => _reportBezeichnung;
            set
            {
                if (value == _reportBezeichnung)
                {
                    return;
                }

                _reportBezeichnung = value;
                OnPropertyChanged(nameof(ReportBezeichnung));
            }
        }

        public List<GebäudeViewModel> Gebäuden
        {
            get => _gebäuden;
            set
            {
                if (Equals(value, _gebäuden))
                {
                    return;
                }

                _gebäuden = value;
                OnPropertyChanged(nameof(Gebäuden));
            }
        }

        public BindingList<WohnungAuswahl> Wohnungen
        {
            get => _wohnungen;
            set
            {
                if (Equals(value, _wohnungen))
                {
                    return;
                }

                _wohnungen = value;
                OnPropertyChanged(nameof(Wohnungen));
            }
        }

        public bool AlleWohnungen
        {
            get => _alleWohnungen;
            set
            {
                if (value == _alleWohnungen)
                {
                    return;
                }

                _alleWohnungen = value;
                OnPropertyChanged(nameof(AlleWohnungen));

                // Pushes the new state onto every loaded flat. Unchecking a single flat does not
                // change this flag back.
                AuswahlSetzen(_alleWohnungen);
            }
        }

        /// <summary>
        /// Returns null when the selection is usable, otherwise a message for the user. Example: a
        /// building is chosen but all its flats are unchecked, so the second message is returned.
        /// </summary>
        public string DataOk()
        {
            GebäudeWohnungen gw = GetAuswahl();
            if (!gw.GebäudeId.HasValue)
            {
                return "Mit der Auswertung kann nicht fortgefahren werden." + Environment.NewLine +
                       "Bitte wählen Sie ein Gebäude aus.";
            }

            if (gw.WohnungenIds.Count == 0)
            {
                return "Mit der Auswertung kann nicht fortgefahren werden." + Environment.NewLine +
                       "Die Auswertung " + ReportBezeichnung + " kann nur durchgeführt werden, wenn mindestens 1 Wohnung ausgewählt ist.";
            }

            return null;
        }

        [NotNull]
        public GebäudeWohnungen GetAuswahl()
        {
            GebäudeWohnungen gw = new GebäudeWohnungen();

            if (Gebäude != null)
            {
                gw.GebäudeId = Gebäude.Id;
            }

            gw.WohnungenIds = GetSelectedWohnungen();

            return gw;
        }

        [NotNull]
        private List<int> GetSelectedWohnungen()
        {
            List<int> ret = new List<int>();
            if (Wohnungen != null)
            {
                foreach (WohnungAuswahl auswahl in Wohnungen)
                {
                    if (auswahl.Ausgewählt)
                    {
                        ret.Add(auswahl.Id);
                    }
                }
            }

            return ret;
        }

        private void AuswahlSetzen(bool auswählen)
        {
            if (Wohnungen != null)
            {
                foreach (WohnungAuswahl aw in Wohnungen)
                {
                    aw.Ausgewählt = auswählen;
                }
            }
        }

        private void GebäudenFüllen(int? gebäudeId)
        {
            // Only the active buildings, in the order the manager returns them.
            List<GebäudeViewModel> gebäuden = GebäudeViewModel.GetList(new GebäudenManager(_database).SelectSortiertAktive());
            Gebäuden = gebäuden;

            if (Gebäuden != null)
            {
                // A single building is always preselected and any passed gebäudeId is ignored.
                // With more buildings, an ID that matches none leaves nothing selected.
                if (Gebäuden.Count == 1)
                {
                    Gebäude = Gebäuden[0];
                }
                else if (gebäudeId.HasValue)
                {
                    GebäudeViewModel g = Gebäuden.Find(x => x != null && x.Id == gebäudeId.Value);
                    if (g != null)
                    {
                        Gebäude = g;
                    }
                }
            }
        }

        private void WohnungenFüllen()
        {
            Wohnungen = GetWohnungen();
        }

        private BindingList<WohnungAuswahl> GetWohnungen()
        {
            BindingList<WohnungAuswahl> ret = new BindingList<WohnungAuswahl>();
            // New entries take the current "all" state, so unchecking "all" and then switching
            // buildings gives a list with nothing checked.
            bool alleAuswählen = _alleWohnungen;

            if (Gebäude != null)
            {
                List<Wohnung> wohnungen = new WohnungenManager(_database).SelectByGebäude(Gebäude.Id,false);
                // The object types must be filled in before the IstWohnung filter and the sort
                // below read them.
                WohnungenManager.KomplettiereObjekttypen(wohnungen, _objekttypen);
                // Uses the ordering that Wohnung itself defines.
                wohnungen.Sort();

                foreach (var wohnung in wohnungen)
                {
                    // For Abrechnungsinformation, entries whose IstWohnung is false are left out.
                    // Every other report keeps all entries.
                    if (!_nurWohnungen || wohnung.IstWohnung)
                    {
                        ret.Add(new WohnungAuswahl(wohnung, alleAuswählen));
                    }
                }
            }

            return ret;
        }
    }
}
