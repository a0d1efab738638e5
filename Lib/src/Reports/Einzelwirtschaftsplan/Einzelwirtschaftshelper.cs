/*
 * Builds the rows of a per-owner Einzelwirtschaftsplan. It totals the Hausgeld rows (Typ 0) and
 * Rücklage rows (Typ 60), scales them to a full year, splits them into installments by the owner's
 * Zahlungsweise and appends labelled summary rows. The constructor runs every calculation in a
 * fixed order: period factor, group totals, combined total, rounding, Rücklage installments, then
 * split fields. Each step reads what earlier steps produced. The input rows are changed in place
 * (Typ, ZuZahlen, Sum fields), and BereichereDaten returns those same row objects together with
 * new summary rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.Enums;
using Lib.Extensions;
using Lib.Model;
using Lib.Optionen;

namespace Lib.Reports.Einzelwirtschaftsplan
{
    public class Einzelwirtschaftshelper
    {
        /// <summary>
        /// Input rows; the constructor mutates them, and FindAll results hold the same object
        /// references, so every change is visible in the returned report rows.
        /// </summary>
        [NotNull] private readonly List<Slave> _slaves;

        [NotNull]
        private readonly Eigentümer _eigentümer;

        [NotNull]
        private readonly WirtschaftpsplanOptionen _optionen;

        /// <summary>
        /// Null when there were no Typ 60 rows at construction.
        /// </summary>
        [CanBeNull]
        private readonly EinzelwirtschaftsplanParameter _rücklage;

        /// <summary>
        /// Null only when both Hausgeld and _rücklage are null, in which case IniRundung throws.
        /// </summary>
        [CanBeNull]
        private readonly EinzelwirtschaftsplanParameter _gesamt;

        /// <summary>
        /// Null when there were no Typ 0 rows; its Gerundet value absorbs the whole rounding
        /// difference of the combined total.
        /// </summary>
        [CanBeNull]
        private EinzelwirtschaftsplanParameter Hausgeld { get; set; }

        /// <summary>
        /// Factor that scales amounts of the given period to a full year; 1.0 when the period
        /// already ends one day before its start date a year later.
        /// </summary>
        private readonly double _periodeKoeffizient;

        public Einzelwirtschaftshelper([NotNull]Periode gebäudePeriode, [NotNull] List<Slave> slave, [NotNull] Eigentümer eigentümer, [NotNull] WirtschaftpsplanOptionen optionen)
        {
            // A list with rows but none of Typ 0 or 60 passes this check, yet fails later in
            // IniRundung because _gesamt is then null.
            if (slave.Count == 0)
                throw new ApplicationException("Es gibt keine Daten zur Anzeige!");
            _slaves = slave;
            _eigentümer = eigentümer;
            _optionen = optionen;
            _periodeKoeffizient = GetPeriodeKoeffizient(gebäudePeriode);
            // Hausgeld must be totalled before GetRücklageParameter, which may retype Rücklage
            // rows to 0 under NurGesamt; in the other order those rows would count in both groups.
            Hausgeld= GetHausgeldParameter();
            _rücklage = GetRücklageParameter();
            _gesamt = GetGesamtParameter();
            // Rounding must come before the installments, which are balanced against the rounded
            // total, and the installments before FillZusatzFelder, which copies ZuZahlen into
            // Sum12.
            IniRundung();
            FillRücklagenMitMonatssummen();
            FillZusatzFelder();
        }

        public double HausgeldGerundet => Hausgeld?.Gerundet ?? 0;

        [NotNull]
        public List<Slave> BereichereDaten()
        {
            var result = new List<Slave>();
            if (_slaves.Count > 0)
            {
                result.AddRange(GetHausgeld());
                result.AddRange(GetRücklagen());
                result.AddRange(GetGesamt());
            }
            return result;
        }

        /// <summary>
        /// Splits each key share by UmlageProzent, e.g. AntKostSchl1 200 and UmlageProzent 25 give
        /// Sum11 = 150 and Sum12 = 50; these values are not scaled by the period factor.
        /// </summary>
        private void FillZusatzFelder()
        {
            //Die Summen der reinen Hausgeld-Spalten sind hier bereits alle angegeben (auch für Rücklagen, die hier rausfallen)
            List<Slave> slaves = _slaves.FindAll(x => x?.Abrechnungsdaten != null && (x.Abrechnungsdaten.Typ == 0 || x.Abrechnungsdaten.Typ == 60));
            foreach (Slave slave in slaves) {
                Abrechnungsdaten dto = slave.Abrechnungsdaten;
                slave.Sum11 = dto.AntKostSchl1 * (100 - dto.UmlageProzent) / 100;
                slave.Sum21 = dto.AntKostSchl2 * (100 - dto.UmlageProzent) / 100;
                slave.Sum12 = dto.AntKostSchl1 * dto.UmlageProzent / 100;
                slave.Sum22 = dto.AntKostSchl2 * dto.UmlageProzent / 100;
            }

            // Outside NurGesamt, Rücklage rows show their rounded installment in Sum12 instead of
            // the Umlage share; under NurGesamt no Typ 60 rows remain anyway.
            if (!_optionen.NurGesamt)
            {
                slaves = slaves.FindAll(x => x?.Abrechnungsdaten?.Typ == 60);

                foreach (Slave slave in slaves) {
                    slave.Sum12 = slave.ZuZahlen;
                    slave.Sum22 = 0;
                }
            }
        }

        [CanBeNull]
        private EinzelwirtschaftsplanParameter GetGesamtParameter()
        {
            if (Hausgeld != null || _rücklage != null)
            {
                var result = new EinzelwirtschaftsplanParameter();
                if (Hausgeld != null)
                {
                    result.Summe += Hausgeld.Summe;
                    result.Mwst += Hausgeld.Mwst;
                    result.Berechnungsergebnis += Hausgeld.Berechnungsergebnis;
                }
                if (_rücklage != null)
                {
                    result.Summe += _rücklage.Summe;
                    result.Mwst += _rücklage.Mwst;
                    result.Berechnungsergebnis += _rücklage.Berechnungsergebnis;
                }

                result.Summe = result.Summe.Round();
                result.Mwst = result.Mwst.Round();
                result.Berechnungsergebnis = result.Berechnungsergebnis.Round();

                return result;
            }
            return null;
        }
        [CanBeNull]
        private EinzelwirtschaftsplanParameter GetHausgeldParameter()
        {
            var slaves = _slaves.FindAll(x => x?.Abrechnungsdaten?.Typ == 0); // Kostenart = Hausgeld
            if (slaves.Count > 0)
            {
                double berechnungsergebnis = 0;
                double mwstBetrag = 0;
                foreach (var slave in slaves)
                {
                    var p1 = slave.Abrechnungsdaten.AntKostSchl1 + slave.Abrechnungsdaten.AntKostSchl2;
                    var p2 = p1 * slave.Umlagekonto.Mwst / (100 + slave.Umlagekonto.Mwst);
                    berechnungsergebnis += p1;
                    mwstBetrag += p2;
                }
                // One factor scales the summed amounts, so every row is treated with the same
                // period length.
                berechnungsergebnis *= _periodeKoeffizient;
                mwstBetrag *= _periodeKoeffizient;

                // Summe is the annual amount and Berechnungsergebnis one installment: 1200.00 a
                // year paid Monatlich gives 1200 / 12 = 100.00.
                return new EinzelwirtschaftsplanParameter
                {
                    Summe = Math.Round(berechnungsergebnis, 2),
                    Mwst = Math.Round(mwstBetrag, 2),
                    Berechnungsergebnis = Math.Round(berechnungsergebnis / GetTeiler(_eigentümer.Zahlungsweise), 2)
                };
            }
            return null;
        }
        [CanBeNull]
        private EinzelwirtschaftsplanParameter GetRücklageParameter()
        {
            var slaves = _slaves.FindAll(x => x?.Abrechnungsdaten?.Typ == 60); // Kostenart = Rücklage
            // The rows were captured before retyping, so under NurGesamt they still count towards
            // the Rücklage totals here, but later lookups for Typ 60 no longer find them.
            if (_optionen.NurGesamt)
            {
                foreach (var slave in slaves)
                {
                    if (slave.Abrechnungsdaten != null)
                        slave.Abrechnungsdaten.Typ = 0;
                }
            }

            if (slaves.Count > 0)
            {
                double berechnungsergebnis = 0;
                double mwstBetrag = 0;
                foreach (var slave in slaves)
                {
                    var p1 = slave.Abrechnungsdaten.AntKostSchl1 + slave.Abrechnungsdaten.AntKostSchl2;
                    var p2 = p1 * slave.Umlagekonto.Mwst / (100 + slave.Umlagekonto.Mwst);
                    berechnungsergebnis += p1;
                    mwstBetrag += p2;
                }

                berechnungsergebnis *= _periodeKoeffizient;
                mwstBetrag *= _periodeKoeffizient; 

                // Same calculation as for Hausgeld, but rounded with the Round extension instead
                // of Math.Round to two places.
                return new EinzelwirtschaftsplanParameter
                {
                    Summe = berechnungsergebnis.Round(),
                    Mwst = mwstBetrag.Round(),
                    Berechnungsergebnis = (berechnungsergebnis / GetTeiler(_eigentümer.Zahlungsweise)).Round()
                };
            }
            return null;
        }

        [NotNull]
        private List<Slave> GetGesamt()
        {
            var result = new List<Slave>();

            if (_gesamt != null)
            {
                var slave = new Slave
                {
                    Typ = 20,
                    Bezeichnung1 = _optionen.NurGesamt ? "Jahresbetrag:" : "Jahresbetrag Hausgeld und Rücklage:",
                    Bezeichnung2 = _gesamt.Summe.ToString("C")
                };
                // The VAT note is added only for owners with Umsatzsteuer and a non-zero VAT
                // amount.
                if (_eigentümer.Umsatzsteuer)
                {
                    if (!_gesamt.Mwst.Equals(0))
                        slave.Bezeichnung3 = "(inkl " + _gesamt.Mwst.ToString("C") + " MwSt)";
                }
                result.Add(slave);

                slave = new Slave
                {
                    Typ = 20,
                    Bezeichnung1 = "Zahlungsweise:",
                    Bezeichnung2 = _eigentümer.Zahlungsweise.ToString()
                };
                result.Add(slave);

                slave = new Slave
                {
                    Typ = 20,
                    Bezeichnung1 = _optionen.NurGesamt ? "Berechnungsergebnis:" : "Berechnungsergebnis Hausgeld und Rücklage:",
                    Bezeichnung2 = _gesamt.Berechnungsergebnis.ToString("C")
                };
                result.Add(slave);
                if (_optionen.Rundungstyp != Rundungstyp.NichtRunden)
                {
                    slave = new Slave
                    {
                        Typ = 20,
                        Bezeichnung1 = GetBezeichnungGerundet(_optionen),
                        Bezeichnung2 = _gesamt.Gerundet.ToString("C")
                    };
                    result.Add(slave);
                }
            }

            return result;
        }
        [NotNull]
        private List<Slave> GetRücklagen()
        {
            // Summary rows are added only outside NurGesamt. Unlike the Hausgeld block there is no
            // rounded row, because rounding differences are carried by Hausgeld and by the largest
            // Rücklage installment.
            var result = _slaves.FindAll(x => x?.Abrechnungsdaten?.Typ == 60);
            if (_rücklage != null && !_optionen.NurGesamt)
            {
                var slave = new Slave
                {
                    Typ = 20,
                    Bezeichnung1 = "Jahresbetrag Rücklage:",
                    Bezeichnung2 = _rücklage.Summe.ToString("C")
                };
                if (_eigentümer.Umsatzsteuer)
                {
                    if (!_rücklage.Mwst.Equals(0))  
                        slave.Bezeichnung3 = "(inkl " + _rücklage.Mwst.ToString("C") + " MwSt)";
                }
                result.Add(slave);

                slave = new Slave
                {
                    Typ = 20,
                    Bezeichnung1 = "Zahlungsweise:",
                    Bezeichnung2 = _eigentümer.Zahlungsweise.ToString()
                };
                result.Add(slave);

                slave = new Slave
                {
                    Typ = 20,
                    Bezeichnung1 = "Berechnungsergebnis:",
                    Bezeichnung2 = _rücklage.Berechnungsergebnis.ToString("C")
                };

                result.Add(slave);

                slave = new Slave
                {
                    Typ = 5
                };
                result.Add(slave);
            }
            return result;
        }

        [NotNull]
        private List<Slave> GetHausgeld()
        {
            var result = _slaves.FindAll(x => x?.Abrechnungsdaten?.Typ == 0);
            if (Hausgeld != null && !_optionen.NurGesamt)
            {
                var slave = new Slave
                {
                    Typ = 20,
                    Bezeichnung1 = "Jahresbetrag Hausgeld:",
                    Bezeichnung2 = Hausgeld.Summe.ToString("C")
                };
                if (_eigentümer.Umsatzsteuer)     
                {
                    if (!Hausgeld.Mwst.Equals(0))  
                        slave.Bezeichnung3 = "(inkl " + Hausgeld.Mwst.ToString("C") + " MwSt)";
                }
                result.Add(slave);

                slave = new Slave
                {
                    Typ = 20,
                    Bezeichnung1 = "Zahlungsweise:",
                    Bezeichnung2 = _eigentümer.Zahlungsweise.ToString()
                };
                result.Add(slave);

                slave = new Slave
                {
                    Typ = 20,
                    Bezeichnung1 = "Berechnungsergebnis:",
                    Bezeichnung2 = Hausgeld.Berechnungsergebnis.ToString("C")
                };

                result.Add(slave);

                // This value already contains the full rounding difference of the combined
                // installment, not just Hausgeld's own.
                if (_optionen.Rundungstyp != Rundungstyp.NichtRunden)
                {
                    slave = new Slave
                    {
                        Typ = 20,
                        Bezeichnung1 = "Zu zahlen nach Rundung des Gesamtbetrags:",
                        Bezeichnung2 = Hausgeld.Gerundet.ToString("C")
                    };
                    result.Add(slave);
                }

                slave = new Slave
                {
                    Typ = 5
                };
                result.Add(slave);
            }
            return result;
        }

        /// <summary>
        /// Rounds the combined installment and shifts the difference onto Hausgeld, leaving
        /// Rücklage installments unchanged. E.g. Hausgeld 183.40 and Rücklage 21.35 give a total of
        /// 204.75; if MathTools.Round yields 205, Hausgeld.Gerundet becomes 183.40 + 0.25 = 183.65.
        /// </summary>
        private void IniRundung()
        {
            if(_gesamt==null)
                throw new NullReferenceException(nameof(_gesamt));
            if (_optionen.Rundungstyp != Rundungstyp.NichtRunden)
            {
                var gesamt = MathTools.Round(_gesamt.Berechnungsergebnis, _optionen.Rundungszahl, _optionen.Rundungstyp == Rundungstyp.Aufrunden);
                _gesamt.Gerundet = gesamt;
                if (Hausgeld != null)
                    Hausgeld.Gerundet = (Hausgeld.Berechnungsergebnis + (_gesamt.Gerundet - _gesamt.Berechnungsergebnis)).Round();
            }
            else
            {
                // Without rounding, Gerundet simply mirrors the unrounded installment, so later
                // balancing compares like with like.
                _gesamt.Gerundet = _gesamt.Berechnungsergebnis;
                if (Hausgeld != null)
                    Hausgeld.Gerundet = Hausgeld.Berechnungsergebnis;
            }
        }

        /// <summary>
        /// Gives each Rücklage row its own rounded installment, then corrects cent drift so that
        /// Hausgeld.Gerundet plus all installments equals the rounded total. E.g. total 205.00,
        /// Hausgeld 183.65 and two rows of 10.68 sum to 205.01, so 0.01 is taken from the first
        /// row, giving 10.67.
        /// </summary>
        private void FillRücklagenMitMonatssummen()
        {
            var slaves = _slaves.FindAll(x => x?.Abrechnungsdaten?.Typ == 60);
            if (slaves.Count > 0)
            {
                double summeAbbuchungen = 0;
                var teiler = GetTeiler(_eigentümer.Zahlungsweise);
                foreach (var slave in slaves)
                {
                    var dto = slave.Abrechnungsdaten;
                    // Both key shares are summed and scaled to a full year, as in
                    // GetRücklageParameter.
                    var summe = ((dto?.AntKostSchl1 ?? 0) + (dto?.AntKostSchl2 ?? 0)) * _periodeKoeffizient;
                    slave.ZuZahlen = summe / teiler;
                    summe = slave.ZuZahlen.Round();
                    slave.ZuZahlen = summe;
                    summeAbbuchungen += summe;
                }

                summeAbbuchungen = summeAbbuchungen.Round();
                // Without Hausgeld rows this counts as 0, so the whole rounding difference of the
                // total lands on one Rücklage row.
                var summeAbbuchungUndHausgeld = (Hausgeld?.Gerundet??0) + summeAbbuchungen;
                var gesamt = _gesamt?.Gerundet??0;
                if (!summeAbbuchungUndHausgeld.Equals(gesamt))
                {
                    // OrderByDescending is stable, so among equal installments the first row in
                    // list order takes the correction; the corrected value is not rounded again.
                    slaves.OrderByDescending(x => x.ZuZahlen).ToList()[0].ZuZahlen -= summeAbbuchungUndHausgeld - gesamt;
                }
            }
        }

        /// <summary>
        /// Compares the period with the year that starts on the same day. If it ends elsewhere,
        /// amounts are scaled by the ratio of day counts, e.g. 365 / 73 = 5 for a period of 73
        /// days.
        /// </summary>
        public static double GetPeriodeKoeffizient([NotNull] Periode periode)
        {
            var result = 1.0;
            var m = new Periode(periode.Von, periode.Von.AddYears(1).AddDays(-1));
            if (periode.Bis != m.Bis) result = (m.Tage / Convert.ToDouble(periode.Tage));
            return result;
        }

        public static string GetBezeichnungGerundet([NotNull] WirtschaftpsplanOptionen opt)
        {
            return GetBezeichnungGerundet_(opt, fürWindow:false);
        }

        public static string GetBezeichnungGerundetFürWindow([NotNull] WirtschaftpsplanOptionen opt)
        {
            return GetBezeichnungGerundet_(opt, fürWindow: true);
        }


        /// <summary>
        /// The window variant uses a single line with no group name and no trailing colon; the
        /// report variant breaks the line and ends with a colon.
        /// </summary>
        private static string GetBezeichnungGerundet_([NotNull] WirtschaftpsplanOptionen opt, bool fürWindow)
        {
            string ergebnis;
            if (opt.Rundungstyp == Rundungstyp.NichtRunden)
                ergebnis = "Keine Rundung";
            else
            {
                var tStart = opt.NurGesamt || fürWindow ? "" : " Hausgeld und Rücklage";
                var tRundung = opt.Rundungstyp == Rundungstyp.Aufrunden ? "aufgerundet" : "abgerundet";
                var tMitte = fürWindow ? " " : Environment.NewLine;
                ergebnis = $"Gerundetes Berechnungsergebnis{tStart}{tMitte}({tRundung} auf volle {opt.Rundungszahl} EUR)";
            }
            if (!fürWindow)
                ergebnis += ":";
            return ergebnis;
        }

        /// <summary>
        /// Number of installments per year; any other Zahlungsweise counts as a single yearly
        /// payment.
        /// </summary>
        public static int GetTeiler(Zahlungsweise zahlungsweise)
        {
            int result;
            switch (zahlungsweise)
            {
                case Zahlungsweise.Monatlich:
                    result = 12;
                    break;
                case Zahlungsweise.Vierteljährlich:
                    result = 4;
                    break;
                case Zahlungsweise.Halbjährlich:
                    result = 2;
                    break;
                default:
                    result = 1;
                    break;
            }

            return result;
        }
    }
}
