/*
 * Builds a two-branch tree of an archive's entries for display. The constructor checks that the
 * file exists and then calls LoadData, which gets the entry names from an UnzipWrapper. Entries
 * ending in ".hvd" go under "Datenbanken" and all others under "Dokumente", and AddItem with
 * CreateParentDirectory nests them by their backslash-separated folders. Entries containing
 * "Current" are kept apart and listed flat under "Aktuelle Datenbank".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lib.Annotations;
using Lib.Tasks;
using Lib.ViewModels;

namespace Lib.Backup
{
    public class ArchivInhaltViewModel : BaseViewModel
    {
        private List<ArchivItem> _archivItems;
        [NotNull] public string PathToArchiv { get; }

        public ArchivInhaltViewModel([NotNull] string pathToArchiv, [NotNull] BackupHelper backupHelper)
        {
            if (!File.Exists(pathToArchiv))
                throw new ApplicationException("Die Datei '" + pathToArchiv + "' existiert nicht!");
            PathToArchiv = pathToArchiv;
            ArchivName = Path.GetFileNameWithoutExtension(PathToArchiv);
            LoadData(backupHelper);
        }

        public string ArchivName { get; }

        public List<ArchivItem> ArchivItems
        {
            get { return _archivItems; }
            private set
            {
                // Equals compares list references here, so assigning any new list raises the
                // notification.
                if (Equals(value, _archivItems))
                    return;

                _archivItems = value;
                OnPropertyChanged(nameof(ArchivItems));
            }
        }

        private void LoadData([NotNull] BackupHelper backupHelper)
        {
            ArchivItems = new List<ArchivItem>();
            var archivDb = new ArchivItem("Datenbanken", true);
            var archivDok = new ArchivItem("Dokumente", true);
            // This node is added to archivDb at once, so archivDb.Items is never empty and the
            // "Datenbanken" branch is always shown.
            var archivDbCurrent = new ArchivItem("Aktuelle Datenbank");
            archivDb.Items.Add(archivDbCurrent);
            var path = Path.GetDirectoryName(PathToArchiv);
            var zipper = new UnzipWrapper(PathToArchiv, path ?? throw new NullReferenceException("path"));
            var itemsToUnzip = zipper.GetItemsToUnzip(backupHelper);
            // Sorting first creates folders and files in name order, and deeper tree levels keep
            // that order because only the first level below each root is re-sorted at the end.
            itemsToUnzip.Sort();
            foreach (var item in itemsToUnzip)
            {
                // The ordinal search is case-sensitive, so an entry containing "current" in lower
                // case is filed by its folder path like any other.
                if (item.IndexOf("Current", StringComparison.Ordinal) == -1)
                {
                    var parent = item.EndsWith(".hvd") ? archivDb : archivDok;
                    AddItem(parent, item);
                }
                else
                {
                    if (item.EndsWith(".hvd"))
                    {
                        // Only the file name is kept, so any folder part of a current-database
                        // entry is flattened; non-.hvd "Current" entries are dropped.
                        var item1 = Path.GetFileName(item);
                        if (!String.IsNullOrEmpty(item1))
                            archivDbCurrent.Items.Add(new ArchivItem(item1));
                    }
                }
            }
            if (archivDb.Items.Count > 0)
            {
                ArchivItems = ArchivItems.OrderBy(x => x != null && x.Items.Count > 0).ThenBy(x => x?.Bezeichnung).ToList();
                ArchivItems.Add(archivDb);
            }
            if (archivDok.Items.Count > 0)
            {
                ArchivItems.Add(archivDok);
            }
            foreach (var item in ArchivItems)
            {
                // Because false sorts before true, children that have children of their own come
                // first, and each group is ordered by Bezeichnung; folders "C" and "B" with file
                // "A" become B, C, A.
                item.Items = item.Items.OrderBy(x => x != null && x.Items.Count == 0).ThenBy(x => x?.Bezeichnung).ToList();
            }
        }

        /// <summary>
        /// For "Briefe\Mieter\a.pdf", "a.pdf" goes under the nodes "Briefe" and then "Mieter",
        /// while "a.pdf" goes straight under parent; an entry ending in a separator creates only
        /// its folder nodes.
        /// </summary>
        private void AddItem([NotNull] ArchivItem parent, string item)
        {
            if (string.IsNullOrEmpty(item))
                return;

            var path = Path.GetDirectoryName(item);
            var fileName = Path.GetFileName(item);

            if (!String.IsNullOrEmpty(path))
            {
                var dir1 = CreateParentDirectory(parent, path);
                if (!String.IsNullOrEmpty(fileName))
                    dir1.Items.Add(new ArchivItem(fileName));
            }
            else
            {
                if (!string.IsNullOrEmpty(fileName))
                    parent.Items.Add(new ArchivItem(fileName));
            }
        }

        /// <summary>
        /// Handles one path segment per call: it reuses or adds the first segment among parent's
        /// direct children, recurses with the rest rejoined by backslashes, and returns the node of
        /// the last segment.
        /// </summary>
        [NotNull]
        private ArchivItem CreateParentDirectory([NotNull] ArchivItem parent, [NotNull] string dir)
        {
            ArchivItem returnItem;

            var list = dir.Split('\\').ToList();
            var dirItem = GetItemByBezeichnung(parent, list[0]);
            if (dirItem == null)
            {
                returnItem = new ArchivItem(list[0]);
                parent.Items.Add(returnItem);
            }
            else
            {
                returnItem = dirItem;
            }

            if (list.Count == 1)
            {
                return returnItem;
            }

            list.RemoveAt(0);
            var rest = String.Join(@"\", list);
            return CreateParentDirectory(returnItem, rest);
        }

        /// <summary>
        /// Searches only the direct children of parent, so a folder name is never matched by a
        /// deeper node of another branch.
        /// </summary>
        private ArchivItem GetItemByBezeichnung([NotNull] ArchivItem parent, string bezeichnung)
        {
            foreach (var item in parent.Items)
            {
                if (item.Bezeichnung == bezeichnung)
                    return item;
            }

            return null;
        }
    }

    /// <summary>
    /// The constructor always gives Items an empty list, so a leaf differs from a folder only by
    /// having no children.
    /// </summary>
    public class ArchivItem
    {
        public ArchivItem(string bezeichnung, bool expanded = false)
        {
            Bezeichnung = bezeichnung;
            IsExpanded = expanded;
            Items = new List<ArchivItem>();
        }

        public string Bezeichnung { get; }
        public bool IsExpanded { get; set; }
        [NotNull] public List<ArchivItem> Items { get; set; }

        public override string ToString()
        {
            return Bezeichnung ?? "";
        }
    }
}
