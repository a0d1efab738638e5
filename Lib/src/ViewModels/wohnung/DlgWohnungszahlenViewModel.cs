/*
 * Backs a dialog that lists, adds, deletes and saves dated figures of one WohnungszahlTyp for one
 * Wohnung. The constructor fixes the type, derives the title and the count-column header from it,
 * reads the Wohnung's name and fills the grid from the database. New and edited rows are
 * recognised by their EditState. Deleted rows that already exist in the database are marked
 * Deleted and kept in a separate list, because they are no longer in the grid. Speichern merges
 * both into one change list, rejects duplicate Ab dates, sends everything in one UpdateTrans call
 * and then reloads the grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.wohnung
{
    public class DlgWohnungszahlenViewModel : BaseViewModel  
    {
        [NotNull]
        private readonly Database              _database       ;
        /// <summary>
        /// Fixed for the dialog's lifetime. It selects the title, the column header, the error
        /// wording, which rows FillGrid keeps and the Typ given to new rows.
        /// </summary>
        private readonly WohnungszahlTyp       _wohnungszahlTyp;
        [NotNull]
        private readonly List<Wohnungszahl>    _removedList    ;
        private          string                _bezeichnung    ;
        private          ObservableCollection<Wohnungszahl> _wohnungszahlen;
        private          Wohnungszahl          _wohnungszahl;
        private Wohnungszahl                   _wohnungszahlActive;
        private          string                _title;
        private          string                _anzahlBezeichnung;

        /// <summary>
        /// Throws NullReferenceException when Global.Database is null or when no Wohnung with the
        /// given id exists.
        /// </summary>
        public DlgWohnungszahlenViewModel(int wohnungId, WohnungszahlTyp typ)
        {
            Title               = GetTitle(typ);
            _database           = Global.Database ?? throw new NullReferenceException("Global.Database");
            _removedList        = new List<Wohnungszahl>();
            _wohnungszahlTyp    = typ;
            WohnungId           = wohnungId;

            Wohnung wohnung     = new WohnungenManager(_database).Select(wohnungId, false);
            if (wohnung == null)
            {
                throw new NullReferenceException($"Wohnung mit Id={wohnungId} wurde nicht gefunden!");
            }

            Bezeichnung         = wohnung.Bezeichnung;
            AnzahlBezeichnung   = GetBezeichnungSpalteAnzahl(typ);
            FillGrid();
        }

        /// <summary>
        /// Any type not listed here gets the title "nichts".
        /// </summary>
        private string GetTitle(WohnungszahlTyp typ)
        {
            switch (typ)
            {
                case WohnungszahlTyp.Personentage:
                    return "Personenzahlen";
                
                case WohnungszahlTyp.Aufzug:
                    return "Aufzug";

                case WohnungszahlTyp.Zimmer:
                    return "Zimmerzahl";

                case WohnungszahlTyp.UmbauterRaum:
                    return "umbauter Raum";
                
                case WohnungszahlTyp.Wohnfläche:
                    return "Wohnfläche";

                case WohnungszahlTyp.AnzahlWasserzähler:
                    return "Wasserzähler";

                case WohnungszahlTyp.BeheizteFläche:
                    return "beheizte Fläche";

                case WohnungszahlTyp.Miteigentumsanteil:
                    return "Miteigentumsanteil";

                case WohnungszahlTyp.AnzahlHkvZähler:
                    return "Anzahl HKVZähler";

                default:
                    return "nichts";
            }
        }

        /// <summary>
        /// Header for the count column. Apart from Personentage, Aufzug and Zimmer, it matches the
        /// title; unlisted types give "nichts".
        /// </summary>
        private string GetBezeichnungSpalteAnzahl(WohnungszahlTyp typ)
        {
            switch (typ)
            {
                case WohnungszahlTyp.Personentage:
                    return "Anzahl Personen";
                
                case WohnungszahlTyp.Aufzug:
                    return "Aufzugsnutzung";

                case WohnungszahlTyp.Zimmer:
                    return "Zimmeranzahl";

                case WohnungszahlTyp.UmbauterRaum:
                    return "umbauter Raum";
                
                case WohnungszahlTyp.Wohnfläche:
                    return "Wohnfläche";

                case WohnungszahlTyp.AnzahlWasserzähler:
                    return "Wasserzähler";

                case WohnungszahlTyp.BeheizteFläche:
                    return "beheizte Fläche";

                case WohnungszahlTyp.Miteigentumsanteil:
                    return "Miteigentumsanteil";

                case WohnungszahlTyp.AnzahlHkvZähler:
                    return "Anzahl HKVZähler";

                default:
                    return "nichts";
            }
        }

        /// <summary>
        /// The two flags are always opposites and are computed from the fixed type on each read.
        /// </summary>
        public bool IstAufzug    => _wohnungszahlTyp == WohnungszahlTyp.Aufzug;
        public bool KeinAufzug   => !IstAufzug;

        public string Title { get => _title; set
            {
                if (value == _title) return;
                _title = value;
                OnPropertyChanged("Title");
            }   
        }

        public string AnzahlBezeichnung { get => _anzahlBezeichnung; set
        {
            if (value == _anzahlBezeichnung) return;
            _anzahlBezeichnung = value;
            OnPropertyChanged("AnzahlBezeichnung");
        }
        }

        public int  WohnungId { get; }

        public string Bezeichnung
        {
            get => _bezeichnung;
            set
            {
                if (value == _bezeichnung) return;
                _bezeichnung = value;
                OnPropertyChanged("Bezeichnung");
            }
        }

        public ObservableCollection<Wohnungszahl> Wohnungszahlen
        {
            get => _wohnungszahlen;
            set
            {
                if (Equals(value, _wohnungszahlen)) return;
                _wohnungszahlen = value;
                OnPropertyChanged("Wohnungszahlen");
            } 
        }

        public Wohnungszahl Wohnungszahl
        {
            get => _wohnungszahl;
            set
            {
                if (Equals(value, _wohnungszahl)) return;
                _wohnungszahl = value;
                OnPropertyChanged("Wohnungszahl");
            }
        }

        public Wohnungszahl WohnungszahlActive
        {
            get => _wohnungszahlActive;
            set
            {
                if (Equals(value, _wohnungszahlActive)) return;
                _wohnungszahlActive = value;
                OnPropertyChanged("WohnungszahlActive");
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Falls back to WohnungszahlActive when no row is set in Wohnungszahl, and throws an
        /// ApplicationException when both are null. Nothing changes unless AntwortIstPositiv
        /// confirms the question.
        /// </summary>
        public void Löschen()
        {
            if (Wohnungszahl == null && WohnungszahlActive != null)
            {
                Wohnungszahl = WohnungszahlActive;
            }

            if (Wohnungszahl == null)
            {
                throw new ApplicationException("Wählen Sie bitte eine Zeile aus!");
            }

            // The :d format prints Ab as a short date in the current culture.
            string question = $"Soll die '{Title}' am {Wohnungszahl.Ab:d} wirklich gelöscht werden?";
            if (AntwortIstPositiv(question, "'" + Title + "' löschen"))
            {
                // A row still in state New was never saved, so removing it from the grid is
                // enough. Every other row must be remembered as Deleted, or Speichern would never
                // remove it from the database.
                if (Wohnungszahl.EditState != EditState.New)
                {
                    Wohnungszahl.EditState = EditState.Deleted;
                    _removedList.Add(Wohnungszahl);
                }
                Wohnungszahlen.Remove(Wohnungszahl);
            }
        }

        /// <summary>
        /// The new row is dated today, added to the grid and selected. If another row already has
        /// today's Ab, the next Speichern rejects the pair in DataOk.
        /// </summary>
        public Wohnungszahl AddWohnungszahl()
        {
            Wohnungszahl wohnungszahl = new Wohnungszahl()
            {
                WohnungId = WohnungId,
                Ab        = DateTime.Today,
                Typ       = _wohnungszahlTyp
            };
            Wohnungszahlen.Add(wohnungszahl);
            Wohnungszahl = wohnungszahl;

            return wohnungszahl;
        }

        /// <summary>
        /// True when any row in the grid is not Unchanged or any removed row is waiting to be
        /// deleted.
        /// </summary>
        public bool DataChanged()
        {
            return GetChangeList()
                  .Count > 0;
        }

        /// <summary>
        /// Does nothing when there are no changes. DataOk throws instead of returning false, so
        /// invalid input leaves the grid and _removedList as they are. After a successful save, the
        /// removed list is emptied and the rows are replaced by ones re-read from the database.
        /// </summary>
        public void Speichern()
        {
            List<Wohnungszahl> changeList = GetChangeList();

            if (changeList.Count > 0)
            {
                if (DataOk())
                {
                    new WohnungszahlenManager(_database).UpdateTrans(changeList);
                    _removedList.Clear();
                    FillGrid();
                }
            }
        }

        private bool DataOk()
        {
            // Checks every row against all rows by exact Ab value, so the check is quadratic. For
            // example, two rows both with Ab 01.03. give a count of 2, and the exception names
            // that date. Rows deleted earlier are no longer in the grid and so take no part in the
            // check.
            List<Wohnungszahl> list = Wohnungszahlen.ToList();
            foreach (Wohnungszahl wohnungszahl in list)
            {
                if (list.FindAll(x => x != null && x.Ab == wohnungszahl.Ab)
                        .Count > 1)
                {
                    throw new ApplicationException($"Eine {GetBezeichnungFehlermeldung()} existiert bereits zu dem Datum {wohnungszahl.Ab:d}. Bitte korrigieren Sie Ihre Eingaben.");
                }
            }

            return true;
        }

        /// <summary>
        /// Supplies the noun used in the duplicate-date message; unlisted types give "nichts".
        /// </summary>
        private string GetBezeichnungFehlermeldung()
        {
            switch (_wohnungszahlTyp)
            {
                case WohnungszahlTyp.Personentage:
                    return "Anzahl der Personen";
                
                case WohnungszahlTyp.Aufzug:
                    return "Angabe zur Aufzugsnutzung";

                case WohnungszahlTyp.Zimmer:
                    return "Zimmeranzahl";

                case WohnungszahlTyp.UmbauterRaum:
                    return "Angabe zum umbauten Raum";
                
                case WohnungszahlTyp.Wohnfläche:
                    return "Angabe zur Wohnfläche";

                case WohnungszahlTyp.AnzahlWasserzähler:
                    return "Angabe zu den Wasserzählern";

                case WohnungszahlTyp.BeheizteFläche:
                    return "Angabe zur beheizten Fläche";

                case WohnungszahlTyp.Miteigentumsanteil:
                    return "Angabe zu den Miteigentumsanteilen";

                case WohnungszahlTyp.AnzahlHkvZähler:
                    return "Angabe zur Anzahl HVK-Zähler";
                
                default:
                    return "nichts";
            }
        }

        private void FillGrid()
        {
            // SelectByWohnung returns rows of every type for the Wohnung; only the dialog's type
            // is kept. Sort then uses Wohnungszahl's own default comparison.
            List<Wohnungszahl> list = new WohnungszahlenManager(_database).SelectByWohnung(WohnungId)
                                                                          .FindAll(x => x.Typ == _wohnungszahlTyp);
            list.Sort();
            Wohnungszahlen = new ObservableCollection<Wohnungszahl>(list);
        }

        [NotNull]
        private List<Wohnungszahl> GetChangeList()
        {
            // Rows with any EditState other than Unchanged, null rows skipped, followed by every
            // removed row, which carries EditState Deleted.
            List<Wohnungszahl> list = Wohnungszahlen.ToList()
                                                    .FindAll(x => x != null && x.EditState != EditState.Unchanged);
            list.AddRange(_removedList);

            return list;
        }
    }
}
