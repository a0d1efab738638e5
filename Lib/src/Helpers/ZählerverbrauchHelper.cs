/*
 * Computes consumption per meter and per allocation key from meter readings. The constructor picks
 * the relevant meters and replaces each one's Zählerstände with its own readings, sorted. The
 * instance methods filter the stored meters by Wohnung or key and call the static GetVerbrauch.
 * GetVerbrauch can shift the period back one year, then either differences readings
 * (GetVerbrauchZähler) or sums share values (GetVerbrauchByAnteilezähler for ZählerArt.anteile).
 * The passed-in Zähler objects are modified, so callers see the attached readings too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Constants;
using Lib.Enums;
using Lib.Model;
using Lib.Parameters;

namespace Lib.Helpers;

public class ZählerverbrauchHelper
{
    private readonly List<Zähler> _zählern;
    private readonly bool _vorjahrBerechnen;

    public List<Zähler> Zählern => _zählern;

    public ZählerverbrauchHelper(List<Zähler> zählern, List<Zählerstand>? zählerstände, bool globalWmz, bool vorjahrBerechnen = false)
    {
        _vorjahrBerechnen = vorjahrBerechnen;

        if (zählern == null)
        {
            throw new System.ApplicationException("Parameter 'Zähler' darf nicht null sein!");
        }

        if (zählerstände == null)
        {
            throw new System.ApplicationException("Parameter 'Zählerstände' darf nicht null sein!");
        }


        // With globalWmz, every non-null meter is kept except Wärmezähler meters that belong to a
        // Wohnung; only the global Wärmezähler stays. Without it, only meters with a WohnungId are
        // kept.
        List<Zähler> returns = globalWmz ? zählern.FindAll(x => x != null && (x.UmlageschlüsselId != UmlageschlüsselIds.Wärmezähler || x.UmlageschlüsselId == UmlageschlüsselIds.Wärmezähler && x.WohnungId == null)) : zählern.FindAll(x => x?.WohnungId != null);

        foreach (Zähler zähler in returns)
        {
            // GetStandVorperiode and GetVerbrauchZähler treat the last entry of a filtered list as
            // the latest reading. They therefore rely on the order produced by this Sort, which
            // uses Zählerstand's own comparison.
            zähler.Zählerstände = zählerstände.FindAll(x => x != null && x.ZählerId == zähler.Id);
            zähler.Zählerstände.Sort();
        }

        _zählern = returns;
    }

    public List<UmlageschlüsselVerbrauch> GetVerbräuche(int wohnungId, Periode periode, bool inklusiveGlobal = false)
    {
        if (periode == null)
        {
            throw new System.ApplicationException("Parameter 'Periode' darf nicht null sein!");
        }

        List<UmlageschlüsselVerbrauch> returns = [];
        // For a null meter, x?.WohnungId is null and never equals an int, so null entries drop out
        // here.
        List<Zähler> consider = _zählern.FindAll(x => x?.WohnungId == wohnungId);

        if (inklusiveGlobal)
        {
            // Only the first meter without a WohnungId is added, even if several exist.
            Zähler? global = _zählern.Find(x => x != null && x.WohnungId == null);
            if (global != null)
            {
                consider.Add(global);
            }
        }

        foreach (Zähler zähler in consider)
        {
            returns.Add(GetVerbrauch(zähler, periode, _vorjahrBerechnen));
        }
        return returns;
    }

    public List<UmlageschlüsselVerbrauch> GetVerbräucheProUmlageschlüssel(Periode periode)
    {
        // Each distinct key is summed over all stored meters, including global ones. A key of
        // WasserverbrauchGesamt is redirected to warm and cold water meters.
        IEnumerable<int> umlageschlüsselIds = _zählern.Where(x => x != null).Select(x => x.UmlageschlüsselId).Distinct();
        List<UmlageschlüsselVerbrauch> returns = [];

        foreach (int umlageschlüsselId in umlageschlüsselIds)
        {
            double verbrauch = GetSchlüsselVerbrauch(umlageschlüsselId, periode);
            returns.Add(new UmlageschlüsselVerbrauch { UmlageschlüsselId = umlageschlüsselId, Verbrauch = verbrauch });
        }

        return returns;
    }

    public double GetSchlüsselVerbrauch(int umlageschlüsselId, Periode periode)
    {
        return GetSchlüsselVerbrauch(_zählern, umlageschlüsselId, periode);
    }

    public double GetSchlüsselVerbrauch(int wohnungId, int umlageschlüsselId, Periode periode)
    {
        // Combines the Wohnung's own meters with every global meter (WohnungId null) before
        // filtering by key.
        List<Zähler> zähler = _zählern.FindAll(x => x != null && (x.WohnungId == wohnungId || x.WohnungId == null));
        return GetSchlüsselVerbrauch(zähler, umlageschlüsselId, periode);
    }

    public List<UmlageschlüsselVerbrauch> GetVerbräuche(Periode periode)
    {
        if (periode == null)
        {
            throw new System.ApplicationException("Parameter 'Periode' darf nicht null sein!");
        }

        List<UmlageschlüsselVerbrauch> returns = [];
        foreach (Zähler zähler in _zählern)
        {
            returns.Add(GetVerbrauch(zähler, periode, _vorjahrBerechnen));
        }
        return returns;
    }

    public static void FillZählerstandverbräuche(Zähler zähler)
    {
        if (zähler.Zählerstände != null)
        {
            // The first reading is measured from DateTime.MinValue. Each later one starts the day
            // after the previous Stichtag, so every interval ends on a reading. Verbrauch and Alt
            // are written back into each reading, and no year shift is applied.
            DateTime von = DateTime.MinValue;
            foreach (Zählerstand zählerstand in zähler.Zählerstände)
            {
                var verbrauch = GetVerbrauch(zähler, new Periode(von, zählerstand.Stichtag));
                zählerstand.Verbrauch = verbrauch.Verbrauch;
                zählerstand.Alt = verbrauch.Alt;
                von = zählerstand.Stichtag.AddDays(1);
            }
        }
    }

    public List<int> GetUmlageschlüsselnOhneEichfrist(int wohnungId)
    {
        // Returns the distinct keys of meters in the Wohnung, or global meters, whose
        // EichfristAbgelafuen flag is set.
        return _zählern.FindAll(x => x != null && (x.WohnungId == wohnungId || x.WohnungId == null) && x.EichfristAbgelafuen).Select(x => x.UmlageschlüsselId).Distinct().ToList();
    }

    public static double GetStandVorperiode(Zähler zähler, DateTime von)
    {
        double returns = 0;
        // Share meters have no running stand, so their starting value stays 0.
        if (zähler.Art != ZählerArt.anteile)
        {
            if (zähler.Zählerstände == null)
            {
                throw new System.NullReferenceException("zähler.Zählerstände");
            }

            // The latest reading strictly before von is used. If that reading reset a verbrauch
            // meter, the start is 0; otherwise it is that reading's Stand. With no earlier
            // reading, the meter's Anfangsstand is used.
            List<Zählerstand> vorperioden = zähler.Zählerstände.FindAll(x => x.Stichtag < von);

            if (vorperioden.Count > 0)
            {
                Zählerstand vorperiode = vorperioden[vorperioden.Count - 1];
                returns = vorperiode.MitReset && zähler.Art == ZählerArt.verbrauch ? 0 : vorperiode.Stand;
            }
            else
            {
                returns = zähler.Anfangsstand;
            }
        }
        return returns;
    }

    public static UmlageschlüsselVerbrauch GetVerbrauch(Zähler zähler, Periode pPeriode, bool vorjahrBerechnen = false)
    {

        // With vorjahrBerechnen, both ends move back one year with AddYears, and the readings are
        // evaluated for that earlier span.
        Periode periode = vorjahrBerechnen ? new Periode(pPeriode.Von.AddYears(-1), pPeriode.Bis.AddYears(-1)) : pPeriode;

        if (zähler.Art != ZählerArt.anteile)
        {
            return GetVerbrauchZähler(zähler, periode);
        }
        return GetVerbrauchByAnteilezähler(zähler, periode);
    }


    private double GetSchlüsselVerbrauch(List<Zähler> list, int umlageschlüsselId, Periode periode)
    {
        // Meters whose own key is WasserverbrauchGesamt are not included here. The total is built
        // only from warm and cold water meters.
        if (umlageschlüsselId == UmlageschlüsselIds.WasserverbrauchGesamt)
        {
            list = list.FindAll(x => x != null && (x.UmlageschlüsselId == UmlageschlüsselIds.WasserverbrauchWarm || x.UmlageschlüsselId == UmlageschlüsselIds.WasserverbrauchKalt));
        }
        else
        {
            list = list.FindAll(x => x != null && x.UmlageschlüsselId == umlageschlüsselId);
        }

        double returns = 0;
        foreach (Zähler zähler in list)
        {
            // This reads the instance flag _vorjahrBerechnen, which is why this overload is not
            // static.
            UmlageschlüsselVerbrauch verbrauch = GetVerbrauch(zähler, periode, _vorjahrBerechnen);
            returns += verbrauch.Verbrauch;
        }
        return returns;
    }

    private static UmlageschlüsselVerbrauch GetVerbrauchByAnteilezähler(Zähler zähler, Periode periode)
    {
        if (zähler.Zählerstände == null)
        {
            throw new System.NullReferenceException("zähler.Zählerstände");
        }

        UmlageschlüsselVerbrauch returns = new UmlageschlüsselVerbrauch { ZählerId = zähler.Id, UmlageschlüsselId = zähler.UmlageschlüsselId };
        // Share values are simply summed for readings whose Stichtag lies in the period. No start
        // value is subtracted and no Umrechnungsfaktor is applied.
        double verbrauch = zähler.Zählerstände.FindAll(x => x != null && periode.IstInPeriode(x.Stichtag)).Sum(x => x.Stand);
        returns.Verbrauch = verbrauch;
        return returns;
    }

    private static UmlageschlüsselVerbrauch GetVerbrauchZähler(Zähler zähler, Periode periode)
    {
        UmlageschlüsselVerbrauch returns = new UmlageschlüsselVerbrauch { ZählerId = zähler.Id, UmlageschlüsselId = zähler.UmlageschlüsselId };

        if (zähler.Zählerstände == null)
        {
            throw new System.NullReferenceException("zähler.Zählerstände");
        }

        // If no reading lies in the period, only ZählerId and UmlageschlüsselId are set on the
        // result; Verbrauch and Alt are not assigned.
        List<Zählerstand> innerhalb = zähler.Zählerstände.FindAll(x => periode.IstInPeriode(x.Stichtag));

        int anzahl = innerhalb.Count;

        if (anzahl > 0)
        {
            double alt = GetStandVorperiode(zähler, periode.Von);

            double neue = 0;

            for (int i = 0; i < anzahl; i++)
            {
                // The sum takes the last reading plus every resetting reading of a verbrauch
                // meter. Example: start 100, a reset reading of 150, then a last reading of 40
                // gives neue 190. The result is (190 − 100) × factor = 90 × factor, which is 50
                // before the reset plus 40 after it.
                if (i == (anzahl - 1) || innerhalb[i].MitReset && zähler.Art == ZählerArt.verbrauch)
                {
                    neue += innerhalb[i].Stand;
                }
            }
            returns.Alt = alt;
            returns.Verbrauch = (neue - alt) * zähler.Umrechnungsfaktor;
        }

        return returns;
    }
}
