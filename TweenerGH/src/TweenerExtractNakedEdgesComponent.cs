/*
 * Returns the naked edges of a mesh as polylines: edges that belong to only one face, along the
 * mesh's open boundary. GetData converts the generic input to a Mesh, and a missing or
 * unconvertible mesh ends the solve silently.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Drawing;
using Tweener;

namespace TweenerGH
{
    public class TweenerExtractNakedEdgesComponent : GH_Component
    {
        public TweenerExtractNakedEdgesComponent() : base("TweenerExtractNakedEdges", "TweenerExtractNakedEdges", "A util that extracts the naked edges of a mesh", "Tweener", "TweenerUtils")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Mesh", "M", "Some mesh", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("NakedEdgeCurves", "Curves", "Naked edge curve", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!this.CheckAgreed()) return;
            if (TweenerG.Expired.GetValueOrDefault(false))
            {
                var soft = TweenerG.Li; AddRuntimeMessage(GH_RuntimeMessageLevel.Error, soft.Item2);
                return;
            }
            Mesh s = null;
            DA.GetData(0, ref s);
            if (s == null)
            {
                return;
            }
            // RhinoCommon's GetNakedEdges can return null for a mesh with no naked edges; the
            // count below treats that as zero.
            var za = s.GetNakedEdges();
            DA.SetDataList(0, za);
            Atoms.atoms.Add(new Atom(za?.Length ?? 0, GetType().Name));
        }

        protected override System.Drawing.Bitmap Icon => TweenerG.GetIcon("NakedEdges", true);
        public override Guid ComponentGuid => new Guid("b6597e5b-fb7b-467e-882f-8eea837dd35c");
    }
}
