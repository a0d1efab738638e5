/*
 * Immutable input for a contract change: the address, the change date and the number of persons,
 * held as a double.
 */
using System;
using Lib.Model;

namespace Lib.Parameters
{
    public class VertragwechselParameter
    {
        public VertragwechselParameter(Adresse adresse, DateTime datum, double anzahlPersonen)
        {
            Adresse = adresse;
            Datum = datum;
            AnzahlPersonen = anzahlPersonen;
        }

        public Adresse Adresse { get; }
        public DateTime Datum { get; }
        public double AnzahlPersonen { get; }
    }
}
