/*
 * A Grasshopper component with no inputs that outputs a list of three planar curves on the world
 * XY plane: a rectangle and two small circles. The circles lie inside the rectangle. Like the
 * other example components, it outputs nothing unless the agreement check passes and the license
 * has not expired, and it appends an Atom to Atoms.atoms after output.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Tweener;


namespace TweenerGH
{
    public class TweenCurvesExample : GH_Component
    {
        public override Guid ComponentGuid { get { return new Guid("DCA8BDD4-64AD-4888-93E8-A41A7E8D74FE"); } }

        public TweenCurvesExample()
            : base("    TweenerCurvesExample", "    TweenCurvesExample", "Produces three curves for consumption in a TweenerStartFromPlanarCurves component. No inputs.", "Tweener", "   TweenerExampleInput")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // List access, so the three curves come out as one list on a single output rather than
            // as separate items.
            pManager.AddCurveParameter("Curves", "A", "A good example curve list to be used for the TweenerStartFromPlanarCurves component", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!this.CheckAgreed()) return;
            if (TweenerG.Expired == true) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, TweenerG.Li.Item2);return; }
            
            // create the actual stuff
            List<Curve> curves = new List<Curve>();
            // The outer rectangle runs from x = 0 to x = 10 and from y = 0 to y = 4.
            Rectangle3d rc = new Rectangle3d(Plane.WorldXY, new Interval(0, 10), new Interval(0, 4));
            // Centered at (0.5, 2) with radius 0.4, this circle spans x 0.1–0.9 and y 1.6–2.4, so
            // it sits wholly inside the rectangle.
            Circle c1 = new Circle(Plane.WorldXY, new Point3d(0.5, 2, 0), 0.4);
            // Centered at (7, 0.5) with radius 0.2, this circle spans y 0.3–0.7, so it also stays
            // inside the rectangle.
            Circle c2 = new Circle(Plane.WorldXY, new Point3d(7, 0.5, 0), 0.2);

            // The rectangle is added first, so it is element 0 of the output list, followed by c1
            // and then c2.
            curves.Add(rc.ToNurbsCurve());
            curves.Add(c1.ToNurbsCurve());
            curves.Add(c2.ToNurbsCurve());
            DA.SetDataList(0, curves);

            Atoms.atoms.Add(new Atom(0,this.GetType().Name));
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return TweenerG.GetIcon("0F", true);
            }
        }
    }
}
