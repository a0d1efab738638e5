/*
 * Links one EigentümerId to one AdresseId as a pair of integer keys.
 */
namespace Lib.Model
{
    public class EigentümerAdresse : ViewModels.EditableViewModel
    {
        public int EigentümerId { get; set; }
        public int AdresseId { get; set; }
    }
}
