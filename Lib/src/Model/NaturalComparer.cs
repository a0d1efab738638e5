/*
 * Walks both strings with separate indexes: when both point at digits it takes the whole digit run
 * from each side and compares them as numbers, and otherwise it compares one character at a time.
 */
using System;
using System.Collections.Generic;

namespace Lib.Model
{
    /// <summary>
    /// Vergleicht Zeichenfolgen in natürlicher Reihenfolge: Ziffernfolgen nach ihrem Zahlenwert
    /// ("2" vor "10"), alles andere ohne Beachtung der Groß-/Kleinschreibung. Null steht vorn.
    /// </summary>
    [Serializable]
    public class NaturalComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;
            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int si = i, sj = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;
                    var a = x.Substring(si, i - si).TrimStart('0');
                    var b = y.Substring(sj, j - sj).TrimStart('0');
                    // Leading zeros are stripped first, so the longer run is the larger number:
                    // "007" against "10" compares "7" with "10", and length 1 < 2 decides it; runs
                    // of the same length compare correctly by ordinal order.
                    if (a.Length != b.Length) return a.Length.CompareTo(b.Length);
                    var c = string.CompareOrdinal(a, b);
                    if (c != 0) return c;
                }
                else
                {
                    var c = string.Compare(x[i].ToString(), y[j].ToString(), StringComparison.CurrentCultureIgnoreCase);
                    if (c != 0) return c;
                    i++;
                    j++;
                }
            }
            // Once either string is used up, the one with more characters left sorts later: "a"
            // against "a1" leaves 0 against 1, so "a" comes first.
            return (x.Length - i).CompareTo(y.Length - j);
        }
    }
}
