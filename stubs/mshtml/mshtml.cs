// Stand-in for the browser document model (namespace mshtml), a plain stand-in: the document and
// element members that the forum view reads and edits.
using System.Collections;

namespace mshtml
{
    public interface IHTMLElement
    {
        string className { get; set; }
        string innerHTML { get; set; }
    }

    public interface IHTMLElementCollection : IEnumerable
    {
    }

    public interface HTMLDocument
    {
        IHTMLElementCollection all { get; }
        IHTMLElement getElementById(string v);
        IHTMLElementCollection getElementsByTagName(string v);
    }
}
