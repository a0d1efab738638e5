/*
 * Builds a tenant list grouped by building, for one building or for all active buildings,
 * optionally limited to tenants whose period includes today. GetSlaves loads flats, payment types,
 * tenants and bank accounts, and builds one sorted row per tenant. GetData_ then assigns rows to
 * buildings by the flat's building Id and creates a Master only for buildings that have rows.
 * GetData opens and disposes its own database, while GetData_ is public for callers that already
 * hold an open one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.Reports.MieterlisteGeb
{
    using Gebäude = Lib.Model.Gebäude;

    public class MieterlisteGebTask : BaseAbrechnungTask
    {
        [NotNull]
        public List<Master> GetData(int? gebäudeId, bool nurAktuell)
        {
            using (var db = DatabaseFactory.CreateDatabase())
            {
                db.Open();

                return GetData_(db, gebäudeId, nurAktuell);
            }
        }

        protected override string GetFileName()
        {
            return "MieterlisteGebTask.bin";
        }

        [NotNull]
        public List<Master> GetData_(Database db, int? gebäudeId, bool nurAktuell)
        {
            var list = new List<Master>();

            //Gebäude
            var gebäudenManager = new GebäudenManager(db);
            List<Gebäude> gebäudeList;
            if (gebäudeId is { })
            {
                gebäudeList = new List<Gebäude>();
                gebäudeList.Add(gebäudenManager.Select(gebäudeId.Value, false));
            }
            else
            {
                // Without an Id, only the active buildings form groups, yet GetSlaves loads all
                // tenants, so rows belonging to other buildings are built but appear in no Master.
                gebäudeList = gebäudenManager.SelectSortiertAktive();
            }

            //Slaves
            var slaves = GetSlaves(db, gebäudeId, nurAktuell);

            foreach (Gebäude gebäude in gebäudeList)
            {
                var gebäudeSlaves = slaves.FindAll(x => x?.Wohnung is { } && x.Wohnung.GebäudeId == gebäude.Id);
                // Buildings without rows are left out, so the result can be an empty list.
                if (gebäudeSlaves.Count > 0)
                {
                    var master = new Master { Gebäude = new GebäudeBase(gebäude), Slave = gebäudeSlaves };
                    list.Add(master);
                }
            }

            return list;
        }

        [NotNull]
        private List<Slave> GetSlaves(Database db, int? gebäudeId, bool nurAktuell)
        {
            var list = new List<Slave>();

            var mieterManager = new MieterManager(db);
            var wohnungManager = new WohnungenManager(db);
            // The flat list is limited to the requested building, or holds all flats when no Id is
            // given.
            var wohnungenList = gebäudeId is null ? wohnungManager.Select() : wohnungManager.SelectByGebäude(gebäudeId.Value, false);

            //Zahlungsarten holen
            var zahlungsartenManager = new ZahlungsartenManager(db);
            var zahlungsartList = zahlungsartenManager.Select();

            //Mieters holen
            var mieterList = gebäudeId is null ? mieterManager.SelectKomplett() : mieterManager.SelectByGebäudeKomplett(gebäudeId.Value);

            // Keeps only tenants whose period contains today's date; without this flag former and
            // future tenants stay in the list.
            if (nurAktuell)
            {
                mieterList = mieterList.FindAll(x => x is { }
                                                   && x.Periode.IstInPeriode(DateTime.Today)
                );
            }

            //alle Bankkonten holen
            var bankkontosList = new BankkontenManager(db).Select();

            //Slaves bilden
            foreach (Mieter mieter in mieterList)
            {
                //Wohnung
                Model.Wohnung? wohnung = wohnungenList.Find(x => x?.Id == mieter.WohnungId);

                //Bankkonto
                Model.Bankkonto? bankkonto = bankkontosList.Find(x => x is { } && x.Id == mieter.BankkontoId);

                //Zahlungsart und Bankkonto anhängen
                var mieterRepBank = new MieterRepBank(
                    mieter,
                    ZahlungsartenManager.GetZahlungsart(zahlungsartList, mieter.ZahlungsartId),
                    bankkonto
                );
                // The Wohnung wrapper is created even when no flat matched, receiving null in that
                // case.
                var slave = new Slave { Mieter = mieterRepBank, Wohnung = new Wohnung(wohnung, null) };
                list.Add(slave);
            }

            //sortieren
            list = list.OrderBy(x => x?.Wohnung?.BezeichnungMitNummer).ThenBy(x => x?.Mieter?.Von).ToList();

            return list;
        }
    }
}
