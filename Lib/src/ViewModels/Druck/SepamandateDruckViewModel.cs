/*
 * Carries one SEPA mandate and whether it is printed as a list or for a single dwelling, and picks
 * the matching help topic from that flag.
 */
using Lib.Enums;
using Lib.Model;
using Lib.Annotations;

namespace Lib.ViewModels.Druck
{
    public class SepamandateDruckViewModel
    {
        public SepamandateDruckViewModel([NotNull] SepaMandat sepamandat, bool istListDruck)
        {
            IstListDruck = istListDruck;
            SepaMandat = sepamandat;
        }

        public bool IstListDruck { get; }

        [NotNull]
        public SepaMandat SepaMandat { get; }

        public HilfeId GetHilfeId()
        {
            return IstListDruck ? HilfeId.PrintSepaMandateList : HilfeId.PrintSepaMandateWohnung;
        }
    }
}
