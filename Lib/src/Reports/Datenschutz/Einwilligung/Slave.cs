/*
 * One consent entry: a report Adresse built from the model address, plus the shared manager data.
 * Both properties are get-only and are set only in the constructor.
 */
using System;
using Lib.Model;

namespace Lib.Reports.Datenschutz.Einwilligung
{
    [Serializable]
    public class Slave
    {
        public Slave(Lib.Model.Adresse adresse, Verwalter verwalter)
        {
            Adresse = new Adresse(adresse);
            Verwalter = verwalter;
        }
        public Verwalter Verwalter { get; }
        public Adresse Adresse { get; }
    }
}
