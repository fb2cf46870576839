/*
 * Lets the user drag a Gaussian bump over the tweener's density values rho in the world XY plane,
 * previews the changed scalar field live, and keeps the last preview when a point is picked.
 * RunCommand checks the tweener state, saves a copy of rho for undo, switches the view to Shaded
 * and hands control to the nested point getter. Each mouse move in the getter rewrites rho from
 * its own saved copy and rebuilds the field. The squared radius and the strength are static, so
 * they carry over between runs, and a shift-drag changes both. Escape puts the saved copy back;
 * the undo handler swaps the stored and current rho.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Drawing;
using System.Threading.Tasks;
using Tweener;

namespace TweenerPI
{
    public class TweenerFishEyeCommand : Command
    {
        /// <summary>
        /// Squared bump radius. It is negative until the first getter sets it from the tweener's
        /// Scale, and after that only a shift-drag changes it.
        /// </summary>
        static double FeBwSq = -1; // compute the default once
        /// <summary>
        /// Signed strength multiplier: its sign flips the direction of the change and the preview
        /// colour (purple when positive, blue otherwise), and a shift-drag sets it from the
        /// vertical drag.
        /// </summary>
        static double userfactor = 1;

        /// <summary>
        /// Bump centre read by the parallel loop; it is written before that loop starts on each
        /// mouse move, and its Z is always 0.
        /// </summary>
        static Point3f pf;

        public TweenerFishEyeCommand() { }

        public override string EnglishName => "Tweener_FishEye";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // When TweenerG reports Expired, the message held in TweenerG.Li is printed instead of
            // running the command.
            if (TweenerG.Expired == true)
            {
                RhinoApp.WriteLine(TweenerG.Li.Item2);
                return Result.Nothing;
            }

            if (TweenerPlugIn.Tw == null || !TweenerPlugIn.Tw.IsValid || TweenerPlugIn.Tw.Hidden)
            {
                RhinoApp.WriteLine("The tweener has not yet started, or was already concluded.");
                RhinoApp.WriteLine("Please either start a new Tweener with the Tweener_Start command, or undo your Tweener_Apply first.");
                return Result.Nothing;
            }

            if (TweenerPlugIn.TweenerLocked == true)
            {
                RhinoApp.WriteLine("Tweener operation in progress. Wait until it finishes.");
                return Result.Failure;
            }

            // The getter is built before the Shaded check, so its constructor has already copied
            // rho, and may have set the default radius, even when the command then fails.
            GetBasePointP go = new GetBasePointP();

            DisplayModeDescription tds = DisplayModeDescription.FindByName("Shaded");
            if (tds is null)
            {
                RhinoApp.WriteLine("None of your display modes are shaded. We need a shaded display mode for fish eye tweening.");
                return Result.Failure;
            }

            // Only the active viewport is switched; other views keep their display mode.
            RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.DisplayMode = tds;

            // The mesh conduit stays off while the picker draws the mesh itself; both exit paths
            // re-enable it.
            TweenerPlugIn.Tw.DisableMeshConduit();
            double[] rho0 = new double[TweenerPlugIn.Tw.rho.Length];
            TweenerPlugIn.Tw.rho.CopyTo(rho0, 0);
            // The undo event gets a copy taken before any preview, so undo restores rho as it was
            // before this command. It is added before the pick, so an escaped run also leaves an
            // undo step, and that step restores the same values.
            doc.AddCustomUndoEvent("TweenerUndoFishEye", OnUndoFishEye, rho0);

            // The overlay text stays on screen until tr is disabled on either exit path.
            var tr = new TweenerRunningConduit("Hold the shift key to set fish eye size and intensity")
            {
                Enabled = true
            };

            // Get(true) blocks until a pick or an escape; OnMouseMove runs during it and leaves
            // rho holding the last preview.
            GetResult res = go.Get(true);
            if (go.CommandResult() != Result.Success)
            {
                RhinoApp.WriteLine("Escaped from Tweener_FishEye");
                // Escape: put the saved copy back, rebuild the field and the isolines from it,
                // then turn the mesh conduit on again and remove the overlay.
                Array.Copy(rho0, TweenerPlugIn.Tw.rho, TweenerPlugIn.Tw.rho.Length);
                TweenerPlugIn.Tw.BoundaryToScalarField();
                (TweenerPlugIn.Tw as TweenRegion)?.CommitScalarFieldToIsolines(5);
                TweenerPlugIn.Tw.EnableMeshConduit();
                tr.Enabled = false;
                tr = null;
                RhinoDoc.ActiveDoc.Views.Redraw();
                // Lets the queued redraw be processed before the command returns.
                RhinoApp.Wait();
                return go.CommandResult();
            }

            // enter here upon successful completion

            go = null;
            // The last preview from OnMouseMove is kept as the result; the isolines are committed
            // and the mesh shown again.
            tr.Enabled = false;

            (TweenerPlugIn.Tw as TweenRegion)?.CommitScalarFieldToIsolines(5);
            TweenerPlugIn.Tw.EnableMeshConduit();


            // Records the mesh vertex count together with the command's type name in the shared
            // Atoms list.
            Atoms.atoms.Add(
                new Atom(
                    TweenerPlugIn.Tw.ABM2.Vertices.Count,
                    GetType().Name
                )
            );
            return Result.Success;
        }

        /// <summary>
        /// Point getter constrained to world XY. Its mouse moves recompute rho for each affected
        /// vertex from the copy taken at construction, so successive moves never add up.
        /// </summary>
        internal class GetBasePointP : GetPoint
        {
            /// <summary>
            /// Copy of rho at construction; every preview starts from it.
            /// </summary>
            readonly double[] rho0;
            /// <summary>
            /// Strength scale from gaugeRhoScale for the radius and userfactor at construction,
            /// divided by 120. Later shift-drags change userfactor and FeBwSq but not this value.
            /// </summary>
            readonly double factor;
            bool shiftdown;
            Point3d anchor;
            System.Drawing.Point anchorwp;
            public GetBasePointP()
            {
                if (FeBwSq < 0)
                {
                    // Example: Scale 100 gives a radius of 100/20 = 5 and FeBwSq 25.
                    FeBwSq = Math.Pow(TweenerPlugIn.Tw.Scale / 20.0, 2);
                }

                // we know that the scalar field is not updated
                rho0 = new double[TweenerPlugIn.Tw.rho.Length];
                TweenerPlugIn.Tw.rho.CopyTo(rho0, 0);
                DynamicDrawColor = System.Drawing.Color.MediumPurple;

                factor = TweenerPlugIn.Tw.gaugeRhoScale(FeBwSq, userfactor) / 120.0;
                // Picks are held to world XY, so the bump centre lies in that plane.
                Constrain(Plane.WorldXY, true);
            }

            protected override void OnDynamicDraw(GetPointDrawEventArgs e)
            {
                base.OnDynamicDraw(e);
                e.Display.DrawMeshFalseColors(TweenerPlugIn.Tw.ABM2);
                // The drawn cylinder is a gauge: its radius is the bump radius and its height is
                // userfactor*Scale/5. For example, Scale 100 and userfactor 1 give a height of 20.
                double height = userfactor * TweenerPlugIn.Tw.Scale / 5.0;
                double r = FeBwSq > 0 ? Math.Sqrt(FeBwSq) : 0.0;

                // A zero radius or height would give a degenerate cylinder, so nothing is drawn
                // then.
                if (r > 0 && Math.Abs(height) > 0)
                {
                    Circle c = new Circle(e.CurrentPoint, r);
                    Cylinder cy = new Cylinder(c, height);
                    Color fe_c = userfactor > 0 ? Color.Purple : Color.Blue;
                    e.Display.DrawCylinder(cy, fe_c);
                }


                // While shift is held, a diagonal from the anchor to the cursor and the four sides
                // of the axis-aligned box between them show the drag that sets radius and
                // strength.
                if (shiftdown == true)
                {
                    Line ahz = new Line(anchor, anchor + new Vector3d(0, e.CurrentPoint.Y - anchor.Y, 0));
                    Line azh = new Line(anchor, anchor + new Vector3d(e.CurrentPoint.X - anchor.X, 0, 0));
                    Line azbz = new Line(anchor + new Vector3d(0, e.CurrentPoint.Y - anchor.Y, 0),
                                        anchor + new Vector3d(e.CurrentPoint.X - anchor.X, e.CurrentPoint.Y - anchor.Y, 0));
                    Line bza = new Line(anchor + new Vector3d(e.CurrentPoint.X - anchor.X, 0, 0),
                                        anchor + new Vector3d(e.CurrentPoint.X - anchor.X, e.CurrentPoint.Y - anchor.Y, 0));
                    e.Display.DrawLine(anchor, e.CurrentPoint, Color.Purple, 2);
                    e.Display.DrawLine(ahz, Color.Purple, 2);
                    e.Display.DrawLine(azh, Color.Purple, 2);
                    e.Display.DrawLine(azbz, Color.Purple, 2);
                    e.Display.DrawLine(bza, Color.Purple, 2);
                }
            }

            protected override void OnMouseMove(GetPointMouseEventArgs e)
            {
                base.OnMouseMove(e);
                if (e.ShiftKeyDown)
                {
                    if (shiftdown == false)
                    {
                        // The anchor is placed so that the current values come out again at the
                        // moment shift goes down. Example: with Scale 100, FeBwSq 25 and
                        // userfactor 1 the anchor is 5 left and 20 below the cursor, and the two
                        // assignments below give back 25 and 1.
                        anchor = new Point3d(e.Point.X - Math.Sqrt(FeBwSq),
                            e.Point.Y - userfactor * TweenerPlugIn.Tw.Scale / 5.0, 0);
                        anchorwp = e.WindowPoint;
                        shiftdown = true;
                    }
                    // At the anchor's X the last radius is kept, so the Gaussian never divides by zero.
                    if (e.Point.X != anchor.X) FeBwSq = Math.Pow(e.Point.X - anchor.X, 2);
                    // The inverse of the cylinder height: a drag of Scale/5 above the anchor gives
                    // userfactor 1, and a drag below it gives negative values.
                    userfactor = (e.Point.Y - anchor.Y) / TweenerPlugIn.Tw.Scale * 5;
                }
                else
                {
                    shiftdown = false;
                }
                pf = new Point3f((float)e.Point.X, (float)e.Point.Y, 0.0f);

                // Abandons the update when the mouse has already moved on, so stale positions skip
                // the costly work.
                if (InterruptMouseMove()) return;

                // efficient to get boundary plc in the state we have ABM2:
                int[] map1 = TweenerPlugIn.Tw.ABM2boundin2boundplcin1; // easier for pns this way

                Parallel.For(0, TweenerPlugIn.Tw.ABM2.Vertices.Count, i =>
                {
                    // Vertices whose map1 entry is 0 or more are skipped and keep their values.
                    if (map1[i] >= 0) return;
                    Point3f pt = TweenerPlugIn.Tw.ABM2.Vertices[i];

                    double x2 = (pt.X - pf.X);
                    double y2 = (pt.Y - pf.Y);

                    // Gaussian bump: at the centre the change is 5*userfactor*factor, and it falls
                    // to about 37% of that at a distance equal to the radius.
                    TweenerPlugIn.Tw.rho[i] = rho0[i] - 5.0 * userfactor * factor * Math.Exp(-(x2 * x2 + y2 * y2) / FeBwSq);
                });

                // Checked again before the field rebuild, the other costly step.
                if (InterruptMouseMove()) return;

                // Rebuilds the scalar field from rho so the false-colour mesh in OnDynamicDraw
                // shows the preview; isolines are committed only when the command ends.
                TweenerPlugIn.Tw.BoundaryToScalarField();
            }
        }

        /// <summary>
        /// Swaps the stored and current rho. The current values are first registered as a new undo
        /// event under the same handler, so the step can be reversed again; then the stored values
        /// are written and the field and isolines rebuilt.
        /// </summary>
        private void OnUndoFishEye(object sender, CustomUndoEventArgs e)
        {
            // This function is called when the user wants to undo a fish eye tween.
            if (TweenerPlugIn.TweenerLocked == true)
            {
                RhinoApp.WriteLine("Tweener operation in progress. Cannot undo.");
                return;
            }
            if (TweenerPlugIn.Tw == null || !TweenerPlugIn.Tw.IsValid || TweenerPlugIn.Tw.Hidden)
            {
                RhinoApp.WriteLine("No tweener active. Couldn't undo your last tweening operation.");
                return;
            }
            var tr = TweenerPlugIn.Tw;

            double[] rho00 = (e.Tag as double[])!;
            // A stored copy from a tweener with another vertex count cannot be applied; it is
            // checked before anything changes or a redo step is registered.
            if (rho00.Length != TweenerPlugIn.Tw.rho.Length)
            {
                return;
            }

            double[] rho0 = new double[TweenerPlugIn.Tw.rho.Length];
            TweenerPlugIn.Tw.rho.CopyTo(rho0, 0);
            e.Document.AddCustomUndoEvent("TweenerUndoFishEye", OnUndoFishEye, rho0);

            // The conduit is off while rho and the field change, and is back on after the isolines
            // are committed.
            tr.DisableMeshConduit();

            rho00.CopyTo(TweenerPlugIn.Tw.rho, 0);
            TweenerPlugIn.Tw.BoundaryToScalarField();
            (TweenerPlugIn.Tw as TweenRegion)?.CommitScalarFieldToIsolines(5);
            tr.EnableMeshConduit();
        }
    }
}
