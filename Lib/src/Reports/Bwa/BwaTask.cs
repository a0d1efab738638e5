/*
 * Builds the data for a business evaluation report of one building from an evaluation that has
 * already been computed, and keeps a copy that can be read back without a database. GetData opens
 * its own connection, passes it to GetData_, and hands the result to SaveData while the connection
 * is still open. GetTestData reads back the last saved list. The list holds at most one Master,
 * which carries the building, the system data, the period settings and the account lines as Slave
 * objects.
 */
using System.Collections.Generic;
using System.Linq;
using Lib.Abrechnung;
using Lib.Annotations;
using Lib.DB;
using Lib.Model;
using System;
using Lib.Extensions;

namespace Lib.Reports.Bwa
{
    public class BwaTask : BaseAbrechnungTask
    {
        #region Implementations

        /// <summary>
        /// Each report task overrides this with its own name, as GebäudenTask and
        /// HeizkostenauflistungTask do, so one report's data never collides with another's.
        /// </summary>
        protected override string GetFileName()
        {
            return "Bwa.bin";
        }

        #endregion

        /// <summary>
        /// Liefert die Liste für den Report
        /// </summary>
        /// 
        /// <returns>eine Liste</returns>
        [NotNull]
        public List<Master> GetData([NotNull] DruckOptionen druckOptionen, [NotNull] BwAuswertung abr)
        {
            List<Master> data;

            // lesen der Daten aus der DB
            using (Database db = DatabaseFactory.CreateDatabase())
            {
                db.Open();

                // GetData_ needs the opened connection because it loads the system data through a
                // manager built on it.
                data = GetData_(db, druckOptionen, abr);

                // sichern der Daten
                SaveData(data);
            }

            return data;
        }

        #region Test

        [NotNull]
        public List<Master> GetTestData()
        {
            // This is a direct cast, so a saved object of another type throws
            // InvalidCastException; null means nothing has been saved yet.
            List<Master> lstMasters = (List<Master>)ReadData();

            if (lstMasters == null) throw new ApplicationException(@"Bitte erst einmal den Report 'betriebswirtschaftliche Abrechnung' ausführen!");

            return lstMasters;
        }

        #endregion

        #region Methods

        [NotNull]
        private List<Master> GetData_(
            Database db,
            [NotNull] DruckOptionen druckOptionen, 
            [NotNull] BwAuswertung abr)
        {
            Model.Gebäude gebäude = abr.Gebäude;
            Model.Systemdata systemdata = new Manager.SystemdataManager(db).SelectById(null);

            List<Master> lstMaster = new List<Master>();
            
            // die Überschau
            List<Slave> lstSlaves = abr.Abrechnungsdaten
                .Where(x => x != null && Math.Abs(x.Saldo) > 0.0001)
                .OrderBy(x => x.TypString)
                .ThenBy(x => x.Bezeichnung)
                .Select(x => new Slave(x))
                .ToList();

            // The query above drops null entries and any line whose balance magnitude is 0.0001 or
            // less, so a balance of 0.00005 is filtered out while -0.01 is kept. The rest are
            // sorted by type text, then by description. If no line is left, an empty list is
            // returned rather than a Master without lines.
            if (lstSlaves.Count > 0)
            {
                // The building's floor area is the sum of every flat's area for the evaluation
                // period.
                double fläche = abr.Wohnungen.Sum(x => x.GetFläche(abr.Periode));

                Master master = new Master(){
                    AppName = druckOptionen.AppName,
                    Gebäude = new Reports.Gebäude(gebäude, fläche),
                    System = new Systemdata(systemdata),
                    IstHkPeriode = druckOptionen.IstHkPeriode,
                    IstBenutzerdefiniertePeriode = druckOptionen.IstBenutzerdefiniertePeriode,
                    Von = druckOptionen.Von,
                    Bis = druckOptionen.Bis,
                    Slave = lstSlaves};

                lstMaster.Add(master);
            }

            return lstMaster;
        }
 
        #endregion
    }

    /// <summary>
    /// Marked Serializable because the whole list is passed to SaveData. Every object it references
    /// therefore has to be serializable as well.
    /// </summary>
    [Serializable]
    public class Master
    {
        public string AppName { get; set; }

        public Gebäude Gebäude { get; set; }

        public Systemdata System { get; set; }

        public bool IstHkPeriode { get; set; }

        public bool IstBenutzerdefiniertePeriode { get; set; }

        public DateTime Von { get; set; }

        public DateTime Bis { get; set; }

        public List<Slave> Slave { get; set; }
    }

    [Serializable]
    public class Slave
    {
        /// <summary>
        /// Only the reference is stored, so each property reads the current value of the wrapped
        /// Bwa record. Serializing a Slave also serializes that record.
        /// </summary>
        private readonly Model.Bwa _bwa;

        public Slave([NotNull] Model.Bwa bwa)
        {
            _bwa = bwa;
        }

        public string KontoNr => _bwa.KontoNr;

        public string KontoBezeichnung => _bwa.KontoBezeichnung;

        public double? Saldo => _bwa.Saldo;

        public string TypBezeichnung => _bwa.TypBezeichnung;

        public int Typ => _bwa.Typ;

        public string Bezeichnung => _bwa.Bezeichnung;

        public string TypString => _bwa.TypString;
    }
}
