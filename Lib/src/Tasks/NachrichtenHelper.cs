/*
 * Reads news from an RSS-style XML feed. GetXml loads the document from a URL and returns its
 * text. GetNachrichtenFromXml turns each item element that has an enclosure url into a Nachricht,
 * optionally limited in count. GetOhneLinks cleans and shortens the description.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Tasks
{
    /// <summary>Helfer um Nachrichten aus einem Feed zu holen.</summary>
    public class NachrichtenHelper
    {
        /// <summary>Liefert den Xml-Text aus der Url.</summary>
        public static string GetXml([NotNull]string url)
        {
            XDocument doc = XDocument.Load(url);

            return doc.ToString();
        }

        /// <summary>Liefert alle Nachrichten (gekürzt und ohne Links).</summary>
        [NotNull]
        public static List<Nachricht> GetNachrichtenFromXml(string xml, int? maxNachrichten = null, int? maxLength = null)
        {
            List<Nachricht> list = new List<Nachricht>();
            if (xml != null)
            {
                // Each Select wraps the previous anonymous object, so the link sits at a.a.a.a.a
                // and the title at a.a.a.a; items without an enclosure url are dropped.
                IEnumerable<Nachricht> nachrichten = XDocument
                        .Load(new StringReader(xml))
                        .Descendants("item")
                        .Select(feed => new {feed, link = feed.Element("link")})
                        .Select(a => new {a, title = a.feed?.Element("title")})
                        .Select(a => new {a, description = a.a.feed?.Element("description")})
                        .Select(a => new {a, enclosure=a.a.a.feed?.Element("enclosure")})
                        .Select(a => new {a, bildUrl = a.enclosure?.Attribute("url")})
                        .Where(a => a.bildUrl != null)
                        .Select(a => new Nachricht
                        {
                            Titel = a.a.a.a.title?.Value,
                            Beschreibung = GetOhneLinks(a.a.a.description?.Value, maxLength),
                            BildUrl = a.bildUrl?.Value,
                            Url = a.a.a.a.a.link?.Value
                        });
                int counter = 0;
                foreach (Nachricht nachricht1 in nachrichten)
                {
                    list.Add(nachricht1);
                    counter++;
                    // The limit is checked after each add, so for a positive limit at most
                    // maxNachrichten items are returned.
                    if (maxNachrichten != null && counter >= maxNachrichten)
                    {
                        break;
                    }
                }
            }

            return list;
        }

        private static string GetOhneLinks(string mitLinks, int? maxLength)
        {
            string result = mitLinks ?? "";
            // Removes a leading "<div>" (5 characters) and the last 6 characters of the text.
            if (result.StartsWith("<div>"))
            {
                result = result.Substring(5);
                result = result.Substring(0, result.Length - 6);
            }

            const string cut = "<div class='mf-related'";
            int pos = result.IndexOf(cut, StringComparison.Ordinal);
            // Text from the related-links block onward is cut off, unless the text starts with it.
            if (pos > 0)
            {
                result = result.Substring(0, pos);
            }

            // Example with maxLength 10: "Hallo schöne Welt" becomes "Hallo schö", is cut back to
            // the last blank as "Hallo", and ends up as "Hallo ...".
            if (maxLength != null && result.Length > maxLength)
            {
                result = result.Substring(0, maxLength.Value);
                int blank = result.LastIndexOf(" ", StringComparison.Ordinal);
                if (blank > -1)
                {
                    result = result.Substring(0, blank);
                }

                result += " ...";
            }

            return result;
        }
    }
}
