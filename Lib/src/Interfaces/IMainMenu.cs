/*
 * Contract for the main menu to open records by id or object, start assistants and counters, and
 * delete a building. The nullable gebäudeId, wohnungId and nutzerId arguments accept null;
 * DeleteGebäude returns a bool, and ShowWohnung picks a WohnungTabs tab.
 */
using Lib.Enums;
using Lib.Model;
using Lib.ViewModels.wohnung;

namespace Lib.Interfaces
{
    public interface IMainMenu
    {
        void ShowAdresse(int adresseId);
        void ShowVorgang(int vorgangId);
        void ShowAktivität(int aktivitätId);
        void ShowMieter(Mieter mieter);
        void ShowEigentümer(Eigentümer eigentümer);
        void ShowBankkonto(int bankkontoId);
        void ShowBuchungen(bool aktiviereOp, int? gebäudeId);
        bool DeleteGebäude(int gebäudeId);
        void ShowGebäude(int gebäudeId);
        void OpenBwa(int gebäudeId);
        void ShowWohnung(int wohnungId, WohnungTabs tab, int? nutzerId);
        void ShowUmlagekonto(int umlagekontoId);
        void ShowZahlungsverkehr(int? gebäudeId, bool aktivateBanking);
        void Nutzerwechsel(bool istMieter, int? gebäudeId, int? wohnungId, WohnungauswahlTyp wohnungauswahlTyp);
        void ZählerStarten(int? gebäudeId);

    }
}
