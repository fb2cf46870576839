/*
 * Lets the user drag a Gaussian bump over the tweener's density values rho with its centre picked
 * on the mesh ABM2 itself. Distance is measured in 3D, and the preview shows a sphere. The command
 * flow, the undo copy and the escape restore follow the planar fish-eye command, but the radius
 * and strength statics here are separate. A shift-drag sets only the radius, as the squared
 * distance from where shift went down. The undo handler registers the current values for redo
 * before writing back the stored copy.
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
    public class TweenerFishEyeOnMeshCommand : Command
    {
        /// <summary>
        /// Squared bump radius, separate from the planar command's; it is set from Scale on first
        /// use and after that only by a shift-drag.
        /// </summary>
        static double FeBwSq = -1; // compute the default once
        /// <summary>
        /// Strength multiplier; no code in this class changes it from 1, so its sign, and with it
        /// the purple sphere, stays fixed.
        /// </summary>
        static double userfactor = 1;

        /// <summary>
        /// Bump centre with full XYZ, since picks lie on the mesh.
        /// </summary>
        static Point3f pf;

        public TweenerFishEyeOnMeshCommand() { }

        public override string EnglishName => "Tweener_FishEyeOnMesh";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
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

            // Built before the Shaded check, so its constructor has already copied rho even if the
            // command then fails.
            GetBasePointP go = new GetBasePointP();

            DisplayModeDescription tds = DisplayModeDescription.FindByName("Shaded");
            if (tds is null)
            {
                RhinoApp.WriteLine("None of your display modes are shaded. We need a shaded display mode for fish eye tweening.");
                return Result.Failure;
            }

            RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.DisplayMode = tds;

            TweenerPlugIn.Tw.DisableMeshConduit();
            double[] rho0 = new double[TweenerPlugIn.Tw.rho.Length];
            TweenerPlugIn.Tw.rho.CopyTo(rho0, 0);
            // The undo copy is registered before the pick, so an escaped run also leaves an undo
            // step that restores the same values.
            doc.AddCustomUndoEvent("TweenerUndoFishEye", OnUndoFishEye, rho0);

            var tr = new TweenerRunningConduit("Hold the shift key to set fish eye size and intensity")
            {
                Enabled = true
            };

            // Blocks until a pick or an escape; on success, the preview left in rho by the last
            // mouse move becomes the result.
            GetResult res = go.Get(true);
            if (go.CommandResult() != Result.Success)
            {
                RhinoApp.WriteLine("Escaped from Tweener_FishEye");
                // Escape: restore the saved copy, rebuild field and isolines, then turn the mesh
                // conduit on again and remove the overlay.
                Array.Copy(rho0, TweenerPlugIn.Tw.rho, TweenerPlugIn.Tw.rho.Length);
                TweenerPlugIn.Tw.BoundaryToScalarField();
                (TweenerPlugIn.Tw as TweenRegion)?.CommitScalarFieldToIsolines(5);
                TweenerPlugIn.Tw.EnableMeshConduit();
                tr.Enabled = false;
                tr = null;
                RhinoDoc.ActiveDoc.Views.Redraw();
                // Lets the queued redraw be processed before returning.
                RhinoApp.Wait();
                return go.CommandResult();
            }
            // enter here upon successful completion
            
            go = null;
            tr.Enabled = false;

            (TweenerPlugIn.Tw as TweenRegion)?.CommitScalarFieldToIsolines(5);
            TweenerPlugIn.Tw.EnableMeshConduit();


            // Records the mesh vertex count and the command's type name in the Atoms list.
            Atoms.atoms.Add(
                new Atom(
                    TweenerPlugIn.Tw.ABM2.Vertices.Count,
                    GetType().Name
                )
            );
            return Result.Success;
        }

        internal class GetBasePointP : GetPoint
        {
            readonly DisplayMaterial m_material = new DisplayMaterial();
            readonly double[] rho0;
            readonly double factor;
            bool shiftdown;
            Point3d anchor;

            public GetBasePointP()
            {
                if (FeBwSq < 0)
                {
                    // Example: Scale 100 gives a radius of 5 and FeBwSq 25.
                    FeBwSq = Math.Pow(TweenerPlugIn.Tw.Scale / 20.0, 2);
                }

                // we know that the scalar field is not updated
                rho0 = new double[TweenerPlugIn.Tw.rho.Length];
                TweenerPlugIn.Tw.rho.CopyTo(rho0, 0);
                DynamicDrawColor = System.Drawing.Color.MediumPurple;

                // Fixed for this getter's lifetime; later radius changes do not update it.
                factor = TweenerPlugIn.Tw.gaugeRhoScale(FeBwSq, userfactor) / 120.0;
                Constrain(TweenerPlugIn.Tw.ABM2, true);
            }

            protected override void OnDynamicDraw(GetPointDrawEventArgs e)
            {
                base.OnDynamicDraw(e);
                e.Display.DrawMeshFalseColors(TweenerPlugIn.Tw.ABM2);
                // The sphere's radius is the bump radius, the distance at which the change falls
                // to about 37% of its centre value.
                double r = Math.Sqrt(FeBwSq);
                Sphere sph = new Sphere(e.CurrentPoint, r);
                Color fe_c = userfactor > 0 ? Color.Purple : Color.Blue;
                e.Display.DrawSphere(sph, fe_c);
            }

            protected override void OnMouseMove(GetPointMouseEventArgs e)
            {
                base.OnMouseMove(e);
                if (e.ShiftKeyDown)
                {
                    if (shiftdown == false)
                    {
                        // The anchor is the point where shift goes down, so the radius grows with
                        // the drag distance from there.
                        anchor = new Point3d(e.Point);
                        shiftdown = true;
                    }
                    // A zero distance keeps the last radius, so the exponent below never divides by
                    // zero.
                    if (anchor.DistanceToSquared(e.Point) > 0) FeBwSq = anchor.DistanceToSquared(e.Point);
                }
                else
                {
                    // Releasing shift lets the next press set a fresh anchor.
                    shiftdown = false;
                }

                // Written before the loop starts, so every vertex in this move uses the same
                // centre.
                pf = new Point3f((float)e.Point.X, (float)e.Point.Y, (float)e.Point.Z);

                // Abandons the update when the mouse has already moved on.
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
                    double z2 = (pt.Z - pf.Z);

                    // A vertex one radius away gets exp(-1), about 37% of the centre change
                    // 5*userfactor*factor; at two radii it gets exp(-4), under 2%.
                    TweenerPlugIn.Tw.rho[i] = rho0[i] - 5.0 * userfactor * factor * Math.Exp(-(x2 * x2 + y2 * y2 + z2 * z2) / FeBwSq);
                });

                // Checked again before the field rebuild.
                if (InterruptMouseMove()) return;

                // Rebuilds the field from rho for the false-colour preview; isolines are committed
                // only when the command ends.
                TweenerPlugIn.Tw.BoundaryToScalarField();
            }
        }

        /// <summary>
        /// Swaps the stored and current rho and rebuilds the field and isolines; it does nothing
        /// while a tweener operation is locked or no tweener is active.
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

            double[] rho0 = new double[TweenerPlugIn.Tw.rho.Length];
            TweenerPlugIn.Tw.rho.CopyTo(rho0, 0);
            // Registering the current values under the same handler lets this undo be reversed
            // again.
            e.Document.AddCustomUndoEvent("TweenerUndoFishEye", OnUndoFishEye, rho0);

            double[] rho00 = (e.Tag as double[])!;
            tr.DisableMeshConduit();
            // CopyTo needs the stored copy to be no longer than rho; a longer one makes it throw
            // before any value is written.
            rho00.CopyTo(TweenerPlugIn.Tw.rho, 0);
            TweenerPlugIn.Tw.BoundaryToScalarField();
            (TweenerPlugIn.Tw as TweenRegion)?.CommitScalarFieldToIsolines(5);
            tr.EnableMeshConduit();
        }
    }
}
