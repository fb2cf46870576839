/*
 * Implements the Tweener_AddControl Rhino command, which lets the user drag a vertical handle to
 * add a weighted offset to the per-vertex values of one boundary component of the active planar
 * tween region. RunCommand first checks the plug-in state. It then uses GetBasePoint to pick a
 * point in the world XY plane, finds the nearest planar curve and boundary polyline, optionally
 * flies the camera there, and hands off to AddControlGetPoint. Each mouse move in that picker
 * rebuilds the values from the snapshot vals0 plus a falloff summand and pushes them into
 * TweenerPlugIn.Tw, so the preview updates live. Escape restores vals0, while success commits
 * isolines and registers an undo event holding the pre-edit boundaries.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using static Tweener.Atom;
using static Tweener.Atoms;

namespace TweenerPI
{
    public class TweenerAddControl : Command
    {
        public TweenerAddControl()
        {
        }

        public override string EnglishName
        {
            get { return "Tweener_AddControl"; }
        }

        /// <summary>
        /// Static, so the animation choice carries over from one run of the command to the next
        /// within the session.
        /// </summary>
        static OptionToggle animToggle = new OptionToggle(true, "CameraAnimationOff", "CameraAnimationOn");
        /// <summary>
        /// Selects the falloff shape that AddControlGetPoint.OnMouseMove uses to spread the dragged
        /// height along the boundary.
        /// </summary>
        internal enum Weighttype { Rectangle, Gaussian, Triangle, Constant, Cauchy, Sinc }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // When TweenerG.Expired is set, the message from TweenerG is printed and the command
            // stops without touching the document.
            if (Tweener.TweenerG.Expired == true)
            {
                RhinoApp.WriteLine(Tweener.TweenerG.Li.Item2);
                return Result.Nothing;
            }

            // Only a TweenRegion can be edited here, because the control is defined by a height
            // above a planar boundary.
            if (TweenerPlugIn.Tw is not Tweener.TweenRegion tweenRegion)
            {
                RhinoApp.WriteLine("So far, we can only add controls on planar (2D) tween regions.");
                return Result.Failure;
            }
            if (TweenerPlugIn.Tw == null || TweenerPlugIn.Tw.IsValid == false || TweenerPlugIn.Tw.Hidden == true)
            {
                RhinoApp.WriteLine("The tweener has not yet started, or was already concluded.");
                RhinoApp.WriteLine("Please either start a new Tweener with the TweenerStart command, or undo your Tweener_Apply first.");
                return Result.Nothing;
            }
            // Editing while another Tweener operation holds the lock would change boundary values
            // underneath it, so the command refuses.
            if (TweenerPlugIn.TweenerLocked == true)
            {
                RhinoApp.WriteLine("Tweener operation in progress. Wait until it finishes and then add more controls.");
                return Result.Failure;
            }

            // The mode is looked up by its name, and a null result means no mode of that name
            // exists.
            DisplayModeDescription shade_mode = DisplayModeDescription.FindByName("Shaded");
            if (shade_mode == null)
            {
                RhinoApp.WriteLine("None of your display modes is shaded. Need a shaded display mode for adding tweener controls.");
                return Result.Failure;
            }

            // Get boundary curve to work with
            GetBasePoint gp = new GetBasePoint();
            gp.SetCommandPrompt("Select the input boundary curve you want to use for controlling the tween curves.");
            // Picking an option returns GetResult.Option instead of a point, so the loop below
            // re-prompts until a point or some other result arrives.
            int typeOption = gp.AddOptionEnumList("Controltype", Weighttype.Gaussian);
            int animOption = gp.AddOptionToggle("Animation", ref animToggle);
            Weighttype how = Weighttype.Gaussian;
            bool anim = animToggle.CurrentValue;
            while (true)
            {
                GetResult res = gp.Get();
                // Cancel or another non-success result ends the command with that same result.
                if (gp.CommandResult() != Result.Success) return gp.CommandResult();
                if (res == GetResult.Point) { gp.Point(); break; }
                else if (res != GetResult.Option) break;
                else
                {
                    if (gp.OptionIndex() == typeOption) how = gp.GetSelectedEnumValue<Weighttype>();
                    if (gp.OptionIndex() == animOption) anim = animToggle.CurrentValue;
                }
            }
            Point3d basePoint = gp.Point();
            // An exit through a non-option, non-point result leaves the point invalid, which is
            // treated as a cancel.
            if (basePoint.IsValid == false) return Result.Cancel;

            // Map the 3d input point onto a planar curve on the boundary of the current tween region.

            Curve closestPlanarCurve = null;
            // Squared distances are compared, which avoids square roots and gives the same nearest
            // curve.
            double closestHor = double.PositiveInfinity;
            Point3d closestHorPoint = new Point3d();
            Vector3d closestTan = new Vector3d();
            // Keeps the curve whose closest point is nearest the pick, together with that point
            // and the unit tangent there, for positioning the picker and the camera.
            foreach (Curve curve in tweenRegion.planarCurvesUnordered)
            {
                curve.ClosestPoint(basePoint, out double par);
                Point3d point = curve.PointAt(par);
                double hor = point.DistanceToSquared(basePoint);
                if (hor < closestHor)
                {
                    closestPlanarCurve = curve;
                    closestHor = hor;
                    closestHorPoint = point;
                    closestTan = curve.TangentAt(par);
                }
            }
            // The boundary component edited is the one nearest the picked point, typed or clicked.
            int index1 = Enumerable.Range(0, tweenRegion.BoundaryPolylines.Length).OrderBy(i =>
                tweenRegion.BoundaryPolylines[i].Item1[tweenRegion.BoundaryPolylines[i].Item1.ClosestIndex(basePoint)].DistanceToSquared(basePoint)).First();
            // Rotating the tangent by 90 degrees about world Z gives the in-plane normal to the
            // curve at the picked point.
            Vector3d closestRotTan = closestTan;
            closestRotTan.Rotate(Math.PI / 2, new Vector3d(0, 0, 1));

            // Go to shaded display mode (curves need to be red), optionally animate.
            doc.Views.ActiveView.ActiveViewport.DisplayMode = shade_mode;

            // Perspective projections give better depth percepetion for moving control point
            doc.Views.ActiveView.ActiveViewport.ChangeToPerspectiveProjection(false, 35);

            double tscale = TweenerPlugIn.Tw.Scale;

            if (anim) 
            {
                Point3d from = doc.Views.ActiveView.ActiveViewport.CameraLocation;

                // Top view seems best, targeted slightly horizontally off.
                Point3d to = closestHorPoint + tscale * (new Vector3d(0, 0, 1) - closestRotTan);
                Vector3d fromdir = doc.Views.ActiveView.ActiveViewport.CameraDirection;
                int numRedraws = 100; // 100 seems a good trade-off between quality and performance.
                double nminus1 = numRedraws - 1;
                for (int count = 0; count < numRedraws; count++)
                {
                    // f = sin²(count/99 · π/2) eases from 0 at count 0 to 1 at count 99, passing
                    // 0.5 midway, so the flight starts and stops smoothly.
                    double f = Math.Pow(Math.Sin(count / nminus1 * Math.PI / 2), 2);
                    Point3d loc = f * to + (1 - f) * from;
                    doc.Views.ActiveView.ActiveViewport.SetCameraLocation(loc, false);
                    // The direction blends from the starting view direction toward the picked
                    // point, so the final frame aims straight at it.
                    Vector3d newDir = f * (closestHorPoint - loc) + (1 - f) * fromdir;
                    if (newDir.Length < 1e-8) continue; // New direction becomes parallel -> camera viewpoint location needs to be moved.
                    newDir.Unitize();
                    doc.Views.ActiveView.ActiveViewport.SetCameraDirection(newDir, true);
                    doc.Views.Redraw();
                    RhinoApp.Wait();
                }
            }
            RhinoApp.Write("Tweener needed to change your active viewport to perspective projection and shaded display mode.");

            // The picker copies the component's current values into vals0 at construction, before
            // any mouse move changes them, so this is the state that cancel and undo return to.
            AddControlGetPoint getPointConduit = new AddControlGetPoint(closestPlanarCurve, closestHorPoint, index1, how);
            getPointConduit.SetCommandPrompt("Add a boundary weight control function to guide your tween curves.");
            getPointConduit.DynamicDrawColor = Color.HotPink;
            getPointConduit.DrawLineFromPoint(closestHorPoint, true);
            // The region's own conduits stay off while the picker draws its preview, and are
            // switched back on in both the cancel and success branches.
            tweenRegion.DisableConduits();
            doc.Views.Redraw();
            getPointConduit.Get();
            // Escape puts back the values from before the drag; nothing is committed.
            if (getPointConduit.CommandResult() != Result.Success)
            {
                // Only the edited component was overwritten during the drag, so restoring it and
                // rebuilding the scalar field is enough to undo the preview.
                tweenRegion.SetBoundary(index1, getPointConduit.vals0);
                tweenRegion.BoundaryToScalarField();
                tweenRegion.EnableConduits();
                doc.Views.Redraw();
                return getPointConduit.CommandResult();
            }
            tweenRegion.CommitScalarFieldToIsolines(5);
            tweenRegion.EnableConduits();
            doc.Views.Redraw();
            RhinoApp.WriteLine("Tween control added sucessfully. You can add/adjust more controls by calling the Tweener_AddControl command again.");
            RhinoApp.WriteLine("When you like the tween curves, call the Tweener_Apply command to bake the gradient mesh and/or the tween curves");
            // The undo record holds every component: the pre-edit snapshot for the edited one and
            // current values for the rest, indexed by component.
            List<double[]> list = new List<double[]>(tweenRegion.nboundcomp);
            for(int count = 0; count < tweenRegion.nboundcomp; count ++)
            {
                list.Add(count == index1 ? getPointConduit.vals0 : tweenRegion.GetBoundary(count));
            }
            
            doc.AddCustomUndoEvent("TweenerUndoControl", OnUndoAddControl, list);
            // Records an Atom carrying the vertex count of TweenerPlugIn.Tw.ABM2 and this
            // command's class name.
            atoms.Add(new Tweener.Atom(TweenerPlugIn.Tw.ABM2.Vertices.Count, GetType().Name));
            return Result.Success;
        }
        /// <summary>
        /// Restores the boundaries stored in the event's Tag and rebuilds the scalar field and
        /// isolines from them.
        /// </summary>
        private void OnUndoAddControl(object sender, CustomUndoEventArgs e)
        {
            if (TweenerPlugIn.Tw is not Tweener.TweenRegion tweenRegion)
                return;

            if (TweenerPlugIn.TweenerLocked == true)
            {
                RhinoApp.WriteLine("Tweener operation in progress. Cannot undo.");
                return;
            }
            if (TweenerPlugIn.Tw == null || TweenerPlugIn.Tw.IsValid == false || TweenerPlugIn.Tw.Hidden == true)
            {
                RhinoApp.WriteLine("No tweener active. Couldn't undo your last tweening operation.");
                return;
            }
            Tweener.TweenRegion3 activetweenregion = TweenerPlugIn.Tw;

            // Captures the current boundaries before overwriting them, so the event registered
            // next can swap them back.
            List<double[]> currentBoundaries = new List<double[]>(activetweenregion.BoundaryPolylines.Length);
            for (int count = 0; count < activetweenregion.BoundaryPolylines.Length; count++)
            {
                currentBoundaries.Add(activetweenregion.GetBoundary(count));
            }
            // Registering a custom undo event from inside an undo handler is the RhinoCommon
            // pattern that makes this step redoable with the captured state.
            e.Document.AddCustomUndoEvent("TweenerUndoControl", OnUndoAddControl, currentBoundaries);
            List<double[]> previousBoundaries = (List<double[]>)e.Tag;
            RhinoApp.WriteLine("Going back.");
            tweenRegion.DisableConduits();
            int count2 = 0;
            // Entries are restored in list order, so list position i must match boundary component
            // i.
            foreach(double[] old in previousBoundaries)
            {
                tweenRegion.SetBoundary(count2++, old);
            }
            tweenRegion.BoundaryToScalarField();
            tweenRegion.CommitScalarFieldToIsolines(5);
            // Only the mesh conduit is re-enabled here, not the full set that DisableConduits
            // switched off.
            activetweenregion.EnableMeshConduit();
            e.Document.Views.Redraw();
        }

        /// <summary>
        /// A point picker constrained to the world XY plane that previews a purple line from the
        /// cursor to the nearest boundary vertex of any component.
        /// </summary>
        internal class GetBasePoint : GetPoint
        {
            Point3d chosenPoint;
            public int Index1 { get; private set; }
            public int Index2 { get; private set; }
            Point3d first_point;
            public GetBasePoint()
            {
                MouseMove += OnMouseMove;
                DynamicDraw += OnDynamicDraw;
                this.Constrain(Plane.WorldXY, true);
            }
            void OnDynamicDraw(object sender, GetPointDrawEventArgs e)
            {
                e.Display.DrawLine(chosenPoint, first_point, Color.Purple, 3);
            }
            /// <summary>
            /// Scans every boundary polyline for its vertex nearest the cursor and keeps the
            /// overall nearest as first_point and its component as Index1, while Index2 holds the
            /// vertex index found in the last polyline scanned.
            /// </summary>
            void OnMouseMove(object sender, GetPointMouseEventArgs e)
            {
                chosenPoint = e.Point;
                double closesthor = double.PositiveInfinity;
                Tweener.TweenRegion3 activetweenregion = TweenerPlugIn.Tw;
                int count = 0;
                foreach ((Polyline boundary, bool _) in activetweenregion.BoundaryPolylines)
                {
                    Index2 = boundary.ClosestIndex(chosenPoint);
                    if(Index2 == -1)
                    {
                        // If a polyline yields no closest index, the scan stops and first_point
                        // keeps its value from the previous mouse move.
                        return;
                    }
                    // 2d closest point is taken to be the new base
                    double newhor = boundary[Index2].DistanceToSquared(chosenPoint);
                    if (newhor < closesthor)
                    {
                        Index1 = count;
                        closesthor = newhor;
                        first_point = boundary[Index2];
                    }
                    count++;
                }
                return;
            }
        }

        /// <summary>
        /// The interactive handle picker for one boundary component: its height above the curve
        /// becomes a falloff summand added to the snapshot values vals0 and written into the region
        /// on every mouse move.
        /// </summary>
        internal class AddControlGetPoint : GetPoint
        {
            /// <summary>
            /// The snapshot plus the current summand, the same length as the component's vertex
            /// list.
            /// </summary>
            public double[] Vals { get; private set; }
            
            private readonly int curveindex;
            private readonly Point3d first_point;
            public readonly double[] vals0;
            readonly Weighttype how;
            readonly int Acount;
            public double[] Summand { get; private set; }
            /// <summary>
            /// Preview polyline of the summand laid out along the tangent, one segment between each
            /// pair of consecutive vertices.
            /// </summary>
            public Line[] Summandlines { get; private set; }
            readonly Rhino.Display.DisplayMaterial m_material = new Rhino.Display.DisplayMaterial();
            readonly Vector3d tangentvector;
            readonly Plane tangentplane;
            readonly Mesh ppm;
            readonly double approxPointPerMeter;
            readonly int first_index;
            readonly Point3d basepoint;

            Tweener.TweenRegion t2;
            /// <summary>
            /// Throws unless TweenerPlugIn.Tw is a planar TweenRegion, then sizes all arrays from
            /// the vertex count of component index1.
            /// </summary>
            public AddControlGetPoint(Curve planarCurve, Point3d planarFirstPoint, int index1, Weighttype how)
            {
                if (TweenerPlugIn.Tw is not Tweener.TweenRegion region)
                    throw new Exception("Can't add control on a 3d region.");

                t2 = region;
                curveindex = index1;
                first_point = planarFirstPoint;
                Acount = TweenerPlugIn.Tw.BoundaryPolylines[index1].Item1.Count;
                vals0 = new double[Acount];
                Vals = new double[Acount];
                Summand = new double[Acount];
                Summandlines = new Line[Acount-1];
                this.how = how;
                int count = 0;
                foreach (double l in TweenerPlugIn.Tw.GetBoundary(index1))
                {
                    vals0[count] = l;
                    Vals[count] = l;
                    count++;
                }

                planarCurve.ClosestPoint(planarFirstPoint, out double t);
                // We can only add a boundary condition on the planar direction.
                basepoint = planarCurve.PointAt(t);
                // Rubber-band lines start at the point on the curve nearest the pick, not at the
                // polyline vertex.
                this.SetBasePoint(basepoint, false);
                // The default point is lifted off a little bit.
                this.SetDefaultPoint(basepoint + TweenerPlugIn.Tw.Scale / 10.0 * new Vector3d(0, 0, 1));

                tangentvector = planarCurve.TangentAt(t);
                // X is parallel to tangent vector pro fectory, Y is in Z direction.
                tangentplane = new Plane(planarCurve.PointAt(t), tangentvector, new Vector3d(0, 0, 1.0));

                // End points mesh for depth understanding
                ppm = Mesh.CreateFromPlane(tangentplane, new Interval(-TweenerPlugIn.Tw.Scale / 3, TweenerPlugIn.Tw.Scale / 3), new Interval(-TweenerPlugIn.Tw.Scale / 3, TweenerPlugIn.Tw.Scale / 3), 4, 4);
                // With the elevator allowed, the cursor's height e.Point.Z becomes the amplitude
                // of the control.
                this.Constrain(tangentplane, allowElevator: true);
                MouseMove += OnMouseMove;
                DynamicDraw += OnDynamicDraw;
                // Vertices per unit length, used to turn a horizontal cursor distance into a
                // vertex count: 200 vertices over length 50 gives 4.
                approxPointPerMeter =  TweenerPlugIn.Tw.BoundaryPolylines[index1].Item1.Count /  TweenerPlugIn.Tw.BoundaryPolylines[index1].Item1.Length;
                // The vertex nearest the pick becomes the centre of the falloff, where the summand
                // reaches its full amplitude.
                first_index = TweenerPlugIn.Tw.BoundaryPolylines[index1].Item1.ClosestIndex(planarFirstPoint);

            }
            /// <summary>
            /// Remainder kept in [0, m) for negative x as well: Mod(-3, 10) is 7, where -3 % 10 is
            /// -3.
            /// </summary>
            static int Mod(int x, int m)
            {
                int r = x % m;
                return r < 0 ? r + m : r;
            }
            /// <summary>
            /// Horizontal cursor distance sets the falloff width in vertices and the cursor height
            /// sets the amplitude.
            /// </summary>
            void OnMouseMove(object sender, GetPointMouseEventArgs e)
            {
                Point3d end = new Point3d(e.Point.X, e.Point.Y, 0);
                double hor = first_point.DistanceTo(end);
                // With 4 vertices per unit and the cursor 2.5 units away horizontally, range is 10
                // vertices.
                int range = (int)(approxPointPerMeter * hor);
                
                // Rectangle and Triangle write only inside the range, so the array is cleared
                // first to drop values from the previous mouse move.
                Array.Clear(Summand, 0, Acount);
                if(range == 0)
                {
                    // Within less than one vertex spacing horizontally, only the picked vertex
                    // moves, whatever the weight type.
                    Summand[first_index] = e.Point.Z;
                }
                else
                {
                    {
                        switch (how)
                        {
                            case Weighttype.Gaussian:
                                for (int count = 0; count < Acount; count++)
                                {

                                    // Cyclic distance on the closed boundary: with 100 vertices,
                                    // first_index 2 and count 97, the three differences are 95,
                                    // 195 and 5, so dist is 5.
                                    int dist = Math.Min(Math.Abs(count - first_index), Math.Min(Math.Abs(count + Acount - first_index), Math.Abs(count - Acount - first_index)));

                                    // At dist equal to range the weight is e^-1, about 0.37 of the
                                    // height.
                                    Summand[count] = e.Point.Z * Math.Exp(-(double)(dist * dist) / (range * range));
                                }
                                break;
                            case Weighttype.Rectangle:
                                for (int count = 0; count < Acount; count++)
                                {
                                    // no pseudo circle here -- rather a "mod-difference"
                                    if (Math.Abs(count - first_index) < range ||
                                        Math.Abs(count + Acount - first_index) < range ||
                                        Math.Abs(count - first_index - Acount) < range)
                                        Summand[count] = e.Point.Z;
                                }
                                break;
                            case Weighttype.Triangle:
                                for (int count = 0; count < Acount; count++)
                                {
                                    int dist = Math.Min(Math.Abs(count - first_index), Math.Min(Math.Abs(count + Acount - first_index), Math.Abs(count - Acount - first_index)));

                                    // no pseudo circle here -- rather a "mod-difference"
                                    if (Math.Abs(count - first_index) < range ||
                                        Math.Abs(count + Acount - first_index) < range ||
                                        Math.Abs(count - first_index - Acount) < range)
                                        Summand[count] = e.Point.Z * (1 - dist / (double)range);
                                }
                                break;
                            // The whole component shifts by the height once range is at least 1.
                            case Weighttype.Constant:
                                for (int count = 0; count < Acount; count++)
                                {
                                    Summand[count] = e.Point.Z;
                                }
                                break;
                            case Weighttype.Cauchy:
                                for (int count = 0; count < Acount; count++)
                                {
                                    int dist = Math.Min(Math.Abs(count - first_index), Math.Min(Math.Abs(count + Acount - first_index), Math.Abs(count - Acount - first_index)));
                                    // Weight is 4/(4 + 3·dist²/range²), which is 1 at the centre
                                    // and 4/7 at dist equal to range, with a long tail.
                                    double c = 3 * (dist * dist) / (double)(range * range);
                                    Summand[count] = e.Point.Z * 4 / (4 + c);
                                }
                                break;
                            case Weighttype.Sinc:
                                for (int count = 0; count < Acount; count++)
                                {
                                    int dist = Math.Min(Math.Abs(count - first_index), Math.Min(Math.Abs(count + Acount - first_index), Math.Abs(count - Acount - first_index)));
                                    if (dist == 0)
                                        Summand[count] = e.Point.Z;
                                    else
                                    {
                                        // With c = 3·dist/range the first zero is at dist =
                                        // π·range/3, a little beyond range, and farther lobes
                                        // alternate in sign.
                                        double c = 3 * dist / (double)(range);
                                        Summand[count] = e.Point.Z * Math.Sin(c) / c;
                                    }

                                }
                                break;
                        }
                    }
                }
                // Each move rebuilds from vals0, so offsets never accumulate across mouse moves.
                for(int count = 0; count < Acount; count ++)
                {
                    Vals[count] = vals0[count] + Summand[count];
                }
                
                // Make them into lines
                Point3d previous = new();
                for (int count = 0; count < Acount; count ++)
                {
                    // Mod(count - first_index + Acount/2, Acount) - Acount/2 gives the signed step
                    // from the centre, for example -3 for count 9 with 10 vertices and first_index
                    // 2; dividing by approxPointPerMeter turns it into a distance along the
                    // tangent, and the summand lifts it.
                    Point3d consider = basepoint + ((Mod(count - first_index + Acount / 2, Acount) - Acount / 2) / approxPointPerMeter * tangentvector) + Summand[count] * new Vector3d(0,0,1);
                    // The first point only seeds previous; each later point closes a segment,
                    // giving Acount-1 lines.
                    if (count >= 1)
                    {
                        Summandlines[count - 1] = new Line(previous, consider);
                    }
                    previous = consider;
                }
                
                // update.
                TweenerPlugIn.Tw.SetBoundary(curveindex, Vals);
                TweenerPlugIn.Tw.BoundaryToScalarField();
            }
            /// <summary>
            /// Draws the live ABM2 mesh, the guide plane with its label, the summand profile and
            /// the PinkCurve lines for each boundary component.
            /// </summary>
            void OnDynamicDraw(object sender, GetPointDrawEventArgs e)
            {
                // Just draw the vertical mesh as a guideline.
                e.Display.DrawMeshFalseColors(TweenerPlugIn.Tw.ABM2);
                e.Display.DrawMeshWires(ppm, Color.Purple);
                e.Display.Draw3dText("Tweener control plane", Color.Purple, tangentplane, TweenerPlugIn.Tw.Scale * 0.02, "Helvetica");
                e.Display.DrawLines(Summandlines, Color.Purple);
                for (int count = 0; count < TweenerPlugIn.Tw.nboundcomp; count++)
                {
                    //Don't want to break for 3D tweeners
                    e.Display.DrawLines((TweenerPlugIn.Tw as Tweener.TweenRegion)?.PinkCurve(count), Color.BlueViolet, 2); // 2 px thickness because it's just for drawing.
                }

            }
        }
    }
}
