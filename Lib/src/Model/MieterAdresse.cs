/*
 * Links a MieterId to an AdresseId; ToString also prints the inherited Id for debugging.
 */
namespace Lib.Model
{
    public class MieterAdresse : ViewModels.EditableViewModel
    {
        public int MieterId { get; set; }
        public int AdresseId { get; set; }

        public override string ToString()
        {
            return $"Id={Id}, MieterId={MieterId}, adresseId={AdresseId}";
        }
    }
}
