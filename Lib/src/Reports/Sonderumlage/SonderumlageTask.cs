/*
 * Builds the special-levy list as exactly one Master holding one Slave per view model, with the
 * building wrapped in GebäudeBase and the booking target attached. GetData checks the building,
 * then builds and stores the list, and GetTestData reads it back or throws when ReadData yields
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.Model;
using Lib.ViewModels.FrmSonderumlagen;

namespace Lib.Reports.Sonderumlage
{
    using Gebäude = Lib.Model.Gebäude;

    public class SonderumlageTask : BaseAbrechnungTask
    {
        protected override string GetFileName()
        {
            return "Sonderumlageliste.bin";
        }

        [NotNull]
        public List<Master> GetData([NotNull] List<SonderumlageViewModel> list, string buchungsziel, Gebäude gebäude)
        {
            // A null building throws before anything is built or saved.
            if (gebäude == null)
            {
                throw new NullReferenceException(nameof(gebäude));
            }
            var result = GetData_(list, buchungsziel, gebäude);
            SaveData(result);
            return result;
        }

        [NotNull]
        private List<Master> GetData_([NotNull] List<SonderumlageViewModel> list, string buchungsziel, [NotNull] Gebäude gebäude)
        {
            var master = new Master(new GebäudeBase(gebäude), buchungsziel);
            // The view-model order is kept; an empty list gives a master with no rows.
            var slaves = list.Select(model => new Slave(model)).ToList();
            master.Slave = slaves;
            return new List<Master> { master };
        }

        [NotNull]
        public List<Master> GetTestData()
        {
            var list = (List<Master>) ReadData();
            if (list == null)
            {
                throw new ApplicationException("Bitte erst einmal den Report 'Sonderumlageliste' ausführen!");
            }
            return list;
        }
    }
}
