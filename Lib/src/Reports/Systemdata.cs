using System;
using Lib.Model;
using Systemdatenart = Lib.Model.Systemdata;

namespace Lib.Reports
{
    [Serializable]
    public class Systemdata
    {
        private readonly Systemdatenart _systemdata;

        public Systemdata(Systemdatenart systemdata)
        {
            // Refuses null at construction so Währung can read the data without a check.
            _systemdata = systemdata ?? throw new ApplicationException("Systemdata darf nicht null sein!");
        }

        public string Währung
        {
            get { return _systemdata.Währung; }
        }
    }
}
