/*
 * A plain bag of texts and links for one message.
 */
namespace Lib.Model;

public class Nachricht
{
    public string Titel { get; set; }
    public string Beschreibung { get; set; }
    public string Url { get; set; }
    public string BildUrl { get; set; }
}
