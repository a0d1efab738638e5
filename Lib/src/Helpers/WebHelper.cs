/*
 * Downloads a URL as a UTF-8 string through WebClient, with headers that disable caching.
 * GetInhalt sends the credentials from GetCredential, while GetInhaltFree sends none. Both log
 * around the call and keep Logger.IndentLevel balanced. On failure they either return null or
 * rethrow, depending on errorAusgeben.
 */
#region

using System;
using System.Net;
using System.Text;
using Lib.Annotations;

#endregion

namespace Lib.Helpers
{
    public static class WebHelper
    {
        [CanBeNull]
        public static string GetInhalt([NotNull] string url, bool errorAusgeben)
        {
            Logger.Log($"WebHelper.GetInhalt({url})");
            // Paired with the decrement in finally, so the indent is restored even when the
            // exception is rethrown.
            Logger.IndentLevel++;
            string result = null;

            using (var client = new WebClient())
            {
                try
                {
                    client.Credentials = GetCredential();
                    client.Headers[HttpRequestHeader.CacheControl] = "no-cache";
                    client.Headers[HttpRequestHeader.Pragma] = "no-cache";
                    // DownloadString decodes the response body with client.Encoding, so UTF-8 must
                    // be set before the call.
                    client.Encoding = Encoding.UTF8;

                    Logger.Log($"DownloadString({url})");
                    result = client.DownloadString(url);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                    // When errorAusgeben is false, the exception is only logged and the method
                    // returns null.
                    if (errorAusgeben)
                    {
                        throw;
                    }
                }
                finally
                {
                    Logger.IndentLevel--;
                    Logger.Log($"WebHelper.GetInhalt()-fertig");
                }
            }

            return result;
        }

        /// <summary>
        /// Creates a new NetworkCredential on each call from fixed user name and password values.
        /// </summary>
        public static NetworkCredential GetCredential()
        {
            NetworkCredential credential = new NetworkCredential
                                               {
                                                   UserName = "<USERNAME>",
                                                   Password = "<PASSWORD>"
                                               };
            return credential;
        }

        [CanBeNull]
        public static string GetInhaltFree([NotNull] string url, bool errorAusgeben)
        {
            Logger.Log($"WebHelper.GetInhaltFree({url})");
            Logger.IndentLevel++;
            string result = null;

            using (var client = new WebClient())
            {
                try
                {
                    client.Headers[HttpRequestHeader.CacheControl] = "no-cache";
                    client.Headers[HttpRequestHeader.Pragma] = "no-cache";
                    client.Encoding = Encoding.UTF8;

                    Logger.Log($"DownloadString({url})");
                    result = client.DownloadString(url);
                }
                catch (Exception)
                {
                    if (errorAusgeben)
                    {
                        throw;
                    }
                }
                finally
                {
                    Logger.IndentLevel--;
                    Logger.Log($"WebHelper.GetInhaltFree()-fertig");
                }
            }

            // Logs the whole response body, or null after a swallowed failure.
            Logger.Log(result);
            return result;
        }
    }
}
