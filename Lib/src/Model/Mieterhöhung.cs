/*
 * Serializable Mieterhöhung record for one MieterId, holding old and new rent, three dates and a
 * Text, with no change notification.
 */
using System;
using Lib.ViewModels;

namespace Lib.Model {
    [Serializable]
    public class Mieterhöhung : EditableViewModel {
        public int MieterId { get; set; }
        public double MieteAlt { get; set; }
        public double MieteNeu { get; set; }
        public DateTime Erhöhungsdatum { get; set; }
        public DateTime Zustimmungsdatum { get; set; }
        public string Text { get; set; }
        public DateTime DatumSchreiben { get; set; }
    }
}
