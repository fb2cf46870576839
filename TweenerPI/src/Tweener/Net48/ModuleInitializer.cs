/*
 * Writes a warning to the Rhino command line as the assembly loads, telling the user to switch
 * Rhino to the .NET Core runtime.
 */
using System.Runtime.CompilerServices;

namespace Tweener.Net48
{
    public static class ModuleInitializer
    {
        /// <summary>
        /// The runtime calls this once, before any other code in the module runs.
        /// </summary>
        [ModuleInitializer]
        public static void Initialize()
        {
            // Errors from writing the message are swallowed, so a failed warning never escapes
            // module initialization.
            try
            {   
                Rhino.RhinoApp.WriteLine("Tweener: running under .NET Framework (net48), which is deprecated and unsupported.");
                Rhino.RhinoApp.WriteLine("Please restart Rhino with the /netcore switch, and/or run the SetDotNetRuntime command and choose .NET Core.");
                Rhino.RhinoApp.WriteLine("Tweener will most likely fail to load or run under net48. Questions: help@plugin-support.example");
            }
            catch { /* best-effort */ }
        }
    }
}
