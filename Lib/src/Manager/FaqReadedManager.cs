/*
 * Combines an online list of FAQ entries with the local FaqReaded table, which stores the FaqId of
 * each entry already read. SelectFaqList loads the read records, downloads and filters the online
 * list, and flags each entry whose FaqId appears among the records. GetUnreadFaqCount counts the
 * unflagged entries of the active list.
 */
using Lib.DB;
using Lib.Helpers;
using Lib.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Lib.Manager
{

    public class FaqReadedManager : BaseManager<FaqReaded>
    {

        public int GetUnreadFaqCount()
        {

            var alleFaq = SelectFaqList(true);

            // Only entries passing the active filter are counted, so expired entries and entries
            // for other flavours never add to the unread number.
            var result = alleFaq.Count(x => !x.HasBeenRead);

            return result;

        }

        /// <summary>
        /// Die Faq-Liste holen. Dabei auch den Gelesen-Status setzen.
        /// </summary>
        public List<FaqEntry> SelectFaqList(bool nurAktive)
        {

            var faqReadData = Select();

            var faqList = GetFaqList(nurAktive);

            // An entry counts as read when any stored record has the same FaqId. Stored FaqIds
            // with no online entry are simply ignored.
            faqList.ForEach(entry =>
                entry.HasBeenRead = faqReadData
                .Select(x => x.FaqId)
                .Contains(entry.FaqId)
            );

            return faqList;

        }

        private List<FaqEntry> GetFaqList(bool nurAktive)
        {

            List<FaqEntry> result;

            try
            {

                var src = OnlineHelper.GetUrl("ImportantInformation.json", true);

                string output = WebHelper.GetInhalt(src, true);

                result = JsonConvert.DeserializeObject<List<FaqEntry>>(output);

                // Keeps entries whose display window includes today, with both ends inclusive. A
                // null Flavours list shows the entry for every flavour, and an app flavour of
                // Unknown shows entries whatever their list holds.
                if (nurAktive) result = result.FindAll(x =>
                         x.DisplayFrom <= DateTime.Today
                      && x.DisplayUntil >= DateTime.Today
                      && (x.Flavours == null || x.Flavours.Contains(Global.AppSettings.Flavour) || Global.AppSettings.Flavour == Flavour.Unknown));

            }

            catch (Exception exc)

            {

                Logger.LogException(exc);

                // Any failure while downloading or parsing the JSON is logged and then rethrown as
                // an ApplicationException that carries the original message.
                throw new ApplicationException($"Info konnte nicht gelesen werden:{Environment.NewLine}{exc.Message}");
            }

            return result;

        }

        public FaqReadedManager(Database db) : base(db) { }

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>()
            {
                new TabField(nameof(FaqReaded.Id), DbType.Int32, true, true, true),
                new TabField(nameof(FaqReaded.FaqId), DbType.String),
            };
        }

        protected override object[] _ItemToValues(FaqReaded item)
        {

            return new object[] {
                   item.Id,
                   item.FaqId,
            };
        }

        protected override FaqReaded _ValuesToItem(object[] values)
        {

            var result = new FaqReaded();

            var i = 0;

            result.Id = DbTools.GetInt(values[i++]);

            result.FaqId = DbTools.GetString(values[i]);

            return result;

        }

        protected override string _GetTabName()
        {
            return "FaqReaded";
        }

    }

}
