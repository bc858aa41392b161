// Stand-in for the analytics library NetPowAnalysisUnite, which no registry serves: it writes what
// it is given to the program's log and sends nothing.
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Infrastructure.Log;

namespace NetPowAnalysisUnite {
    public static class NetPowAnalysisManager {
        public static void ReportAppLaunch(string appId, string version, object platform, long lastTime, long installTime,
            string product, bool isVip, IDictionary<string, object> headers) {
            Logger.LogInfo($"analytics launch {appId} {version} {platform} vip={isVip}");
        }

        public static void RegisterThrowExceptionToGA(string trackingId, string appName) {
            Logger.LogInfo($"analytics exceptions for {appName}");
        }

        public static void ReportPageLoad(string page) {
            Logger.LogInfo("analytics page: " + page);
        }

        public static void ReportCustomEvent(string name, List<KeyValuePair<string, object>> values) {
            Logger.LogInfo($"analytics event {name}: " + string.Join(", ", (values ?? new List<KeyValuePair<string, object>>()).Select(p => p.Key + "=" + p.Value)));
        }

        public static void ReportPurchase(MsgModels.PurchaseEventParamModel.PurchaseCategory category, int amount, string currency, string paymentType, string orderId,
            bool success, string source) {
            Logger.LogInfo($"analytics purchase {category} {amount} {currency} {paymentType} {orderId} {success} {source}");
        }
    }
}

namespace NetPowAnalysisUnite.MsgModels {
    public class PurchaseEventParamModel {
        public enum PurchaseCategory { Unknown, VipMonth, VipQuarter, VipYear, VipTrial, Yearly_13, Other = Unknown, Monthly = VipMonth, QuarterLy = VipQuarter, Yearly = VipYear }
    }
}
