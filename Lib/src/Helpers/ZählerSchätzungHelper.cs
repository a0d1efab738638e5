/*
 * Estimates a meter reading for a date that has none by interpolating between the neighbouring
 * readings, then appends it to the meter's list. AddSchätzung returns without change when a
 * reading already exists on that date.
 */
using System;
using Lib;
using Lib.Constants;
using Lib.Model;
using System.Collections.Generic;

namespace Lib.Helpers
{
    public static class ZählerSchätzungHelper
    {
        public static void AddSchätzung(Zähler zähler, Periode periode, DateTime schätzDatum)
        {
            bool zählerstandVorhanden = zähler.Zählerstände.Exists(x => x.Stichtag == schätzDatum);
            if (zählerstandVorhanden)
            {
                return;
            }

            AddSchätzung_(zähler, periode, schätzDatum);
        }
        private static void AddSchätzung_(Zähler zähler, Periode periode, DateTime datum)
        {
            Logger.Log("AddSchätzung_");

            Zählerstand neuerZählerstand = new Zählerstand
            {
                ZählerId = zähler.Id,
                Stichtag = datum
            };

            List<Zählerstand> predList = zähler.Zählerstände.FindAll(x => x.Stichtag < datum);
            // The predecessor is the last earlier reading in list order; without one, a reading at
            // periode.Von with a default Stand is used.
            Zählerstand pred = predList.Count > 0 ? predList[predList.Count - 1] : new Zählerstand { Stichtag = periode.Von };

            List<Zählerstand> succList = zähler.Zählerstände.FindAll(x => x.Stichtag > datum);
            // Without a later reading the successor copies pred.Stand, so the difference is zero
            // and the estimate equals the predecessor's value.
            Zählerstand succ = succList.Count > 0 ? succList[0] : new Zählerstand { Stichtag = periode.Bis, Stand = pred.Stand };

            // Heating-unit meters weight by degree-days, all others by days.
            double zählerPeriode1 = zähler.UmlageschlüsselId == UmlageschlüsselIds.HeizkostenVerbrauchseinheiten ? GradtageHelper.GetGradtage(pred.Stichtag, datum) : new Periode(pred.Stichtag, datum).Tage;
            double zählerPeriode2 = zähler.UmlageschlüsselId == UmlageschlüsselIds.HeizkostenVerbrauchseinheiten ? GradtageHelper.GetGradtage(datum, succ.Stichtag) : new Periode(datum, succ.Stichtag).Tage;
            double zählerStandDifferenz = succ.Stand - pred.Stand;
            double zählerPeriode = zählerPeriode1 + zählerPeriode2;
            double zählerStandTägl = zählerStandDifferenz / zählerPeriode;
            // E.g. pred 100, succ 160, lengths 10 and 20 give 60/30 = 2 per unit, so 100 + 2 × 10
            // = 120.
            double zählerStand = pred.Stand + (zählerStandTägl * zählerPeriode1);

            neuerZählerstand.Stand = zählerStand;

            Logger.Log($"Add:{neuerZählerstand.Stichtag}: {neuerZählerstand.Stand}");

            // Appended at the end, not inserted in date order.
            zähler.Zählerstände.Add(neuerZählerstand);
        }
    }
}
