/*
 * Holds the licence and trial state read from the registry and works out whether the program is
 * locked. Every check compares against a date that GetOnlineDatum fetches once per process.
 * FreeDate, the date part of DateTime.MaxValue, is the sentinel for "no lock date set".
 */
using System;
using Lib.Helpers;

namespace Lib.Config
{
    public class RegSettings
    {
        public static DateTime FreeDate;

        static RegSettings() //http://msdn.microsoft.com/en-us/library/aa664772(v=vs.71).aspx
        {
            var dateTime = DateTime.MaxValue;
            FreeDate = dateTime.Date;
        }

        #region Constructors

        public string Lizenz { get; set; }
        public DateTime TestperiodeBis { get; set; }
        /// <summary>
        /// Remaining trial days as a fraction: a trial ending on the 10th with an online date of
        /// the 3rd gives 7.0, and a past end gives a negative value.
        /// </summary>
        public double TestTagen => TestperiodeBis.Subtract(RegSettings.GetOnlineDatum()).TotalDays;

        public DateTime Sperrdatum { get; set; }
        public bool LizenzWirdGesperrt => Sperrdatum != FreeDate;

        public bool LizenzIstGesperrt => LizenzIstGesperrt_();

        private bool LizenzIstGesperrt_()
        {
            // With the sentinel no lock applies, and the online date is not fetched.
            if (Sperrdatum == FreeDate) return false;
            var onlineDatum = RegSettings.GetOnlineDatum();
            return Sperrdatum <= onlineDatum;
        }

        public string InstallationId { get; set; }

        public DateTime? LetzteÜbertragung { get; set; }


        #endregion

        #region Properties

        public bool IstTestVersion => string.IsNullOrEmpty(Lizenz);

        private bool TestIstAbgelaufen => TestperiodeBis <= GetOnlineDatum();
        /// <summary>
        /// Locked when an unlicensed trial has reached its end, or when a real lock date has been
        /// reached, both judged by the online date.
        /// </summary>
        public bool ProgrammIstGesperrt => (IstTestVersion && TestIstAbgelaufen) || LizenzIstGesperrt;

        public bool ÜbertragungStartbar
        {
            get
            {
                if (LetzteÜbertragung.HasValue)
                {
                    // Allowed when no transfer is recorded, when the recorded one lies after
                    // today, or when at least 7 days have passed; after a transfer on the 1st, a
                    // new one is allowed from the 8th.
                    return (LetzteÜbertragung.Value > DateTime.Today) || LetzteÜbertragung.Value.AddDays(7) <= DateTime.Today;
                }
                else
                    return true;
            }
        }

        #endregion

        #region Public Methods+

        public static DateTime GetOnlineDatum()
        {
            if (_dateTime == null)
            {
                Logger.Log("RegSettings.GetOnlineDatum()");
                Logger.WriteLogs();
                Logger.IndentLevel++;
                try
                {
                    // The date is cached in the static _dateTime, so only the first call makes the
                    // request and later calls return the same date; on any exception the local
                    // date is used and cached instead.
                    _dateTime = HttpPostHelper.GetDateTimeOnline().Date;
                }
                catch (Exception ex)
                {
                    _dateTime = DateTime.Today;
                    Logger.Log(ex.ToString());
                }
                Logger.IndentLevel--;
                Logger.Log("RegSettings.GetOnlineDatum()-finisch");
                Logger.WriteLogs();
            }
            return _dateTime.Value;
        }

        #endregion

        #region Private Methods

        private static DateTime? _dateTime;

        #endregion
    }
}
