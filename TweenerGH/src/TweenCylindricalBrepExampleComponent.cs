/*
 * A Grasshopper component with no inputs that outputs one open, sheared cylindrical tube as a
 * brep. It builds a capless cylinder, makes it deformable, and applies a hand-set shear matrix
 * before output. The usual agreement and expiry checks come first, and an Atom is logged at the
 * end.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Tweener;

namespace TweenerGH
{
    public class TweenCylindricalBrepExampleComponent : GH_Component
    {
        public override Guid ComponentGuid { get { return new Guid("08256AFF-EE8D-4B62-888E-26F2A19FCA3F"); } }

        public TweenCylindricalBrepExampleComponent()
            : base("    TweenerCylindricalBrepExample", "    TweenCylindricalBrepExample", "Produces a brep for consumption in a TweenerStartFromCylindricalBrep component. No inputs.", "Tweener", "   TweenerExampleInput")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "B", "A good example brep to be used for the TweenerStartFromCylindricalBrep component", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!this.CheckAgreed()) return;
            if (TweenerG.Expired == true) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, TweenerG.Li.Item2); return; }
            
            // create the actual stuff
            Cylinder cyl = new Cylinder(new Circle(1), 1);
            // Passing false for both cap flags leaves the ends open, giving a tube rather than a
            // closed solid.
            Brep brep    = cyl.ToBrep(false, false);
            // Shear: M12 adds 1.5·z to y, and M23 adds 0.3 to z, so the top rim at z = 1 shifts
            // 1.5 in y and the tube is raised 0.3.
            Transform X  = Transform.Identity;
            X.M12 = 1.5;
            X.M23 = 0.3;
            // Shear is not a similarity transform, so the brep is first converted to NURBS form
            // here; without this step its analytic cylinder surfaces could not take the shear.
            brep.MakeDeformable();
            // The transform is applied in place to brep. Worked example: a top-rim point (1, 0, 1)
            // maps to (1, 1.5, 1.3).
            brep.Transform(X);
            DA.SetData(0, brep);

            Atoms.atoms.Add(new Atom(0,this.GetType().Name));
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return TweenerG.GetIcon("0D", true);
            }
        }
    }
}
