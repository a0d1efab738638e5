/*
 * Gets a location or route URL from a BingUrlBuilder and passes it to Process.Start, which opens
 * it with the system's default handler.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Lib.Annotations;

namespace Lib.BingMaps
{
    public class BingLauncher
    {
        [NotNull]
        private readonly BingUrlBuilder _urlBuilder;

        public BingLauncher()
        {
            _urlBuilder = new BingUrlBuilder();
        }

        public void ShowBingMapLocation(BingAddress buildingAddress)
        {
            var url = _urlBuilder.GetLocationUrl(buildingAddress);
            Launch(url);
        }

        public void ShowBingMapRoute(BingAddress from, BingAddress to)
        {
            var url = _urlBuilder.GetRouteUrl(from, to);
            Launch(url);
        }

        private void Launch([NotNull] string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception)
            {
                // Any failure to start is reported in one generic error box and is not rethrown.
                MessageBox.Show("Fehler beim Starten von Bing Maps", "Fehler");
            }
        }
    }
}
