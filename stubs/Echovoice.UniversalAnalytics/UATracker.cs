// Stand-in for the analytics library Echovoice.UniversalAnalytics, which no registry serves: it
// writes the events it is given to the program's log and sends nothing.
using System.Threading.Tasks;
using ELLEDEX.Infrastructure.Log;

namespace Echovoice.UniversalAnalytics {
    public class UAClient {
        public UAClient(string clientId, string userId) {
            ClientId = clientId;
            UserId = userId;
        }

        public string ClientId { get; }
        public string UserId { get; }
        public string UserAgent { get; private set; }

        public void UserAgentOverride(string userAgent) {
            UserAgent = userAgent;
        }
    }

    public class UATracker {
        private readonly string trackingId;

        public UATracker(string trackingId) {
            this.trackingId = trackingId;
        }

        public Task TrackEventAsync(string category, string action, UAClient client) {
            return TrackEventAsync(category, action, null, client);
        }

        public Task TrackEventAsync(string category, string action, string label, UAClient client) {
            Logger.LogInfo($"analytics {trackingId} {client?.ClientId}: {category}/{action}/{label}");
            return Task.CompletedTask;
        }
    }
}
