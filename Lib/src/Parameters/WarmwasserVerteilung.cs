/*
 * Holds the hot-water distribution choice as editable UI state and converts it to and from a
 * single WwVerteilungDb value. Init splits the stored value into a category (Typ), a global-meter
 * flag and a plant-type selection for the warm-water or floor-area category, all taken from the
 * Anlagetypen list. Changing Typ updates which selection is visible. Every change of Typ or of a
 * selection recomputes GetWwVerteilungDb to decide whether district heating is in use, and
 * VerteilungTypChanged is raised when that flag flips.
 */
using System;
using System.Collections.Generic;

namespace Lib.Parameters
{
  /// <summary>
  /// Verteilung des Warmwassers incl. der ComboBox-Auswahl
  /// </summary>
  public class WarmwasserVerteilung : Lib.ViewModels.BaseViewModel
  {
    /// <summary>
    /// Only Init's helpers read this value, so later edits show up through GetWwVerteilungDb and
    /// never change this field.
    /// </summary>
    private readonly Enums.WwVerteilungDb _verteilungDb;

    private Enums.WwVerteilungTyp _wwVerteilungTyp;
    private bool _wmzGlobal;
    private Model.ComboValue _bezugWarmwasser;
    private Model.ComboValue _bezugFläche;
    private List<Model.ComboValue> _anlagetypen;

    public event EventHandler<EventArgs> VerteilungTypChanged;

    public WarmwasserVerteilung(Enums.WwVerteilungDb verteilungDb)
    {
      Logger.Log("WarmwasserVerteilung.Constructor()");
      _verteilungDb = verteilungDb;
      Init();
    }

    /// <summary>
    /// Liefert die nächste Warmwasser-Verteilung anhand der Auswahl
    /// </summary>
    /// <returns></returns>
    public Enums.WwVerteilungDb GetWwVerteilungDb()
    {
      var result = Enums.WwVerteilungDb.Kein;
      // Only the selection that belongs to the current Typ is used. Typ Fläche with BezugFläche on
      // the Fernwärme entry gives MeterFernwärme, whatever BezugWarmwasser holds, and any other
      // Typ gives Kein.
      if (Typ == Enums.WwVerteilungTyp.Fläche)
      {
        result = GetVerteilungVonFläche();
      }
      else if (Typ == Enums.WwVerteilungTyp.Wärmezähler)
      {
        result = (WmzGlobal)
          ? Enums.WwVerteilungDb.WärmezählerGlobal
          : Enums.WwVerteilungDb.WärmezählerProWohnung;
      }
      else if (Typ == Enums.WwVerteilungTyp.Warmwasser)
      {
        result = GetVerteilungVonWarmwasser();
      }
      return result;
    }

    public Enums.WwVerteilungTyp Typ
    {
      get { return _wwVerteilungTyp; }
      set
      {
        if (value == _wwVerteilungTyp)
        {
          return;
        }
        _wwVerteilungTyp = value;
        OnPropertyChanged("Typ");
        // Runs after the notification so that the visibility flags and the district-heating flag
        // follow the new type.
        TypChanged();
      }
    }

    public Model.ComboValue BezugWarmwasser
    {
      get { return _bezugWarmwasser; }
      set
      {
        if (Equals(value, _bezugWarmwasser))
        {
          return;
        }
        _bezugWarmwasser = value;
        OnPropertyChanged("BezugWarmwasser");
        // Both plant selections trigger the same recalculation, though only the one matching Typ
        // affects its result.
        BezugChanged();
      }
    }

    public Model.ComboValue BezugFläche
    {
      get { return _bezugFläche; }
      set
      {
        if (Equals(value, _bezugFläche))
        {
          return;
        }
        _bezugFläche = value;
        OnPropertyChanged("BezugFläche");
        BezugChanged();
      }
    }

    public bool WmzGlobal
    {
      get { return _wmzGlobal; }
      set
      {
        if (value == _wmzGlobal)
        {
          return;
        }
        _wmzGlobal = value;
        // Unlike the other setters, this one does not call BezugChanged. The Wärmezähler results
        // are never a district-heating value, so the flag cannot change here.
        OnPropertyChanged("WmzGlobal");
      }
    }

    /// <summary>
    /// Initialisierung der enthaltenen Daten
    /// </summary>
    private void Init()
    {
      // The list must be filled before the Bezug selections because their getters look up entries
      // in it. Typ is set before those selections, so its recalculation sees no selection yet, and
      // the Bezug assignments then correct the flag.
      Anlagetypen = Enums.EnumHelper.GetListFromEnum(typeof(Enums.WwAnlageTyp));
      // If the derived type equals the field's current value, the setter returns early and
      // TypChanged does not run, leaving all visibility flags false.
      Typ = GetVerteilungTyp();
      WmzGlobal = GetWärmezählerOption();
      // At most one of the two selections ends up non-null, since the stored value matches at most
      // one of the two switches.
      BezugWarmwasser = GetBezugWarmwasser();
      BezugFläche = GetBezugFläche();
    }


    private bool _wwVisible;
    public bool WwBezugVisible
    {
      get { return _wwVisible; }
      set
      {
        if (value == _wwVisible)
        {
          return;
        }
        _wwVisible = value;
        OnPropertyChanged("WwBezugVisible");
      }
    }

    private bool _flächeBezugVisible;
    public bool FlächeBezugVisible
    {
      get { return _flächeBezugVisible; }
      set
      {
        if (value == _flächeBezugVisible)
        {
          return;
        }
        _flächeBezugVisible = value;
        OnPropertyChanged("FlächeBezugVisible");
      }
    }

    private bool _wmzBezugVisible;
    public bool WmzBezugVisible
    {
      get { return _wmzBezugVisible; }
      set
      {
        if (value == _wmzBezugVisible)
        {
          return;
        }
        _wmzBezugVisible = value;
        OnPropertyChanged("WmzBezugVisible");
      }
    }

    private void TypChanged()
    {
      WwBezugVisible = Typ == Enums.WwVerteilungTyp.Warmwasser;
      FlächeBezugVisible = Typ == Enums.WwVerteilungTyp.Fläche;
      WmzBezugVisible = Typ == Enums.WwVerteilungTyp.Wärmezähler;

      BezugChanged();
    }

    private void BezugChanged()
    {
      var verteilung = GetWwVerteilungDb();
      // Only the two Fernwärme results set the flag, so a change that moves between them keeps the
      // flag true and raises no event.
      IstGewerblicheWärmeleitung = verteilung == Enums.WwVerteilungDb.MeterFernwärme
                                   || verteilung == Enums.WwVerteilungDb.WarmwasserFernwärme;
    }

    private bool _istGewerblicheWärmeleitung;
    public bool IstGewerblicheWärmeleitung
    {
      get { return _istGewerblicheWärmeleitung; }
      set
      {
        if (value == _istGewerblicheWärmeleitung)
        {
          return;
        }
        _istGewerblicheWärmeleitung = value;

        // No PropertyChanged is raised for this property; listeners learn of changes only through
        // VerteilungTypChanged, which fires only when the value flips.
        if (VerteilungTypChanged != null)
        {
          VerteilungTypChanged(this, EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// ComboBoxValue des Bezuges fürs Warmwasser
    /// </summary>
    /// <returns>Custom-Wert</returns>
    private Model.ComboValue GetBezugWarmwasser()
    {
      if (Anlagetypen != null)
      {
        switch (_verteilungDb)
        {
          case Enums.WwVerteilungDb.WarmwasserBrennwertanlage:
            // Find returns null when no list entry has this id, which leaves the selection empty
            // and makes GetVerteilungVonWarmwasser return Kein.
            return Anlagetypen.Find(x => x.Id == (int)Enums.WwAnlageTyp.Brennwertanlage);
          case Enums.WwVerteilungDb.WarmwasserHeizkessel:
            return Anlagetypen.Find(x => x.Id == (int)Enums.WwAnlageTyp.Heizkessel);
          case Enums.WwVerteilungDb.WarmwasserFernwärme:
            return Anlagetypen.Find(x => x.Id == (int)Enums.WwAnlageTyp.Fernwärme);
        }
      }
      return null;
    }

    /// <summary>
    /// Warmwasserverteilung von der ComboBox
    /// </summary>
    /// <returns>Verteilung</returns>
    private Enums.WwVerteilungDb GetVerteilungVonWarmwasser()
    {
      if (BezugWarmwasser != null)
      {
        // The combo entry's Id is cast back to WwAnlageTyp, and an id outside the three handled
        // types gives Kein.
        switch ((Enums.WwAnlageTyp) BezugWarmwasser.Id)
        {
          case Enums.WwAnlageTyp.Brennwertanlage:
            return Enums.WwVerteilungDb.WarmwasserBrennwertanlage;
          case Enums.WwAnlageTyp.Fernwärme:
            return Enums.WwVerteilungDb.WarmwasserFernwärme;
          case Enums.WwAnlageTyp.Heizkessel:
            return Enums.WwVerteilungDb.WarmwasserHeizkessel;
        }
      }
      return Enums.WwVerteilungDb.Kein;
    }

    /// <summary>
    /// Warmwasserverteilung von der ComboBox
    /// </summary>
    /// <returns>Verteilung</returns>
    private Enums.WwVerteilungDb GetVerteilungVonFläche()
    {
      if (BezugFläche != null)
      {
        switch ((Enums.WwAnlageTyp)BezugFläche.Id)
        {
          case Enums.WwAnlageTyp.Brennwertanlage:
            return Enums.WwVerteilungDb.MeterBrennwertanlage;
          case Enums.WwAnlageTyp.Fernwärme:
            return Enums.WwVerteilungDb.MeterFernwärme;
          case Enums.WwAnlageTyp.Heizkessel:
            return Enums.WwVerteilungDb.MeterHeizkessel;
        }
      }
      return Enums.WwVerteilungDb.Kein;
    }
    /// <summary>
    /// ComboBoxValue des Bezuges für die Fläche
    /// </summary>
    /// <returns>Custom-Wert</returns>
    private Model.ComboValue GetBezugFläche()
    {
      if (Anlagetypen != null)
      {
        // Mirrors GetBezugWarmwasser for the Meter values, so a stored MeterHeizkessel selects the
        // Heizkessel entry.
        switch (_verteilungDb)
        {
          case Enums.WwVerteilungDb.MeterBrennwertanlage:
            return Anlagetypen.Find(x => x.Id == (int)Enums.WwAnlageTyp.Brennwertanlage);
          case Enums.WwVerteilungDb.MeterHeizkessel:
            return Anlagetypen.Find(x => x.Id == (int)Enums.WwAnlageTyp.Heizkessel);
          case Enums.WwVerteilungDb.MeterFernwärme:
            return Anlagetypen.Find(x => x.Id == (int)Enums.WwAnlageTyp.Fernwärme);
        }
      }
      return null;
    }
    public List<Model.ComboValue> Anlagetypen
    {
      get { return _anlagetypen; }
      set
      {
        if (Equals(value, _anlagetypen))
        {
          return;
        }
        _anlagetypen = value;
        OnPropertyChanged("Anlagetypen");
      }
    }

    /// <summary>
    /// Überprüft, ob der Wärmbezug global oder je Wohnungist
    /// </summary>
    /// <returns></returns>
    private bool GetWärmezählerOption()
    {
      switch (_verteilungDb)
      {
        case Enums.WwVerteilungDb.WärmezählerGlobal:
          return true;
        case Enums.WwVerteilungDb.WärmezählerProWohnung:
          return false;
        default:
          // Values that are not meter-based default to true, so switching Typ to Wärmezähler later
          // starts with the global option.
          return true;
      }
    }

    /// <summary>
    /// Liefert den Typen der Warmwasser-Verteilung anhanr der Wwverteilung
    /// </summary>
    /// <returns></returns>
    private Enums.WwVerteilungTyp GetVerteilungTyp()
    {
      // Groups the stored value into the category that drives visibility; any value outside the
      // eight listed, such as Kein, gives Typ Kein.
      switch (_verteilungDb)
      {
        case Enums.WwVerteilungDb.WärmezählerGlobal:
        case Enums.WwVerteilungDb.WärmezählerProWohnung:
          {
            return Enums.WwVerteilungTyp.Wärmezähler;
          }
        case Enums.WwVerteilungDb.WarmwasserHeizkessel:
        case Enums.WwVerteilungDb.WarmwasserBrennwertanlage:
        case Enums.WwVerteilungDb.WarmwasserFernwärme:
            {
            return Enums.WwVerteilungTyp.Warmwasser;
          }
        case Enums.WwVerteilungDb.MeterHeizkessel:
        case Enums.WwVerteilungDb.MeterBrennwertanlage:
        case Enums.WwVerteilungDb.MeterFernwärme:
            {
            return Enums.WwVerteilungTyp.Fläche;
          }
        default:
            {
            return Enums.WwVerteilungTyp.Kein;
          }
      }
    }
  }
}
