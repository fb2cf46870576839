/*
 * Turns a tweener into isoline curves at chosen tween factors. The solve runs the license checks,
 * then reads and validates the tweener. It fills in or trims the factor list, clamps each factor
 * to 0..1 and raises it to the gamma power. The resulting levels go to the tweener's Isolines, and
 * the run's vertex count is recorded in Atoms.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Linq;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;
using System.Drawing;
using Tweener;

namespace TweenerGH
{
    public class TweenExportCurves : GH_Component
    {
        public TweenExportCurves() : base("TweenerCurves", "TweenerCurves", "Export a tweener to curves", "Tweener", "TweenerResults")
        {
        }
        private TR3WorkingMeshGoo p;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Tweener", "T", "The meshed region whose boundaries you wish to tween", GH_ParamAccess.item);
            pManager.AddNumberParameter("Factors", "F", "Tween factors", GH_ParamAccess.list, new List<double>());
            pManager[1].Optional = true;
            pManager.AddNumberParameter("Gamma", "G", "Gamma correction for concavity/convexity", GH_ParamAccess.item);
            pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Tweener Curves", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!this.CheckAgreed()) return;
            if (TweenerG.Expired.GetValueOrDefault(false))
            {
                var soft = TweenerG.Li; AddRuntimeMessage(GH_RuntimeMessageLevel.Error, soft.Item2);
                return;
            }
            // The field is reset before the read, so a failed read ends in the error below instead
            // of reusing the previous tweener.
            p = null;
            DA.GetData(0,ref p);
            if(p == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The input parameter was not a TweenMesh");
                return;
            }

            if (!p.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid tweener supplied.");
                return;
            }

            var va = new List<double>();
            DA.GetDataList(1, va);
            if (va == null || !va.Any())
            {
                // With no factors given, five ease-in-out levels sin²(f·15°) are used for f =
                // 1..5, roughly 0.067, 0.25, 0.5, 0.75 and 0.933.
                va = Enumerable.Range(1, 5).Select(f => Math.Pow(Math.Sin(f / 6.0 * Math.PI / 2),2)).ToList();
            }
            // Without Pro, only the first five factors in input order are kept.
            if(!p.tr.Pro&&va.Count>5)
            {
                va.RemoveRange(5,va.Count-5);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "A free license Tweener only supports 5 factors. Visit vendor.example/Tweeners to become a Pro.");
            }

            double gamma = 1;
            DA.GetData(2,ref gamma);
            
            // Clamping comes before the power, so an input of 1.4 with gamma 2 gives 1, and 0.5
            // gives 0.25; gamma stays 1 if it cannot be read.
            DA.SetDataList(0,p.Isolines(va.Select(f => Math.Pow(Rhino.RhinoMath.Clamp(f,0,1), gamma))));
            Atoms.atoms.Add(new Atom(p.tr.ABM2.Vertices.Count, GetType().Name));


        }

        protected override System.Drawing.Bitmap Icon => TweenerG.GetIcon("2C", true);
        public override Guid ComponentGuid => new Guid("89B86D6C-7BC8-4292-8DC9-B3DB78D5D8AA");

    }
}
