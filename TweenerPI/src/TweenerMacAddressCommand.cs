/*
 * Prints the value of TweenerG.macaddress as the user's device name, followed by a pointer to the
 * project site, and records the run with count 0 in the Atoms list. The constructor stores the new
 * object in the static Instance property, so Instance refers to the instance created last.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Tweener;

namespace TweenerPI
{
    public class TweenerMacAddressCommand : Command
    {
        public TweenerMacAddressCommand()
        {
            Instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        public static TweenerMacAddressCommand Instance { get; private set; }

        public override string EnglishName => "Tweener_DeviceName";

        protected override string CommandContextHelpUrl => "https://tweener-maker.example/Tweeners";

        protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {

            string r = TweenerG.macaddress;

            Rhino.RhinoApp.WriteLine("Your device name is " + r);

            Rhino.RhinoApp.WriteLine("Visit https://tweener-maker.example/Tweeners for updates and more info.");
            Atoms.atoms.Add(
                new Atom(0, GetType().Name)
            );


            return Result.Success;
        }
    }
}
