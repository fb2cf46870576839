/*
 * Builds a Tweener from a mesh plus two lists of curves, A to tween from and B to tween to, and
 * outputs a TR3WorkingMeshGoo with solved texture coordinates. The curves are read as TweenCurve
 * so that their precious flag can be checked before their plain Curve values go to TR3Goo. The
 * field t carries the last TR3Goo between solves and is disposed before it is replaced. After each
 * solve the active viewport is switched to Shaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Tweener;

namespace TweenerGH
{
    public class TweenStartFromMeshNCurvesComponent : GH_Component
    {
        /// <summary>
        /// Kept between solves only so that it can be disposed when the next TR3Goo is built.
        /// </summary>
        private TR3Goo t;
        public TweenStartFromMeshNCurvesComponent()
          : base("TweenerStartFromMeshAndCurves", "TweenMeshNCurves",
              "Start a Tweener with a mesh and two lists of curves. Produces an abstract \"Tweener\" object which can be previewed with a TweenerPreview component.",
              "Tweener", "  Main")
        {
        }
     
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("TweenRegionMesh", "M", "Mesh of the tween region", GH_ParamAccess.item);
            pManager.AddCurveParameter("A", "A", "Curves to tween from. Need not be closed. Should be not too distant from the mesh.", GH_ParamAccess.list);
            pManager.AddCurveParameter("B", "B", "Curves to tween to. Need not be closed. Should be not too distant from the mesh.", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Tweener", "T", "A Tweener", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!this.CheckAgreed())
                return;

            if (TweenerG.Expired.GetValueOrDefault(false))
            {
                var oplit = TweenerG.Li;
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, oplit.Item2);
                return;
            }

            ClearRuntimeMessages();

            Mesh m = null;
            DA.GetData(0, ref m);
            // A missing, invalid or empty mesh ends the solve with no message.
            if (m == null || !m.IsValid || m.Vertices.Count == 0)
                return;

            // Read as TweenCurve rather than Curve so that the precious flag is available for the
            // check below.
            List<TweenCurve> Acurves = new List<TweenCurve>();
            DA.GetDataList(1, Acurves);
            List<TweenCurve> Bcurves = new List<TweenCurve>();
            DA.GetDataList(2, Bcurves);
            
            // Without the pro flag, any curve in either list that is marked precious stops the
            // solve with an error.
            if (!TweenerG.Pro.Value)
            {
                if (Acurves.Concat(Bcurves).Any(y => y.precious == true))
                {
                  AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "To re-use Tween curves, please contact sales@vendor.example for the pro version.");
                    return;
                }
            }
          
            t?.Dispose();
            m = m.DuplicateMesh();
            // Each list is reduced to its Curve values in input order. Empty lists are not
            // rejected here, so whether they work is left to TR3Goo.IsValid.
            t = new TR3Goo(m, Acurves.Select(x => x.Value).ToArray(), Bcurves.Select(x => x.Value).ToArray());
            if (!t.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, t.IsValidWhyNot);
                return;
            }
           

            t.Hide(Mode.byFaceColour);
            t.DisableMeshConduitWithoutRedraw();

            // Texture coordinates are solved on the working mesh, under the identity transform,
            // before it is output.
            var sol = new TR3WorkingMeshGoo(t, Transform.Identity);
            sol.SolveIntoWorkingTextureCoordinates();
            sol.tr.DisableMeshConduitWithoutRedraw();
            DA.SetData(0, sol);
            // Appends one Atom with the working mesh's vertex count and this type's name.
            Atoms.atoms.Add(new Atom(sol.tr.ABM2.Vertices.Count, GetType().Name));
        }

        protected override System.Drawing.Bitmap Icon => TweenerG.GetIcon("1B", true);

        protected override void AfterSolveInstance()
        {
            var shaded = Rhino.Display.DisplayModeDescription.FindByName("Shaded");
            if (shaded == null)
            { this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No shaded display available!"); }
            else if (RhinoDoc.ActiveDoc.Views.ActiveView != null)
            {RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.DisplayMode = shaded;}
            base.AfterSolveInstance();
        }
        public override bool IsBakeCapable => false;

        public override Guid ComponentGuid => new Guid("{6BFE9DE6-7CCC-46B8-AED8-D767CC02E671}");
    }
}
