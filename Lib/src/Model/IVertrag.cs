using Lib.Annotations;
using System;

namespace Lib.Model
{
    /// <summary>
    /// This shares its name with Lib.Reports.Serienbriefe.IVertrag. Files using both namespaces
    /// must qualify the name.
    /// </summary>
    public interface IVertrag
    {
        //mehr nicht, da man nicht alles für Mieter der Eigentümer gleich benötigt
        bool IstMieter { get; }

        int Id { get; }
        int WohnungId { get; }
        
        [NotNull]
        Periode Periode { get; }

        /// <summary>
        /// Von is settable here, unlike in IPerson, while Bis stays read-only.
        /// </summary>
        DateTime Von { get; set; }
        DateTime Bis { get; }
        Adresse Adresse { get; }

        string BezeichnungOhneDatum { get; }
        string Bezeichnung { get; }
    }
}
