/*
 * Applies a Rhino transform to a tweener and outputs the result. The input is shallow-duplicated
 * and the transform is applied to the duplicate. A remark then reports the working mesh's
 * bounding-box diagonal before and after, so the size change can be checked.
 */
using Grasshopper.Kernel;
using System;
using Rhino.Geometry;
using Tweener;

namespace TweenerGH
{
    public class TweenerTransform : GH_Component
    {
        private TR3WorkingMeshGoo sol;
        private TR3WorkingMeshGoo solcopy;
        public TweenerTransform() : base("TweenerTransform", "TweenerTransform", "Applies a transform to a tweener", "Tweener", "TweenerModify")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Tweener", "T", "A tweener, made by a component from TweenerStart.", GH_ParamAccess.item);
            pManager.AddTransformParameter("Transform", "x", "The transform to apply", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Tweener", "T", "The transformed tweener", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            sol = null;
            DA.GetData(0, ref sol);
            // The transform is applied to this duplicate, not to sol; a null input gives a null
            // copy and the error below.
            solcopy = sol?.DuplicateShallow();
            if(solcopy==null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The input parameter is not a Tweener");
                return;
            }
            if (!solcopy.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The input parameter is an invalid Tweener.");
                return;
            }
            // With no transform supplied, the identity leaves the tweener unchanged.
            Transform t = Transform.Identity;
            DA.GetData(1, ref t);
            var bb = solcopy.WorkingABM2.GetBoundingBox(false);
            solcopy.Transform(t);
            var bbnow = solcopy.WorkingABM2.GetBoundingBox(false);
            // Uniform scaling by 2 doubles the diagonal, so a remark of 10 and then 20 confirms
            // that the scale took effect.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "I received "+bb.Diagonal.Length + " and now at "+bbnow.Diagonal.Length);
            DA.SetData(0, solcopy);
            Atoms.atoms.Add(new Atom(solcopy.tr.ABM2.Vertices.Count, GetType().Name));
        }
        protected override System.Drawing.Bitmap Icon => TweenerG.GetIcon("TweenerTransform", true);
        public override Guid ComponentGuid => new Guid("C6708D1E-3354-47A9-BBB1-AD08A1BC32EB");

    }
}
