/*
 * Builds a list report of buildings. It shows either the single building for a given id or the
 * manager's sorted list of active buildings. Each building is wrapped in a Slave that exposes its
 * display fields. GetData opens its own connection and always returns exactly one Master that
 * holds all rows. Unlike the other report tasks, this one never calls SaveData, and its types are
 * not marked Serializable.
 */
using System.Collections.Generic;
using Lib.Annotations;

using Lib.DB;
using System.Linq;
using System;
using Lib.Enums;
using Lib.Manager;

namespace Lib.Reports.Gebäuden
{
    public class GebäudenTask : BaseAbrechnungTask
    {
        #region OverRides

        /// <summary>
        /// This distinct name keeps the file apart from the other tasks' files, although this class
        /// itself never saves or reads data.
        /// </summary>
        protected override string GetFileName()
        {
            return "GebäudenTask.bin";
        }
        #endregion

        /// <summary>
        /// Liefert die Liste für den Report
        /// </summary>
        /// 
        /// <returns>eine Liste</returns>
        [NotNull]
        public List<Master> GetData(int? gebäudeId)
        {
            List<Master> data;

            // lesen der Daten aus der DB
            using (Database db = DatabaseFactory.CreateDatabase())
            {
                db.Open();

                data = this.GetData_(db, gebäudeId);
            }

            return data;
        }

        #region Methods

        [NotNull]
        public List<Master> GetData_(Database db, int? gebäudeId)
        {
            GebäudenManager gebäudenManager = new GebäudenManager(db);

            List<Model.Gebäude> lstGebäude;
            // When an id is given, only that building is listed and the sorted list of active
            // buildings is not used.
            if (gebäudeId != null)
            {
                lstGebäude = new List<Model.Gebäude>();
                lstGebäude.Add(gebäudenManager.Select((int) gebäudeId, false));
            }
            else
            {
                lstGebäude = gebäudenManager.SelectSortiertAktive();
            }
            
            List<Slave> lstSlave = lstGebäude.Select(x => new Slave(x)).ToList();

            // There is always exactly one Master, even when no building is found; its Slave list
            // is then empty.
            List<Master> lstMasters = new List<Master>{
                new Master {Slave = lstSlave}
            };

            return lstMasters;
        }

        #endregion
    }

    public class Master
    {
        public List<Slave> Slave { get; set; }
    }

    public class Slave
    {
        #region Fields

        [NotNull] private readonly Model.Gebäude _gebäude;

        #endregion

        #region Constructor

        public Slave([NotNull] Model.Gebäude gebäude)
        {
            _gebäude = gebäude;
        }

        #endregion

        #region Properties
        
        /// <summary>
        /// Bezeichnung and Nummer turn null into an empty string. Ort, Plz, Strasse and Notiz pass
        /// null through unchanged.
        /// </summary>
        public string Bezeichnung => _gebäude.Bezeichnung ?? "";

        public string BezeichnungMitNummer => _gebäude.BezeichnungMitNummer;

        /// <summary>
        /// These dates come from the building's separate running-cost and heating-cost billing
        /// periods.
        /// </summary>
        public DateTime NkPeriodeVon => _gebäude.AbrechnungsperiodeNebenkosten.Von;

        public DateTime NkPeriodeBis => _gebäude.AbrechnungsperiodeNebenkosten.Bis;

        public DateTime HkPeriodeVon => _gebäude.AbrechnungsperiodeHeizkosten.Von;

        public DateTime HkPeriodeBis => _gebäude.AbrechnungsperiodeHeizkosten.Bis;

        public string Nummer => _gebäude.Nummer ?? "";

        public string Ort => _gebäude.Ort;

        public string Plz => _gebäude.Plz;

        public string Strasse => _gebäude.Strasse;

        public int Baujahr => _gebäude.Baujahr;

        public bool DiffAbrZeitraume => _gebäude.DiffAbrZeiträume;

        public string Notiz => _gebäude.Notiz;

        /// <summary>
        /// The heating text is the description of WwVerteilungTyp, obtained through the
        /// GetDescription extension.
        /// </summary>
        public string Heizung => _gebäude.WwVerteilungTyp.GetDescription();
        #endregion
    }
}
