/*
 * Answers cost questions over one list of apportionment accounts. It filters on three flags
 * (heating plant, heating costs, hot water preparation) and sums SaldoAktJahr of the matches,
 * ignoring null entries throughout. The saldos must already be set, because these methods only
 * read them. Example: A plant 100, B heating 300, C hot water 50, D other 20. The total with HK
 * and WW is then 450, the plant cost 100, costs without heating 20, and HK plus WW 350.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Abrechnung
{
    public class UmlagekontenCollection
    {
        #region GetXYZ

        [NotNull]
        private readonly List<Umlagekonto> _umlagekonten;

        public UmlagekontenCollection([NotNull]List<Umlagekonto> umlagekonten)
        {
            // Holds the caller's list itself, so later changes to that list show up in every
            // query.
            _umlagekonten = umlagekonten;
        }

        public Umlagekonto? GetWwKonto()
        {
            // Find returns only the first match, or null if there is none.
            return _umlagekonten.Find(x => x != null && x.IstWarmwasseraufbereitung);
        }

        public Umlagekonto? GetHkKonto()
        {
            return _umlagekonten.Find(x => x != null && x.IstHeizkosten);
        }

        public double GetHeizanlagekostenMitHkWw()
        {
            Logger.Log($"UmlagekontenCollection.GetHeizanlagekostenMitHkWw()");
            Logger.IndentLevel++;
            // An account with several of the flags is counted once.
            double summ = _umlagekonten
                .FindAll(x => x != null && (x.GehörtZuHeizanlage || x.IstHeizkosten || x.IstWarmwasseraufbereitung))
                .Sum(umlagekonto => umlagekonto!.SaldoAktJahr);
            Logger.IndentLevel--;
            Logger.Log($"UmlagekontenCollection.GetHeizanlagekostenMitHkWw()-finisch-return=={summ}");
            return summ;
        }

        public double GetHeizanlagekosten()
        {
            Logger.Log($"UmlagekontenCollection.GetHeizanlagekosten()");
            Logger.IndentLevel++;
            List<Umlagekonto> ukList = _umlagekonten.FindAll(x => x != null && x.GehörtZuHeizanlage);
            foreach (Umlagekonto uk in ukList)
            {
                // Only accounts whose saldo exceeds 0.001 are logged, but every plant account
                // enters the sum.
                if (Math.Abs(uk.SaldoAktJahr)>0.001)
                {
                    Logger.Log($"{uk.BezeichnungMitNummer}:{uk.SaldoAktJahr} ");
                }
            }
            double summ = ukList.Sum(umlagekonto => umlagekonto!.SaldoAktJahr);
            Logger.IndentLevel--;
            Logger.Log($"UmlagekontenCollection.GetHeizanlagekosten()-finisch, res={summ}");
            return summ;
        }

        public double GetHeizkosten()
        {
            // Only the first heating cost account counts, and the result is 0 without one.
            // GetHeizanlagekostenMitHkWw instead sums every such account.
            Umlagekonto? hkKonto = _umlagekonten.Find(x => (x != null) && x.IstHeizkosten);
            if (hkKonto != null)
            {
                return hkKonto.SaldoAktJahr;
            }
            return 0;
        }

        public double GetWwKosten()
        {
            Umlagekonto? wwKonto = _umlagekonten.Find(x => x != null && x.IstWarmwasseraufbereitung);
            if (wwKonto != null)
            {
                return wwKonto.SaldoAktJahr;
            }
            return 0;
        }

        public double GetKostenOhneHeizung()
        {
            return GetKontenOhneHeizung().Sum(umlagekonto => umlagekonto?.SaldoAktJahr ?? 0);
        }

        /// <summary>
        /// Alle Konten außer Heizanlage, Heizkosten, Warmwasseraufbereitung
        /// </summary>
        [NotNull]
        public List<Umlagekonto> GetKontenOhneHeizung()
        {
            return _umlagekonten.FindAll(x => x != null && !x.GehörtZuHeizanlage && !x.IstHeizkosten && !x.IstWarmwasseraufbereitung);
        }

        /// <summary>
        /// Alle Konten außer Heizanlage, Heizkosten, Warmwasseraufbereitung.
        /// </summary>
        [NotNull]
        public List<Umlagekonto> GetKontenOhneHeizungNichtVerteilt()
        {
            // Uses the same filter as GetKontenOhneHeizung.
            return _umlagekonten.FindAll(x => x != null && !x.GehörtZuHeizanlage && !x.IstHeizkosten && !x.IstWarmwasseraufbereitung);
        }

        [NotNull]
        public List<Umlagekonto> GetHkUndWwKonten()
        {
            return _umlagekonten.FindAll(x => x != null && (x.IstHeizkosten || x.IstWarmwasseraufbereitung));
        }
        #endregion
    }
}
