/*
 * Address row with free-text salutation fields and a method that builds salutation text from the
 * company, the looked-up salutation and the names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace Lib.DB.Update._2018
{
    class Adresse2018 : _2016.EditableViewModel2016
    {
        public string Id { get; set; }
        public string Vorname { get; set; }
        public string Nachname { get; set; }
        public string BankkontoId1 { get; set; }
        public string BankkontoId2 { get; set; }
        public string AnredeFrei { get; set; }
        public string BriefanredeFrei { get; set; }
        public string Firma { get; set; }
        public string AnredeId { get; set; }
        public string BriefanredeId { get; set; }

        /// <summary>
        /// Builds the text line by line: the company, then the salutation looked up by AnredeId,
        /// then the first name, then the last name. anreden must not be null when AnredeId is set.
        /// With no company, salutation Familie and Nachname Beispiel, the result is Familie, a line
        /// break, then Beispiel.
        /// </summary>
        public string BaueFreieAnrede(List<_2016.Anrede2016> anreden)
        {
            // bilde "hübschen" Text für die Anrede im Brief aus den Werten der Adresse
            string anredeText = null;
            var dummyText = new StringBuilder();
            if (!String.IsNullOrEmpty(Firma))
            {
                dummyText.Append(Firma);
                dummyText.Append(Environment.NewLine);
            }

            if (!String.IsNullOrEmpty(AnredeId))
            {
                var anrede = anreden.Find(x => x.Id == AnredeId);
                if (anrede != null)
                {
                    anredeText = anrede.Bezeichnung;
                    // Herr is written in its accusative form Herrn. Other salutations are used as
                    // stored.
                    dummyText.Append((anredeText == "Herr" ? "Herrn" : anredeText));
                    // Without a company the salutation gets its own line. After a company it stays
                    // on the company's following line, separated by a space.
                    dummyText.Append(String.IsNullOrEmpty(Firma) ? Environment.NewLine : " ");
                }
            }

            // The first name is added only when a salutation was found and it does not name a
            // couple or family.
            if (!String.IsNullOrEmpty(anredeText) && anredeText != "Eheleute" && anredeText != "Familie")
            {
                dummyText.Append(Vorname);
                dummyText.Append(" ");
            }
            dummyText.Append(Nachname);

            var result = dummyText.ToString().Trim();

            // A text that is empty after trimming becomes null rather than an empty string.
            if (String.IsNullOrEmpty(result)) result = null;

            return result;
        }
    }
}
