/*
 * Wraps Umlagekonto records for combo box display, indenting subaccounts and ordering the list so
 * that all subaccounts follow the heating-plant parent account.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels
{
    public class UmlagekontoViewModel:IComboViewModel
    {
        [NotNull]
        private readonly Umlagekonto _umlagekonto;

        public UmlagekontoViewModel([NotNull] Umlagekonto umlagekonto)
        {
            _umlagekonto = umlagekonto;
        }

        [Browsable(false)]
        public Umlagekonto Original => _umlagekonto;

        public int Id => _umlagekonto.Id;

        /// <summary>
        /// Four leading spaces set subaccounts apart visually under their parent.
        /// </summary>
        public string Bezeichnung => _umlagekonto.IstUnterkonto
            ? "    " + _umlagekonto.BezeichnungMitNummer
            : _umlagekonto.BezeichnungMitNummer;

        public override string ToString()
        {
            return Bezeichnung ?? "";
        }

        [NotNull]
        public static List<UmlagekontoViewModel> GetList([NotNull] List<Umlagekonto> umlagekontos)
        {
            var  parents = umlagekontos.FindAll(x => x is {IstUnterkonto: false});
            var  childs = umlagekontos.FindAll(x => x is {IstUnterkonto: true});
            var heiz = parents.Find(x => x is {IstHeizanlage: true});
            // When no parent is a heating plant, Find yields null, IndexOf returns -1 and the
            // subaccounts are inserted at index 0, ahead of all parents.
            var zeile = parents.IndexOf(heiz);
            // Example: parents [A, H, B], with H the heating plant, and subaccounts [c1, c2] give
            // [A, H, c1, c2, B].
            parents.InsertRange(zeile+1,childs);
            var list = new List<UmlagekontoViewModel>();

            foreach (var umlagekonto in parents)
            {
                list.Add(new UmlagekontoViewModel(umlagekonto));;
            }
            return list;

        }
    }
}
