/*
 * Prints the plug-in's assembly version and opens the help page in the default browser. In the
 * background it asks the package server's search for the published version and prints an update
 * notice when that differs from the plug-in's version string. The check runs on a task that is not
 * awaited, so the command returns first and the notice may appear later.
 */
using Rhino.Commands;
using System.Threading.Tasks;
using Tweener;

namespace TweenerPI
{
    public class TweenerHelpCommand : Command
    {
        public override string EnglishName => "Tweener_Help";

        protected override string CommandContextHelpUrl => "https://tweener-maker.example/Tweeners";

        protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            Rhino.RhinoApp.WriteLine("Tweener version " + PlugIn.Assembly.GetName().Version + ".");

            _ = Task.Run(() =>
            {
                System.Net.WebRequest w = System.Net.WebRequest.Create("https://yak.rhino3d.com/search?q=tweener");
                w.Method = "GET";
                // The request gives up after two seconds, and the catch below then leaves the
                // version empty.
                w.Timeout = 2000;
                string versionfromyak = "";
                try
                {
                    using var x = w.GetResponse().GetResponseStream();
                    using var sr = new System.IO.StreamReader(x);
                    string a = sr.ReadToEnd();
                    // The version is the quoted value after the first "version" key of the raw
                    // search response; any failure is swallowed and only leaves versionfromyak empty.
                    a = a.Substring(a.IndexOf("version"));
                    a = a.Substring(a.IndexOf("\"") + 3);
                    versionfromyak = a.Substring(0, a.IndexOf("\""));
                }
                catch { }
                // Any difference between the two strings, ignoring case, gives the notice, even
                // when the published version is older. An empty string on either side skips it.
                if (PlugIn.Version != "" && versionfromyak != "" && string.Compare(PlugIn.Version, versionfromyak, System.StringComparison.OrdinalIgnoreCase) != 0)
                {
                    Rhino.RhinoApp.WriteLine("There is a new tweener version " + versionfromyak + " available on Yak. Please update using the PackageManager command.");
                }
            });
            // UseShellExecute hands the address to the system so that the default browser opens
            // it.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://tweener-maker.example/Tweeners.html") { UseShellExecute = true });
            Atoms.atoms.Add(
                new Atom(0, GetType().Name)
            );
            return Result.Success;
        }
    }
}
