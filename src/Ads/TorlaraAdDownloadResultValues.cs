/*
 * Carries the result of downloading one ad, keyed by the ad's id. The constructor is private, so
 * instances come only from the Success and Fail factories.
 */
namespace WelroRo.Ads {
    internal class TorlaraAdDownloadResultValues {
        public int id;
        public bool success;

        private TorlaraAdDownloadResultValues() { }
        public static TorlaraAdDownloadResultValues Success(int id) {
            return new TorlaraAdDownloadResultValues() { success = true, id = id };
        }

        public static TorlaraAdDownloadResultValues Fail(int id) {
            return new TorlaraAdDownloadResultValues() { success = false, id = id };
        }
    }
}
