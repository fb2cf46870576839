/*
 * A Grasshopper component with no inputs that outputs a sample brep and two curves. The brep is a
 * unit sphere at the origin and the curves are two circles lying on it. Nothing is output unless
 * CheckAgreed passes and TweenerG.Expired is false. After output, it appends an Atom to the shared
 * Atoms.atoms list.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Tweener;

namespace TweenerGH
{
    public class TweenBrepNCurveExampleComponent : GH_Component
    {
        public override Guid ComponentGuid { get {return new Guid("242F98DD-5241-4118-B04D-2CD815DC0313");}}

        public TweenBrepNCurveExampleComponent()
            : base(" TweenerBrepNCurveExample", " TweenBrepNCurveExample", "Produces a brep and two curves for consumption in a TweenerStartFromBrepAndCurves component. No inputs.", "Tweener", "   TweenerExampleInput")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "B", "A good example brep to be used for the TweenerStartFromBrepAndCurves component", GH_ParamAccess.item);
            pManager.AddCurveParameter("Curve A", "A", "A good example curve A to be used for the TweenerStartFromBrepAndCurves component", GH_ParamAccess.item);
            pManager.AddCurveParameter("Curve B", "B", "A good example curve B to be used for the TweenerStartFromBrepAndCurves component", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Both gates return before any output is set, so the outputs stay empty when the
            // agreement check fails or the license has expired; the expiry case also shows
            // TweenerG.Li.Item2 as an error.
            if (!this.CheckAgreed()) return;
            if (TweenerG.Expired == true) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, TweenerG.Li.Item2); return; }
            
            // create the actual stuff
            var s = new Sphere(new Point3d(0, 0, 0), 1);
            // Brep output 0: a unit sphere centered at the origin.
            DA.SetData(0, s.ToBrep());

            // Radius 1/√2 ≈ 0.7071 and height ±1/√2 place each circle on the unit sphere, because
            // r² + z² = 0.5 + 0.5 = 1. Circle A is the upper one at z ≈ +0.7071.
            var cA = new Circle(1 / Math.Sqrt(2));
            cA.Transform(Transform.Translation(new Vector3d(0, 0, 1 / Math.Sqrt(2))));
            DA.SetData(1, cA.ToNurbsCurve());

            var cB = new Circle(1 / Math.Sqrt(2));
            // Circle B mirrors circle A below the equator, at z ≈ -0.7071.
            cB.Transform(Transform.Translation(new Vector3d(0, 0, -1 / Math.Sqrt(2))));
            DA.SetData(2, cB.ToNurbsCurve());

            // Logs this run with 0 as the first value and the component's type name.
            Atoms.atoms.Add(new Atom(0,this.GetType().Name));
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return TweenerG.GetIcon("0C", true);
            }
        }
    }
}
