/*
 * Wraps a model apartment and collects its allocation shares in insertion order.
 */
using System.Collections.Generic;
using Lib.Model;

namespace Lib.Abrechnung.Net
{
    public class Wohnung
    {
        public Model.Wohnung Original { get; }

        public Wohnung(Model.Wohnung wohnung)
        {
            Original = wohnung;
            Umlagen = new List<Wohnungsumlage>();
        }

        public int Id => Original.Id;
        public List<Wohnungsumlage> Umlagen { get; }

        /// <summary>
        /// Appends without checking for an existing key, and returns the new entry so the caller
        /// can set AnteileGradtage.
        /// </summary>
        public Wohnungsumlage AddUmlage(int umlageschlüsselId, double anteile, double anteileEinTag)
        {
            var umlage = new Wohnungsumlage(umlageschlüsselId, anteile, anteileEinTag);
            Umlagen.Add(umlage);
            return umlage;
        }
    }
}
