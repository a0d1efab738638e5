/*
 * Exposes a model apartment as merge fields. Object type and floor show their Bezeichnung, or an
 * empty string when the reference is unset, so TaskHelper.FillWohnungenMitEtagenUndObjekttypen
 * must run first to fill them.
 */
using Lib.Annotations;
using Lib.Model;
using System.ComponentModel;

namespace Lib.Reports.Serienbriefe
{
  public class Wohnung
  {
     [NotNull]
     private readonly Model.Wohnung _wohnung;

     public Wohnung([NotNull] Model.Wohnung wohhnung)
     {
        _wohnung = wohhnung;
     }

     public string Nummer => _wohnung.Nummer;
     public string Bezeichnung => _wohnung.Bezeichnung;
     public string Straße => _wohnung.Strasse;
     [DisplayName("PLZ")]
     public string Plz => _wohnung.Plz;
     public string Ort => _wohnung.Ort;
     public string Objekttyp
     {
        get
        {
           if (_wohnung.Objekttyp != null)
              return _wohnung.Objekttyp.Bezeichnung;
           return "";
        }
     }

     public string Etage
     {
        get
        {
           if (_wohnung.Etage != null)
              return _wohnung.Etage.Bezeichnung;
           return "";
        }
     }
     /// <summary>
     /// Area, rooms and share are computed on every read by the model's Aktuell methods.
     /// </summary>
     public double Wohnfläche => _wohnung.GetFlächeAktuell();
     public double Zimmer => _wohnung.GetAnzahlZimmerAktuell();
     /// <summary>
     /// The format string asks for four decimal places with a group separator.
     /// </summary>
     [WordFormat("#,##0.0000")]
     public double Miteigentumsanteil => _wohnung.GetMiteigentumsanteilAktuell();
  }
}
