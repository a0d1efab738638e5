/*
 * A wizard view model that steps the user through creating a new allocation account, editing an
 * existing one, or creating a new allocation key, and then saves the result to the database. The
 * constructor loads the optional account, the active buildings and the selectable keys, then `Ini`
 * sets the default building and the form values. `NextPage` and `PreviousPage` move `SelectedTab`
 * along a page graph that branches on `Mode`, `IstUnterkonto` and `Umlagefähigkeit`. `NextPage`
 * checks the current page first and reports invalid input by throwing `ApplicationException`. On
 * the two finishing pages it writes the account or key and raises `Fertig`. Property setters raise
 * change notifications and cascade: a new building or creation type reloads the key list, and a
 * new mode refills the form.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;
using Lib.ViewModels.UmlagekontoAssistent;

namespace Lib.ViewModels;

public class UmlagekontoAssistentViewModel : BaseViewModel
{
    /// <summary>
    /// The account being edited; it stays null when no id was passed to the constructor, and `Mode`
    /// then starts as `UmlagekontoNeu` instead of `UmlagekontoUpdate`.
    /// </summary>
    private readonly Umlagekonto? _umlagekonto;
    /// <summary>
    /// When true, the wizard is limited to creating an allocation key: `Mode` starts as
    /// `UmlageschlüsselNeu` and both account options are reported as not possible.
    /// </summary>
    private readonly bool _nurSchlüssel;

    [NotNull]
    private readonly Database _database;

    private UmlagekontoassistentMode _mode;
    private UmlagekontoassistentPages _selectedTab;
    private MwstTypen? _mwstType;
    /// <summary>
    /// The keys offered for selection, rebuilt by `RefillUmlageschlüssel` whenever the building or
    /// the creation type changes, so the selected keys must be matched again afterwards.
    /// </summary>
    [NotNull]
    private ObservableCollection<Umlageschlüssel> _umlageschlüsseln;
    [CanBeNull]
    private Umlageschlüssel? _umlageschlüssel1;
    [CanBeNull]
    private Umlageschlüssel? _umlageschlüssel2;
    private bool _istHaushaltsnaheDienstleistungen;
    private string? _bezeichnung;
    private string? _nummer;
    private string? _umlageschlüsselBezeichnung;
    private bool _umlageschlüsselFürAlleGebäude;
    private Verbrauchsart _verbrauchsart;
    private Umlagefähigkeit _umlagefähigkeit;
    private bool _umlagefähigVisible;
    private int _umlageprozent;
    private bool _zweiUmlageschlüssel;
    private int _umlageprozent1;
    private int _umlageprozent2;
    private string? _buttonNextText;
    private bool _buttonPreviousEnabled;
    private bool _istUnterkonto;
    private bool _istRücklage;
    private string? _standardbuchungstext;
    private UmlagekontoanlageArt _umlagekontoanlageArt;
    [NotNull]
    private List<GebäudeViewModel> _gebäuden;
    private GebäudeViewModel? _gebäude;
    private GebäudeViewModel? _gebäudeUmlageschlüssel;

    /// <summary>
    /// Raised after the account or key has been saved on one of the two finishing pages; it is not
    /// raised when validation throws.
    /// </summary>
    public event EventHandler<EventArgs> Fertig;

    /// <summary>
    /// The order matters: the key list must exist before `Ini` runs, because `FillForm` looks the
    /// stored key ids up in `Umlageschlüsseln`.
    /// </summary>
    public UmlagekontoAssistentViewModel(int? umlagekontoId, bool nurSchlüssel)
    {
        // A missing global database fails here at once instead of later inside a manager call.
        _database = Global.Database ?? throw new NullReferenceException("Global.Database");

        _nurSchlüssel = nurSchlüssel;
        if (umlagekontoId != null)
            _umlagekonto = new UmlagekontenManager(_database).Select(umlagekontoId.Value, false);

        // Editing is offered only when an account was actually loaded and the wizard is not
        // limited to keys.
        UpdateUmlagekontoMöglich = _umlagekonto != null && !nurSchlüssel;
        NeuUmlagekontoMöglich = !nurSchlüssel;

        _gebäuden = GetGebäuden();
        _umlageschlüsseln = new ObservableCollection<Umlageschlüssel>(GetUmlageschlüsseln());
        // Both key selections start on the first entry of the sorted list, and `FillForm` later
        // replaces them with the stored keys.
        _umlageschlüssel1 = _umlageschlüsseln[0];
        _umlageschlüssel2 = _umlageschlüsseln[0];

        Ini();
    }

    [NotNull]
    private List<GebäudeViewModel> GetGebäuden()
    {
        return GebäudeViewModel.GetList(new GebäudenManager(_database).SelectSortiertAktive());
    }

    /// <summary>
    /// Sets up the wizard state in the order the cascading setters need: building and key list
    /// first, then the defaults and mode, then the form contents.
    /// </summary>
    private void Ini()
    {
        // Setting `Gebäude` reloads the key list through `GebäudeChanged`, so `RefillKeys` then
        // re-selects the initial keys in the possibly changed list.
        SetDefaultGebäude();
        RefillKeys();

        IniDefaultEinstellungen();
        SetButtonNextText();
        // This is called explicitly because the `Mode` setter returns early when the new value
        // equals the field's current value, and in that case `ModeChanged` would not run and the
        // form would stay empty.
        ModeChanged();
    }

    private void SetDefaultGebäude()
    {
        int? id = GetDefaultGebäudeId();
        if (id != null)
        {
            // Both the account building and the key building start on the same default, and each
            // stays null if the id is not among the active buildings.
            Gebäude = Gebäuden.FirstOrDefault(x => x?.Id == id);
            GebäudeUmlageschlüssel = Gebäuden.FirstOrDefault(x => x?.Id == id);
        }
    }

    /// <summary>
    /// Chooses the mode from the constructor arguments: key-only takes precedence, then a missing
    /// account means new, otherwise update.
    /// </summary>
    private void IniDefaultEinstellungen()
    {
        Mode = _nurSchlüssel ? UmlagekontoassistentMode.UmlageschlüsselNeu : _umlagekonto == null ? UmlagekontoassistentMode.UmlagekontoNeu : UmlagekontoassistentMode.UmlagekontoUpdate;
        // Setting `UmlagekontoanlageArt` here reloads the key list for global accounts when the
        // value differs from the current one.
        UmlagekontoanlageArt = UmlagekontoanlageArt.Global;
        Verbrauchsart = Verbrauchsart.Wohnungsbezogen;
        Umlageprozent = 100;
        Umlageprozent1 = 100;
        UmlageschlüsselFürAlleGebäude = true;
    }

    public int? GetUmlagekontoId()
    {
        return _umlagekonto?.Id;
    }

    /// <summary>
    /// Validation errors from `NextErlaubt` propagate out of this method as `ApplicationException`
    /// and leave `SelectedTab` unchanged. On a finishing page the save happens before
    /// `GetNextPage`, which has no case for the finishing pages and so keeps the tab where it is.
    /// </summary>
    public void NextPage()
    {
        if (SelectedTab == UmlagekontoassistentPages.UmlagekontoFertig)
        {
            SaveKonto();
            Fertig?.Invoke(this, EventArgs.Empty);
        }
        else if (SelectedTab == UmlagekontoassistentPages.UmlageschlüsselFertig)
        {
            SaveSchlüssel();
            Fertig?.Invoke(this, EventArgs.Empty);
        }

        SelectedTab = GetNextPage();
    }

    /// <summary>
    /// Returns the current page when there is no successor, so a finishing page maps to itself.
    /// </summary>
    private UmlagekontoassistentPages GetNextPage()
    {
        UmlagekontoassistentPages page = SelectedTab;

        // `NextErlaubt` either returns true or throws, so the switch always runs when it returns.
        if (NextErlaubt()) 
            switch (SelectedTab)
            {
                case UmlagekontoassistentPages.Start:
                    // Start branches three ways: key-only goes to the key pages, update skips the
                    // creation-type page, and a new account asks for global or per-building
                    // creation first.
                    page = Mode == UmlagekontoassistentMode.UmlageschlüsselNeu ? UmlagekontoassistentPages.UmlageschlüsselMode : Mode == UmlagekontoassistentMode.UmlagekontoUpdate ? UmlagekontoassistentPages.Kontoinformationen : UmlagekontoassistentPages.UmlagekontoAnlageArt;
                    break;
                case UmlagekontoassistentPages.UmlagekontoAnlageArt:
                    page = UmlagekontoassistentPages.Kontoinformationen;
                    break;
                case UmlagekontoassistentPages.Kontoinformationen:
                    page = UmlagekontoassistentPages.IstUnterkonto;
                    break;
                case UmlagekontoassistentPages.IstUnterkonto:
                    page = UmlagekontoassistentPages.Standardbuchungstext;
                    break;
                case UmlagekontoassistentPages.Standardbuchungstext:
                    page = UmlagekontoassistentPages.Mwst;
                    break;
                case UmlagekontoassistentPages.Mwst:
                    // Sub-accounts skip the allocation pages entirely and finish directly after
                    // VAT.
                    page = IstUnterkonto ? UmlagekontoassistentPages.UmlagekontoFertig : UmlagekontoassistentPages.Umlagefähigkeit;
                    break;
                case UmlagekontoassistentPages.HausgeldOderRücklage:
                    page = UmlagekontoassistentPages.Umlageschlüssel;
                    break;
                case UmlagekontoassistentPages.Umlagefähigkeit:
                    // Example: with `NichtUmlagefähig` the path is `Umlagefähigkeit` →
                    // `HausgeldOderRücklage` → `Umlageschlüssel` → `UmlagekontoFertig`, otherwise
                    // `HausgeldOderRücklage` is skipped.
                    page = Umlagefähigkeit == Umlagefähigkeit.NichtUmlagefähig ? UmlagekontoassistentPages.HausgeldOderRücklage : UmlagekontoassistentPages.Umlageschlüssel;
                    break;
                case UmlagekontoassistentPages.Umlageschlüssel:
                    page = UmlagekontoassistentPages.UmlagekontoFertig;
                    break;
                case UmlagekontoassistentPages.UmlageschlüsselMode:
                    page = UmlagekontoassistentPages.UmlageschlüsselArt;
                    break;
                case UmlagekontoassistentPages.UmlageschlüsselArt:
                    page = UmlagekontoassistentPages.UmlageschlüsselBezeichnung;
                    break;
                case UmlagekontoassistentPages.UmlageschlüsselBezeichnung:
                    page = UmlagekontoassistentPages.UmlageschlüsselFertig;
                    break;
            }

        return page;
    }

    /// <summary>
    /// Walks the same page graph as `GetNextPage` backwards without validation, and uses the same
    /// branch conditions so the user returns to the page they came from; on Start nothing changes.
    /// </summary>
    public void PreviousPage()
    {
        switch (SelectedTab)
        {
            case UmlagekontoassistentPages.UmlageschlüsselFertig:
                SelectedTab = UmlagekontoassistentPages.UmlageschlüsselBezeichnung;
                break;
            case UmlagekontoassistentPages.UmlageschlüsselBezeichnung:
                SelectedTab = UmlagekontoassistentPages.UmlageschlüsselArt;
                break;
            case UmlagekontoassistentPages.UmlageschlüsselArt:
                SelectedTab = UmlagekontoassistentPages.UmlageschlüsselMode;
                break;
            case UmlagekontoassistentPages.UmlageschlüsselMode:
                SelectedTab = UmlagekontoassistentPages.Start;
                break;
            case UmlagekontoassistentPages.UmlagekontoFertig:
                // Mirrors the forward branch at `Mwst`: sub-accounts came straight from `Mwst`,
                // the others from the key page.
                SelectedTab = IstUnterkonto ? UmlagekontoassistentPages.Mwst : UmlagekontoassistentPages.Umlageschlüssel;
                break; 
            case UmlagekontoassistentPages.Umlageschlüssel:
                SelectedTab = Umlagefähigkeit == Umlagefähigkeit.NichtUmlagefähig ? UmlagekontoassistentPages.HausgeldOderRücklage : UmlagekontoassistentPages.Umlagefähigkeit;
                break;
            case UmlagekontoassistentPages.HausgeldOderRücklage:
                SelectedTab = UmlagekontoassistentPages.Umlagefähigkeit;
                break;  
            case UmlagekontoassistentPages.Umlagefähigkeit:
                SelectedTab = UmlagekontoassistentPages.Mwst;
                break;
            case UmlagekontoassistentPages.Mwst:
                SelectedTab = UmlagekontoassistentPages.Standardbuchungstext;
                break;
            case UmlagekontoassistentPages.Standardbuchungstext:
                SelectedTab = UmlagekontoassistentPages.IstUnterkonto;
                break;
            case UmlagekontoassistentPages.IstUnterkonto:
                SelectedTab = UmlagekontoassistentPages.Kontoinformationen;
                break;
            case UmlagekontoassistentPages.Kontoinformationen:
                // In update mode the creation-type page was skipped on the way forward, so going
                // back also skips it.
                SelectedTab = Mode == UmlagekontoassistentMode.UmlagekontoUpdate ? UmlagekontoassistentPages.Start : UmlagekontoassistentPages.UmlagekontoAnlageArt;
                break;
            case UmlagekontoassistentPages.UmlagekontoAnlageArt:
                SelectedTab = UmlagekontoassistentPages.Start;
                break;
        }   
    }

    /// <summary>
    /// Builds a new key from the form: a null `GebäudeId` makes it valid for all buildings, and
    /// only `Wohnungsbezogen` keys are marked as time dependent.
    /// </summary>
    private void SaveSchlüssel()
    {
        var uml = new Umlageschlüssel
        {
            Bezeichnung = UmlageschlüsselBezeichnung,
            GebäudeId = UmlageschlüsselFürAlleGebäude ? null : GebäudeUmlageschlüssel?.Id,
            Verbrauchsart = Verbrauchsart,
            IstZeitabhängig = Verbrauchsart == Verbrauchsart.Wohnungsbezogen
        };

        var ums = new UmlageschlüsselManager(_database);
        ums.InsertKomplett(uml);
    }

    /// <summary>
    /// Writes the account for the finishing page. A new account is built with `IstNebenkosten` set;
    /// in update mode the loaded instance is modified in place.
    /// </summary>
    private void SaveKonto()
    {
        Umlagekonto k;

        if (Mode == UmlagekontoassistentMode.UmlagekontoNeu)
        {
            k = new Umlagekonto
            {
                GebäudeId = UmlagekontoanlageArt == UmlagekontoanlageArt.Gebäude ? Gebäude?.Id : null,
                IstNebenkosten = true,
            };
        }
        else
            k = _umlagekonto ?? throw new NullReferenceException("_umlagekonto");

        // Copies every form field onto the account before either save path runs.
        FillObjekt(k);

        // New global accounts are handed to `CreateGlobalKonto` and return here, so they never
        // reach the `Update` call below.
        if (Mode == UmlagekontoassistentMode.UmlagekontoNeu 
            && UmlagekontoanlageArt == UmlagekontoanlageArt.Global)
        {
            new UmlagekontenHelper(_database).CreateGlobalKonto(k);
            return;
        }

        // Only an account whose `EditState` is not `Unchanged` is passed to `Update`; one whose
        // state is still `Unchanged` is not written.
        if (k is { EditState: not EditState.Unchanged })
        {
            var ukm = new UmlagekontenManager(_database); 
            ukm.Update(k);
        }
    }

    /// <summary>
    /// Both flags are fixed in the constructor and never change while the wizard is open.
    /// </summary>
    public bool UpdateUmlagekontoMöglich { get; }
    public bool NeuUmlagekontoMöglich { get; }

    /// <summary>
    /// The setter refills the form through `ModeChanged`, so switching between new and update
    /// replaces all entered values with the stored account or a blank template.
    /// </summary>
    public UmlagekontoassistentMode Mode
    {
        get => _mode;
        set
        {
            if (value == _mode)
                return;

            _mode = value; 
            OnPropertyChanged();

            // Errors while refilling are handed to `OnException` and do not propagate out of the
            // setter, so `_mode` keeps the new value even if the form could not be filled.
            try
            {
                ModeChanged();
            }
            catch (Exception e)
            {
                OnException(e);
            }
        }
    }

    /// <summary>
    /// The setter also notifies `GebäudeVisible` and reloads the key list, because
    /// building-specific keys are only offered for per-building accounts.
    /// </summary>
    public UmlagekontoanlageArt UmlagekontoanlageArt
    {
        get => _umlagekontoanlageArt;
        set
        {
            if (value == _umlagekontoanlageArt)
                return;

            _umlagekontoanlageArt = value;
            OnPropertyChanged();

            UmlagekontoanlageArtChanged();
        }
    }

    [NotNull]
    public List<GebäudeViewModel> Gebäuden
    {
        get => _gebäuden;
        set
        {
            if (Equals(value, _gebäuden))
                return;

            _gebäuden = value;
            OnPropertyChanged();
        }
    }

    public GebäudeViewModel? Gebäude
    {
        get => _gebäude;
        set
        {
            if (Equals(value, _gebäude))
                return;

            _gebäude = value;
            OnPropertyChanged();

            // The key list depends on the selected building, so it is rebuilt and the key
            // selections are matched again.
            GebäudeChanged();
        }
    }

    /// <summary>
    /// Derived only from `UmlagekontoanlageArt`; its change notification is raised from
    /// `UmlagekontoanlageArtChanged`.
    /// </summary>
    public bool GebäudeVisible => UmlagekontoanlageArt == UmlagekontoanlageArt.Gebäude;

    public GebäudeViewModel? GebäudeUmlageschlüssel
    {
        get => _gebäudeUmlageschlüssel;
        set
        {
            if (Equals(value, _gebäudeUmlageschlüssel))
                return;

            _gebäudeUmlageschlüssel = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Derived value; the `UmlageschlüsselFürAlleGebäude` setter raises its change notification.
    /// </summary>
    public bool GebäudeUmlageschlüsselVisible => !UmlageschlüsselFürAlleGebäude;

    public bool UmlageschlüsselFürAlleGebäude
    {
        get => _umlageschlüsselFürAlleGebäude;
        set
        {
            if (value == _umlageschlüsselFürAlleGebäude)
                return;

            _umlageschlüsselFürAlleGebäude = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(GebäudeUmlageschlüsselVisible));
        }
    }

    private void UmlagekontoanlageArtChanged()
    {
        OnPropertyChanged(nameof(GebäudeVisible));
        RefillUmlageschlüssel();
    }

    public bool IstUnterkonto
    {
        get => _istUnterkonto;
        set
        {
            if (value == _istUnterkonto)
                return;

            _istUnterkonto = value;
            OnPropertyChanged();
        }
    }

    public string? ButtonNextText
    {
        get => _buttonNextText;
        set
        {
            if (value == _buttonNextText)
                return;

            _buttonNextText = value;
            OnPropertyChanged();
        }
    }

    public bool ButtonPreviousEnabled
    {
        get => _buttonPreviousEnabled;
        set
        {
            if (value == _buttonPreviousEnabled)
                return;

            _buttonPreviousEnabled = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Every tab change also updates the next-button text and the back-button state through
    /// `SelectedTabChanged`.
    /// </summary>
    public UmlagekontoassistentPages SelectedTab
    {
        get => _selectedTab;
        set
        {
            if (value == _selectedTab)
                return;

            _selectedTab = value;
            OnPropertyChanged();

            SelectedTabChanged();
        }
    }

    public MwstTypen? MwstType
    {
        get => _mwstType;
        set
        {
            if (value == _mwstType) 
                return;

            _mwstType = value;
            OnPropertyChanged();
        }
    }

    public bool ZweiUmlageschlüssel
    {
        get => _zweiUmlageschlüssel;
        set
        {
            if (value == _zweiUmlageschlüssel) 
                return;

            _zweiUmlageschlüssel = value;
            OnPropertyChanged();
        }
    }

    [NotNull]
    public ObservableCollection<Umlageschlüssel> Umlageschlüsseln
    {
        get => _umlageschlüsseln;
        set
        {
            if (Equals(value, _umlageschlüsseln)) 
                return;

            _umlageschlüsseln = value;
            OnPropertyChanged();
        }
    }

    [CanBeNull]
    public Umlageschlüssel? Umlageschlüssel1
    {
        get => _umlageschlüssel1;
        set
        {
            if (Equals(value, _umlageschlüssel1)) 
                return;

            _umlageschlüssel1 = value;
            OnPropertyChanged();
        }
    }
    
    [CanBeNull]
    public Umlageschlüssel? Umlageschlüssel2
    {
        get => _umlageschlüssel2;
        set
        {
            if (Equals(value, _umlageschlüssel2))
                return;

            _umlageschlüssel2 = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The two shares always add up to 100. Example: setting 70 stores 70 and sets `Umlageprozent2`
    /// to 30. That setter then sets this property back to 70, which equals the stored value and
    /// returns early, so the mutual updates stop after one round.
    /// </summary>
    public int Umlageprozent1
    {
        get => _umlageprozent1;
        set
        {
            if (value == _umlageprozent1)
                return;

            _umlageprozent1 = value;
            OnPropertyChanged();

            Umlageprozent2 = 100 - Umlageprozent1;
        }
    }

    /// <summary>
    /// Counterpart of `Umlageprozent1`; setting 25 here makes `Umlageprozent1` 75 through the same
    /// one-round exchange.
    /// </summary>
    public int Umlageprozent2
    {
        get => _umlageprozent2;
        set
        {
            if (value == _umlageprozent2)
                return;

            _umlageprozent2 = value;
            OnPropertyChanged();

            Umlageprozent1 = 100 - Umlageprozent2;
        }
    }

    public string? Nummer
    {
        get => _nummer;
        set
        {
            if (value == _nummer) 
                return;

            _nummer = value;
            OnPropertyChanged();
        }
    }

    public string? Bezeichnung
    {
        get => _bezeichnung;
        set
        {
            if (value == _bezeichnung)
                return;

            _bezeichnung = value;
            OnPropertyChanged();
        }
    }

    public bool IstHaushaltsnaheDienstleistungen
    {
        get => _istHaushaltsnaheDienstleistungen;
        set
        {
            if (value == _istHaushaltsnaheDienstleistungen) 
                return;

            _istHaushaltsnaheDienstleistungen = value;
            OnPropertyChanged();
        }
    }

    public string? UmlageschlüsselBezeichnung
    {
        get => _umlageschlüsselBezeichnung;
        set
        {
            if (value == _umlageschlüsselBezeichnung) 
                return;

            _umlageschlüsselBezeichnung = value;
            OnPropertyChanged();
        }
    }

    public Verbrauchsart Verbrauchsart
    {
        get => _verbrauchsart;
        set
        {
            if (value == _verbrauchsart)
                return;

            _verbrauchsart = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The setter updates `UmlagefähigVisible`, so the percentage field is shown only for partly
    /// allocatable accounts.
    /// </summary>
    public Umlagefähigkeit Umlagefähigkeit
    {
        get => _umlagefähigkeit;
        set
        {
            if (value == _umlagefähigkeit) 
                return;

            _umlagefähigkeit = value;
            OnPropertyChanged();

            UmlagefähigkeitChanged();
        }
    }

    public bool IstRücklage
    {
        get => _istRücklage;
        set
        {
            if (value == _istRücklage) 
                return;

            _istRücklage = value;
            OnPropertyChanged();
        }
    }

    public int Umlageprozent
    {
        get => _umlageprozent;
        set
        {
            if (value == _umlageprozent) 
                return;

            _umlageprozent = value;
            OnPropertyChanged();
        }
    }

    public bool UmlagefähigVisible
    {
        get => _umlagefähigVisible;
        set
        {
            if (value == _umlagefähigVisible) 
                return;

            _umlagefähigVisible = value;
            OnPropertyChanged();
        }
    }

    public string? Standardbuchungstext
    {
        get => _standardbuchungstext;
        set
        {
            if (value == _standardbuchungstext)
                return;

            _standardbuchungstext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Has no UI; it carries the loaded account's tax category through `FillForm` and writes it
    /// back unchanged in `FillObjekt`.
    /// </summary>
    private int? SteuerkategorieId { get; set; }

    /// <summary>
    /// The first matching rule wins and returns null when none applies. For example, with exactly
    /// one active building that building is chosen even if the edited account belongs to another
    /// one.
    /// </summary>
    private int? GetDefaultGebäudeId()
    {
        int? gebäudeId = null;

        // Falls nur ein Gebäude vorhanden ist, dieses auswählen.
        if (Gebäuden.Count == 1 && Gebäuden[0] != null)
            gebäudeId = Gebäuden[0].Id;
        // Das passende Gebäude aus dem Umlagekonto verwenden.
        else if (_umlagekonto?.GebäudeId != null)
            gebäudeId = _umlagekonto.GebäudeId;
        // Das Gebäude von der Startseite verwenden, wenn vorhanden.
        else if (Global.GebäudeId != null)
            gebäudeId = Global.GebäudeId;

        return gebäudeId;
    }

    /// <summary>
    /// The back button is disabled only on Start, because `PreviousPage` has no earlier page to go
    /// to from there.
    /// </summary>
    private void SelectedTabChanged()
    {
        SetButtonNextText();
        ButtonPreviousEnabled = SelectedTab != UmlagekontoassistentPages.Start;
    }

    /// <summary>
    /// The finishing pages show "Fertig!" because the next click saves; every other page shows
    /// "Weiter &gt;".
    /// </summary>
    private void SetButtonNextText()
    {
        ButtonNextText = SelectedTab is UmlagekontoassistentPages.UmlagekontoFertig or UmlagekontoassistentPages.UmlageschlüsselFertig ? "Fertig!" : "Weiter >";
    }

    private void UmlagefähigkeitChanged()
    {
        UmlagefähigVisible = Umlagefähigkeit == Umlagefähigkeit.TeilUmlagefähig;
    }

    /// <summary>
    /// In update mode a loaded account fills the form. In every other mode the form gets a fresh
    /// template from `GetNewKontoOhneMwst`. A null result leaves the form untouched.
    /// </summary>
    private void ModeChanged()
    {
        Umlagekonto? k = Mode == UmlagekontoassistentMode.UmlagekontoUpdate ? _umlagekonto : Umlagekonto.GetNewKontoOhneMwst();
        if (k != null)
            FillForm(k);
    }

    /// <summary>
    /// Maps stored account values to the wizard's choices; it must run after `Umlageschlüsseln` is
    /// filled, since the keys are looked up in that list.
    /// </summary>
    private void FillForm([NotNull] Umlagekonto k)
    {
        Bezeichnung = k.Bezeichnung;
        Nummer = k.Nummer;
        Standardbuchungstext = k.Standardbuchungstext;
        IstUnterkonto = k.IstUnterkonto;

        // Example: an allocatable account stored with `Umlageprozent` 60 becomes `TeilUmlagefähig`
        // with 60 shown. At 100 it becomes `Umlagefähig` and `Umlageprozent` keeps whatever value
        // it already had.
        if (k.Umlagefähig)
        {
            if (k.Umlageprozent == 100)
                Umlagefähigkeit = Umlagefähigkeit.Umlagefähig;
            else
            {
                Umlagefähigkeit = Umlagefähigkeit.TeilUmlagefähig;
                Umlageprozent = k.Umlageprozent;
            }
        }
        else
            Umlagefähigkeit = Umlagefähigkeit.NichtUmlagefähig;

        // A first share below 100 means the cost is split between two keys.
        ZweiUmlageschlüssel = k.Umlageprozent1 < 100;
        // Keys are matched by id in the current list; an id that is not in the list leaves the
        // selection null.
        Umlageschlüssel1 = Umlageschlüsseln.FirstOrDefault(x => x?.Id == k.UmlageschlüsselId1);
        Umlageschlüssel2 = Umlageschlüsseln.FirstOrDefault(x => x?.Id == k.UmlageschlüsselId2);
        // This also sets `Umlageprozent2` to the remainder through the setter pair.
        Umlageprozent1 = k.Umlageprozent1;
        // The stored VAT id is cast directly to the enum, so the ids must correspond to
        // `MwstTypen` values; a null id keeps the VAT choice empty for `CheckMwst` to catch.
        MwstType = k.MwstTypId == null ? null : (MwstTypen)k.MwstTypId.GetValueOrDefault();
        IstRücklage = k.IstRücklage;
        SteuerkategorieId = k.SteuerkategorieId;
    }

    /// <summary>
    /// The inverse of `FillForm`: it writes the form back onto the account and normalizes fields
    /// that only apply in certain choices.
    /// </summary>
    private void FillObjekt([NotNull] Umlagekonto k)
    {
        k.Bezeichnung = Bezeichnung;
        k.Nummer = Nummer;
        k.Standardbuchungstext = Standardbuchungstext;
        k.IstUnterkonto = IstUnterkonto;
        // `Umlagefähig` is true for both `Umlagefähig` and `TeilUmlagefähig`. For example,
        // `TeilUmlagefähig` with 40 entered stores true and 40.
        k.Umlagefähig = Umlagefähigkeit != Umlagefähigkeit.NichtUmlagefähig;
        // Umlageprozent is stored only for allocatable accounts. A fully allocatable account gets
        // 100, a partly allocatable one the form value; a non-allocatable one gets 0.
        k.Umlageprozent = Umlagefähigkeit == Umlagefähigkeit.Umlagefähig ? 100 : k.Umlagefähig ? Umlageprozent : 0;
        k.UmlageschlüsselId1 = Umlageschlüssel1 == null ? null : Umlageschlüssel1.Id;
        // With a single key, the second key id gets the fixed value 1 and the first share is
        // forced to 100, whatever the second key fields hold.
        k.UmlageschlüsselId2 = ZweiUmlageschlüssel ? Umlageschlüssel2?.Id : 1;
        k.Umlageprozent1 = ZweiUmlageschlüssel ? Umlageprozent1 : 100;
        k.MwstTypId = MwstType == null ? null : (int)MwstType.GetValueOrDefault();
        // The reserve flag is stored only for non-allocatable accounts; for any allocatable choice
        // it is written as false even if the checkbox was set.
        k.IstRücklage = Umlagefähigkeit == Umlagefähigkeit.NichtUmlagefähig && IstRücklage;
        k.SteuerkategorieId = SteuerkategorieId;
    }

    /// <summary>
    /// Reads all keys from the database on each call, so the list always reflects the current
    /// stored keys.
    /// </summary>
    [NotNull]
    private List<Umlageschlüssel> GetUmlageschlüsseln()
    {
        // In global mode the id is null, so the filter keeps only standard keys and keys without a
        // building; building-specific keys appear only for a per-building account with a selected
        // building.
        int? gebäudeId = UmlagekontoanlageArt == UmlagekontoanlageArt.Gebäude ? Gebäude?.Id : null;

        // Alle allgemeingültigen Schlüssel, sowie Schlüssel des gewählten Gebäudes werden verwendet
        var l = new UmlageschlüsselManager(_database).Select().FindAll(x => x != null
                                                                            && (x.IstStandard || x.GebäudeId == null || x.GebäudeId == gebäudeId));
        // Sorting uses the default comparer of `Umlageschlüssel`, which gives the display order of
        // the selection lists.
        l.Sort();
        return l;
    }
    
    /// <summary>
    /// Keys are matched by id rather than by reference, so a selection survives a reload as long as
    /// its key is still in the new list. A key that dropped out becomes null.
    /// </summary>
    private void RefillKeys()
    {
        Umlageschlüssel? uml1 = Umlageschlüssel1;
        Umlageschlüssel? uml2 = Umlageschlüssel2;

        if (uml1 != null) 
            Umlageschlüssel1 = Umlageschlüsseln.FirstOrDefault(x => x != null && x.Id == uml1.Id);
        if (uml2 != null)
            Umlageschlüssel2 = Umlageschlüsseln.FirstOrDefault(x => x != null && x.Id == uml2.Id);
    }
    
    /// <summary>
    /// A new collection always differs from the old one, so the setter always raises its change
    /// notification for the lists.
    /// </summary>
    public void RefillUmlageschlüssel()
    {
        var l = GetUmlageschlüsseln();
        Umlageschlüsseln = new ObservableCollection<Umlageschlüssel>(l);

        RefillKeys();
    }

    private void GebäudeChanged()
    {
        RefillUmlageschlüssel();
    }

    /// <summary>
    /// Validation for the page being left: it throws `ApplicationException` with the message for
    /// the user instead of returning false, so it returns true whenever it returns at all.
    /// </summary>
    private bool NextErlaubt()
    {
        switch (SelectedTab)
        {
            // Editing is refused already on Start, so a system account never reaches the edit
            // pages or `SaveKonto`.
            case UmlagekontoassistentPages.Start:
                // Prüfen, dass ein System-Standardkonto nicht geändert wird.
                if (Mode == UmlagekontoassistentMode.UmlagekontoUpdate && _umlagekonto?.IsSystemKonto == true)
                    throw new ApplicationException("Sie haben ein System-Standardkonto gewählt, welches nicht geändert werden kann. Bitte wählen Sie eine andere Option.");
                break;
            case UmlagekontoassistentPages.UmlagekontoAnlageArt:
                if (UmlagekontoanlageArt == UmlagekontoanlageArt.Gebäude && Gebäude == null)
                    throw new ApplicationException("Wählen Sie bitte ein Gebäude aus!");
                break;

            case UmlagekontoassistentPages.UmlageschlüsselMode:
                if (!UmlageschlüsselFürAlleGebäude && GebäudeUmlageschlüssel == null)
                    throw new ApplicationException("Wählen Sie bitte ein Gebäude für Umlageschlüssel aus!");
                break;

            case UmlagekontoassistentPages.Kontoinformationen:
                CheckKontoInfos();
                break;

            case UmlagekontoassistentPages.Mwst:
                CheckMwst();
                break;

            case UmlagekontoassistentPages.UmlageschlüsselBezeichnung:
                CheckUmlageschlüsselBezeichnung();
                break;
        }

        return true;
    }

    /// <summary>
    /// Rejects an empty name, then a name already used in the same building scope and usage type;
    /// the scope is null when the key applies to all buildings.
    /// </summary>
    private void CheckUmlageschlüsselBezeichnung()
    {
        if (string.IsNullOrEmpty(UmlageschlüsselBezeichnung))
            throw new ApplicationException("Bitte geben Sie eine Bezeichnung für den Schlüssel an!");

        int? gebäudeId = UmlageschlüsselFürAlleGebäude ? null : GebäudeUmlageschlüssel?.Id;
        if (AddSchlüsselViewModel.SchlüsselExistiert(_database, UmlageschlüsselBezeichnung, gebäudeId, Verbrauchsart))
            throw new ApplicationException($"Ein Schlüssel mit der Bezeichnung='{UmlageschlüsselBezeichnung}' existiert schon!");
    }

    private void CheckMwst()
    {
        if (MwstType == null)
            throw new ApplicationException("Bitte wählen Sie einen MwSt-Satz aus!");
    }

    /// <summary>
    /// Number and name are required. Uniqueness is checked for new accounts, and in update mode
    /// only when the number was changed, so an unchanged account does not collide with itself.
    /// </summary>
    private void CheckKontoInfos()
    {
        if (string.IsNullOrEmpty(Nummer))
            throw new ApplicationException("Bitte geben Sie eine Kontonummer ein!");
        if (string.IsNullOrEmpty(Bezeichnung))
            throw new ApplicationException("Bitte geben Sie eine Kontobezeichnung ein!");

        // Bei neue Kontonummer wird geprüft, ob die Kontonummer bereits existiert.
        if (Mode != UmlagekontoassistentMode.UmlagekontoUpdate || Nummer != _umlagekonto?.Nummer)
        {
            var ukm = new UmlagekontenManager(_database);
            // Numbers must be unique only within their scope: among global accounts, or among the
            // accounts of one building.
            var numbers = GetGebäudeZumCheck() == null ? ukm.SelectGlobaleKonten() : ukm.SelectByGebäude(GetGebäudeZumCheck().GetValueOrDefault());
            if (numbers.Exists(x => x != null && x.Nummer == Nummer))
                throw new ApplicationException("Kontonummer muss eindeutig sein! Ein Umlagekonto mit dieser Nummer existiert bereits.");
        }
    }

    /// <summary>
    /// An edited account is checked against the building it is stored with. A new account is
    /// checked against the selected building only in per-building mode, and otherwise against the
    /// global accounts.
    /// </summary>
    private int? GetGebäudeZumCheck()
    {
        if (Mode == UmlagekontoassistentMode.UmlagekontoUpdate && _umlagekonto != null)
            return _umlagekonto.GebäudeId;
        
        return UmlagekontoanlageArt == UmlagekontoanlageArt.Gebäude ? Gebäude?.Id : null;
    }
}
