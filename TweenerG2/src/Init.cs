/*
 * Checks once, when the module loads, whether the Grasshopper2 assembly can be loaded, and keeps
 * the answer in Gh2Available. A fixed message text sits beside it for the case where it cannot be
 * loaded.
 */
using System.Reflection;
using System.Runtime.CompilerServices;

internal static class Init
{
  internal const string Gh2MissingMessage = "Tweener for Grasshopper 2 requires Rhino 9.\n\nGrasshopper 2 is in active development and ships only with the Rhino 9 WIP. It is not available in Rhino 8.\n\nThe Rhino 9 WIP is free of charge before release, and your existing Rhino 8 license works with it. Download from:\nhttps://www.rhino3d.com/download/rhino/wip/\n\nTweener for Grasshopper 1 continues to ship in parallel and will remain available on Rhino 8 indefinitely.";

  [ModuleInitializer]
  internal static void Initialize ()
  {
    try
    {
      // Any exception from the load counts as unavailable, not only a missing file.
      Assembly.Load("Grasshopper2");
    }
    catch
    {
      Gh2Available = false;
    }
  }

  /// <summary>
  /// Starts true, and only the failure path in Initialize clears it.
  /// </summary>
  internal static bool Gh2Available { get; private set; } = true;
}
