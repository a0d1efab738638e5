/*
 * Shows a map location or route in the browser. Each address is first checked with IsValid, and an
 * invalid one is reported in an information message box. A BingLauncher is created only when all
 * checks pass.
 */
using System.Windows.Forms;
using Lib.Annotations;

namespace Lib.BingMaps
{
    public static class Bing
    {
        public static void DisplayLocationInBrowser([NotNull] BingAddress buildingAddress)
        {
            var valid = CheckAddress(buildingAddress);
            if (valid)
            {
                var launcher = new BingLauncher();
                launcher.ShowBingMapLocation(buildingAddress);
            }
        }

        public static void DisplayRouteInBrowser([NotNull] BingAddress buildingAddress, [NotNull] BingAddress managerAddress)
        {
            // Both addresses are checked before the result is tested, so when both are invalid
            // each one shows its own message box.
            var valid1 = CheckAddress(buildingAddress);
            var valid2 = CheckAddress(managerAddress);
            if (valid1 && valid2)
            {
                var launcher = new BingLauncher();
                launcher.ShowBingMapRoute(buildingAddress, managerAddress);
            }
        }

        private static bool CheckAddress([NotNull] BingAddress buildingAddress)
        {
            if (!buildingAddress.IsValid())
            {
                ShowMessageBox(buildingAddress.ErrorMessage);
                return false;
            }

            return true;
        }

        private static void ShowMessageBox(string message)
        {
            MessageBox.Show(message, "Hinweis", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
