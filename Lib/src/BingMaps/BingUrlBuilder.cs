/*
 * Builds map URLs from the fixed base address, an address or route parameter, and the shared style
 * and version parameters; a location URL reads base + "where1=<encoded address>" +
 * "&style=<letter>&v=2".
 */
using System.Web;
using Lib.Annotations;

namespace Lib.BingMaps
{
    public class BingUrlBuilder
    {
        private const string _ApiUrl = "http://www.bing.com/maps/default.aspx?";
        [NotNull]
        private readonly string[] _mapStyles = { "a", "r", "h", "o", "b", "u" };
        private const string _Version = "2";
        /// <summary>
        /// This field is static, so the style set by any instance's constructor or SetMapView
        /// applies to every instance, and each new instance resets it to road view.
        /// </summary>
        private static string _mapView;

        public BingUrlBuilder()
        {
            SetMapView(MapView.RoadView);
        }

        public string GetLocationUrl([NotNull] BingAddress address)
        {
            var addressParameter = GetLocationParameter(address);
            var generalParameters = GetGeneralParameters();
            return _ApiUrl + addressParameter + generalParameters;
        }

        [NotNull]
        public string GetRouteUrl([NotNull] BingAddress from, [NotNull] BingAddress to)
        {
            var routeParameter = GetRouteParameter(from, to);
            var generalParameters = GetGeneralParameters();
            return _ApiUrl + routeParameter + generalParameters;
        }

        private static string GetLocationParameter([NotNull] BingAddress adress)
        {
            var address = HttpUtility.UrlEncode(adress.ToString());
            return "where1=" + address;
        }

        private static string GetRouteParameter([NotNull] BingAddress from, [NotNull] BingAddress to)
        {
            var destinationAddress = HttpUtility.UrlEncode(to.ToString());
            var sourceAddress = HttpUtility.UrlEncode(from.ToString());
            // The route runs from 'from' to 'to', in the form "rtp=adr.A~adr.B" with both parts
            // URL-encoded.
            return string.Format("rtp=adr.{0}~adr.{1}", sourceAddress, destinationAddress);
        }

        private static string GetGeneralParameters()
        {
            var style = "&style=" + _mapView;
            var version = string.Format("&v={0}", _Version);
            return style + version;
        }

        public void SetMapView(MapView mapView)
        {
            // The enum's integer value is the array index, so only values 0 to 5 are accepted and
            // any other throws IndexOutOfRangeException.
            _mapView = _mapStyles[(int) mapView];
        }
    }
}
