/*
 * Pairs an optional Id with a label and a comment; ToString returns only the label, so list
 * controls display Bezeichnung.
 */
namespace Lib.Model
{
    public class ComboMitComment

    {
	    #region Properties

	    public int? Id { get; set; }

	    public string Bezeichnung { get; set; }

	    public string Comment { get; set;}
		#endregion
		public override string ToString()
	    {
		    return Bezeichnung;
	    }
    }
}
