/*
 * Prints the plug-in assembly's version and file location to the command line, then records a
 * usage entry with a count of 0.
 */
using System;
using Rhino;
using Rhino.Commands;
using Tweener;

namespace TweenerPI
{
    public class TweenerVersionCommand : Command
    {

        public override string EnglishName => "Tweener_Version";

        protected override string CommandContextHelpUrl => "https://tweener-maker.example/Tweeners";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Version can be null. The ?. then yields null and the concatenation prints nothing
            // between the words.
            RhinoApp.WriteLine("You are running tweener version " + this.PlugIn.Assembly.GetName().Version?.ToString()+ ".");
            RhinoApp.WriteLine("Visit https://tweener-maker.example/Tweeners for updates and more info.");
            RhinoApp.WriteLine("Location: " + PlugIn.Assembly.Location);
            Atoms.atoms.Add(new Atom(0, GetType().Name));

            return Result.Success;
        }
    }
}
