/*
 * Edits one Dokument: Pfad writes straight through to it, and the category list is loaded sorted
 * for selection. Save first checks the data and then stores the document only if its EditState
 * shows a change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels
{
    public class DokumentBearbeitenViewModel : BaseViewModel
    {
        private Dokument _dokument;
        private ObservableCollection<DokumentKategorie> _dokumentKategorien;

        /// <summary>
        /// Leaves Dokument null, so it must be assigned before Pfad or Save are used.
        /// </summary>
        public DokumentBearbeitenViewModel()
        { }

        public DokumentBearbeitenViewModel(Dokument dokument)
        {
            Dokument = dokument;

            List<DokumentKategorie> items = new DokumentKategorienManager(Global.Database).SelectSortiert();
            // ReSharper disable once AssignNullToNotNullAttribute
            DokumentKategorien = new ObservableCollection<DokumentKategorie>(items);
        }

        public Dokument Dokument
        {
            get { return _dokument; }
            set
            {
                if (Equals(value, _dokument))
                {
                    return;
                }
                _dokument = value;
                OnPropertyChanged(nameof(Dokument));
            }
        }

        /// <summary>
        /// Reads and writes the wrapped Dokument itself, so a change here is also visible through
        /// Dokument; only Pfad is announced.
        /// </summary>
        public string Pfad
        {
            get { return _dokument.Pfad; }
            set
            {
                if (value == _dokument.Pfad)
                {
                    return;
                }
                _dokument.Pfad = value;
                OnPropertyChanged(nameof(Pfad));
            }
        }

        public ObservableCollection<DokumentKategorie> DokumentKategorien
        {
            get { return _dokumentKategorien; }
            set
            {
                if (Equals(value, _dokumentKategorien))
                {
                    return;
                }
                _dokumentKategorien = value;
                OnPropertyChanged(nameof(DokumentKategorien));
            }
        }

        public void Save()
        {
            // DataOk throws before anything is stored, so data failing its checks does not reach
            // UpdateTrans.
            DataOk();
            Save_();
        }

        private void Save_()
        {
            // An Unchanged document is not written at all; any other state goes to UpdateTrans.
            if (_dokument.EditState != EditState.Unchanged)
            {
                new DokumentenManager(Global.Database).UpdateTrans(_dokument);
            }
        }

        private void DataOk()
        {
            string s = null;

            // The checks run in order and the first failure wins: empty path, then empty
            // Bezeichnung, then missing file; the disk is only consulted once both fields are
            // filled.
            if (String.IsNullOrEmpty(_dokument.Pfad))
            {
                s = "Bitte wählen Sie ein Dokument aus!";
            }
            else if (String.IsNullOrEmpty(_dokument.Bezeichnung))
            {
                s = "Bitte tragen Sie ein Kurzbezeichnung ein, um speichern zu können";
            }
            else
            {
                // ReSharper disable once AssignNullToNotNullAttribute
                if (File.Exists(_dokument.Pfad) == false)
                {
                    s = $"Datei '{_dokument.Pfad}' existiert nicht!";
                }
            }

            if (s != null)
            {
                throw new ApplicationException(s);
            }
        }
    }
}
