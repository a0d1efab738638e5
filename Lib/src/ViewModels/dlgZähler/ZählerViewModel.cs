/*
 * An empty view model that adds nothing beyond BaseViewModel's change notification.
 */
namespace Lib.ViewModels.dlgZähler
{
    public class ZählerViewModel : BaseViewModel
    {
    }
}
