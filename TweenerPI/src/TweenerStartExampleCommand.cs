/*
 * Builds a fixed demonstration tween without asking for input. It adds a rectangle and two small
 * circles to the document. It builds a TweenRegion from them on the calling thread, using quality
 * 2, smoothness 6 and 14 curves. It then frames the rectangle in a shaded plan view. The same
 * expiry, active-tween and scripted-run checks as the interactive start come first.
 * OnUndoStartExample toggles the region's visibility with the same true/false tag scheme.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using Tweener;

namespace TweenerPI
{
    [System.Runtime.InteropServices.Guid("05c723b8-0b91-41af-9e4d-bb90d8af5cd6")]
    public class TweenerStartExampleCommand : Command
    {
        public override string EnglishName => "Tweener_StartExample";

        protected override string CommandContextHelpUrl => "https://tweener-maker.example/Tweeners";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {

            if (TweenerG.Expired == true)
            {
                RhinoApp.WriteLine(TweenerG.Li.Item2!);
                return Result.Nothing;
            }
            RhinoApp.WriteLine("Running TweenerStartExample .... .");

            if (TweenerPlugIn.Tw != null)
            {
                if (TweenerPlugIn.TweenerLocked || (TweenerPlugIn.Tw.IsValid && !TweenerPlugIn.Tw.Hidden))
                {
                    RhinoApp.WriteLine("A tweening operation is already in progress. Please end the preceding one with the TweenConclude command first.");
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
                RhinoApp.WriteLine("The trial version of the Tweener cannot be called from inside a script. Please contact licensing@tweener-maker.example for a perpetual license. Aborting.");
                return Result.Failure;
            }

            // Unlike the interactive start, the region is built synchronously, so the lock is held
            // only while this method runs.
            TweenerPlugIn.TweenerLocked = true;
            TweenerPlugIn.trc.Enabled = true;

            // The rectangle spans x 0..10 and y 0..4. The circle at (0.5, 2) with radius 0.4
            // covers x 0.1..0.9. The circle at (7, 0.5) with radius 0.2 covers y 0.3..0.7. Both
            // lie strictly inside, touching neither the rectangle nor each other.
            var re0 = new Rectangle3d(Plane.WorldXY, new Interval(0, 10), new Interval(0, 4));
            var nc0id = doc.Objects.Add(re0.ToPolyline().ToPolylineCurve()); //outer curve is being tweened from
            var Ci = new Circle(Plane.WorldXY, new Point3d(0.5, 2, 0), 0.4);
            var Cim = new Circle(Plane.WorldXY, new Point3d(7, 0.5, 0), 0.2);
            var cirid0 = doc.Objects.Add(Ci.ToNurbsCurve());
            var cirid1 = doc.Objects.Add(Cim.ToNurbsCurve());

            // Geometry is read back from the added document objects. rucurves and rucurvesg share
            // index order, so each inner curve stays paired with its guid.
            var nc0 = doc.Objects.Find(nc0id);

            var rucurves = new Curve[]
            {
                doc.Objects.Find(cirid0).Geometry as Curve,
                doc.Objects.Find(cirid1).Geometry as Curve,
            };
            var rucurvesg = new Guid[] { cirid0, cirid1 };

            var quality = 2;
            var smoothness = 6;
            var nrCurves = 14;

            TweenerPlugIn.Tw = new TweenRegion(nc0.Geometry as Curve, nc0id, rucurves, rucurvesg, doc, PlugIn, quality, smoothness, nrCurves);
            RhinoApp.WriteLine("The tweener example has sucessfully started.");
            RhinoApp.WriteLine("Now try to subdivide the curves with the Tweener_SetTexture command");
            RhinoApp.WriteLine(" - or to control your tween curves using the Tweener_AddControl command.");
            RhinoApp.WriteLine("- or the Tweener_FishEye command.");
            RhinoApp.WriteLine("When you are satisfied with the result, export the gradient and/or tween lines using the Tweener_Apply command.");

            TweenerPlugIn.TweenerLocked = false;
            TweenerPlugIn.trc.Enabled = false;

            doc.Views.ActiveView.ActiveViewport.PushViewProjection();
            // The view is set twice. First it centres on (5, 2, 0), the rectangle's centre. After
            // the display mode change it is set again from the bounding box centre, which is the
            // same point.
            doc.Views.ActiveView.ActiveViewport.SetToPlanView(new Point3d(5, 2, 0), new Vector3d(1, 0, 0), new Vector3d(0, 1, 0), false);
            doc.Views.ActiveView.ActiveViewport.SetCameraTarget(new Point3d(5, 2, 0), true);
            doc.Views.ActiveView.ActiveViewport.ZoomBoundingBox(re0.BoundingBox);
            doc.Views.ActiveView.ActiveViewport.ConstructionGridVisible = false;

            //Display in shaded mode, for tweening
            // Get reference to the display mode description using its name, not the label
            var md = DisplayModeDescription.FindByName("Shaded");
            if (md == null)
            {
                RhinoApp.WriteLine("None of your display modes is shaded. Please run the tweener in a shaded display.");
            }
            else
            {
                RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.DisplayMode = md;
            }
            var bb = re0.ToPolyline().ToPolylineCurve().GetBoundingBox(false);
            doc.Views.ActiveView.ActiveViewport.SetToPlanView(bb.Center, new Vector3d(1, 0, 0), new Vector3d(0, 1, 0), false);
            doc.Views.ActiveView.ActiveViewport.SetCameraTarget(bb.Center, true);
            doc.Views.ActiveView.ActiveViewport.ZoomBoundingBox(bb);
            doc.Views.Redraw();

            // A tag of true means the first undo hides the example region.
            doc.AddCustomUndoEvent("TweenerUndoStartExample", OnUndoStartExample, true);
            Atoms.atoms.Add(new Atom(TweenerPlugIn.Tw.ABM2.Vertices.Count, GetType().Name));
            return Result.Success;
        }

        /// <summary>
        /// Works like the interactive start's undo. True hides and registers again with false.
        /// False unhides, and registers again with true only if UnHide succeeds.
        /// </summary>
        private void OnUndoStartExample(object? sender, CustomUndoEventArgs e)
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
            if ((bool)e.Tag)
            {
                TweenerPlugIn.Tw.Hide();
                RhinoApp.WriteLine("TweenerStartExample successfully undone.");
                e.Document.AddCustomUndoEvent("TweenerUndoStartExample", OnUndoStartExample, disabled);
                return;
            }

            // A failed UnHide adds no new undo event, so further undo or redo steps no longer
            // reach this handler.
            if (!TweenerPlugIn.Tw.UnHide())
            {
                RhinoApp.WriteLine("Could not redo TweenerStart ... no active tweening region found anymore.");
                return;
            }

            RhinoApp.WriteLine("TweenerStartExample successfully redone.");
            e.Document.AddCustomUndoEvent("TweenerUndoStartExample", OnUndoStartExample, enabled);
            return;
        }
    }
}
