/*
 * Outputs a tweener's working mesh, the mesh whose texture coordinates the preview component reads
 * as tween values. The solve follows the same order as the other result components: license
 * checks, reading and validating the tweener, setting the single output, then recording an Atom.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Linq;
using System.Collections.Generic;
using Tweener;

namespace TweenerGH
{
    public class TweenerToMeshComponent : GH_Component
    {
        public TweenerToMeshComponent() : base("TweenerToMesh", "TweenerToMesh", "Export tweener to a mesh with texture coordinates", "Tweener", "TweenerResults")
        {
        }
        private TR3WorkingMeshGoo p;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Tweener", "T", "A tweener, made by a component from TweenerStart.", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("OutMesh","out", "the exported mesh", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!this.CheckAgreed()) return;
            if (TweenerG.Expired.GetValueOrDefault(false))
            {
                var soft = TweenerG.Li; AddRuntimeMessage(GH_RuntimeMessageLevel.Error, soft.Item2);
                return;
            }

            // The field p is cleared first, so an input that GetData cannot read is reported, not
            // the previous solve's tweener.
            p = null;
            DA.GetData(0, ref p);
            if (p == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The input parameter is not a Tweener");
                return;
            }

            if (!p.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The input parameter is an invalid Tweener.");
                return;
            }
            // The working mesh goes out as is, while the Atom count below uses tr.ABM2 instead.
            DA.SetData(0, p.WorkingABM2);
            Atoms.atoms.Add(new Atom(p.tr.ABM2.Vertices.Count, GetType().Name));
        }
        protected override System.Drawing.Bitmap Icon => TweenerG.GetIcon("2F", true);
        public override Guid ComponentGuid => new Guid("C7E97063-4CD9-4666-8439-59839806A381");

    }
}
