/*
 * Runs the quick 3D tween: the user picks exactly one mesh and two curves, a TweenRegion3 is built
 * from them, the original mesh is deleted from the document and the result is baked, after which
 * the active view switches to Rendered. It uses the same expiry check, busy check, scripted-run
 * refusal and TweenerPlugIn lock/trc handling as the 2D command. Option limits are raised when a
 * hash of the ApplicationData folder path matches a fixed value.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Tweener;

namespace TweenerPI
{
    public class TweenCurvesOnMeshCommand : Command
    {

        public TweenCurvesOnMeshCommand()
        {
        }
        /// <summary>
        /// Starts from a fixed seed and, for each character, adds its UTF-16 code and then
        /// multiplies by a fixed factor in 64-bit unsigned arithmetic. An empty string returns the
        /// seed.
        /// </summary>
        private static ulong CalculateHash(string read)
        {
            ulong hashedValue = 3074457345618258791ul;
            for (int i = 0; i < read.Length; i++)
            {
                hashedValue += read[i];
                hashedValue *= 3074457345618258799ul;
            }
            return hashedValue;
        }
        /// <summary>
        /// Hashes the ApplicationData folder path again on every access and compares the result
        /// with a fixed constant.
        /// </summary>
        private static bool me => CalculateHash(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)) == 9272918561472470193ul; 

        /// <summary>
        /// These static readonly limits are set once, when the type is initialized: 10 and 40 when
        /// me is true, otherwise 9 and 10.
        /// </summary>
        static readonly int maxqual = me ? 10 : 9;
        static readonly int maxncurves = me ? 40 : 10;

        OptionInteger qualoi = new OptionInteger(5, 0, maxqual);
        OptionInteger nrCurvesoi = new OptionInteger(5, 1, maxncurves);
        OptionInteger smoothness = new OptionInteger(8, 0, 10);




        protected override string CommandContextHelpUrl => "https://tweener.example/Tweeners";

        public override string EnglishName
        {
            get
            {
                return "Tweener_TweenCurvesOnMesh";
            }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (TweenerG.Expired == true)
            {
                RhinoApp.WriteLine(TweenerG.Li.Item2);
                return Result.Nothing;
            }
            RhinoApp.WriteLine("Running TweenMesh .... this is the quick interface to the 3D functionality of the Tweener package.");
            RhinoApp.WriteLine("For the quick interface to the 2D functionality call the TweenCurves2 command.");
            RhinoApp.WriteLine("For the full 2D functionality, please start the tweener with the Tweener_Start command instead, or get started quickly with the Tweener_StartExample command.");

            // A tween that is locked, or valid and visible, blocks the run. Otherwise any leftover
            // tween is disposed and cleared.
            if (TweenerPlugIn.Tw != null) // we are currently tweening or showing the result
            {
                if (TweenerPlugIn.TweenerLocked || (TweenerPlugIn.Tw.IsValid && TweenerPlugIn.Tw.Hidden == false))
                {
                    RhinoApp.WriteLine("A tweening operation is already in progress. Please end the preceding one with the Tween_Apply command first.");
                    return Result.Failure; // tweening is in progress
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
                RhinoApp.WriteLine("The trial version of the TweenMesh command cannot be called from inside a script. Please contact licensing@tweener.example for a perpetual license. Aborting.");
                return Result.Failure;
            }

            Mesh startmesh = null;
            Guid startmeshGuid = Guid.Empty;

            Curve crv0 = null, crv1 = null;

            // The using block disposes the GetObject once the mesh and curves have been taken out
            // of it.
            using (GetObject go = new GetObject())
            {
                go.GeometryFilter = ObjectType.Mesh | ObjectType.Curve;
                go.SetCommandPrompt("Please select the start mesh and curves");
                go.EnablePreSelect(true, true);
                go.GroupSelect = true;
                go.SubObjectSelect = false;
                go.EnableClearObjectsOnEntry(false);
                go.EnableUnselectObjectsOnExit(false);
                go.DeselectAllBeforePostSelect = false;

                GetResult res;

                // Prompts again after each option change, and it needs exactly three mesh or curve
                // objects.
                do
                {
                    res = go.GetMultiple(3, 3);
                } while (res == GetResult.Option);

                if (res != GetResult.Object)
                {
                    return Result.Cancel;
                }

                // The first mesh found is the start mesh, and the other two objects are read in
                // cyclic order. For example, a mesh at index 1 gives crv0 from index 2 and crv1
                // from index 0. A second mesh in place of a curve yields no curve and fails the
                // check below.
                for (int i = 0; i < 3; i++)
                {
                    if (go.Object(i).Mesh() != null)
                    {
                        startmesh = go.Object(i).Mesh();
                        startmeshGuid = go.Object(i).ObjectId;
                        crv0 = go.Object((i + 1) % 3).Curve();
                        crv1 = go.Object((i + 2) % 3).Curve();
                        break;
                    }
                }

                if (startmesh == null || crv0 == null || crv1 == null)
                {
                    RhinoApp.WriteLine("Could not get a mesh and two curves from your selection.");
                    return Result.Failure;
                }
            }

            Curve[] curves = [crv0, crv1];

            // The lock and trc are set before construction and are reset on the invalid path and
            // after baking.
            TweenerPlugIn.TweenerLocked = true;
            TweenerPlugIn.trc.Enabled = true;
  

            TweenerPlugIn.Tw = new TweenRegion3(startmesh, curves[0], curves[1]);
            
            TweenerPlugIn.Tw.DisableMeshConduit();
            if (!TweenerPlugIn.Tw.IsValid)
            {
                RhinoApp.WriteLine("Error: " + TweenerPlugIn.Tw.IsValidWhyNot);

                TweenerPlugIn.TweenerLocked = false;
                TweenerPlugIn.trc.Enabled = false;
                TweenerPlugIn.Tw.Dispose();
                return Result.Failure;
            }
            // Any count other than two boundary components only prints a warning, and the tween
            // goes on.
            if (TweenerPlugIn.Tw.nboundcomp != 2)
            {
                RhinoApp.WriteLine("The number of boundary components is " + TweenerPlugIn.Tw.nboundcomp + ". Ideally, it is two.");
            }

            // The start mesh is deleted quietly from RhinoDoc.ActiveDoc rather than from doc, and
            // this happens before BakeMesh adds the result.
            RhinoDoc.ActiveDoc.Objects.Delete(startmeshGuid, quiet: true);

            TweenerPlugIn.Tw.BakeMesh();

            // After disposal, the lock is released and trc is disabled, so a later run starts from
            // a free tweener.
            TweenerPlugIn.Tw.Dispose(); // Dispose of tween object prematurely to prevent ugly flickering after tweening is done

            TweenerPlugIn.TweenerLocked = false;
            TweenerPlugIn.trc.Enabled = false;

            DisplayModeDescription selectedmode = null;

            // Falls back to a console message if no display mode named Rendered exists, and the
            // command still succeeds.
            selectedmode = DisplayModeDescription.FindByName("Rendered");
            if (selectedmode == null)
            {
                RhinoApp.WriteLine("Can't switch display mode to shaded for best display of results.");
            }
            else
            {
                doc.Views.ActiveView.ActiveViewport.DisplayMode = selectedmode;
                doc.Views.Redraw();
            }

            doc.Views.Redraw();
            RhinoApp.Wait();
            RhinoApp.WriteLine("TweenMesh finished sucessfully. This is the quick demo interface to the 3D functionality. The full 3D functionality is part of the Grasshopper components.");
            RhinoApp.WriteLine("Thanks for using Tweener. Write to licensing@tweener.example. for a license or visit https://tweener.example for more info.");
            RhinoApp.WriteLine("Use the Tweener_Start command to use the full 2D functionality, or try the example 2D setup with the Tweener_StartExample command.");

            // Records an Atom carrying the vertex count of the tween's ABM2 mesh and this
            // command's class name.
            Atoms.atoms.Add(new Atom(TweenerPlugIn.Tw.ABM2.Vertices.Count, GetType().Name));

            return Result.Success;
        }
    }



}
