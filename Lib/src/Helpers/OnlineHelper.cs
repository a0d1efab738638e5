/*
 * Builds download addresses from a fixed base address plus a fixed subdirectory. A "test/"
 * subfolder is added only when the caller asks for it and Global.IstTestUser is also set.
 */
using Lib.Model;

namespace Lib.Helpers {
    public class OnlineHelper {
        private static readonly string _BaseUrl = "https://downloads.example/portal/";

        public static string GetBaseUrl(bool testBerücksichtigen) {
            // Passing true has no effect for normal users, because GetTestUnterverzeichnis then
            // returns an empty string.
            string testUnterverzeichnis = testBerücksichtigen ? GetTestUnterverzeichnis() : "";
            return _BaseUrl + "2025/" + testUnterverzeichnis;
        }

        public static string GetUrl(string fileName, bool testBerücksichtigen) {
            // fileName is appended with no separator, so it must not start with a slash.
            return GetBaseUrl(testBerücksichtigen) + fileName;
        }

        private static string GetTestUnterverzeichnis() {
            if (!Global.IstTestUser) {
                return "";
            }

            return "test/";
        }
    }
}
