/*
 * Builds the list of municipalities from an embedded CSV resource rather than the database. The
 * resource is read and parsed anew on every call.
 */
using System;
using System.Collections.Generic;
using Lib.Helpers;
using Lib.Model;

namespace Lib.Manager
{
    public class GemeindenManager
    {
        public static List<Gemeinde> Select()
        {
            var tmp = new List<Gemeinde>();
            var resourceHelper = new ResourceHelper();
            var raw = resourceHelper.GetEmbeddedResource("Resources/AmtlicheGemeindeschlüssel.csv");

            string[] lines = raw.Split(new[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                string[] tokens = line.Split(new[] {';'});
                // Only lines with exactly three semicolon-separated fields are taken, as name,
                // postal code and key. For example, A;B;C is kept, while A;B or A;B;C;D is
                // skipped.
                if (tokens.Length == 3)
                {
                    var g = new Gemeinde();
                    g.Name = tokens[0];
                    g.Plz = tokens[1];
                    g.Schlüssel = tokens[2];
                    tmp.Add(g);
                }
            }
            return tmp;
        }
    }
}
