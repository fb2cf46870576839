/*
 * Opens the TweenerPI.rui toolbar file, searching the plug-in assembly's folder and then its
 * parent folders, with the first match winning. If none of them holds the file, the command prints
 * a message and fails; otherwise it records the run in the Atoms list.
 */
using Rhino.Commands;
using System.IO;
using System.Reflection;

namespace TweenerPI
{
    public class TweenerReloadToolbarCommand : Command
    {
        public TweenerReloadToolbarCommand() { }

        public override string EnglishName => "Tweener_ReloadToolbar";

        protected override string CommandContextHelpUrl => "https://tweener-maker.example/Tweeners";

        protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            string rui = null;
            string? dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // At most six folders are searched: the assembly's own and five ancestors. The loop
            // also stops at the root, where GetDirectoryName returns null.
            for (int i = 0; i < 6 && dir != null; i++, dir = Path.GetDirectoryName(dir))
            {
                string candidate = Path.Combine(dir, "TweenerPI.rui");
                if (File.Exists(candidate)) { rui = candidate; break; }
            }
            if (rui == null)
            {
                Rhino.RhinoApp.WriteLine("Couldn't find TweenerPI.rui near the plugin assembly. This should not happen.");
                return Result.Failure;
            }
            Rhino.RhinoApp.ToolbarFiles.Open(rui);
            Tweener.Atoms.atoms.Add(
                new Tweener.Atom(0, GetType().Name)
            );
            return Result.Success;
        }
    }
}
