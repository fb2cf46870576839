using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;

namespace Tweener
{
    /// <summary>
    /// A session with the licence server, whose address is the setting TWEENER_LICENSE_SERVER.
    /// Without a setting, or when the server does not answer, Tweener is offline.
    /// </summary>
    public sealed class SolverHandle : IDisposable
    {
        internal static string Server => Environment.GetEnvironmentVariable("TWEENER_LICENSE_SERVER");
        internal static string KeyFile => Environment.ExpandEnvironmentVariables("%appdata%\\Tweener.lic");
        readonly Action<string> logger;

        public SolverHandle(List<string> args, Action<string> logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Asks the licence server about this device, its stored key and this version; answers
        /// code, message, lease begin and lease end.
        /// </summary>
        public Tuple<int, string, DateTime, DateTime> li()
        {
            string key = File.Exists(KeyFile) ? File.ReadAllText(KeyFile).Trim() : "";
            try
            {
                string[] answer = Ask("lease?device=" + Uri.EscapeDataString(TweenerG.macaddress) + "&key=" + Uri.EscapeDataString(key) +
                    "&version=" + typeof(SolverHandle).Assembly.GetName().Version, null).Split('\n');
                return Tuple.Create(int.Parse(answer[0], CultureInfo.InvariantCulture), answer[1],
                    DateTime.Parse(answer[2], CultureInfo.InvariantCulture), DateTime.Parse(answer[3], CultureInfo.InvariantCulture));
            }
            catch (Exception e)
            {
                logger?.Invoke("Tweener licence check: " + e.Message);
                return Tuple.Create(-1, "Tweener is offline: the licence server could not be reached.", DateTime.MinValue, DateTime.MinValue);
            }
        }

        /// <summary>Sends a request to the licence server (a POST when there is a body) and returns its answer.</summary>
        internal static string Ask(string path, string body)
        {
            if (string.IsNullOrEmpty(Server)) throw new InvalidOperationException("no licence server is set.");
            var w = WebRequest.Create(Server.TrimEnd('/') + "/" + path);
            w.Timeout = 3000;
            if (body != null)
            {
                w.Method = "POST";
                using (var s = new StreamWriter(w.GetRequestStream())) s.Write(body);
            }
            using (var r = new StreamReader(w.GetResponse().GetResponseStream()))
                return r.ReadToEnd();
        }

        public void Dispose() { }
    }
}
