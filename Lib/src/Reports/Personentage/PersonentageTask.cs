/*
 * Builds the person-days report from a BwAbrechnung. GetSlaves first expands each tenant's overlap
 * with the billing period into person-count periods. GetData_ then creates one Master per tenant
 * whose unit was selected in the print options, attaches that tenant's sorted Slave rows and a
 * sender address, and sorts the result. GetData opens a database for the payment-method and
 * manager lookups and stores the list through SaveData. GetTestData reads that stored list back
 * and throws when ReadData yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Abrechnung;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;

namespace Lib.Reports.Personentage
{
    using Bankkonto = Lib.Model.Bankkonto;

    public class PersonentageTask : BaseAbrechnungTask
    {
        private readonly BwAbrechnung _abrechnung;

        public PersonentageTask([NotNull] BwAbrechnung abrechnung)
        {
            _abrechnung = abrechnung;
        }

        protected override string GetFileName()
        {
            return "Personentage.bin";
        }
        public List<Master> GetData(DruckOptionen druckOptionen)
        {
            List<Master> result;
            // SaveData runs inside the using block, so it happens before the database is disposed.
            using (var dbNeu = DatabaseFactory.CreateDatabase())
            {
                dbNeu.Open();
                result = GetData_(dbNeu, druckOptionen);
                SaveData(result);
            }
            return result;
        }
        public List<Master> GetData_(Database db, [NotNull] DruckOptionen druckOptionen)
        {
            // Rows are built for every unit and tenant, not only the selected ones; the per-tenant
            // filter further down picks out the matching rows.
            var slaves = GetSlaves(_abrechnung.Wohnungen, _abrechnung.Mieters);
            var wohnungIdList = druckOptionen.WohnungIdList;
            // A missing selection is treated as an error rather than as "all units"; an empty
            // selection simply yields no masters.
            if (wohnungIdList == null)
            {
                throw new NullReferenceException(nameof(wohnungIdList));
            }
            var wohnungs = _abrechnung.Wohnungen.FindAll(wohnung => wohnung != null && wohnungIdList.Exists(x => wohnung.Id == x));
            var eigentümers = _abrechnung.Eigentümers;
            var zahlungsarten = new ZahlungsartenManager(db).Select();
            var verwalter = new VerwalterManager(db).SelectById();
            var masters = new List<Master>();
            // Total area of every unit in the billing, measured over the print range Von to Bis
            // rather than the billing period; each master's Gebäude receives this same figure.
            var fläche = _abrechnung.Wohnungen.Sum(x => x.GetFläche(new Periode(druckOptionen.Von, druckOptionen.Bis)));
            // Tenants whose unit is not selected are skipped, and a unit with several tenants
            // yields one master per tenant.
            foreach (var mieter in _abrechnung.Mieters)
            {
                // May be null when a unit has no owner; the owner branch below then assigns no
                // address, only the test-version block there still reads it.
                var eigentuemer = eigentümers.Find(x => x.WohnungId == mieter.WohnungId);
                if (wohnungs.Exists(x => x != null && x.Id == mieter.WohnungId))
                {
                    var wohnung = wohnungs.Find(x => x != null && x.Id == mieter.WohnungId);
                    // The payment method is resolved from the already loaded list by the tenant's
                    // ZahlungsartId.
                    var master = new Master(new Wohnung(wohnung, null), new MieterRep(mieter, ZahlungsartenManager.GetZahlungsart(zahlungsarten, mieter.ZahlungsartId)))
                        {
                            AppName = druckOptionen.AppName,
                        }
                        ;
                    master.Gebäude = new Gebäude(_abrechnung.Gebäude, fläche);
                    // Either the manager's address or the unit owner's address becomes the sender;
                    // the bank account starts out empty in both cases.
                    if (druckOptionen.IstVerwalteradresse)
                    {
                        Absender verwalter1 = new Absender(new Bankkonto());
                        verwalter1.VerwalterZuweisen(verwalter);
                        master.Absender = verwalter1;
                    }
                    else
                    {
                        Absender absender = new Absender(new Bankkonto());
                        if (Global.RegSettings.IstTestVersion)
                        {
                            eigentuemer.Adresse.Vorname = "EigVorname";
                            eigentuemer.Adresse.Firma = "EigFirma";
                            eigentuemer.Adresse.Nachname = "EigNachname";
                        }
                        if (eigentuemer != null)
                        {
                            absender.AdresseZuweisen(eigentuemer.Adresse);
                        }
                        master.Absender = absender;
                    }
                    // The start and end come from the billing period, not from the print options
                    // used for the area.
                    master.AbrStart = _abrechnung.Periode.Von;
                    master.AbrEnde = _abrechnung.Periode.Bis;
                    // Only this tenant's rows are kept, then sorted by Slave.CompareTo: by unit,
                    // with the latest period first.
                    var liste = slaves.FindAll(x => x != null && x.MieterId == mieter.Id);
                    liste.Sort();
                    master.Slave = liste;
                    masters.Add(master);
                }
            }
            // Sorting uses Master.CompareTo, which groups tenants by unit and orders them by start
            // date.
            masters.Sort();
            return masters;
        }
        /// <summary>
        /// Returns the list stored by the last GetData call and throws when ReadData yields
        /// nothing.
        /// </summary>
        public List<Master> GetTestData()
        {
            var list = (List<Master>) ReadData();
            if (list == null)
            {
                throw new ApplicationException("Bitte erst einmal den Report 'Personentage' ausführen!");
            }
            return list;
        }
        
        /// <summary>
        /// For each unit and each of its tenants, intersects the tenant's period with the billing
        /// period and asks WohnungszahlenHelper for the unit's person-day periods within that span;
        /// every period returned becomes one Slave.
        /// </summary>
        private List<Slave> GetSlaves([NotNull] List<Model.Wohnung> wohnungen, List<Model.Mieter> mieters)
        {
            var list = new List<Slave>();
            foreach (var wohnung in wohnungen)
            {
                foreach (var mieter in mieters.FindAll(x => x.WohnungId == wohnung.Id))
                {
                    var gemeinsamesTeil = _abrechnung.Periode.GetGemeinsamesTeil(mieter.Periode);
                    foreach (var item in WohnungszahlenHelper.GetZahlPerioden(wohnung.Wohnungszahlen, WohnungszahlTyp.Personentage, gemeinsamesTeil))
                    {
                        var result = new Slave(wohnung, item, mieter);
                        list.Add(result);
                    }
                }
            }
            return list;
        }
    }
}
