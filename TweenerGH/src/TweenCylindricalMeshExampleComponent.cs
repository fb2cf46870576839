/*
 * A Grasshopper component with no inputs that outputs a single sample mesh, a fresh ExampleMesh
 * instance built on each solve. It uses the same agreement and expiry checks as the other example
 * components and logs an Atom after output.
 */
using System;

using Grasshopper.Kernel;
using Tweener;


namespace TweenerGH
{
    public class TweenCylindricalMeshExampleComponent : GH_Component
    {
        public TweenCylindricalMeshExampleComponent()
            : base(" TweenerStartCylindricalMeshExample", " TweenCylMeshExample", "Produces a cylindrical mesh for consumption in a TweenerStartFromCylMesh component. No inputs.", "Tweener", "   TweenerExampleInput")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // One item-access mesh output. Nothing is registered as input, so the component
            // recomputes only when it is expired by other means.
            pManager.AddMeshParameter("Mesh", "M", "A good example mesh to be used for the TweenerStartFromMesh component", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!this.CheckAgreed()) return;
            if (TweenerG.Expired == true) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, TweenerG.Li.Item2); return; }
            
            // A new ExampleMesh is created on every solve; no instance is kept between runs.
            DA.SetData(0,new ExampleMesh());

            Atoms.atoms.Add(new Atom(0,this.GetType().Name));
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return TweenerG.GetIcon("0A", true);
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("E42FBA9D-3D47-4877-B742-B4706ED24EBD"); }
        }
    }
}
