/*
 * Starts a new tween from planar closed curves the user selects. The curve with the largest area
 * becomes the outer boundary, and every other curve must lie inside it. RunCommand refuses to run
 * when expired, when a tween is locked or visible, or when scripted. It disposes a hidden or
 * invalid earlier TweenerPlugIn.Tw and collects curves and three options. It checks containment,
 * then builds the TweenRegion on a worker thread while TweenerLocked and trc.Enabled are set.
 * OnUndoStart hides or unhides the result and registers itself again with the opposite flag.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Tweener;

namespace TweenerPI
{
    [System.Runtime.InteropServices.Guid("4E9D7205-4F9A-45DC-BCB2-F6F22936F388")]
    public class TweenerStartCommand : Command
    {
        /// <summary>
        /// The bounds come from the static maxqual and maxncurves at the end of the class. Static
        /// initializers run before any instance field initializer, so both values are ready here.
        /// </summary>
        OptionInteger qualoi = new OptionInteger(8, 0, maxqual);
        OptionInteger nrCurvesoi = new OptionInteger(5, 1, maxncurves);
        OptionInteger smoothness = new OptionInteger(8, 0, 10);

        public TweenerStartCommand()
        {
        }


        public override string EnglishName => "Tweener_Start";

        /// <summary>
        /// Folds each UTF-16 char into a 64-bit value: add the char code, then multiply by a fixed
        /// odd constant, relying on ulong wrap-around. An empty string returns the start value
        /// unchanged.
        /// </summary>
        private static ulong CalculateHash(string read)
        {
            ulong hashedValue = 3074457345618258791ul;
            for (var i = 0; i < read.Length; i++)
            {
                hashedValue += read[i];
                hashedValue *= 3074457345618258799ul;
            }
            return hashedValue;
        }
        protected override string CommandContextHelpUrl => "https://tweener-maker.example/Tweeners";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (TweenerG.Expired == true)
            {
                RhinoApp.WriteLine(TweenerG.Li.Item2!);
                return Result.Nothing;
            }

            if (TweenerPlugIn.Tw != null)
            {
                // A set lock means a build is still running, and a valid, visible tween means one
                // is active; either blocks a new start. Otherwise the old tween is hidden or
                // invalid and is disposed, so only one remains.
                if (TweenerPlugIn.TweenerLocked || (TweenerPlugIn.Tw.IsValid && !TweenerPlugIn.Tw.Hidden))
                {
                    RhinoApp.WriteLine("A tweening operation is already in progress. Please end the preceding one with the Tweener_Apply command first.");
                    return Result.Failure;
                }
                else
                {
                    TweenerPlugIn.Tw.Dispose();
                    TweenerPlugIn.Tw = null;
                }
            }

            //Censor
            if (mode == RunMode.Scripted || InScriptRunnerCommand() || RhinoApp.IsRunningAutomated || RhinoApp.IsRunningHeadless)
            {
                // Scripted, script-runner, automated and headless runs are all refused, so only an
                // interactive run goes on.
                RhinoApp.WriteLine("The trial version of this command cannot be called from inside a script. Please contact licensing@tweener-maker.example for a perpetual license. Aborting.");
                return Result.Failure;
            }

            var rc = new GetPlanarCurveWithoutSelfInts();

            rc.AddOptionInteger("quality", ref qualoi, "select the quality of the tween curves between 0 (=fast) to " + maxqual.ToString() + " (=superb, slow)");
            rc.AddOptionInteger("nrCurves", ref nrCurvesoi, "select the number of output curves between 1 and " + maxncurves.ToString());
            rc.AddOptionInteger("smoothness", ref smoothness, "select the smoothing degree of the result between 0 (no smoothing at all) and 10 (maximal smoothing.)");
            rc.GroupSelect = true;
            rc.SubObjectSelect = false;
            // Preselected objects are kept on entry and left selected on exit.
            rc.EnableClearObjectsOnEntry(false);
            rc.EnableUnselectObjectsOnExit(false);
            rc.DeselectAllBeforePostSelect = false;
            rc.SetCommandPrompt("Please select one closed outer curve to tween from and inside it one or more closed inner curves to tween to, all in the XY plane." +
                                  @"The inner curves may overlap each other, but must not touch or intersect the outer curve.");

            // A preselected result is not taken at once: preselection is turned off and the prompt
            // runs again, which gives the user a chance to set options. Choosing an option also
            // disables preselection and loops.
            for (;;)
            {
                // Needs 2 to 100 curves. Any result other than Object or Option, such as Escape,
                // cancels.
                var getObjectsResult = rc.GetMultiple(2, 100);

                if (getObjectsResult == GetResult.Option)
                {
                    rc.EnablePreSelect(false, true);
                    continue;
                }

                if (getObjectsResult != GetResult.Object)
                    return Result.Cancel;

                if (!rc.ObjectsWerePreselected)
                    break;

                rc.EnablePreSelect(false, true);
            }

            if (rc.CommandResult() != Result.Success || rc.ObjectCount < 2)
            {
                RhinoApp.WriteLine("Choosing curves resulted in some error.");
                return rc.CommandResult();
            }

            var curves = rc.Objects().Select(o => o.Curve()).ToArray();
            var curvesguids = rc.Objects().Select(o => o.ObjectId).ToArray();
            double[] curvescontentA;
            try
            {
                // AreaMassProperties.Compute returns null for a curve it cannot measure, such as
                // an open one. Reading .Area then throws, and the catch turns that into a failure
                // message.
                curvescontentA = curves.Select(o => AreaMassProperties.Compute(o).Area).ToArray();
            }
            catch
            {
                RhinoApp.WriteLine("Could not calculate the area content of your input curves. Make sure they are closed.");
                return Result.Failure;
            }

            // Picks the curve with the largest area as the outer curve. On a tie the first one is
            // kept. Example: areas 3, 12, 12 give Aind 1.
            var Aind = 0;
            var Anumber = 0d;
            for (var i = 0; i < curves.Length; i++)
                if (curvescontentA[i] > Anumber)
                {
                    Aind = i;
                    Anumber = curvescontentA[i];
                }

            // This lazy query runs again on each enumeration. Aind does not change afterwards, so
            // each pass yields the same indices in the same order, keeping curves and guids
            // aligned.
            var Bind = Enumerable.Range(0, curves.Length).Where(i => i != Aind);
            foreach (var i in Bind)
            {
                // Only BInsideA, an inner curve inside the largest one, lets the loop go on. The
                // other three relationships print a reason and abort before anything is locked.
                switch (Curve.PlanarClosedCurveRelationship(curves[Aind], curves[i], Plane.WorldXY, doc.ModelAbsoluteTolerance))
                {
                    case RegionContainment.AInsideB:
                        RhinoApp.WriteLine("Error ... can't determine which curve is within the other. Maybe they are too close, or the outer curve is present twice almost identically?");
                        return Result.Failure;
                    case RegionContainment.Disjoint:
                        RhinoApp.WriteLine("Failure - the curve encompassing the largest area does not contain all other curves.");
                        RhinoApp.WriteLine("The largest curve must contain all others. Can't tween if this is not the case.");
                        return Result.Failure;
                    case RegionContainment.MutualIntersection:
                        RhinoApp.WriteLine("Failure - There is an intersection between the curve encompassing the largest area and another curve. Can't determine which is the outer curve.");
                        RhinoApp.WriteLine("The largest curve must contain all others.");
                        return Result.Failure;
                    case RegionContainment.BInsideA:
                        break;
                }
            }

            // The tween is built on a worker thread. The lock flag and trc are set before it starts
            // and cleared when the build ends, even if it fails, so other commands and undo
            // handlers refuse to run until it finishes.
            TweenerPlugIn.TweenerLocked = true;
            TweenerPlugIn.trc.Enabled = true;
            // Fire-and-forget: RunCommand returns Success before the region exists. Exceptions
            // inside are caught and printed and never reach the caller.
            _ = System.Threading.Tasks.Task.Run(() =>
            {
                RhinoApp.WriteLine("Tweening input ok ... ");
                doc.Views.Redraw();
                // Lets Rhino pump pending messages, so the text and redraw appear before the long
                // build.
                RhinoApp.Wait();
                try
                {
                    // Bind is enumerated twice, once for curves and once for guids, both in the
                    // same index order.
                    TweenerPlugIn.Tw = new TweenRegion(curves[Aind], curvesguids[Aind], Bind.Select(i => curves[i]),
                        Bind.Select(i => curvesguids[i]), doc, PlugIn, qualoi.CurrentValue, smoothness.CurrentValue, nrCurvesoi.CurrentValue);
                    Atoms.atoms.Add(new Atom(TweenerPlugIn.Tw.ABM2.Vertices.Count, GetType().Name));
                    RhinoApp.WriteLine("Thanks for using Tweener. Visit https://tweener-maker.example/Tweeners for more info." +
                                       "\nTween operation started sucessfully." +
                                       "\nNow try to subdivide the curves with the Tweener_SetTexture command" +
                                       "\n - or try to control your tween curves using the Tweener_AddControl command." +
                                       "\n or the Tweener_FishEye command." +
                                       "\nWhen you are satisfied with the result, export the gradient and/or tween lines using the Tweener_Apply command.\n");
                }
                catch (Exception e)
                {
                    RhinoApp.WriteLine("Tweener could not start: " + e.Message);
                }
                // Reached after success and after a caught exception alike, so the lock is always
                // released when the build ends.
                TweenerPlugIn.TweenerLocked = false;
                TweenerPlugIn.trc.Enabled = false;
            });

            // Pushes the current projection onto the viewport's view stack so a previous-view
            // action can restore it.
            doc.Views.ActiveView.ActiveViewport.PushViewProjection();
            doc.Views.ActiveView.ActiveViewport.ConstructionGridVisible = false;
            // A tag of true means the first undo hides the new tween.
            doc.AddCustomUndoEvent("TweenerUndoStart", OnUndoStart, true);
            return Result.Success;
        }

        /// <summary>
        /// The tag flips on each call. True hides the tween and registers again with false. False
        /// tries UnHide and, on success, registers again with true. If UnHide fails, no event is
        /// added and the undo chain ends.
        /// </summary>
        private void OnUndoStart(object? sender, CustomUndoEventArgs e)
        {
            const bool enabled = true;
            var disabled = !enabled;

            if (TweenerPlugIn.TweenerLocked)
            {
                RhinoApp.WriteLine("Tweener operation in progress. Cannot undo.");
                return;
            }

            if (TweenerPlugIn.Tw == null || !TweenerPlugIn.Tw.IsValid)
            {
                RhinoApp.WriteLine("No tweener active. Couldn't undo your last tweening operation.");
                return;
            }

            // Every registration in this class passes a bool, so this unboxing matches.
            if ((bool)e.Tag)
            {
                TweenerPlugIn.Tw.Hide();
                RhinoApp.WriteLine("Tweener_Start successfully undone.");
                e.Document.AddCustomUndoEvent("TweenerUndoStart", OnUndoStart, disabled);
                return;
            }

            if (TweenerPlugIn.Tw.UnHide())
            {
                RhinoApp.WriteLine("TweenerStart successfully redone.");
                e.Document.AddCustomUndoEvent("TweenerUndoStart", OnUndoStart, enabled);
                return;
            }

            RhinoApp.WriteLine("Could not redo TweenerStart ... no active tweening region found anymore.");
        }
        /// <summary>
        /// Both limits compare the same folder-path hash against one fixed value. A match gives 10
        /// quality levels and 40 curves, otherwise 9 and 10. Each is computed once, when the class
        /// is first used.
        /// </summary>
        private static readonly int maxqual = CalculateHash(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)) == 9272918561472470193ul ? 10 : 9;
        private static readonly int maxncurves = CalculateHash(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)) == 9272918561472470193ul ? 40 : 10;
    }
}
