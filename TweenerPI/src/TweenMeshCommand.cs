/*
 * Implements a Rhino command that asks the user for one mesh, builds a TweenRegion3 from it and
 * checks it, then deletes the source mesh from the document and bakes the region's mesh in its
 * place. The command refuses to run while a previous tweening operation is still locked or
 * visible, and in scripted, automated or headless sessions. It shares state with the plug-in
 * through the static TweenerPlugIn.Tw, TweenerLocked and trc members. TweenerLocked and
 * trc.Enabled are set before the region is built and reset both on the invalid-mesh path and after
 * baking.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Input.Custom;
using Rhino.Input;
using System;
using static Tweener.TweenerG;
using Tweener;

namespace TweenerPI
{
    public class TweenMeshCommand : Rhino.Commands.Command
    {
        /// <summary>
        /// Folds each character into a 64-bit value by adding it and then multiplying by a fixed
        /// constant. Character order matters, and an empty string returns the starting seed
        /// unchanged.
        /// </summary>
        static ulong CalculateHash(string read)
        {
            UInt64 hashedValue = 3074457345618258791ul;
            for (int i = 0; i < read.Length; i++)
            {
                hashedValue += read[i];
                hashedValue *= 3074457345618258799ul;
            }
            return hashedValue;
        }

        /// <summary>
        /// True only when the hash of the current user's application-data folder path equals one
        /// fixed value. It is recomputed on each access.
        /// </summary>
        static bool me
        {
            get { return (CalculateHash(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)) == 9272918561472470193ul); }
        }

        /// <summary>
        /// Read once when the type is initialized, so these bounds hold for the rest of the
        /// session: 10 and 40 when me is true, 9 and 10 otherwise.
        /// </summary>
        static readonly int maxqual = me ? 10 : 9;
        static readonly int maxncurves = me ? 40 : 10;

        OptionInteger qualoi = new OptionInteger(5,0,maxqual);
        OptionInteger nrCurvesoi = new OptionInteger(5,1,maxncurves);
        OptionInteger smoothness = new OptionInteger(8,0,10);


        protected override string CommandContextHelpUrl => "https://plugin-vendor.example/Tweeners";

        public override string EnglishName => "TweenMesh";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // A null Expired value counts as not expired.
            if (Expired.GetValueOrDefault(false))
            {
                RhinoApp.WriteLine(Li.Item2);
                return Result.Nothing;
            }

            RhinoApp.WriteLine("Running TweenMesh .... this is the quick interface to the 3D functionality of the Tweener package.");
            RhinoApp.WriteLine("For the quick interface to the 2D functionality call the TweenCurves2 command.");
            RhinoApp.WriteLine("For the full 2D functionality, please start the tweener with the Tweener_Start command instead, or get started quickly with the Tweener_StartExample command.");

            if (TweenerPlugIn.Tw != null)
            {
                // Because && binds tighter than ||, this blocks when the lock is held, or when the
                // old region is valid and not hidden. Any other leftover region is disposed and
                // cleared so a fresh one can be stored.
                if (TweenerPlugIn.TweenerLocked || TweenerPlugIn.Tw.IsValid && !TweenerPlugIn.Tw.Hidden)
                {
                    RhinoApp.WriteLine("A tweening operation is already in progress. Please end the preceding one with the Tween_Apply command first.");
                    return Result.Failure;
                }
                else
                {
                    TweenerPlugIn.Tw.Dispose();
                    TweenerPlugIn.TweenerLocked = false;
                    TweenerPlugIn.Tw = null;
                }
            }
            if (mode == RunMode.Scripted || InScriptRunnerCommand() || RhinoApp.IsRunningAutomated || RhinoApp.IsRunningHeadless)
            {
                RhinoApp.WriteLine("The trial version of the TweenMesh command cannot be called from inside a script. Please contact contact@plugin-vendor.example for a perpetual license. Aborting.");
                return Result.Failure;
            }

            using GetObject gm = new GetObject();
            // Picks whole mesh objects only. Objects that are already selected stay selected when
            // the prompt opens and closes.
            gm.GeometryFilter = ObjectType.Mesh;
            gm.GroupSelect = true;
            gm.SubObjectSelect = false;
            gm.EnableClearObjectsOnEntry(false);
            gm.EnableUnselectObjectsOnExit(false);
            gm.DeselectAllBeforePostSelect = false;

            bool gogogo = true;

            // Repeats until an object is picked interactively. An option result or a preselected
            // object turns preselection off and prompts again, so the mesh always comes from a
            // fresh pick. Any other non-object result cancels the command.
            while (gogogo)
            {
                gm.SetCommandPrompt("Please select an input mesh. Ideally, it has cylindrical topology meaning that its naked edges form exactly two connected components");
                gm.EnableTransparentCommands(false);

                GetResult gres = gm.Get();
            
                if (gres == GetResult.Option)
                {
                    gm.EnablePreSelect(false, true);
                    continue;
                }

                if (gres != GetResult.Object)
                    return Result.Cancel;

                if (gm.ObjectsWerePreselected)
                {
                    gm.EnablePreSelect(false, true);
                    continue;
                }
                gogogo = false;

            }

            // Only the first picked object is used. The check below rejects any count other than
            // one, as well as a null mesh.
            Mesh InputMesh = gm.Object(0).Mesh();
            Guid inputMeshGuid = gm.Object(0).ObjectId;

            if (gm.CommandResult() != Result.Success || gm.ObjectCount != 1 || InputMesh == null)
            {
                RhinoApp.WriteLine("Choosing a mesh resulted in some error.");
                return gm.CommandResult();
            }

            RhinoApp.WriteLine(".. checking input ...");


            TweenerPlugIn.TweenerLocked = true;
            TweenerPlugIn.trc.Enabled = true;
            TweenerPlugIn.Tw = new TweenRegion3(InputMesh);

            TweenerPlugIn.Tw.DisableMeshConduit();

            if (!TweenerPlugIn.Tw.IsValid)
            {
                RhinoApp.WriteLine("Error: " + TweenerPlugIn.Tw.IsValidWhyNot);
                TweenerPlugIn.TweenerLocked = false;
                TweenerPlugIn.trc.Enabled = false;
                TweenerPlugIn.Tw.Dispose();
                return Result.Failure;
            }

            // A count other than two only prints a message; processing continues.
            if (TweenerPlugIn.Tw.nboundcomp != 2)
            {
                RhinoApp.WriteLine("The number of boundary components is " + TweenerPlugIn.Tw.nboundcomp.ToString() + ". Ideally, it is two.");
            }

            // The second argument deletes the object quietly. Doing this before BakeMesh means the
            // baked result takes the input's place in the document.
            doc.Objects.Delete(inputMeshGuid,true);

            TweenerPlugIn.Tw.BakeMesh();
            TweenerPlugIn.Tw.Dispose();
            TweenerPlugIn.TweenerLocked = false;
            TweenerPlugIn.trc.Enabled = false;

            // If no display mode named Rendered exists, only a message is printed and the viewport
            // keeps its current mode.
            var rendered = DisplayModeDescription.FindByName("Rendered");

            if (rendered == null)
            {
                RhinoApp.WriteLine("Can't switch display mode to shaded for best display of results.");
            }
            else
            {
                doc.Views.ActiveView.ActiveViewport.DisplayMode = rendered;
                doc.Views.Redraw();
            }

            doc.Views.Redraw();
            // Lets Rhino process pending window messages, including the redraw, before the closing
            // text is printed.
            RhinoApp.Wait();

            RhinoApp.WriteLine("TweenMesh finished sucessfully. This is the quick demo interface to the 3D functionality. The full 3D functionality is part of the Grasshopper components.");
            RhinoApp.WriteLine("Thanks for using Tweener. Write to contact@plugin-vendor.example. for a license or visit https://plugin-vendor.example for more info.");
            RhinoApp.WriteLine("Use the Tweener_Start command to use the full 2D functionality, or try the example 2D setup with the Tweener_StartExample command.");
   

            // Records the vertex count of ABM2 together with this command's class name in the
            // shared Atoms list.
            Atoms.atoms.Add(new Atom(TweenerPlugIn.Tw.ABM2.Vertices.Count, GetType().Name));
            return Result.Success;
        }
    }
}
