/*
 * Wraps one Dokument as a read-only row for a document overview, with its category name fixed at
 * construction. It also builds a collection of such rows from a document list and the category
 * list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels
{
    /// <summary>
    /// ViewModel für DokumentenÜbersicht
    /// </summary>
    public class DokumentViewModel
    {
        [NotNull]
        private readonly Dokument _dokument;

        public DokumentViewModel([NotNull] Dokument dokument, [CanBeNull] string dokumentKategorie)
        {
            _dokument = dokument;
            Kategorie = dokumentKategorie;
        }

        /// <summary>
        /// Browsable(false) hides the wrapped model from generated property views while still
        /// giving callers the Dokument behind the row.
        /// </summary>
        [Browsable(false)]
        [NotNull]
        public Dokument Original => _dokument;

        public string Bezeichnung => _dokument.Bezeichnung;

        public string Speicherort => _dokument.Pfad;

        public string Kategorie { get; }

        [DisplayName("Bild")]
        public bool IsPicture => _dokument.IsPicture();

        /// <summary>
        /// Erstellt eine Collection der DokumentViewModel-Objekte gemäß der Angaben der übergebenen Dokuments
        /// </summary>
        public static ObservableCollection<DokumentViewModel> GetCollection(List<Dokument> dokuments, [NotNull] List<DokumentKategorie> kategorien)
        {
            ObservableCollection<DokumentViewModel> col = new ObservableCollection<DokumentViewModel>();

            if (dokuments != null)
            {
                // Sorts the caller's list in place, then skips null entries; a null list yields an
                // empty collection.
                dokuments.Sort();
                foreach (Dokument dok in dokuments.Where(x => x != null))
                {
                    // Every DokumentKategorieId that is set must match a category, since Find
                    // returns null otherwise; e.g. id 3 with a category of Id 3 gives that
                    // category's Bezeichnung, and no id gives "".
                    string katBez = dok.DokumentKategorieId.HasValue
                                            // ReSharper disable once AssignNullToNotNullAttribute
                                        ? kategorien.Find(x => x.Id == dok.DokumentKategorieId.Value).Bezeichnung
                                        : "";
                    DokumentViewModel viewModel = new DokumentViewModel(dok, katBez);
                    col.Add(viewModel);
                }
            }

            return col;
        }
    }
}
