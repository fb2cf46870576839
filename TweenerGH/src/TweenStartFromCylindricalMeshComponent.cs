/*
 * Builds a Tweener from a mesh that has exactly two boundary loops. The mesh is checked,
 * duplicated and wrapped in a TR3Goo, and a TR3WorkingMeshGoo with solved texture coordinates is
 * output. There is no quality input, since the mesh is used as given. The field t carries the last
 * TR3Goo between solves and is disposed before it is replaced; the checks after the mesh is read
 * add a runtime message and return without output. After each solve the active viewport is
 * switched to Shaded.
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
    public class TweenStartFromCylindricalMeshComponent : GH_Component
    {
        /// <summary>
        /// Kept between solves only so that the next solve can dispose it.
        /// </summary>
        private TR3Goo t;
        public TweenStartFromCylindricalMeshComponent()
          : base(" TweenerStartFromCylMesh", " TweenCylMesh",
              "Start a Tweener from a mesh that topologically is a cylinder (a surface mesh with two boundary components each of which is a circle). Produces an abstract \"Tweener\" object which can be previewed with a TweenerPreview component.",
              "Tweener", "  Main")
        {
        }
      
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("TweenRegionMesh", "M", "The meshed region whose boundaries you wish to tween", GH_ParamAccess.item);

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
            // A missing, invalid or empty mesh ends the solve silently, before the old TR3Goo is
            // disposed.
            if (m == null || !m.IsValid || m.Vertices.Count == 0)
                return;
            t?.Dispose();
            // A mesh with no naked edges makes the ?. yield null, which is not 2, so that mesh is
            // rejected too.
            if (m.GetNakedEdges()?.Count() != 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This mesh does not have two components of naked edges (- like a cylinder). We need a mesh with two connected sets of naked edges for this component.");
                return;
            }
            // TR3Goo receives its own copy instead of the instance Grasshopper handed in.
            m = m.DuplicateMesh();
            t = new TR3Goo(m);
            if (!t.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, t.IsValidWhyNot);
                return;
            }
         
            t.Hide(Mode.byFaceColour);
          t.DisableMeshConduitWithoutRedraw();
            var sol = new TR3WorkingMeshGoo(t, Transform.Identity);
            sol.SolveIntoWorkingTextureCoordinates();
            sol.tr.DisableMeshConduitWithoutRedraw();
            DA.SetData(0, sol);
            // One Atom per successful solve records the working mesh's vertex count under this
            // type's name.
            Atoms.atoms.Add(new Atom(sol.tr.ABM2.Vertices.Count, GetType().Name));
        }

        protected override System.Drawing.Bitmap Icon => TweenerG.GetIcon("1A", true);

        protected override void AfterSolveInstance()
        {
            var shaded = Rhino.Display.DisplayModeDescription.FindByName("Shaded");
            if (shaded == null)
            { this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No shaded display available!"); }
            else if (RhinoDoc.ActiveDoc.Views.ActiveView != null) {
                RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.DisplayMode = shaded;
            }
            base.AfterSolveInstance();
        }
        public override bool IsBakeCapable => false;
       
        public override Guid ComponentGuid => new Guid("{81840b82-2439-41a7-bbc2-295df0ee5c12}");
    }
}
