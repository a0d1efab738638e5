/*
 * Returns a read-only warning when Settings.IsQuickimmo is set and the database holds more
 * apartments than allowed; otherwise it returns null. The limit is 50 in a test version and
 * AppSettings.MaxUnitCount otherwise. The message wording also differs between a test version and
 * a full version.
 */
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;

namespace Lib.Helpers
{
    public class WohnungsanzahlHelper
    {
        public static string GetMeldung([NotNull] Database db)
        {
            string msg = null;

            // For any other setting, no limit applies and the method returns null without counting
            // apartments.
            if (Settings.IsQuickimmo) // nur für QuickImmo
            {
                var wohnungCount = new WohnungenManager(db).GetCount();
                var maxUnitCount = GetAnzahlErlaubt();

                // The comparison is strict, so reaching the limit is allowed. In a test version 50
                // apartments give null, while 51 give the message.
                if (wohnungCount > maxUnitCount)
                {
                    if (Global.RegSettings.IstTestVersion) // Testversion
                    {
                        msg =
                            "Die von ihnen eingesetztes Software '" + Global.AppSettings.AppName + "' " +
                            string.Format("kann im Testzeitraum maximal {0} Wohneinheiten verwalten.\n", maxUnitCount) +
                            string.Format("Die aktuelle Datenbank beinhaltet {0} Wohneinheiten. \n\n", wohnungCount) +
                            "Wir öffnen die Datenbank somit nur im Lese-Modus. \n" +
                            "Um unbeschränkt Wohneinheiten bearbeiten zu können, sollten Sie auf eine Programmvariante von 'Hausverwaltung' aktualisieren.\n" +
                            "\nIm Shop können Sie sich über die weiteren Vorzüge informieren.";
                    }
                    else
                    {
                        msg =
                            "Die von ihnen eingesetztes Software '" + Global.AppSettings.AppName + "' " +
                            string.Format("verwaltet maximal {0} Wohneinheiten.\n", maxUnitCount) +
                            string.Format("Die aktuelle Datenbank beinhaltet {0} Wohneinheiten. \n\n", wohnungCount) +
                            "Wir öffnen die Datenbank somit nur im Lese-Modus. \n" +
                            "Um mehr Wohneinheiten bearbeiten zu können, sollten Sie auf die nächsthöhere Programmvariante aktualisieren.\n" +
                            "\nIm Shop können Sie sich über die weiteren Vorzüge informieren.";
                    }
                }
            }

            return msg;
        }


        /// <summary>
        /// The test version check comes first, so MaxUnitCount is ignored in a test version.
        /// </summary>
        private static int GetAnzahlErlaubt()
        {
            if (Global.RegSettings.IstTestVersion)
            {
                return 50;
            }

            return Global.AppSettings.MaxUnitCount;
        }
    }
}
