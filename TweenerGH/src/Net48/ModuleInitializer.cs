using System.Runtime.CompilerServices;
using Rhino;

namespace TweenerGH.Net48;

/// <summary>
/// Emits a one-time heads-up when the net48 build of Tweener is what's actually
/// loaded, since the .NET Framework runtime is deprecated. Tolerates Rhino not
/// being present.
/// </summary>
public static class ModuleInitializer
{
    /// <summary>
    /// The module initializer attribute has the runtime call this once when the assembly loads,
    /// before any other code in it runs, so the notice appears once per load with no guard flag.
    /// </summary>
    [ModuleInitializer]
    public static void Initialize()
    {
        // Outside Rhino, touching RhinoApp throws; the bare catch swallows it so the assembly
        // still loads.
        try
        {
            RhinoApp.WriteLine("Tweener for Grasshopper 1: running under .NET Framework (net48), which is deprecated and unsupported.");
            RhinoApp.WriteLine("Please restart Rhino with the /netcore switch, and/or run the SetDotNetRuntime command and choose .NET Core.");
            RhinoApp.WriteLine("Tweener will most likely fail to load or run under net48. Questions: support@tweener-plugin.example");
        }
        catch
        {
            // Not running inside Rhino. Ignore.
        }
    }
}
