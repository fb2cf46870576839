// Stand-in for Rhino's plug-in classes. Settings persist between host runs in a small file per
// plug-in. HostLoad and HostShutdown are the host's side: Rhino calls OnLoad and OnShutdown.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Rhino.PlugIns
{
    public enum LoadReturnCode { Success = 1, ErrorShowDialog = 0, ErrorNoDialog = -1 }

    [Flags]
    public enum LicenseCapabilities { NoCapabilities = 0, CanBePurchased = 1, CanBeSpecified = 2, CanBeEvaluated = 4 }

    public enum ValidateResult { Success = 1, ErrorShowMessage = 2, ErrorHideMessage = 3 }

    public enum LicenseBuildType { Unspecified = 0, Release = 100, Evaluation = 200, Beta = 300 }

    public class LicenseData
    {
        public LicenseBuildType BuildType { get; set; }
        public int LicenseCount { get; set; }
        public System.Drawing.Icon ProductIcon { get; set; }
        public bool IsUpgradeFromPreviousVersion { get; set; }
        public bool RequiresOnlineValidation { get; set; }
    }

    public class PersistentSettings
    {
        readonly string file;
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        internal PersistentSettings(string file)
        {
            this.file = file;
            if (File.Exists(file))
                foreach (var line in File.ReadAllLines(file).Where(l => l.Contains("=")))
                    values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
        }
        public string GetString(string key, string defaultValue) => values.TryGetValue(key, out var v) ? v : defaultValue;
        public void SetString(string key, string value)
        {
            values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, values.Select(kv => kv.Key + "=" + kv.Value));
        }
    }

    public abstract class PlugIn
    {
        static readonly Dictionary<Assembly, PlugIn> loaded = new Dictionary<Assembly, PlugIn>();
        PersistentSettings settings;

        protected PlugIn() { loaded[GetType().Assembly] = this; }

        internal static PlugIn Find(Assembly assembly) => loaded.TryGetValue(assembly, out var p) ? p : null;

        public Assembly Assembly => GetType().Assembly;
        public string Version => FileVersionInfo.GetVersionInfo(Assembly.Location).FileVersion;
        /// <summary>
        /// Settings live in a key=value text file named after the assembly and rewritten on each
        /// SetString, rather than in Rhino's own XML settings file for the plug-in.
        /// </summary>
        public PersistentSettings Settings => settings ??= new PersistentSettings(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "RhinoStandIn", Assembly.GetName().Name + ".settings"));

        protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;
        protected virtual void OnShutdown() { }

        public LoadReturnCode HostLoad(ref string errorMessage) => OnLoad(ref errorMessage);
        public void HostShutdown() => OnShutdown();
    }
}
