// Stand-in for the analytics library GoogleAnalysis.Shared, which no registry serves: it keeps the
// platform enum the program reads from its settings, and writes what it is given to the program's
// log. It sends nothing.
using ELLEDEX.Infrastructure.Log;

namespace GoogleAnalysis.Shared {
    public enum DataServicesPlatform {
        Windows, Default, Default_渠道12, Education2, English1, English2, Evritra, Global, Lenovo, LenovoID,
        MacAppStore, Microsoft, MicrosoftAccount, Official, Public, Web, XiaoDingYunSuo, XiongMaiYun,
        Zentaren, iPad, other, 本地版, 简体中文_广州微盟_渠道13, 簡體中文_港版1, 繁體中文_台版1, 繁體中文_台版2
    }

    public static class AnalysisServices {
        public static void Init(string trackingId, string appName, string version, DataServicesPlatform platform) {
            Logger.LogInfo($"analytics init {appName} {version} {platform}");
        }

        public static void Start() {
            Logger.LogInfo("analytics start");
        }

        public static void SendDataBuriedPoint(string content) {
            Logger.LogInfo("analytics event: " + content);
        }

        public static void SendExceptionTrack(string content) {
            Logger.LogInfo("analytics exception: " + content);
        }
    }
}
