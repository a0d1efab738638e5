/*
 * Serializable record of one payment order with recipient, amount and result flags. Its members
 * are plain auto-properties, so changes raise no property notifications even though it derives
 * from the view model base.
 */
using System;
using Lib.ViewModels;

namespace Lib.Model
{
    [Serializable]
    public class Zahlungsverkehr : EditableViewModel
    {
        #region Felder

        public string Auftragsart { get; set; }
        public double Betrag { get; set; }
        public string EmpfängerBic { get; set; }
        public string EmpfängerIban { get; set; }
        public string EmpfängerName { get; set; }
        public bool Erfolg { get; set; }
        public bool Mg4 { get; set; }
        public string Status { get; set; }
        public bool TanUsed { get; set; }

        #endregion Felder
    }
}
