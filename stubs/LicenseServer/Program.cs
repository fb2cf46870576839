// Stand-in for the Tweener licence server. It listens on loopback only, on the port given on its
// command line, and answers every request with a refusal that names the device it was asked about.
// It never grants a licence.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace LicenseServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var listener = Start(int.Parse(args[0], CultureInfo.InvariantCulture));
            Console.WriteLine("Licence server stand-in refusing all requests on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts listening on 127.0.0.1 at the port and answers on a background thread.</summary>
        public static HttpListener Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext c;
                    try { c = listener.GetContext(); } catch { return; }
                    using (var body = new StreamReader(c.Request.InputStream)) body.ReadToEnd();
                    string device = c.Request.QueryString["device"] ?? "unknown";
                    string today = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    // Code 0 is none of the valid licence codes: the lease is refused.
                    string answer = c.Request.Url.AbsolutePath == "/lease"
                        ? "0\nThe licence server refused device " + device + ": no valid licence.\n" + today + "\n" + today
                        : "refused: no valid licence for device " + device;
                    c.Response.StatusCode = c.Request.Url.AbsolutePath == "/lease" ? 200 : 403;
                    var bytes = Encoding.UTF8.GetBytes(answer);
                    c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }
    }
}
