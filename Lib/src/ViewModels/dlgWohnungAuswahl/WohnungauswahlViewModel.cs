/*
 * Builds the data for a dialog in which the user picks a building or an apartment. The constructor
 * first sets a caption chosen from the selection type. It then loads the active buildings and all
 * apartments through one short-lived database connection. Each building is wrapped with its
 * apartments in selection-aware models, and the entries whose ids match the given building and
 * apartment ids start out selected. GetAusgewählteWohnung and GetAusgewählteGebäude later read the
 * user's choice back from the IsSelected flags in that same model list.
 */
#region Imports

using System.Collections.Generic;
using System.ComponentModel;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

#endregion

namespace Lib.ViewModels.dlgWohnungAuswahl
{
    public class GebäudeModel
    {
        public GebäudeModel([NotNull] Gebäude gebäude, [NotNull] List<WohnungModel> wohnungen, bool isSelected)
        {
            Original = gebäude;
            Wohnungen = wohnungen;
            // A preselected building also starts expanded, so its apartments are visible when the
            // dialog opens.
            IsExpanded = isSelected;
            IsSelected = isSelected;
        }

        [Browsable(false)]
        [NotNull]
        public Gebäude Original { get; }

        [NotNull]
        public List<WohnungModel> Wohnungen { get; }

        public string Bezeichnung => Original.BezeichnungMitNummer;

        public bool IsExpanded { get; set; }

        public bool IsSelected { get; set; }

        public override string ToString() => Bezeichnung ?? "";
    }

    public class WohnungModel

    {
        public WohnungModel(Wohnung wohnung, bool isSelected)
        {
            Original = wohnung;
            IsSelected = isSelected;
        }

        [Browsable(false)]
        public Wohnung Original { get; }

        public string Bezeichnung => Original.BezeichnungMitNummer;

        public bool IsSelected { get; set; }

        public bool IsExpanded { get; set; }

        public List<WohnungModel> Wohnungen { get; }
    }

    public class WohnungauswahlViewModel : BaseViewModel
    {
        private string _captionText;

        public WohnungauswahlViewModel(int? gebäudeId, int? wohnungId,WohnungauswahlTyp wohnungauswahlTyp)
        {
            CaptionText = GetCaptionText(wohnungauswahlTyp);
            Gebäuden = GetGebäuden(gebäudeId, wohnungId);
            
        }

        private string GetCaptionText(WohnungauswahlTyp wohnungauswahlTyp)
        {
            // Mieterwechselassistent and Eigentümerwechselassistent get the same generic prompt as
            // the default branch. Only the rent-change and document modes have their own text.
            switch (wohnungauswahlTyp)
            {
                case WohnungauswahlTyp.Mieterhöhungsassistent:
                   return "Bitte wählen Sie eine Wohnung aus, um die Mietänderung zu starten.";

                case WohnungauswahlTyp.Dokumente:
                    return "Bitte wählen Sie das Gebäude oder die Wohnung aus, für das oder die Sie ein neues Dokument erstellen möchten.";
                case WohnungauswahlTyp.Mieterwechselassistent:
                case WohnungauswahlTyp.Eigentümerwechselassistent:
                    return "Wählen Sie eine Wohnung aus";
                default:
                    return "Wählen Sie eine Wohnung aus";
            }
        }

        [NotNull]
        public List<GebäudeModel> Gebäuden { get; set; }

        public string CaptionText
        {
            get => _captionText;
           
            set
            {
                if (value == _captionText)
                {
                    return;
                }
                _captionText = value;
                OnPropertyChanged();

            }
        }

        /// <summary>
        /// Takes the first building that contains any selected apartment, then the first selected
        /// apartment inside it. It returns null when no apartment is selected, even if a building
        /// is. Selecting only a building never yields an apartment here.
        /// </summary>
        public Wohnung GetAusgewählteWohnung() =>
            Gebäuden
               .Find(x => x != null && x.Wohnungen.Exists(y => y != null && y.IsSelected))?.Wohnungen
               .Find(x=>x!=null && x.IsSelected)?.Original; 


        /// <summary>
        /// Only a building's own IsSelected flag counts. A building whose apartment is selected is
        /// not returned unless the building itself is also selected.
        /// </summary>
        public Gebäude GetAusgewählteGebäude() => 
           Gebäuden.Find(x => x != null && x.IsSelected)?.Original;


        [NotNull]
        private static List<GebäudeModel> GetGebäuden(int? gebäudeId, int? wohungId)
        {
            // The connection is disposed when the method returns, so the returned models hold only
            // objects that have already been loaded.
            using var database = DatabaseFactory.CreateDatabase();
            database.Open();
            var gebäuden = new GebäudenManager(database).SelectSortiertAktive();
            var wohnungen = new WohnungenManager(database).SelectSortiert();
            var gebäudeModels = new List<GebäudeModel>();
            foreach (var gebäude in gebäuden)
            {
                // Apartments are attached to buildings by GebäudeId. Apartments whose building is
                // not among the active buildings appear nowhere in the tree. FindAll keeps the
                // order of SelectSortiert.
                var wObject = wohnungen.FindAll(x => x != null && x.GebäudeId == gebäude.Id);
                var wohnungModels = new List<WohnungModel>();
                // A null id matches no building, so nothing is preselected. For example, gebäudeId
                // 5 selects and expands only the building with Id 5.
                var gebäudeIsSelected = gebäude.Id == gebäudeId;
                foreach (var wobj in wObject)
                {
                    // The apartment id is checked independently of the building id. A matching
                    // apartment is selected even when its building is neither selected nor
                    // expanded.
                    wohnungModels.Add(new WohnungModel(wobj, wobj.Id == wohungId));
                }

                var gebäudeModel = new GebäudeModel(gebäude, wohnungModels, gebäudeIsSelected);
                gebäudeModels.Add(gebäudeModel);
            }

            return gebäudeModels;
        }
    }
}
