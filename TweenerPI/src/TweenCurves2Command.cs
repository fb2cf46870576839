/*
 * Runs the quick 2D tween: after refusing expired, busy or scripted runs, it lets the user pick 2
 * to 100 closed, planar, non-self-intersecting curves in the world XY plane, takes the one with
 * the largest area as the outer curve and checks that it contains every other curve. It then
 * builds a TweenRegion from them, bakes its isolines and plays a fade animation before switching
 * the active view to wireframe. The command shares TweenerPlugIn.Tw, TweenerPlugIn.TweenerLocked
 * and TweenerPlugIn.trc with the other Tweener commands. Tw is set only after the lock is taken
 * and trc is enabled, and the lock is released on every path after that point.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Tweener;


namespace TweenerPI
{
    public class TweenCurves2Command : Command
    {

        public TweenCurves2Command()
        {
        }


        /// <summary>
        /// Unlike the quality and curve-count options, which are recreated inside RunCommand, this
        /// is a field, so a smoothness the user picks stays in place for later runs of the same
        /// command object; default 8, range 0 to 10.
        /// </summary>
        OptionInteger smoothness = new OptionInteger(8, 0, 10);




        public override string EnglishName
        {
            get
            {
                return "TweenCurves2";
            }
        }

        protected override string CommandContextHelpUrl => "https://tweener.example/Tweeners";



        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // An expired package prints the message held in TweenerG.Li.Item2 and ends with
            // Result.Nothing before anything else is checked or changed.
            if (TweenerG.Expired == true)
            {
                RhinoApp.WriteLine(TweenerG.Li.Item2);
                return Result.Nothing;
            }
            RhinoApp.WriteLine("Running TweenCurves2 .... this is the quick interface to the 2D functionality of the Tweener package.");
            RhinoApp.WriteLine("For the full 2D functionality, please start the tweener with the Tweener_Start command instead, or get started quickly with the Tweener_StartExample command.");
            RhinoApp.WriteLine("For the quick interface to the 3D functionality, call the TweenMesh Command.");


            // A tween that is locked, or valid and still visible, blocks a new run. A leftover
            // that is unlocked and either invalid or hidden is disposed and cleared here, so the
            // new TweenRegion can take its place.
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
            // Scripted mode, the script runner, automated runs and headless runs are all refused
            // before any selection prompt is shown.
            if (mode == RunMode.Scripted || InScriptRunnerCommand() || RhinoApp.IsRunningAutomated || RhinoApp.IsRunningHeadless)
            {
                RhinoApp.WriteLine("The trial version of the TweenCurves2 command cannot be called from inside a script. Please contact licensing@tweener.example for a perpetual license. Aborting.");
                return Result.Failure;
            }


            GetPlanarCurveWithoutSelfInts go = new GetPlanarCurveWithoutSelfInts();
            // Quality defaults to 8 within 0 to TweenerG.Maxqual, and the curve count defaults to
            // 5 within 1 to TweenerG.Maxncurves(false).
            var qualoi = new OptionInteger(8, 0, TweenerG.Maxqual);
            var nrCurvesoi = new OptionInteger(5, 1, TweenerG.Maxncurves(false));

                    go.AddOptionInteger("quality", ref qualoi, "Select the quality of the tween curves between 0 (=fast) to " + TweenerG.Maxqual + " (=superb, slow). Only needed for curve input.");
                    go.AddOptionInteger("nrCurves", ref nrCurvesoi, "Select the number of output curves between 1 and " + TweenerG.Maxncurves(false));
                    go.AddOptionInteger("smoothness", ref smoothness, "Select the smoothing degree of the result between 0 (no smoothing at all) and 10 (maximal smoothing.)");

            // Groups may be picked whole, and existing selections are neither cleared on entry nor
            // dropped on exit, so the chosen curves stay highlighted while the tween is computed.
            go.GroupSelect = true;
            go.SubObjectSelect = false;
            go.EnableClearObjectsOnEntry(false);
            go.EnableUnselectObjectsOnExit(false);
            go.DeselectAllBeforePostSelect = false;
 
            
            go.SetCommandPrompt("Select one closed outer curve to tween from and inside it one or more closed inner curves to tween to, all in the XY plane." +
                "The inner curves may overlap each other, but must not touch or intersect the outer curve.");



            go.EnableTransparentCommands(false);

            // GetMultiple asks for 2 to 100 curves. Changing an option, or arriving with
            // preselected objects, turns preselection off and prompts again, so the curves are
            // always picked interactively. Any result other than an option or an object cancels
            // the command.
            while (true)
            {
                var res = go.GetMultiple(2, 100);

                if (res == GetResult.Option)
                {
                    go.EnablePreSelect(false, true);
                    continue;
                }
                else if (res != GetResult.Object)
                    return Result.Cancel;

                else if (res == GetResult.Object)
                {
                    if(go.ObjectsWerePreselected)
                    {
                        go.EnablePreSelect(false, true);
                        continue;
                    }
                }

                break;
            }

            if (go.CommandResult() != Result.Success || go.ObjectCount<2)
            {
                RhinoApp.WriteLine("Choosing curves resulted in some error.");
                return go.CommandResult();
            }
            RhinoApp.WriteLine("TweenCurves2 input received, validating input curves ... ");

            // curves and curvesguids are filled from the same go.Objects() order, so index i
            // refers to the same document object in both arrays.
            Curve[] curves = go.Objects().Select(o => o.Curve()).ToArray();
            
            Guid[] curvesguids = go.Objects().Select(o => o.ObjectId).ToArray();

            double[] sAreas;

        

            // Any exception while computing areas, including dereferencing a failed area
            // computation, ends the command with Failure.
            try
            {
                sAreas = curves.Select(o =>
                {
                    return AreaMassProperties.Compute(o).Area;
                }).ToArray();
            }
            catch
            {
                RhinoApp.WriteLine("Could not calculate the area content of your input curves. Make sure they are closed.");
                return Result.Failure;
            }

            // Finds the index of the largest area, and a tie keeps the first curve. For example,
            // areas {3, 10, 10} give Aind = 1. If no area is above 0, Aind stays 0.
            double maxarea = 0;
            int Aind = 0;
            for (int i = 0; i < curves.Length; i++)
            {
                if (sAreas[i] > maxarea)
                {
                    Aind = i;
                    maxarea = sAreas[i];
                }
            }

            // otherinds is a lazy query. It is enumerated again at the TweenRegion call for both
            // curves and GUIDs, and yields the same indices in the same order each time.
            var otherinds = Enumerable.Range(0, curves.Length).Where(i => i != Aind);

            // The curve with the largest area must contain all other curves
            foreach (int i in otherinds)
            {
                // A is the outer candidate and B the other curve. Only BInsideA lets the loop
                // continue, and each of the other three cases ends the command with Failure.
                RegionContainment relationship = Curve.PlanarClosedCurveRelationship(
                    curves[Aind], curves[i], Plane.WorldXY, doc.ModelAbsoluteTolerance);

                switch (relationship)
                {
                    case RegionContainment.BInsideA:
                        break;

                    case RegionContainment.Disjoint:
                        RhinoApp.WriteLine("Failure - the curve encompassing the largest area does not contain all other curves.");
                        RhinoApp.WriteLine("The largest curve must contain all others. Can't tween if this is not the case.");

                        return Result.Failure; 

                    case RegionContainment.MutualIntersection:
                        RhinoApp.WriteLine("Failure - There is an intersection between the curve encompassing the largest area and another curve. Can't determine which is the outer curve.");
                        RhinoApp.WriteLine("The largest curve must contain all others.");

                        return Result.Failure;

                    case RegionContainment.AInsideB:
                        RhinoApp.WriteLine("Error ... can't determine which curve is within the other. Maybe they are too close, or the outer curve is present twice almost identically?");
                        return Result.Failure;
                }
            }

            RhinoApp.WriteLine("Tweening input ok ... running TweenCurves2 command with quality level " + qualoi.CurrentValue + "/" + TweenerG.Maxqual + " and smoothness level " + smoothness.CurrentValue + "/10 .... computing ...");
            // Locks the tweener and enables trc before the TweenRegion is built. The invalid
            // branch below undoes both.
            TweenerPlugIn.TweenerLocked = true;
            TweenerPlugIn.trc.Enabled = true;
 

            // The outer curve, the inner curves and their GUIDs go to TweenRegion together with
            // the chosen quality, smoothness and number of output curves.
            TweenerPlugIn.Tw = new TweenRegion(curves[Aind], curvesguids[Aind], otherinds.Select(i => curves[i]), otherinds.Select(i => curvesguids[i]), doc, this.PlugIn, qualoi.CurrentValue, smoothness.CurrentValue, nrCurvesoi.CurrentValue);

            if (!TweenerPlugIn.Tw.IsValid)
            {
                RhinoApp.WriteLine("Tweener invalid:" + TweenerPlugIn.Tw.IsValidWhyNot);

                TweenerPlugIn.TweenerLocked = false;
                TweenerPlugIn.trc.Enabled = false;
                TweenerPlugIn.Tw.Dispose();
                return Result.Failure;
            }




            if (TweenerPlugIn.Tw is TweenRegion twt)
            {
                twt.BakeIsolines();
            }


            TweenerPlugIn.Tw.DisableMeshConduit();
            // The fade animation runs on the command's own (UI) thread, as redraws must; RunCommand
            // returns Success when it ends.
            {
                // The conduit is built from the tween before it is disposed, and it draws the
                // fading result.
                AnimDisplayConduit3 adc = new AnimDisplayConduit3(TweenerPlugIn.Tw);
                adc.Enabled = true;

                TweenerPlugIn.Tw.Dispose(); // Dispose of tween object prematurely to prevent ugly flickering after tweening is done

                TweenerPlugIn.TweenerLocked = false;
                TweenerPlugIn.trc.Enabled = false;

                // maxVal is the peak of f(t) = t^9 * e^(-t/3) with t = i/3, reached at t = 27 (i =
                // 81). So the transparency 1 - f/maxVal falls from 1 at i = 0 to 0 at i = 81, then
                // rises to about 0.68 by i = 129.
                double maxVal = (Math.Pow(27.0, 9.0) * Math.Exp(-9.0));

                adc.Enabled = true;
                // Each of the 130 frames redraws the views and calls RhinoApp.Wait so the frame is
                // painted before the next transparency is set.
                for (int i = 0; i < 130; i++)
                {
                    adc.SetTransp(1 - (Math.Pow((float)i / 3, 9.0) * Math.Exp((float)(-i) / 3.0 / 3.0)) / maxVal);
                    doc.Views.Redraw();
                    RhinoApp.Wait();
                }
                adc.Enabled = false;

                DisplayModeDescription selectedmode = null;

                // Falls back to a console message if no display mode named Wireframe exists, and
                // the command still succeeds.
                selectedmode = DisplayModeDescription.FindByName("Wireframe");
                if (selectedmode == null)
                {
                    RhinoApp.WriteLine("Can't switch display mode to wireframe for best display of results.");
                }
                else
                {
                    doc.Views.ActiveView.ActiveViewport.DisplayMode = selectedmode;
                    doc.Views.Redraw();
                }
                doc.Views.Redraw();
                RhinoApp.Wait();

                RhinoApp.WriteLine("TweenCurves2 finished sucessfully.");
                RhinoApp.WriteLine("Thanks for using Tweener. Write to licensing@tweener.example. for a license or visit https://tweener.example for more info.");
                RhinoApp.WriteLine("Use the Tweener_Start command to use the full functionality, or try the example setup with the Tweener_StartExample command.");



            }

            // Records an Atom carrying the vertex count of the tween's ABM2 mesh and this
            // command's class name.
            Atoms.atoms.Add(new Atom(TweenerPlugIn.Tw.ABM2.Vertices.Count, this.GetType().Name));

            return Result.Success;

        }
    }

}
