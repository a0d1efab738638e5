/*
 * Contract for a person tied to a Wohnung, with address, Von and Bis dates, Periode and
 * AktivePeriode, and labels; only Wohnung is settable.
 */
using System;
using Lib.Enums;
using Lib.Model;

namespace Lib.Model
{
    public interface IPerson
    {
        int Id { get; }
        Adresse Adresse { get; }
        Wohnung Wohnung { get; set; }
        int WohnungId { get; }

        DateTime Von { get; }
        DateTime Bis { get; }

        Periode Periode { get; }
        Periode AktivePeriode { get; }

        string BezeichnungOhneDatum { get; }

        string Bezeichnung { get; }
    }
}
