/*
 * Links the program's bank accounts and import items to DDBAC banking accounts by IBAN. It also
 * reads the minimum and maximum lead days for postdated SEPA multiple direct debits from an
 * account's bank parameter data. The constructor loads all banking contacts once into _contacts,
 * and every lookup then searches that list through GetBacAccount. FillAndSort attaches accounts to
 * import items, orders them by contact and account, and sets error texts for the items left
 * without an account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DDBAC.Net;
using DDBAC.Net.FinTS.SEPA;
using Lib.Annotations;
using Lib.Model;
using Lib.Parameters;

namespace Lib.Tasks
{
    public class DdbacHelper
    {
        /// <summary>
        /// Filled once in the constructor and only read afterwards; this class never reloads it.
        /// </summary>
        [NotNull]
        private readonly BACContacts _contacts;

        public DdbacHelper()
        {
            _contacts = new BACContacts();
            _contacts.Populate();
        }
        /// <summary>
        /// The try wraps the whole loop. The first failure is logged and ends the loop, so the
        /// remaining accounts are skipped and the caller sees no exception. Items that are null,
        /// have no IBAN or have no matching account are left untouched.
        /// </summary>
        public void FillBankkontenMinMaxTage([NotNull] List<Bankkonto> bankkonten)
        {
            try
            {
                foreach (var b in bankkonten)
                {
                    if (!string.IsNullOrEmpty(b?.Iban))
                    {
                        var bacAccount = GetBacAccount(b.Iban);
                        if (bacAccount != null)
                        {
                            var minMax = GetMinMaxBanktage(bacAccount);
                            b.BanktageBacAccount = minMax.MinTage;
                            b.BanktageMaxBacAccount = minMax.MaxTage;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
            }
        }

        [NotNull]
        private MinMaxBanktage GetMinMaxBanktage([NotNull] BACAccount bacAccount)
        {
            // Fields whose parameter is null keep whatever a new MinMaxBanktage holds.
            var mm = new MinMaxBanktage();
            try
            {
                var bpdSegment = bacAccount.FindOptimalBPDSegment(SubmitPostdatedSEPAMultDirDeb.Parameter.HBCICode);
                var param = new SubmitPostdatedSEPAMultDirDeb.Parameter(bpdSegment);
                if (param.SubmitPostdatedSEPAMultDirDeb_Param == null)
                    throw new Exception("aParam.SubmitPostdatedSEPAMultDirDeb_Param ist null!");
                if (param.SubmitPostdatedSEPAMultDirDeb_Param.Min_LeadTime_FNALRCUR != null)
                    mm.MinTage = param.SubmitPostdatedSEPAMultDirDeb_Param.Min_LeadTime_FNALRCUR.Value;
                if (param.SubmitPostdatedSEPAMultDirDeb_Param.Max_LeadTime_FNALRCUR != null)
                    mm.MaxTage = param.SubmitPostdatedSEPAMultDirDeb_Param.Max_LeadTime_FNALRCUR.Value;
            }
            catch (Exception ex)
            {
                // Every failure here, including a missing parameter block, is logged in full and
                // turned into one ApplicationException with a user-facing message.
                Logger.Log(ex.ToString());
                throw new ApplicationException("Die Min-Max-Banktage konnten leider bei diesem Bankkonto nicht ermittelt werden!");
            }

            return mm;
        }

        [NotNull]
        public MinMaxBanktage GetMinMaxBanktage(string iban)
        {
            if (string.IsNullOrEmpty(iban))
                throw new ApplicationException("IBAN darf nicht leer sein!");
            var bacAccount = GetBacAccount(iban);
            if (bacAccount == null)
                throw new ApplicationException($"Mit IBAN='{iban}' gibt es auf dem Rechner kein Homebanking Kontakt!");
            return GetMinMaxBanktage(bacAccount);
        }

        /// <summary>
        /// Fills the BacAccounts to importItems and sort them by BAC-Kontakt-Name
        /// </summary>
        /// <param name="importItems"></param>
        /// <returns></returns>
        [NotNull]
        public List<SammelimportItem> FillAndSort(List<SammelimportItem> importItems)
        {
            var result = new List<SammelimportItem>();
            // Null or empty input returns a new empty list. Otherwise it returns the new list from
            // FillAndSort_, which holds the same item objects.
            if (importItems is { Count: > 0 })
            {
                var sorted = FillAndSort_(importItems);
                foreach (var item in sorted)
                {
                    // An existing FehlerMessage is kept. The computed text stays null for items
                    // that found an account.
                    if (item.FehlerMessage == null) item.FehlerMessage = GetFehlerMessage(item);
                }

                result = sorted;
            }

            return result;
        }

        /// <summary>
        /// Reports, most specific cause first, why an item has no banking account.
        /// </summary>
        private string GetFehlerMessage([NotNull] SammelimportItem item)
        {
            if (item.BacAccount == null)
            {
                if (item.Bankkonto == null) return "Bankkonto ist nicht initialisiert!";
                if (string.IsNullOrWhiteSpace(item.Bankkonto.Iban)) return "IBAN ist nicht ausgefüllt!";
                return $"Bitte prüfen Sie die HBCI-Kontakte. Zu der gewählten IBAN '{item.Bankkonto.Iban}' wurde kein HBCI-Kontakt gefunden!";
            }
            return null;
        }

        /// <summary>
        /// Each account, in contact and account order, claims the first unclaimed item with an
        /// exactly equal IBAN. Two items with the same IBAN therefore need two such accounts.
        /// Example: contacts A (DE1, DE2) and B (DE3) with items [DE3, DE9, DE1] give [DE1, DE3,
        /// DE9].
        /// </summary>
        [NotNull]
        private List<SammelimportItem> FillAndSort_([NotNull] List<SammelimportItem> importItems)
        {
            var imports = new List<SammelimportItem>();

            foreach (var bacContact in _contacts)
            {
                // A null contact or Accounts list aborts the whole sort; FillAndSort does not
                // catch this.
                if (bacContact?.Accounts == null)
                    throw new Exception("bacContact.Accounts ist null!");
                foreach (var bacAccount in bacContact.Accounts)
                {
                    var importItem = importItems.Find(x => x?.Bankkonto != null && !string.IsNullOrWhiteSpace(x.Bankkonto.Iban) && x.Bankkonto.Iban.Equals(bacAccount.IBAN) && !imports.Contains(x));
                    if (importItem != null)
                    {
                        importItem.BacAccount = bacAccount;
                        imports.Add(importItem);
                    }
                }
            }

            // Unclaimed items are appended in their input order.
            var noBacAccount = importItems.FindAll(x => x?.BacAccount == null);
            imports.AddRange(noBacAccount);
            return imports;
        }

        /// <summary>
        /// Returns the first match by exact, case-sensitive IBAN comparison, or null for an empty
        /// IBAN or when nothing matches.
        /// </summary>
        public BACAccount GetBacAccount(string iban)
        {
            BACAccount bacAccount = null;
            if (!string.IsNullOrEmpty(iban))
            {
                for (var i = 0; i < _contacts.Count; i++)
                {
                    var bacContact = _contacts[i];
                    var first = bacContact?.Accounts?.FirstOrDefault(x => x?.IBAN != null && x.IBAN.Equals(iban));
                    if (first != null)
                    {
                        bacAccount = first;
                        break;
                    }
                }
            }

            return bacAccount;
        }
    }
}
