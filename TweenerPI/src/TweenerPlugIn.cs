/*
 * Serves as the plug-in entry point. On load it prints version and runtime details, stores the
 * loaded file version in the plug-in settings, and reads the lease period through a SolverHandle.
 * A background task then compares versions against the package server search and reads the lease
 * again, swallowing any failure there. The static fields hold the single active tweener, its lock
 * flag and a shared overlay conduit used by the commands. OnShutdown calls TweenerG.doli before
 * the base shutdown, and a licence delegate fills an evaluation licence record.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Rhino.PlugIns;
using Tweener;

namespace TweenerPI
{
    public sealed class TweenerPlugIn : PlugIn, IDisposable
    {
        /// <summary>
        /// First item of the lease result; it is set on load and again by the background task.
        /// </summary>
        int li = 0;
        /// <summary>
        /// Lease label with its start and end dates, as printed on load.
        /// </summary>
        public Tuple<string, DateTime, DateTime> LeasePeriod { get; private set; }
        /// <summary>
        /// Version string read from the package server search; it stays empty until the background
        /// task sets it.
        /// </summary>
        public static string versiononyak { get; private set; } = "";

        public TweenerPlugIn() { }

        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            try
            {
                string frameworkDesc = RuntimeInformation.FrameworkDescription;
                Assembly a = typeof(TweenerPlugIn).Assembly;
                string? thisFileVersion = FileVersionInfo.GetVersionInfo(a.Location).FileVersion;
                Rhino.RhinoApp.WriteLine("Welcome to Tweener " + thisFileVersion!.ToString());
                Rhino.RhinoApp.WriteLine("C# runtime " + frameworkDesc);
                Rhino.RhinoApp.WriteLine("Tweener location: " + a.Location);

                // Read before it is overwritten below, so lastUsedVersion holds the value from the
                // previous load, or null on the first load.
                string? lastUsedVersion = Settings.GetString("PlugInVersion", null);

                Settings.SetString("PlugInVersion", thisFileVersion);

                Action<string> logger = (string a) => Rhino.RhinoApp.WriteLine(a);
                // The handle is disposed when the try block ends; li() returns the number plus the
                // lease label and dates.
                using var figo = new SolverHandle(new List<string>(), logger);
                Tuple<int, string, DateTime, DateTime> lpr = figo.li();
                LeasePeriod = new Tuple<string, DateTime, DateTime>(lpr.Item2, lpr.Item3, lpr.Item4);
                li = lpr!.Item1;
                Rhino.RhinoApp.WriteLine("Your Tweener lease period is from " + LeasePeriod.Item2.ToShortDateString() + " to " + LeasePeriod.Item3.ToShortDateString());
                DateTime otherD = DateTime.Now;
                // Only the end date is checked, so a load before the start date prints no warning.
                if (otherD > LeasePeriod.Item3)
                {
                    Rhino.RhinoApp.WriteLine(" - that's in the past. Not all functionality might be present.");
                }
                // Not awaited: OnLoad returns while this runs, so the update notice and the
                // refreshed lease can arrive later. Each part has its own catch, so a network
                // failure still lets the lease be read again.
                _ = Task.Run(() =>
                {
                    try
                    {
                        System.Net.WebRequest w = System.Net.WebRequest.Create("https://yak.rhino3d.com/search?q=tweener");
                        w.Method = "GET";
                        w.Timeout = 6000;
                        using (var x = w.GetResponse().GetResponseStream())
                        {
                            using (var sr = new System.IO.StreamReader(x))
                            {
                                {
                                    string a = sr.ReadToEnd();
                                    a = a.Substring(a.IndexOf("version"));
                                    a = a.Substring(a.IndexOf("\"") + 3);
                                    versiononyak = a.Substring(0, a.IndexOf("\""));
                                }
                            }
                        }
                        System.Version TweenerOnThisComputer = System.Version.Parse(Version);
                        // Version.Parse throws on null, so on a first load the comparison is
                        // skipped by the catch.
                        System.Version Lasttime = System.Version.Parse(lastUsedVersion);
                        System.Version TweenerOnYak = System.Version.Parse(versiononyak);
                        // The notice appears only when this version also ran last time and the
                        // published one is newer. Example: 1.2 now and last time with 1.3
                        // published prints it, while a first run of 1.2 after 1.1 does not.
                        if (TweenerOnThisComputer == Lasttime && TweenerOnThisComputer.CompareTo(TweenerOnYak) < 0)
                        {
                            Rhino.RhinoApp.WriteLine("There is a new tweener version " + versiononyak + " available on Yak. Please update using the PackageManager command.");
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        using var re2 = new SolverHandle(new List<string>(), logger);
                        Tuple<int, string, DateTime, DateTime> lpr = re2.li();
                        LeasePeriod = new Tuple<string, DateTime, DateTime>(lpr.Item2, lpr.Item3, lpr.Item4);
                        li = lpr!.Item1;
                    }
                    catch
                    {
                    }
                });

                // First load: there is no previous version, so no update greeting.
                if (string.IsNullOrEmpty(lastUsedVersion) == true)
                {
                    return LoadReturnCode.Success;
                }

                // Same version as the last load: no greeting; otherwise the update greeting
                // follows.
                if (string.Compare(this.Version, lastUsedVersion, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return LoadReturnCode.Success;
                }
                Rhino.RhinoApp.WriteLine("Welcome to an updated Tweener version " + this.Version);
                Rhino.RhinoApp.WriteLine("Tweener " + Assembly.GetName().Version + " successfully loaded.");
                return LoadReturnCode.Success;

            }
            catch (Exception e)
            {
                // Any exception is reported, but the load still returns Success.
                Rhino.RhinoApp.WriteLine("For some reason, Tweener " + Version + " could not be loaded.");
                Rhino.RhinoApp.WriteLine(e.Message);
                Rhino.RhinoApp.WriteLine("Please update and write me an email about the problem.");
            }
            return LoadReturnCode.Success;
        }

        protected override void OnShutdown()
        {
            TweenerG.doli();
            base.OnShutdown();
        }
        public void Dispose()
        {
            // Disposes the active tweener if there is one.
            Tw?.Dispose();
        }
        /// <summary>
        /// The active tweener shared by all commands; null before one starts.
        /// </summary>
        public static TweenRegion3 Tw = null;
        /// <summary>
        /// Shared overlay conduit, created disabled.
        /// </summary>
        public static TweenerRunningConduit trc = new TweenerRunningConduit { Enabled = false };
        /// <summary>
        /// Set while a tweener operation runs; the fish-eye commands and their undo handlers refuse
        /// to act while it is true.
        /// </summary>
        public static bool TweenerLocked { get; set; }
        static string TextMask => ">S\\AMP\\LE-AAAAAAAAAA";
        static string EvalLicenseKey => "SAMPLE-EVALUATION";
        static Rhino.PlugIns.LicenseCapabilities Capabilities => Rhino.PlugIns.LicenseCapabilities.CanBePurchased | Rhino.PlugIns.LicenseCapabilities.CanBeSpecified | Rhino.PlugIns.LicenseCapabilities.CanBeEvaluated;

        /// <summary>
        /// Fills the licence record as a single evaluation licence without online validation and
        /// returns Success whatever key or code is passed.
        /// </summary>
        static Rhino.PlugIns.ValidateResult VerifyLicenseKeyDelegate(
                  string licenseKey,
                  string validationCode,
                  DateTime validationCodeInstallDate,
                  bool gracePeriodExpired,
                  out Rhino.PlugIns.LicenseData licenseData)
        {
            licenseData = new Rhino.PlugIns.LicenseData();

            licenseData.BuildType = LicenseBuildType.Evaluation;
            licenseData.LicenseCount = 1;
            licenseData.ProductIcon = null;
            licenseData.IsUpgradeFromPreviousVersion = false;
            licenseData.RequiresOnlineValidation = false;

            return Rhino.PlugIns.ValidateResult.Success;
        }
    }
}
