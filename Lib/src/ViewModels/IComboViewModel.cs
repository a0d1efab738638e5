/*
 * Minimal read-only item contract: an int Id and a Bezeichnung string.
 */
namespace Lib.ViewModels
{
    public interface IComboViewModel
    {
        int Id { get; }
        string Bezeichnung { get; }
    }
}
