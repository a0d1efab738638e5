/*
 * Splits the costs of allocation accounts across apartments by allocation key, in shares of area,
 * persons, meter consumption, degree days or stock. Callers register accounts with AddKonto, which
 * turns each account into one or two distribution entries (or one per booking when working at
 * booking level), and register apartments with AddWohnung. Calculate then gathers each key's total
 * from meter consumption and from the summed apartment shares, and copies those totals onto the
 * distribution entries. Only after that do the GetAnteil methods divide each entry's amount by
 * apartment share over key total, limited to the overlap of the contract period and the accounting
 * period. EichfristOk reads the set of apartment/key pairs that received a non-zero amount while
 * period shares were computed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Constants;
using Lib.Enums;
using Lib.Helpers;
using Lib.Model;
using Lib.Parameters;
using Umlagekonto = Lib.Model.Umlagekonto;
using Wohnung = Lib.Model.Wohnung;

namespace Lib.Abrechnung.Net;

public class KostenVerteiler
{
    /// <summary>
    /// Records each apartment/key pair that received a non-zero amount in
    /// GetAnteilKostenPeriodeSchlüssel, so EichfristOk only sees keys already queried through the
    /// period methods.
    /// </summary>
    private readonly Verteilungen _verteilungen;
    /// <summary>
    /// Per-key totals built by Calculate; GetAnteile and SetGesamtAnteileUmlagen both read this
    /// list, so Calculate has to run first.
    /// </summary>
    private List<UmlageschlüsselVerbrauch> _umlageschlüsselVerbräuche;

    /// <summary>
    /// One entry per account/key slot (or per booking/key slot at booking level), each holding the
    /// amount to distribute; the key totals are written onto these entries by Calculate.
    /// </summary>
    public List<Verteilungskonto> Verteilungskonten { get; }
    /// <summary>
    /// Holds the key ids of each registered account; GetAnteilKosten and GetAnteilKostenInPerioden
    /// throw for an account id not in this list.
    /// </summary>
    private List<Konto> Konten { get; }
    private List<Wohnung> Wohnungen { get; }
    private Periode Periode { get; }
    /// <summary>
    /// When true, distribution entries are keyed by booking id rather than account id, and
    /// GetAnteilKosten looks them up by its buchungId argument.
    /// </summary>
    private bool Buchungsebene { get; }
    /// <summary>
    /// Must be assigned before GetAnteilKostenEigentümer or GetAnteilKostenInPerioden, which look
    /// up labels, percentages and VAT periods here.
    /// </summary>
    public List<Lib.Model.Umlagekonto> Umlagekonten { get; set; }
    public ZählerverbrauchHelper ZählerverbrauchHelper { get; }

    public KostenVerteiler(Periode periode, bool buchungsebene, ZählerverbrauchHelper zählerHelper)
    {
        Logger.Log($"KostenVerteiler.constructor(Periode={periode}, buchEbene={buchungsebene})");
        
        Buchungsebene = buchungsebene;
        Periode = periode;
        Verteilungskonten = new List<Verteilungskonto>();
        Konten = new List<Konto>();
        Wohnungen = new List<Wohnung>();
        _verteilungen = new Verteilungen();
        ZählerverbrauchHelper = zählerHelper;
    }

    /// <summary>
    /// Registers an account and creates its distribution entries, one for each key that is set and
    /// has a distribution type other than Kein. The amount per entry is Saldo times the key
    /// percentage: a Saldo of 1200 with 25 percent gives 300. At booking level each booking gets
    /// its own entry from its value instead, with a missing value taken as 0, and no stock helper
    /// is passed.
    /// </summary>
    public void AddKonto(Umlagekonto umlagekonto)
    {
        Logger.Log($"KostenVerteilier.AddKonto({umlagekonto})");
        Logger.IndentLevel++;

        // Ids must be unique; a second account with the same id is rejected before anything is
        // added.
        if (Konten.Find(x => x?.Id == umlagekonto.Id) != null)
            throw new ApplicationException($"KostenVerteiler hat schon ein Konto mit umlagekontoId={umlagekonto.Id}");

        Konten.Add(new Konto
                       {
                           Id = umlagekonto.Id,
                           Schlüssel1 = umlagekonto.UmlageschluesselId1,
                           Schlüssel2 = umlagekonto.UmlageschluesselId2
                       }
                  );
        // The null check on the key id is what lets the cast to int below succeed.
        if (umlagekonto.UmlageschluesselId1 != null && umlagekonto.Verteilungstyp1 != Verteilungstyp.Kein)
        {
            if (Buchungsebene)
            {
                foreach (var buchung in umlagekonto.Buchungen)
                    AddKonto(buchung.Id, null, (int)umlagekonto.UmlageschluesselId1, true, umlagekonto.Verteilungstyp1, (double)(buchung.HndValue ?? 0) * umlagekonto.UmlagekeyProzent1 / 100);
            }
            else
                AddKonto(umlagekonto.Id, umlagekonto.Lagerhelper1, (int)umlagekonto.UmlageschluesselId1, true, umlagekonto.Verteilungstyp1, umlagekonto.Saldo*umlagekonto.UmlagekeyProzent1/100);
        }

        // The second key is marked with first=false so lookups can tell it apart from the first
        // key even when both slots use the same key id.
        if (umlagekonto.UmlageschluesselId2 != null && umlagekonto.Verteilungstyp2 != Verteilungstyp.Kein)
        {
            if (Buchungsebene)
            {
                foreach (var buchung in umlagekonto.Buchungen)
                    AddKonto(buchung.Id, null, (int)umlagekonto.UmlageschluesselId2, false, umlagekonto.Verteilungstyp2, (double)(buchung.HndValue ?? 0) * umlagekonto.UmlagekeyProzent2 / 100);
            }
            else
                AddKonto(umlagekonto.Id, umlagekonto.Lagerhelper2, (int)umlagekonto.UmlageschluesselId2, false, umlagekonto.Verteilungstyp2, umlagekonto.Saldo*umlagekonto.UmlagekeyProzent2 /100);
        }

        Logger.IndentLevel--;
    }

    /// <summary>
    /// Adds one distribution entry; the key totals stay unset until Calculate fills them.
    /// </summary>
    private void AddKonto(int umlagekontoId, LagerberechnungHelper? lagerhelper, int umlageschlüsselId, bool first, Verteilungstyp verteilungstyp, double betrag)
    {
        Logger.Log($"KostenVerteiler.AddKonto(uId={umlagekontoId}, usId={umlageschlüsselId}, first={first}, vTyp={verteilungstyp}, betrag={betrag})");
        
        Logger.IndentLevel++;

        var verteilungskonto = new Verteilungskonto(umlagekontoId, lagerhelper, umlageschlüsselId, first, verteilungstyp, betrag);
        Verteilungskonten.Add(verteilungskonto);

        Logger.IndentLevel--;
    }

    /// <summary>
    /// Wraps the model apartment and keeps the wrapper, whose Umlagen and Original figures the
    /// share calculations read; the wrapper is returned to the caller.
    /// </summary>
    public Lib.Abrechnung.Net.Wohnung AddWohnung(Lib.Model.Wohnung wohnung)
    {
        Lib.Abrechnung.Net.Wohnung lWohnung = new Lib.Abrechnung.Net.Wohnung(wohnung);
        Wohnungen.Add(lWohnung);
        return lWohnung;
    }

    /// <summary>
    /// Returns the owner's share summed over all VAT periods and labels the keys. When the first
    /// key takes less than 100 percent, the label gets the percentage appended, for example a key
    /// named X at 70 percent becomes X-70%. The second key is relabelled only when the apartment
    /// has shares in it.
    /// </summary>
    public KostenPeriode GetAnteilKostenEigentümer(int wohnungId, Periode periode, int umlagekontoId)
    {
        var kp = GetAnteilKostenInPerioden(wohnungId, periode, umlagekontoId, true).GetGesamtePeriode();
        var umlagekonto = Umlagekonten.Find(x => x?.Id == umlagekontoId);
        if (umlagekonto == null) throw new NullReferenceException("umlagekonto");
        if (umlagekonto.Umlageschlüssel1 == null) throw new NullReferenceException("umlagekonto.Umlageschlüssel1");
        kp.K1.UmlageschlüsselBezeichnung = umlagekonto.Umlageschlüssel1.Bezeichnung;
        if (umlagekonto.Umlageprozent1 < 100)
        {
            kp.K1.UmlageschlüsselBezeichnung += $"-{umlagekonto.Umlageprozent1}%";
            if (kp.K2.Anteile>0)
                kp.K2.UmlageschlüsselBezeichnung = $"{umlagekonto.Umlageschlüssel2!.Bezeichnung}-{umlagekonto.Umlageprozent2}%";
        }

        return kp;
    }

    /// <summary>
    /// Returns one Kosten per key slot from the entry's fixed amount set in AddKonto, not split by
    /// VAT period. A missing key yields an empty Kosten with key id 0.
    /// </summary>
    public Umlagekosten GetAnteilKosten(int wohnungId, Periode vertragsperiode, int umlagekontoId, int buchungId = 0)
    {
        var konto = Konten.Find(x => x.Id == umlagekontoId);
        if (konto == null)
            throw new ApplicationException($"Umlagekonto mit Id={umlagekontoId} wurde an KostenVerteiler nicht übergeben!");

        var umlagekosten = new Umlagekosten(konto.Schlüssel1 ?? 0, konto.Schlüssel2 ?? 0);
        // Shares are only counted for the part of the contract period that falls inside the
        // accounting period.
        var periode = vertragsperiode.GetGemeinsamesTeil(this.Periode);
        var id = Buchungsebene ? buchungId : umlagekontoId;
        umlagekosten.K1 = konto.Schlüssel1 == null ? new Kosten(konto.Schlüssel1 ?? 0) : GetAnteilKosten_(wohnungId, periode, id, (int)konto.Schlüssel1, true);
        umlagekosten.K2 = konto.Schlüssel2 == null ? new Kosten(konto.Schlüssel2 ?? 0) : GetAnteilKosten_(wohnungId, periode, id, (int)konto.Schlüssel2, false);

        return umlagekosten;
    }

    /// <summary>
    /// Builds one KostenPeriode per VAT period of the account, each with that period's saldo and
    /// rate, and wraps them in a KostenPerioden.
    /// </summary>
    public KostenPerioden GetAnteilKostenInPerioden(int wohnungId, Periode vertragsperiode, int umlagekontoId, bool istEigentümer = false)
    {
        var perioden = new List<KostenPeriode>();
        var periode = vertragsperiode.GetGemeinsamesTeil(this.Periode);
        if (Konten.Find(x => x.Id == umlagekontoId) == null)
            throw new ApplicationException($"Umlagekonto mit Id={umlagekontoId} wurde an KostenVerteiler nicht übergeben!");

        var umlagekonto = Umlagekonten.Find(x => x != null && x.Id == umlagekontoId);
        foreach (var mwstPeriode in umlagekonto.MwstPerioden)
            perioden.Add(GetAnteilKostenPeriode(wohnungId, periode, umlagekonto, mwstPeriode, istEigentümer));

        return new KostenPerioden(perioden);
    }

    /// <summary>
    /// Returns false when any key this apartment received an amount for is also among the keys the
    /// meter helper reports as lacking a calibration deadline. An empty list from the helper gives
    /// true without checking the recorded pairs.
    /// </summary>
    public bool EichfristOk(int wohnungId)
    {
        var eichfristOk = true;
        var ueljList = ZählerverbrauchHelper.GetUmlageschlüsselnOhneEichfrist(wohnungId);
        if (ueljList.Count > 0)
        {
            var ueList = _verteilungen.GetUmlageschlüsseln(wohnungId);
            eichfristOk = ueList.Intersect(ueljList).ToList().Count == 0;
        }

        return eichfristOk;
    }

    /// <summary>
    /// Copies the VAT period's sums and rates into the result and computes the first and second key
    /// shares; an unset key becomes an empty entry with id 0.
    /// </summary>
    private KostenPeriode GetAnteilKostenPeriode(int wohnungId, Periode periode, Lib.Model.Umlagekonto umlagekonto, MwstPeriode mwstPeriode, bool istEigentümer)
    {
        Logger.Text($"GetAnteilKostenPeriode(w={wohnungId}, p={periode}, uml={umlagekonto.BezeichnungMitNummer},e={istEigentümer})");
        Logger.IndentLevel++;
        var kosten = new KostenPeriode
                     {
                         SummeGesamtUmlagekonto = mwstPeriode.SaldoGesamt,
                         SummeUmlagekonto = mwstPeriode.Saldo,
                         PeriodeMwstMax = mwstPeriode.MwstMax,
                         MwstProzentUmlagekonto = mwstPeriode.MwstProzentUmlage,
                         K1 = umlagekonto.UmlageschlüsselId1 == null ? new KostenUmlageschlüssel(umlagekonto.UmlageschlüsselId1 ?? 0) : GetAnteilKostenPeriodeSchlüssel(wohnungId, periode, umlagekonto, (int)umlagekonto.UmlageschlüsselId1, mwstPeriode, true, istEigentümer),
                         K2 = umlagekonto.UmlageschlüsselId2 == null ? new KostenUmlageschlüssel(umlagekonto.UmlageschlüsselId2 ?? 0) : GetAnteilKostenPeriodeSchlüssel(wohnungId, periode, umlagekonto, (int)umlagekonto.UmlageschlüsselId2, mwstPeriode, false, istEigentümer)
                     };
        Logger.IndentLevel--;
        return kosten;
    }

    /// <summary>
    /// Finds the distribution entry for this account, key and slot and computes the apartment's
    /// share of the amount for the VAT period. When no entry exists, the result keeps only the key
    /// id and nothing is recorded. The branch follows the key kind: apartment figures such as area
    /// or persons, meter consumption, or plain apartment shares with an optional stock helper.
    /// </summary>
    private KostenUmlageschlüssel GetAnteilKostenPeriodeSchlüssel(int wohnungId, Periode periode, Lib.Model.Umlagekonto umlagekonto, int umlageschlüsselId, MwstPeriode mwstPeriode, bool ersteSchlüssel, bool istEigentümer)
    {
        var kosten = new KostenUmlageschlüssel(umlageschlüsselId);

        var verteilungskonto = Verteilungskonten.Find(x => (x != null
                                                            && x.UmlagekontoId == umlagekonto.Id
                                                            && x.UmlageschlüsselId == umlageschlüsselId
                                                            && x.First == ersteSchlüssel
                                                           )
                                                     );
        if (verteilungskonto != null)
        {
            var wohnung = Wohnungen.Find(x => x.Id == wohnungId);
            if (wohnung == null) throw new NullReferenceException("wohnung");
            var wu = wohnung.Umlagen.Find(x => x.UmlageschlüsselId == umlageschlüsselId);

            kosten.UmlageprozentKey = ersteSchlüssel ? umlagekonto.Umlageprozent1 : umlagekonto.Umlageprozent2;
            kosten.UmlageprozentUmlagekonto = umlagekonto.Umlageprozent;
            // The tenant amount is multiplied by the account's Umlageanteil; the owner amount
            // further down is the unscaled one.
            kosten.BetragZuVerteilen = GetZuVerteilen(umlagekonto, mwstPeriode, ersteSchlüssel, istEigentümer);
            kosten.VeränderungAnteileInPeriode = verteilungskonto.VeränderungInPeriode;
            // The owner amount is computed separately only for a tenant when the account
            // percentage differs from 1; otherwise it equals the amount above.
            kosten.BetragZuVerteilenEigentümer = umlagekonto.Umlageprozent != 1 && !istEigentümer ?
                                                     GetZuVerteilen(umlagekonto, mwstPeriode, ersteSchlüssel, true) :
                                                     kosten.BetragZuVerteilen;
            kosten.AnteileSummeSchlüssel = verteilungskonto.SummeAnteile;
            var wotyp = GetWohnungszahltyp(umlageschlüsselId);
            if (wotyp != WohnungszahlTyp.Kein)
            {
                // For degree days the amount uses the apartment's degree-day figure over the
                // degree-day total, while Anteile keeps the day-based figure.
                if(verteilungskonto.Verteilungstyp== Verteilungstyp.Gradtage)
                {
                    var gradtage = Helpers.WohnungszahlenHelper.GetZahlGradtage(wohnung.Original.Wohnungszahlen, wotyp, periode);
                    kosten.Anteile = Helpers.WohnungszahlenHelper.GetZahlTage(wohnung.Original.Wohnungszahlen, wotyp, periode);
                    kosten.BetragVerteilt = kosten.BetragZuVerteilen * gradtage / verteilungskonto.SummeAnteileGradtage;
                }
                else if (wu != null && wu.Anteile > 0)
                {
                    kosten.Anteile = Helpers.WohnungszahlenHelper.GetZahlTage(wohnung.Original.Wohnungszahlen, wotyp, periode);
                    // Example: 1000 to distribute, 50 day-weighted shares out of a key total of
                    // 200 gives 250.
                    kosten.BetragVerteilt = kosten.BetragZuVerteilen * kosten.Anteile / kosten.AnteileSummeSchlüssel;
                }
            }
            else if (verteilungskonto.Verteilungstyp == Verteilungstyp.Verbrauch)
            {
                // A zero key total skips the division, leaving the amount at 0 so nothing is
                // recorded for this pair.
                if (!verteilungskonto.SummeAnteile.Equals(0))
                {
                    var verbrauch = ZählerverbrauchHelper.GetSchlüsselVerbrauch(wohnungId, umlageschlüsselId, periode);
                    kosten.Anteile = verbrauch;
                    kosten.BetragVerteilt = kosten.BetragZuVerteilen * kosten.Anteile / kosten.AnteileSummeSchlüssel;
                }
            }
            else if (wu != null)
            {
                if (!verteilungskonto.SummeAnteile.Equals(0))
                {
                    kosten.Anteile = wu.Anteile;
                    if (verteilungskonto.Lagerhelper != null)
                    {
                        // With a stock helper the stock for the period and VAT rate replaces the
                        // amount to distribute; a tenant gets it scaled by Umlageanteil.
                        var bestand = verteilungskonto.Lagerhelper.GetBestandMieterMwst(periode, mwstPeriode.MwstMax.Id);
                        var bestandMieter = istEigentümer ? bestand.Betrag : bestand.Betrag * umlagekonto.Umlageanteil;
                        kosten.BetragVerteilt = bestandMieter * kosten.Anteile / kosten.AnteileSummeSchlüssel;
                        // Marks the stock helper as time-dependent as a side effect of computing
                        // this share.
                        verteilungskonto.Lagerhelper.Zeitabhängig = true;
                    }
                    else
                    {
                        // Scales the share by the fraction of the accounting period covered: 73 of
                        // 365 days gives 0.2, so 1000 * 50 / 200 * 0.2 = 50.
                        var tageszahl = 1.0 * periode.Tage / Periode.Tage;
                        kosten.BetragVerteilt = kosten.BetragZuVerteilen * kosten.Anteile / kosten.AnteileSummeSchlüssel * tageszahl;
                    }
                }
            }
        }

        // Only non-zero amounts are recorded, so EichfristOk ignores keys that gave this apartment
        // nothing.
        if (!kosten.BetragVerteilt.Equals(0))
            _verteilungen.Add(wohnungId, umlageschlüsselId);

        Logger.Text(kosten.ToString());

        return kosten;
    }
    
    /// <summary>
    /// Maps keys that are read from apartment figures to their figure type; every other key returns
    /// Kein and goes through the consumption or share branches.
    /// </summary>
    private WohnungszahlTyp GetWohnungszahltyp(int umlageschlüsselId)
    {
        switch (umlageschlüsselId)
        {
            case UmlageschlüsselIds.Personentage:
                return WohnungszahlTyp.Personentage;
            case UmlageschlüsselIds.Wohnfläche:
                return WohnungszahlTyp.Wohnfläche;
            case UmlageschlüsselIds.BeheizteFläche:
                return WohnungszahlTyp.BeheizteFläche;
            case UmlageschlüsselIds.UmbauterRaum:
                return WohnungszahlTyp.UmbauterRaum;
            case UmlageschlüsselIds.Miteigentumsanteil:
                return WohnungszahlTyp.Miteigentumsanteil;
            case UmlageschlüsselIds.Aufzugnutzer:
                return WohnungszahlTyp.Aufzug;
            case UmlageschlüsselIds.AnzahlHkvZähler:
                return WohnungszahlTyp.AnzahlHkvZähler;
            case UmlageschlüsselIds.AnzahlWasserzähler:
                return WohnungszahlTyp.AnzahlWasserzähler;
            case UmlageschlüsselIds.AnzahlWohnungen:
                return WohnungszahlTyp.AnzahlWohnungen;
            default:
                return WohnungszahlTyp.Kein;
        }
    }
    /// <summary>
    /// Computes a share for an amount the caller passes in, using the key totals from Calculate
    /// instead of a distribution entry. Apartment-figure keys use the figure over the key total, or
    /// degree days over the degree-day total. Consumption keys use the meter consumption. Other
    /// keys scale the apartment's shares by the covered fraction of days or degree days.
    /// </summary>
    public KostenUmlageschlüssel GetAnteile(int wohnungId, Periode periode, int umlageschlüsselId, Verteilungstyp verteilungstyp, double zuVerteilen)
    {
        var kosten = new KostenUmlageschlüssel(umlageschlüsselId);
        var wohnung = Wohnungen.Find(x => x != null && x.Id == wohnungId);
        if (wohnung == null) throw new NullReferenceException("wohnung");
        var wu = wohnung.Umlagen.Find(x => x.UmlageschlüsselId == umlageschlüsselId);
        var verbrauch = _umlageschlüsselVerbräuche.Find(x => x.UmlageschlüsselId == umlageschlüsselId);
        kosten.AnteileSummeSchlüssel = verbrauch.Verbrauch;
        kosten.BetragZuVerteilen = zuVerteilen;
        var wotyp = GetWohnungszahltyp(umlageschlüsselId);
        if (wotyp != WohnungszahlTyp.Kein)
        {
            if (verteilungstyp == Verteilungstyp.Gradtage)
            {
                kosten.Anteile = Helpers.WohnungszahlenHelper.GetZahlGradtage(wohnung.Original.Wohnungszahlen, wotyp, periode);
                kosten.BetragVerteilt = kosten.BetragZuVerteilen * kosten.Anteile / verbrauch.VerbrauchGradtage;
            }
            else if (wu != null && wu.Anteile > 0)
            {
                kosten.Anteile = Helpers.WohnungszahlenHelper.GetZahlTage(wohnung.Original.Wohnungszahlen, wotyp, periode);
                kosten.BetragVerteilt = kosten.BetragZuVerteilen * kosten.Anteile / kosten.AnteileSummeSchlüssel;
            }
        }
        else if (verteilungstyp == Verteilungstyp.Verbrauch)
        {
            if (!verbrauch.Verbrauch.Equals(0))
            {
                var verbr = ZählerverbrauchHelper.GetSchlüsselVerbrauch(wohnungId, umlageschlüsselId, periode);
                kosten.Anteile = verbr;
            }
        }
        else if(wu != null)
        {
            if (!verbrauch.Verbrauch.Equals(0))
            {
                if (verteilungstyp == Verteilungstyp.Gradtage)
                {
                    // Example: 100 shares, with a period holding 800 of 1600 degree days, gives 50
                    // shares.
                    kosten.Anteile = wu.Anteile * periode.GetGradtage() / Periode.GetGradtage();
                }
                else
                {                    
                    // Example: 100 shares over 182 of 364 days gives 50 shares.
                    kosten.Anteile = wu.Anteile * periode.Tage / Periode.Tage;
                }
            }
        }
        // Except for degree days read from an apartment figure, this overwrites the amount set
        // above, so those branches end up divided by the key total. The Verbrauch branch gets its amount here.
        if (wotyp == WohnungszahlTyp.Kein || verteilungstyp != Verteilungstyp.Gradtage)
            kosten.BetragVerteilt = kosten.BetragZuVerteilen * kosten.Anteile / kosten.AnteileSummeSchlüssel;

        return kosten;
    }

    /// <summary>
    /// Picks the amount for one key slot. Without a stock helper it is the VAT period's saldo times
    /// that slot's share; with one it is the stock for the period's VAT rate. A tenant gets it
    /// further multiplied by the account's share: saldo 1000, slot share 0.6 and account share 0.8
    /// give 600 for the owner and 480 for the tenant.
    /// </summary>
    private double GetZuVerteilen(Lib.Model.Umlagekonto umlagekonto, MwstPeriode mwstPeriode, bool ersteSchlüssel, bool istEigentümer)
    {
        double betrag;
        var lagerhelper = ersteSchlüssel ? umlagekonto.Lagerhelper1 : umlagekonto.Lagerhelper2;
        if (lagerhelper == null)
        {
            var umlageanteil = ersteSchlüssel ? umlagekonto.Umlageanteil1 : umlagekonto.Umlageanteil2;
            betrag = mwstPeriode.Saldo * umlageanteil;
        }
        else
        {
            var bestandMwst = lagerhelper.GetBestandMwst(mwstPeriode.MwstMax.Id);
            betrag =  bestandMwst.Betrag;
        }
        if (!istEigentümer)
            betrag *= umlagekonto.Umlageanteil;

        return betrag;
    }

    /// <summary>
    /// Same branching as GetAnteilKostenPeriodeSchlüssel, but it starts from the entry's fixed
    /// amount, uses the stock for the whole period when there is a stock helper, sets the per-day
    /// shares, and records nothing in the pair list.
    /// </summary>
    private Kosten GetAnteilKosten_(int wohnungId, Periode periode, int umlagekontoId, int umlageschlüsselId, bool first)
    {
        Logger.IndentLevel++;
        var kosten = new Kosten(umlageschlüsselId);
        var wohnung = Wohnungen.Find(x => x.Id == wohnungId);
        if (wohnung == null)
            throw new NullReferenceException($"Wohnung mit Id={wohnungId} wurde nicht gefunden!");
        var wu = wohnung.Umlagen.Find(x => x.UmlageschlüsselId == umlageschlüsselId);
        // At booking level umlagekontoId holds the booking id here, matching how AddKonto keyed
        // those entries.
        var verteilungskonto = Verteilungskonten.Find(x => x != null && x.UmlagekontoId == umlagekontoId && x.UmlageschlüsselId == umlageschlüsselId && x.First == first);
        if (verteilungskonto != null)
        {
            kosten.BetragZuVerteilen = verteilungskonto.Betrag;
            kosten.AnteileSummeSchlüssel = verteilungskonto.SummeAnteile;
            if (wu != null)
                kosten.AnteileProTag = wu.AnteileEinTag;
            var wotyp = GetWohnungszahltyp(umlageschlüsselId);
            if (wotyp != WohnungszahlTyp.Kein)
            {
                if (verteilungskonto.Verteilungstyp == Verteilungstyp.Gradtage)
                {
                    kosten.Anteile = Helpers.WohnungszahlenHelper.GetZahlGradtage(wohnung.Original.Wohnungszahlen, wotyp, periode);
                    kosten.BetragVerteilt = kosten.BetragZuVerteilen * kosten.Anteile / verteilungskonto.SummeAnteileGradtage;
                }
                else if (wu != null && wu.Anteile > 0)
                {
                    kosten.Anteile = Helpers.WohnungszahlenHelper.GetZahlTage(wohnung.Original.Wohnungszahlen, wotyp, periode);
                    kosten.BetragVerteilt = kosten.BetragZuVerteilen * kosten.Anteile / kosten.AnteileSummeSchlüssel;
                }
            }
            else if (verteilungskonto.Verteilungstyp == Verteilungstyp.Verbrauch)
            {
                if (!verteilungskonto.SummeAnteile.Equals(0))
                {
                    var verbrauch = ZählerverbrauchHelper.GetSchlüsselVerbrauch(wohnungId, umlageschlüsselId, periode);
                    kosten.Anteile = verbrauch;
                    kosten.BetragVerteilt = kosten.BetragZuVerteilen * kosten.Anteile / kosten.AnteileSummeSchlüssel;
                }
            }
            else if (wu != null)
            {
                if (!verteilungskonto.SummeAnteile.Equals(0))
                {
                    kosten.Anteile = wu.Anteile;
                    if (verteilungskonto.Lagerhelper != null)
                    {
                        // The stock amount is split without the tenant scaling used in the
                        // VAT-period path.
                        var bestand = verteilungskonto.Lagerhelper.GetBestandFürPeriode(periode);
                        kosten.BetragVerteilt = bestand.Betrag * kosten.Anteile / kosten.AnteileSummeSchlüssel;
                    }
                    else
                    {
                        var tageszahl = 1.0 * periode.Tage / Periode.Tage;
                        kosten.BetragVerteilt = kosten.BetragZuVerteilen * kosten.Anteile / kosten.AnteileSummeSchlüssel * tageszahl;
                    }
                }
            }
        }
        Logger.IndentLevel--;
        return kosten;
    }

    /// <summary>
    /// Must run after all accounts and apartments are added and before any share is requested,
    /// since the divisions use the totals set here.
    /// </summary>
    public void Calculate()
    {
        Logger.Log("KostenVerteiler.Calculate()");
        Logger.IndentLevel++;

        // Totals are gathered first because SetGesamtAnteile copies them onto the distribution
        // entries.
        FillUmlageschlüsselVerbräuche();
        SetGesamtAnteile();

        Logger.IndentLevel--;
    }

    /// <summary>
    /// Meter totals come first, then the combined water total, then the summed apartment shares.
    /// Later lookups use List.Find, which returns the first match, so a meter total hides an
    /// apartment total with the same key id.
    /// </summary>
    private void FillUmlageschlüsselVerbräuche()
    {
        _umlageschlüsselVerbräuche = ZählerverbrauchHelper.GetVerbräucheProUmlageschlüssel(Periode);
        _umlageschlüsselVerbräuche.Add(GetZählerVerbrauchWwGesamt(_umlageschlüsselVerbräuche));
        _umlageschlüsselVerbräuche.AddRange(GetWohnungsVerbräuche());
    }

    /// <summary>
    /// Adds the consumption entries of the warm and cold water keys under the combined water key
    /// id, for example 300 and 500 give 800; the degree-day total stays unset.
    /// </summary>
    private static UmlageschlüsselVerbrauch GetZählerVerbrauchWwGesamt(List<UmlageschlüsselVerbrauch> zählerVerbräuche)
    {
        //Warmwasser gesamt
        var verbrauch = zählerVerbräuche.FindAll(x => x.UmlageschlüsselId is UmlageschlüsselIds.WasserverbrauchWarm or UmlageschlüsselIds.WasserverbrauchKalt).Sum(x => x.Verbrauch);
        var umlageschlüsselVerbrauch = new UmlageschlüsselVerbrauch
                                       {
                                           UmlageschlüsselId = UmlageschlüsselIds.WasserverbrauchGesamt,
                                           Verbrauch = verbrauch
                                       };
        return umlageschlüsselVerbrauch;
    }
    
    /// <summary>
    /// Sums the shares of all apartments per key id, listing each key once. The change flag
    /// compares the sum of the per-day shares with the summed shares divided by the period's days.
    /// For example 58400 over 365 days gives 160 per day; a per-day sum of 170 differs by more than
    /// 0.001, so the flag is set if the key allows it.
    /// </summary>
    private List<UmlageschlüsselVerbrauch> GetWohnungsVerbräuche()
    {
        var wohnungsumlagen = new List<Wohnungsumlage>();
        foreach (var wohnung in Wohnungen.Where(x => x != null))
            wohnungsumlagen.AddRange(wohnung.Umlagen);
        var ueIDs = wohnungsumlagen.Where(x => x != null).Select(x => x.UmlageschlüsselId).Distinct();
        var umlageschlüsselVerbräuche = new List<UmlageschlüsselVerbrauch>();
        foreach (var id in ueIDs)
        {
            var wos = wohnungsumlagen.FindAll(x => x.UmlageschlüsselId == id);
            var anteile = wos.Sum(x => x.Anteile);
            var anteileAuf1Tag = wos.Sum(x => x.AnteileEinTag);
            var anteilEinTag = anteile / Periode.Tage;
            var anteileGT = wos.Sum(x => x.AnteileGradtage);
            var veränderung = Math.Abs(anteileAuf1Tag - anteilEinTag) > 0.001 && VeränderungAnzeigen(id);
            var usv = new UmlageschlüsselVerbrauch
                      {
                          UmlageschlüsselId = id,
                          Verbrauch = anteile,
                          VerbrauchGradtage = anteileGT,
                          VeränderungInPeriode = veränderung
                      };
            umlageschlüsselVerbräuche.Add(usv);
        }
        return umlageschlüsselVerbräuche;
    }

    /// <summary>
    /// Keys for which a change of shares within the period is reported; the person-days key is not
    /// among them, so its flag is always false.
    /// </summary>
    private bool VeränderungAnzeigen(int umlageschlüsselId)
    {
        switch (umlageschlüsselId)
        {
            case UmlageschlüsselIds.AnzahlWasserzähler:
            case UmlageschlüsselIds.AnzahlWohnungen:
            case UmlageschlüsselIds.Aufzugnutzer:
            case UmlageschlüsselIds.BeheizteFläche:
            case UmlageschlüsselIds.AnzahlHkvZähler:
            case UmlageschlüsselIds.Miteigentumsanteil:
            case UmlageschlüsselIds.Wohnfläche:
            case UmlageschlüsselIds.UmbauterRaum:
                return true;
            default:
                return false;
        }
    }
    
    private void SetGesamtAnteile()
    {
        SetGesamtAnteileUmlagen();
    }

    /// <summary>
    /// Copies total, degree-day total and change flag from the matching key total onto each entry;
    /// an entry whose key has no total keeps its previous values.
    /// </summary>
    private void SetGesamtAnteileUmlagen()
    {
        Logger.Log("KostenVerteiler.SetGesamtAnteileUmlagen()");
        Logger.IndentLevel++;
        foreach (var verteilungskonto in Verteilungskonten)
        {
            var verbrauch = _umlageschlüsselVerbräuche.Find(x => x.UmlageschlüsselId == verteilungskonto.UmlageschlüsselId);
            if (verbrauch != null)
            {
                verteilungskonto.SummeAnteile = verbrauch.Verbrauch;
                verteilungskonto.VeränderungInPeriode = verbrauch.VeränderungInPeriode;
                verteilungskonto.SummeAnteileGradtage = verbrauch.VerbrauchGradtage;
            }
        }
        Logger.IndentLevel--;
        Logger.Log("KostenVerteiler.SetGesamtAnteileUmlagen()-finisch");
    }

    /// <summary>
    /// Pair list of apartment and key that received an amount, holding each pair at most once.
    /// </summary>
    private class Verteilungen
    {
        private readonly List<Verteilung> _list;

        public Verteilungen()
        {
            _list = [];
        }

        public void Add(int wohnungId, int umlageschlüsselId)
        {
            if (_list.Find(x => x != null && x.WohnungId == wohnungId && x.UmlageschlüsselId == umlageschlüsselId) == null)
                _list.Add(new Verteilung(wohnungId, umlageschlüsselId));
        }
        
        /// <summary>
        /// The argument is compared with the apartment id of each pair.
        /// </summary>
        public List<int> GetUmlageschlüsseln(int vertragId)
        {
            return _list.FindAll(x => x != null && x.WohnungId == vertragId).Select(x => x.UmlageschlüsselId).ToList();
        }

        private class Verteilung
        {
            public Verteilung(int wohnungId, int umlageschlüsselId)
            {
                WohnungId = wohnungId;
                UmlageschlüsselId = umlageschlüsselId;
            }

            public int WohnungId { get; }

            public int UmlageschlüsselId { get; }
        }
    }
}
