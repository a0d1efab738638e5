using System;

namespace Lib.Helpers
{
    /// <summary>
    /// Accepts only absolute http or https URLs.
    /// </summary>
    public static class UriHelper
    {
        public static bool UriIstOk(string uriName)
        {
            bool isOk = false;
            if (IstDasHttp(uriName))
            {
                isOk = Uri.TryCreate(uriName, UriKind.Absolute, out var uriResult)
                       && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
            }
            return isOk;
        }

        public static bool IstDasHttp(string uriName)
        {
            return uriName != null && (uriName.StartsWith("http://") || uriName.StartsWith("https://"));
        }
    }
}
