/*
 * Holds the state of the automatic booking task: its parameter, the booking helper, the
 * duplicate-claim event and the data lists. Flats, flat costs and building accounts are stored
 * here. Tenants, owners, bookings, open items, bank accounts and dunning fees pass straight
 * through to the helper, so assigning them here replaces the helper's lists.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.ViewModels.frmBooking;
using Lib.Model;
using Lib.Parameters;

namespace Lib.Tasks
{
    partial class AutomatikBuchungen
    {
        [NotNull] private readonly AutomatikbuchungenParameter _parameter;
        [NotNull] private readonly Buchungshelper _helper;
        /// <summary>
        /// Raised when a person already has a claim of the same kind in a month; the handler's
        /// answer decides whether another is booked.
        /// </summary>
        public event EventHandler<ForderungVorhandenEventArgs> ForderungVorhanden;
        public List<Wohnung> Wohnungen { get; set; }
        public List<Wohnungskosten> Wohnungskostens { get; set; }
        public List<Gebäudekonto> Gebäudekontos { get; set; }
        public List<Mieter> Mieters { get => _helper.Mieters; set => _helper.Mieters = value; }
        public List<Eigentümer> Eigentümers { get => _helper.Eigentümers; set => _helper.Eigentümers = value; }
        public List<Buchung> Buchungen { get => _helper.Buchungen; set => _helper.Buchungen = value; }
        public List<OffenePosten> OffenePostens { get => _helper.OffenePostens; set => _helper.OffenePostens = value; }
        public List<Bankkonto> Bankkonten { get => _helper.Bankkonten; set => _helper.Bankkonten = value; }
        public Mahngebühren Mahngebühren { get => _helper.Mahngebühren; set => _helper.Mahngebühren = value; }
    }
}
