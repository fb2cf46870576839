/*
 * Prints the licence status message held in the second item of TweenerG.Li and records the run
 * with count 0 in the shared Atoms list; it does not check whether a tweener is active.
 */
using Rhino.Commands;
using Rhino.Display;
using Tweener;

namespace TweenerPI
{
    public class TweenerLicenseStatusCommand : Command
    {
        public TweenerLicenseStatusCommand() { }

        public override string EnglishName => "Tweener_LicenseStatus";

        protected override string CommandContextHelpUrl => "https://tweener-maker.example/Tweeners";

        protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            Rhino.RhinoApp.WriteLine(Tweener.TweenerG.Li.Item2);
            Atoms.atoms.Add(
                new Atom(0, GetType().Name)
            );
            return Result.Success;
        }
    }
}
