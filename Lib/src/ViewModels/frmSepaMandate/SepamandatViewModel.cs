/*
 * Wraps a SEPA mandate for grid display. It shows the status as text and the validity dates in
 * dd.MM.yyyy form, and Browsable(false) hides the wrapped record from the columns. GetCollection
 * builds one wrapper for each non-null mandate.
 */
using Lib.Annotations;
using Lib.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Lib.ViewModels.frmSepaMandate
{
    public class SepamandatViewModel
    {
        public SepamandatViewModel([NotNull] SepaMandat sepaMandat)
        {
            Original = sepaMandat;
        }

        [Browsable(false)]
        [NotNull]
        public SepaMandat Original { get; }

        public int Id => Original.Id;

        public string Status => Original.Status.ToString();

        public bool IsDeletable => Original.IsDeleteable;

        [DisplayName("Mandatsreferenz-Nr")]
        public string Referenznummer => Original.Referenznummer;

        [DisplayName("Gläubiger-ID")]
        public string GläubigerId => Original.GläubigerId;

        [DisplayName("Gültig von")]
        public string Von => Original.GültigAb?.ToString("dd.MM.yyyy") ?? "";

        [DisplayName("Gültig bis")]
        public string Bis => Original.GültigBis?.ToString("dd.MM.yyyy") ?? "";

        public static List<SepamandatViewModel> GetCollection([NotNull] IEnumerable<SepaMandat> list)
        {
            return list.Where(x => x != null).Select(x => new SepamandatViewModel(x)).ToList();
        }
    }
}
