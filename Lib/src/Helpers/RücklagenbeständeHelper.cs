/*
 * Works out the reserve-fund balances of every apartment in a building for one period. For each
 * reserve account, the constructor loads or computes opening balances dated at the period start.
 * Next, through KostenVerteiler, it spreads each levy booked to that account over the owners.
 * Finally it derives closing balances dated at the day after the period end. The steps must run in
 * that order, because the closing step reads both the opening balances and the levy shares. Public
 * getters then return totals and shares for reports, and SaveData writes the opening and closing
 * records whose EditState is not Unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Abrechnung.Net;
using Lib.DB;
using Lib.Enums;
using Lib.Extensions;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;
using Wohnung = Lib.Model.Wohnung;

namespace Lib.Helpers {
    public class RücklagenbeständeHelper {
        private readonly Database _database;
        private readonly Periode _periode;
        private readonly List<Wohnung> _wohnungen;
        private readonly List<Eigentümer> _eigentümers;
        private readonly List<Gebäudekonto> _rücklagekonten;
        private readonly List<EigentümerKosten> _eigentümerKostens;
        private readonly List<UmlageGebäudekontoKosten> _umlagenKosten;
        private readonly List<RücklagenBestand> _anfangsBestände;
        private readonly List<RücklagenSummen> _umlagenSummen;
        private readonly List<RücklagenBestand> _endBestände;

        public RücklagenbeständeHelper(Database database, int gebäudeId, Periode periode, List<Wohnung> wohnungen, List<Eigentümer> eigentümers, List<Gebäudekonto> rücklagekonten, List<EigentümerKosten> eigentümerKostens, List<UmlageGebäudekontoKosten> umlagenKosten, KostenVerteiler kostenVerteiler) {
            _database = database;
            _periode = periode;
            _wohnungen = wohnungen;
            _eigentümers = eigentümers;
            _rücklagekonten = rücklagekonten;
            _eigentümerKostens = eigentümerKostens;
            _umlagenKosten = umlagenKosten;
            var bestände = new RücklagenbestandManager(_database).SelectByGebäude(gebäudeId);
            // Only records whose BestandAm equals the period start exactly count as opening
            // balances. Records on any other date are ignored.
            var beständeAm = bestände.FindAll(x => x != null && x.BestandAm == _periode.Von);
            _anfangsBestände = AnfangsbeständeErmitteln(beständeAm, periode);
            // This must run before EndbeständeErmitteln, which reads _umlagenSummen.
            _umlagenSummen = GetUmlagenSummen(kostenVerteiler);
            // Closing balances are stored under the first day of the next period. That matches the
            // date the next period's opening lookup filters on.
            var beginNextPeriode = _periode.Bis.AddDays(1.0);
            beständeAm = bestände.FindAll(x => x != null && x.BestandAm == beginNextPeriode);
            _endBestände = EndbeständeErmitteln(beständeAm, _anfangsBestände, beginNextPeriode);
        }

        /// <summary>
        /// This throws if the apartment has no opening record for the account. GesamtIst is taken
        /// from the account's Anfangssaldo, while GesamtSoll is the rounded sum of every
        /// apartment's opening Soll. The two can differ when stored balances were found.
        /// </summary>
        public RücklagenSummen GetAnfangsbestandSummen(int wohnungId, Gebäudekonto konto) {
            var result = new RücklagenSummen();
            var bestand = _anfangsBestände.Find(x => x != null && x.GebäudekontoId == konto.Id && x.WohnungId == wohnungId);
            if (bestand == null) {
                throw new NullReferenceException($"Es gibt kein Bestand mit GebäudekontoId={konto.Id} und WohnungId={wohnungId} ");
            }

            result.AnteilIst = bestand.BestandIst;
            result.AnteilSoll = bestand.BestandSoll;
            result.GesamtIst = konto.Anfangssaldo;
            result.GesamtSoll = _anfangsBestände.FindAll(x => x != null && x.GebäudekontoId == konto.Id).Select(x => x.BestandSoll).Sum().Round();
            return result;
        }

        public RücklagenSummen GetZuführungLautWirtschaftsplan(int eigentümerId, int gebäudekontoId) {
            // The totals cover every owner's cost rows for the account and are rounded only at the
            // end. The share then narrows the same rows to one owner. Special payments (IstSonder,
            // SollSonder) are not included here, unlike in the closing balance.
            var findAll = _eigentümerKostens.FindAll(x => x != null && x.GebäudekontoId == gebäudekontoId);

            var gesamtIst = findAll.Sum(x => x.Ist);
            var gesamtSoll = findAll.Sum(x => x.Soll);

            var listAnteil = findAll.FindAll(x => x != null && x.EigentümerId == eigentümerId);
            var anteilIst = listAnteil.Sum(x => x.Ist);
            var anteilSoll = listAnteil.Sum(x => x.Soll);

            return new RücklagenSummen("Zuführung lt. Wirtschaftsplan", gesamtIst.Round(), anteilIst.Round(), gesamtSoll.Round(), anteilSoll.Round());
        }

        public List<RücklagenSummen> GetRücklagen(int gebäudekontoId, int eigentümerId, bool istZuführung) {
            // Both the account and the owner must match. The flag then keeps only additions
            // (IstZuführung) or only the other entries. Each hit is returned through
            // GetKopiePositiv rather than as the cached entry.
            var list = _umlagenSummen.FindAll(x => x.GebäudekontoId == gebäudekontoId && x.Eigentümer.Id == eigentümerId);
            list = istZuführung ? list.FindAll(x => x != null && x.IstZuführung) : list.FindAll(x => x != null && !x.IstZuführung);
            var liste = new List<RücklagenSummen>();
            foreach (var rücklagenSummen in list) {
                liste.Add(rücklagenSummen.GetKopiePositiv());
            }

            return liste;
        }

        public void SaveData() {
            var liste = new List<RücklagenBestand>();
            // Only records whose EditState is not Unchanged are written, and the manager is not
            // called at all when the list is empty.
            liste.AddRange(_anfangsBestände.FindAll(x => x != null && x.EditState != EditState.Unchanged));
            liste.AddRange(_endBestände.FindAll(x => x != null && x.EditState != EditState.Unchanged));
            if (liste.Count > 0) {
                new RücklagenbestandManager(_database).Update(liste);
            }
        }

        /// <summary>
        /// This produces one entry per owner, per reserve account, per levy row booked to that
        /// account. Ist and Soll get the same values. The share is Summe times Verteilungsprozent,
        /// rounded. For example, 1200 × 0.25 gives 300 for that owner.
        /// </summary>
        private List<RücklagenSummen> GetUmlagenSummen(KostenVerteiler kostenVerteiler) {
            var result = new List<RücklagenSummen>();
            foreach (var eigentümer in _eigentümers) {
                foreach (var konto in _rücklagekonten) {
                    var list = _umlagenKosten.FindAll(x => x != null && x.GebäudekontoId == konto.Id);
                    foreach (var umlageKosten in list) {
                        // The share is looked up per owner period and apartment. Two owners of the
                        // same apartment in one period therefore each get their own entry.
                        var kostenPeriode = kostenVerteiler.GetAnteilKostenEigentümer(eigentümer.WohnungId, eigentümer.Periode, umlageKosten.UmlagekontoId);
                        var gesamtIst = umlageKosten.Summe;
                        var anteilIst = (umlageKosten.Summe * kostenPeriode.Verteilungsprozent).Round();
                        var summen = new RücklagenSummen(umlageKosten.Bezeichnung + " (" + kostenPeriode.GetSchlüsselBezeichnung() + ")", gesamtIst, anteilIst, gesamtIst, anteilIst) {
                            Eigentümer = eigentümer,
                            GebäudekontoId = konto.Id,
                            UmlagekontoId = umlageKosten.UmlagekontoId
                        };

                        result.Add(summen);
                    }
                }
            }

            return result;
        }

        private List<RücklagenBestand> AnfangsbeständeErmitteln(List<RücklagenBestand> beständeAusDb, Periode periode) {
            var result = new List<RücklagenBestand>();
            // basis is the sum of all apartments' co-ownership shares for the period. It is the
            // denominator when the account's Anfangssaldo is split.
            var basis = _wohnungen.Sum(x => x.GetMiteigentumsanteil(periode));
            foreach (var rücklagekonto in _rücklagekonten) {
                // If any apartment has a stored record for this account, the rounding correction
                // below is skipped for the whole account, so stored values stay untouched.
                var mitAnfangsbestand = false;
                var beständeKonto = new List<RücklagenBestand>();
                foreach (var wohnung in _wohnungen) {
                    var bestandIs = beständeAusDb.Find(x => x != null && x.WohnungId == wohnung.Id && x.GebäudekontoId == rücklagekonto.Id);
                    if (bestandIs == null) {
                        // A missing apartment gets a proportional part of the account's opening
                        // balance. For example, Anfangssaldo 1000 with shares 300 and 700 out of a
                        // basis of 1000 gives 300 and 700. Ist and Soll start equal.
                        var betrag = (rücklagekonto.Anfangssaldo / basis * wohnung.GetMiteigentumsanteil(periode)).Round();
                        bestandIs = new RücklagenBestand { WohnungId = wohnung.Id, GebäudekontoId = rücklagekonto.Id, BestandAm = _periode.Von, BestandIst = betrag, BestandSoll = betrag };
                    }
                    else {
                        mitAnfangsbestand = true;
                        // Stored values are re-rounded so that later sums work on the same
                        // precision as the computed ones.
                        bestandIs.BestandIst = bestandIs.BestandIst.Round();
                        bestandIs.BestandSoll = bestandIs.BestandSoll.Round();
                    }

                    beständeKonto.Add(bestandIs);
                }

                if (!mitAnfangsbestand) {
                    AnfangsbeständeAnGesamtAnpassen(beständeKonto, rücklagekonto.Anfangssaldo);
                }

                result.AddRange(beständeKonto);
            }

            return result;
        }

        /// <summary>
        /// This pushes the rounding gap between saldo and the sum of Soll onto the entries in 0.01
        /// steps, largest Soll first. It keeps cycling through the list until less than 0.01
        /// remains. Each touched entry gets Ist set equal to its new Soll. For example, saldo 100
        /// split into three entries of 33.33 leaves a gap of 0.01, which goes to the first entry,
        /// giving 33.34. Entries below 0.01 are never adjusted, and when none qualify nothing
        /// changes.
        /// </summary>
        public static void AnfangsbeständeAnGesamtAnpassen(List<RücklagenBestand> bestände, double saldo) {
            var summe = bestände.FindAll(x => x != null).Sum(x => x.BestandSoll);
            var diff = (saldo - summe).Round();
            // The sign of the step follows the gap, so a sum that is too high is reduced.
            var d = diff > 0.0 ? 0.01 : -0.01;
            var liste = bestände.FindAll(x => x != null && x.BestandSoll >= 0.01).OrderByDescending(x => x.BestandSoll).ToList();
            if (liste.Count > 0) {
                // The outer loop repeats passes when the gap is larger than 0.01 times the number
                // of entries.
                while (Math.Abs(diff) >= 0.01) {
                    foreach (var bestand in liste) {
                        bestand.BestandSoll = (bestand.BestandSoll += d).Round();
                        (bestand.BestandIst) = bestand.BestandSoll;
                        diff = (diff - d).Round();
                        if (Math.Abs(diff) < 0.01) {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For every account and apartment, this reuses a stored record dated at the start of the
        /// next period or creates one. In both cases Ist and Soll are recomputed and overwritten.
        /// </summary>
        private List<RücklagenBestand> EndbeständeErmitteln(List<RücklagenBestand> beständeAusDb, List<RücklagenBestand> anfangsbestände, DateTime beginNextPeriode) {
            var result = new List<RücklagenBestand>();
            foreach (var konto in _rücklagekonten) {
                foreach (var wohnung in _wohnungen) {
                    var bestandNeu = beständeAusDb.Find(x => x != null && x.WohnungId == wohnung.Id && x.GebäudekontoId == konto.Id);
                    if (bestandNeu == null) {
                        bestandNeu = new RücklagenBestand { WohnungId = wohnung.Id, GebäudekontoId = konto.Id, BestandAm = beginNextPeriode };
                    }

                    var bestandAlt = anfangsbestände.Find(x => x != null && x.WohnungId == wohnung.Id && x.GebäudekontoId == konto.Id);
                    // AnfangsbeständeErmitteln adds an entry for every account/apartment pair, so
                    // this only guards against a mismatched list.
                    if (bestandAlt == null) {
                        throw new NullReferenceException("anfangsbestand");
                    }

                    var listAnteilEk = _eigentümerKostens.FindAll(x => x != null && x.GebäudekontoId == konto.Id && x.WohnungId == wohnung.Id);
                    // Unlike GetZuführungLautWirtschaftsplan, this includes the special payments
                    // (IstSonder, SollSonder).
                    var ekIst = listAnteilEk.Sum(x => x.Ist + x.IstSonder).Round();
                    var ekSoll = listAnteilEk.Sum(x => x.Soll + x.SollSonder).Round();
                    // Levy shares are matched by the owner's apartment, so the shares of all
                    // owners of that apartment in the period are added together.
                    var listAnteilUmlagen = _umlagenSummen.FindAll(x => x.GebäudekontoId == konto.Id && x.Eigentümer.WohnungId == wohnung.Id);
                    var anteilUmlagenIst = listAnteilUmlagen.Sum(x => x.AnteilIst);
                    var anteilUmlagenSoll = listAnteilUmlagen.Sum(x => x.AnteilSoll);
                    // Closing is opening plus owner payments plus levy share, rounded. For
                    // example, 500 + 120 + 30 gives 650.
                    bestandNeu.BestandIst = (bestandAlt.BestandIst + ekIst + anteilUmlagenIst).Round();
                    bestandNeu.BestandSoll = (bestandAlt.BestandSoll + ekSoll + anteilUmlagenSoll).Round();
                    result.Add(bestandNeu);
                }
            }

            return result;
        }
    }
}
