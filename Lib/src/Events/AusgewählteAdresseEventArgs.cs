/*
 * Event data for a chosen address. The handler reports back through the settable flag whether
 * selecting that address succeeded.
 */
using System;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Events
{
    public class AusgewählteAdresseEventArgs : EventArgs
    {
        public AusgewählteAdresseEventArgs([NotNull] Adresse adresse)
        {
            Adresse = adresse;
        }

        [NotNull]
        public Adresse Adresse { get; }

        public bool AdresseErfolgreichAusgewählt { get; set; }
    }
}
