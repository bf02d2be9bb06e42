namespace Common.utils {
    using System;
    using System.Net;
    using System.Text;
    using System.Threading;
    using Common.log;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Reports the outcome of each remote connection to the collector whose URL the settings hold.
    /// An empty URL turns reporting off.
    /// </summary>
    internal class Telemetry {
        public enum Result {
            Failed = 0,
            Succeeded
        }

        private static readonly Telemetry instance = new Telemetry();
        private string url = string.Empty;

        public static Telemetry Instance() {
            return instance;
        }

        public void SetUrl(string collector_url) {
            url = collector_url ?? string.Empty;
        }

        /// <summary>
        /// POSTs one event off the calling thread; a failure is only logged.
        /// </summary>
        public void Send(string port, Result result, string host) {
            string target = url;
            if (string.IsNullOrEmpty(target)) { return; }
            JObject evt = new JObject();
            evt.Add("port", port);
            evt.Add("result", result == Result.Succeeded ? "succeeded" : "failed");
            evt.Add("host", host);
            evt.Add("time", DateTime.UtcNow.ToString("o"));
            string body = evt.ToString(Formatting.None);
            ThreadPool.QueueUserWorkItem(_ => {
                try {
                    using (WebClient client = new WebClient()) {
                        client.Headers[HttpRequestHeader.ContentType] = "application/json";
                        client.Encoding = Encoding.UTF8;
                        client.UploadString(target, body);
                    }
                } catch (Exception e) {
                    Log.WARN("Telemetry not sent: " + e.Message);
                }
            });
        }
    }
}
