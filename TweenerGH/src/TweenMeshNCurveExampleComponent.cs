/*
 * A Grasshopper component with no inputs that outputs a sample mesh (a new ExampleMesh2) and two
 * line segments for the MeshAndCurves start component. The coordinates are fixed literals. The
 * agreement and expiry checks come first, and an Atom is logged after the outputs are set.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Tweener;

namespace TweenerGH
{
    public class TweenMeshNCurveExampleComponent : GH_Component
    {
        public TweenMeshNCurveExampleComponent()
            : base("TweenerMeshNCurveExample", "TweenMeshNCurveExample", "Produces a mesh and two curves for consumption in a TweenerStartFromMeshAndCurves component. No inputs.", "Tweener", "   TweenerExampleInput")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output 0 is the mesh. Outputs 1 and 2 are declared as curves but receive Line
            // values, which Grasshopper converts on assignment.
            pManager.AddMeshParameter("Mesh", "M", "A good example mesh to be used for the TweenerStartFromMeshAndCurves component", GH_ParamAccess.item
            );
            pManager.AddCurveParameter("Curve A", "A", "A good example curve A to be used for the TweenerStartFromMeshAndCurves component", GH_ParamAccess.item);
            pManager.AddCurveParameter("Curve B", "B", "A good example curve B to be used for the TweenerStartFromMeshAndCurves component", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!this.CheckAgreed()) return;
            if (TweenerG.Expired == true) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, TweenerG.Li.Item2); return; }
            
            DA.SetData(0, new ExampleMesh2());

            // Segment A is nearly vertical: it runs from z ≈ -0.159 to z ≈ 1.142, with under 0.05
            // of horizontal drift, so its length is about 1.30.
            var cA = new Line(2.81544, 6.024081, -0.158797, 2.856058, 6.039851, 1.142101);
            DA.SetData(1, cA);

            // Segment B is horizontal: both ends share z = -0.023329, and it is about 0.22 long.
            var cB = new Line(4.079282, 3.740451, -0.023329, 4.003495, 3.946091, -0.023329);
            DA.SetData(2, cB);
            Atoms.atoms.Add(new Atom(0,this.GetType().Name));
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return TweenerG.GetIcon("0B", true);
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("2358E8B6-F28E-402A-8665-167351D21EDF"); }
        }

        
    }

    
}
