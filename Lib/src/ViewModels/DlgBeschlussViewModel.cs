/*
 * Backs the dialog that creates or edits one Beschluss. The constructor either loads an existing
 * Beschluss by id or creates a new one for a building with the next free number. Typ writes
 * through to the model and raises the visibility properties that depend on it. Nummer is a
 * separate nullable copy for the control, written back into Main only during validation. Speichern
 * validates by throwing ApplicationException with a message for the user, and saves only a changed
 * model.
 */
using Lib.Manager;
using Lib.Model;
using System;
using System.Linq;
using Lib.DB;
using Lib.Enums;

namespace Lib.ViewModels
{
  /// <summary>
  /// ViewModel für den Dialog Bearbeitung eines Beschlusses
  /// </summary>
  public class DlgBeschlussViewModel : BaseViewModel
  {
    private readonly Database _database;

    private Beschluss _main;
    private string _title;
    private int? _nummer;

    public DlgBeschlussViewModel(int? gebäudeId, int? beschlussId)
    {
      _database = Global.Database;

      // When both ids are given, the existing Beschluss is edited and gebäudeId is ignored.
      if (beschlussId != null)            // Ändern
      {
        Main = new BeschlusseManager(_database).Select(beschlussId.Value, false);
        Title = "Beschluss bearbeiten";
      }
      else if (gebäudeId != null)         // Neueingabe
      {
        Main = new Beschluss();
        Main.GebäudeId = gebäudeId.Value;
        Main.Nummer = GetNextNumber(gebäudeId.Value);
        // The Main setter copied Nummer before the new number was assigned, so it is synced again
        // here.
        Nummer = Main.Nummer;
        Main.Constructed();
        Title = "Beschluss erfassen";
      }
      else
        throw new ApplicationException("GebäudeId ist null");
    }

    /// <summary>
    /// Always returns true; invalid data leaves by an exception from DataOk. DataOk runs even for
    /// an unchanged model.
    /// </summary>
    public bool Speichern()
    {
      if (DataOk() && Main.EditState != EditState.Unchanged)
        new BeschlusseManager(_database).Update(Main);

      return true;
    }

    #region Properties

    public string Title
    {
      get => _title;
      set
      {
        if (value == _title) return;
        _title = value;
        OnPropertyChanged(nameof(Title));
      }
    }

    /// <summary>
    /// wenn die Art gewählt wurde, sind wieder alle möglichen Werte sichbar
    /// </summary>
    public bool DetailsVisible
    {
      // Details appear as soon as a type other than the enum default is chosen.
      get => Typ != default(Enums.Beschluss.Beschlusstypen);
    }

    /// <summary>
    /// ob das Gericht sichtbar ist
    /// </summary>
    public bool GerichtVisible
    {
      get => Typ == Enums.Beschluss.Beschlusstypen.Gerichtsentscheidung;
    }

    public bool OrtVisible
    {
      get => Typ != Enums.Beschluss.Beschlusstypen.Gerichtsentscheidung;
    }

    /// <summary>
    /// ob das TOP Feld sichtbar ist
    /// </summary>
    public bool TopVisible
    {
      get
      {
        return Typ == Enums.Beschluss.Beschlusstypen.VersammlungAuserordentlich ||
               Typ == Enums.Beschluss.Beschlusstypen.VersammlungOrdentlich;
      }
    }

    /// <summary>
    /// die Property für das Control, weil die int? sich so nicht an das Control heften
    /// sonst wäre die MSBind-Exception
    /// </summary>
    public int? Nummer
    {
      get => _nummer;
      set
      {
        if (value == _nummer) return;
        _nummer = value;
        OnPropertyChanged(nameof(Nummer));
      }
    }

    /// <summary>
    /// Änderung am Model
    /// </summary>
    public Beschluss Main
    {
      get => _main;
      set
      {
        if (Equals(value, _main)) return;
        _main = value;
        OnPropertyChanged(nameof(Main));

        // Keeps the bound number in line with each newly assigned model.
        Nummer = _main?.Nummer;
      }
    }

    /// <summary>
    /// der Typ des angezeigten Beschlusses
    /// angehängt an das angezeigte Model, daran wird alles andere gekoppelt sein
    /// </summary>
    public Enums.Beschluss.Beschlusstypen Typ
    {
      // Reads and writes the model directly, so Main must be set first, which the constructor
      // ensures.
      get => _main.Typ;
      set
      {
        if (value == _main.Typ) return;
        _main.Typ = value;
        OnPropertyChanged(nameof(Typ));
        TypChanged();
      }
    }


    #endregion //Properties

    /// <summary>
    /// schaltet sichtbar/unsichtbar
    /// </summary>
    private void TypChanged()
    {
      try
      {
        OnPropertyChanged(nameof(DetailsVisible));
        OnPropertyChanged(nameof(GerichtVisible));
        OnPropertyChanged(nameof(OrtVisible));
        OnPropertyChanged(nameof(TopVisible));
      }
      catch (Exception ex)
      {
        OnException(ex);
      }
    }

    private bool DataOk()
    {
      // The checks run in this order, and the first one that fails ends Speichern with its
      // message.
      if (Main.Typ == default(Enums.Beschluss.Beschlusstypen))
        throw new ApplicationException("Wählen Sie bitte eine Art!");

      if (!Nummer.HasValue)
        throw new ApplicationException("Wählen Sie bitte die Lfd. Nr.");
      else
        Main.Nummer = Nummer.Value;

      if (Main.Nummer <= 0)
        throw new ApplicationException("Die Nummer muss > 0 sein!");

      if (string.IsNullOrWhiteSpace(Main.Kurzbeschreibung))
        throw new ApplicationException("Die Kurzbeschreibung darf nicht leer sein");

      if (Main.Zustand == default(Enums.Beschluss.Zustände))
        throw new ApplicationException("Wählen Sie bitte ein Vermerk!");

      // Checks for a duplicate number only within the same building, and skips the record itself
      // by Id. For example, with numbers 1, 2 and 3, changing number 2 to 3 fails.
      if (Main.EditState != EditState.Unchanged &&
         new BeschlusseManager(_database).SelectByGebäude(Main.GebäudeId).Find(x => x.Nummer == Main.Nummer && x.Id != Main.Id) != null)
        throw new ApplicationException($"Es existiert schon ein Beschluss mit der Nummer={Main.Nummer}");

      return true;
    }

    /// <summary>
    /// Returns the highest existing number plus one, so gaps are not reused: numbers 1, 2 and 5
    /// give 6. A building with no Beschlüsse starts at 1.
    /// </summary>
    private int GetNextNumber(int gebäudeId)
    {
      int result = 1;

      var liste = new BeschlusseManager(_database).SelectByGebäude(gebäudeId).OrderByDescending(x => x.Nummer).ToList();
      if (liste.Count > 0)
      {
        result = liste[0].Nummer + 1;
      }

      return result;
    }
  }
}
