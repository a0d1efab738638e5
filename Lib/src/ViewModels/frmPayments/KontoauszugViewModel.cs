/*
 * Wraps a bank statement record so a grid can show it, with each column a read-only property taken
 * from the record. DisplayName sets the column captions and Browsable(false) hides the wrapped
 * record. GetViewModels turns a list into wrappers and skips null entries.
 */
using Lib.Annotations;
using Lib.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Lib.ViewModels.frmPayments
{
    public class KontoauszugViewModel
    {
        [NotNull]
        private readonly Kontoauszug _kontoauszug;

        public KontoauszugViewModel([NotNull] Kontoauszug account)
        {
            _kontoauszug = account;
        }

        [Browsable(false)]
        [NotNull]
        public Kontoauszug Original => _kontoauszug;

        [DisplayName("Importiert am")]
        public DateTime ImportDatum => _kontoauszug.Datum;

        public string Iban => _kontoauszug.Iban;

        public DateTime Von => _kontoauszug.Von;

        public DateTime Bis => _kontoauszug.Bis;

        [DisplayName("Nicht verarb.")]
        public int? NichtVerarbeitet => _kontoauszug.AnzahlGesamt - _kontoauszug.AnzahlGebucht;

        public int? Verarbeitet => _kontoauszug.AnzahlGebucht;

        [DisplayName("Saldo alt")]
        public double SaldoAlt => _kontoauszug.KontostandAlt ?? 0.0;

        [DisplayName("Saldo neu")]
        public double SaldoNeu => _kontoauszug.KontostandNeu ?? 0.0;

        public bool IstNeu => _kontoauszug.IstNeu;

        [NotNull]
        public static List<KontoauszugViewModel> GetViewModels([NotNull] List<Kontoauszug> list)
        {
            return list.Where(x => x != null).Select(account => new KontoauszugViewModel(account)).ToList();
        }
    }
}
