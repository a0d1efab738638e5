/*
 * Groups Slave rows as one report record and keeps the caller's list itself rather than a copy.
 */
using System.Collections.Generic;
using Lib.Annotations;

namespace Lib.Reports.Sepamandate
{
    public class Master
    {
        public Master([NotNull] List<Slave> slaves)
        {
            Slave = slaves;
        }

        [NotNull]
        public List<Slave> Slave { get; }
    }
}
