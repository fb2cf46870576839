/*
 * Lifts a planar tweener's isolines into stacked contour curves. After the license checks and
 * input validation, it spaces N levels evenly strictly inside 0..1 and bends them by the shape
 * power before asking Isolines for curves. It then undoes the power on each curve's level and
 * moves the curve to the matching height inside the domain. Without Pro, N is capped at five.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Tweener;

namespace TweenerGH
{
    public class TweenExportTopoFromPlanar : GH_Component
    {
        public TweenExportTopoFromPlanar() : base("TweenerTopoFromPlanar", "TweenerTopoFromPlanar", "Export a planar tweener to topographic curves", "Tweener", "TweenerResults")
        {
        }
        private TR3WorkingMeshGoo p;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Tweener", "T", "The output parameter of TweenerStartFromPlanarCurves", GH_ParamAccess.item);
            pManager.AddIntervalParameter("Domain", "D", "The min-max heights of the topography", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Number of steps", "N", "Number of steps", GH_ParamAccess.item,5);
            pManager[2].Optional = true;
            pManager.AddNumberParameter("Shape parameter", "S", "Tweaks the concavity/convexity of the result", GH_ParamAccess.item, 1.0);
            pManager[3].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("TopoFromPlanar", "C", "Tweener TopoFromPlanar", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!this.CheckAgreed()) return;
            if (TweenerG.Expired.GetValueOrDefault(false))
            {
                var soft = TweenerG.Li; AddRuntimeMessage(GH_RuntimeMessageLevel.Error, soft.Item2);
                return;
            }

            p = null;
            DA.GetData(0, ref p);

            if (p == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The input parameter was not a TweenMesh");
                return;
            }

            if (!p.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid tweener supplied.");
                return;
            }

            Interval va = new();
            DA.GetData(1, ref va);
            // An invalid domain ends the solve with a warning and no output.
            if(!va.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,"invalid interval");
                return;
            }

            int N = 5;
            DA.GetData(2, ref N);
            if(N > 5 && !p.tr.Pro)
            {
                N = 5;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "A free license Tweener only supports 5 factors. Contact sales@vendor.example for TweenerPro.");
            }

            double gamma = 1.0;
            DA.GetData(3, ref gamma);

            if (gamma < 0.001)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Gamma can't be so small, null, or negative");
                return;
            }

            // Levels are i/(N+1) for i = 1..N, so the ends of the domain get no curve; N = 5 gives
            // 1/6 to 5/6, and N = 0 gives none.
            var za = Enumerable.Range(1, N).Select(i => (i / (double)(N + 1)));
            var zb = p.Isolines(za.Select(d => Math.Pow(d, gamma)));
            foreach(var z in zb)
            {
                // Raising the level to 1/gamma reverses the power taken when the levels were
                // passed to Isolines: with gamma 2, a curve at 0.25 gets w = 0.5.
                var w = Math.Pow(z.level, 1.0 / gamma);
                // Height interpolates from T0 at w = 0 to T1 at w = 1; for a domain 0 to 10 and w
                // = 0.5 the curve is translated 5 along Z. A reversed domain stacks the curves
                // downward.
                z.Transform(Transform.Translation(0, 0, va.T1 * w + va.T0 * (1 - w)));
            }
            DA.SetDataList(0, zb);
            Atoms.atoms.Add(new Atom(p.tr.ABM2.Vertices.Count, GetType().Name));
        }

        protected override Bitmap Icon => TweenerG.GetIcon("2E", true);
        public override Guid ComponentGuid => new Guid("d4d8f352-da87-41f4-aec5-ae89de33a81e");

    }
}
