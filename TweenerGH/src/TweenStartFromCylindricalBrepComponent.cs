/*
 * Quad-remeshes an input brep, requires the result to have exactly two boundary loops, and outputs
 * a TR3WorkingMeshGoo whose texture coordinates are solved from a TR3Goo built on that mesh.
 * SolveInstance first runs the CheckAgreed and Expired gates, then checks the quality limit, then
 * meshes and validates. Each failure adds a runtime message and returns with no output set. The
 * field t carries the last TR3Goo from one solve to the next so it can be disposed before it is
 * replaced. After each solve the active viewport is switched to the Shaded display mode.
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
    public class TweenStartFromCylindricalBrepComponent : GH_Component
    {
        /// <summary>
        /// Held across solves only so that the next solve can dispose it.
        /// </summary>
        private TR3Goo t;

        /// <summary>
        /// Both values are read from TweenerG once, when the component is constructed, and do not
        /// follow later changes there.
        /// </summary>
        private readonly int mq = TweenerG.Maxqual;
        private readonly bool p = TweenerG.Pro.Value;
        public TweenStartFromCylindricalBrepComponent()
          : base("    TweenerStartFromCylBrep", "    TweenCylBrep",
              "Start a Tweener from a brep that topologically is a cylinder (a surface with two boundary components each of which is a circle). Produces an abstract \"Tweener\" object which can be previewed with a TweenerPreview component.",
              "Tweener", "  Main")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("TweenRegionBrep", "B", "The brep whose boundaries you wish to tween", GH_ParamAccess.item);
            // Because this input is optional, an unconnected Q supplies the default 8.
            pManager.AddIntegerParameter("Quality", "Q", "The quality between 0 and " + TweenerG.Maxqual.ToString(), GH_ParamAccess.item, 8);
            this.Params.Input[1].Optional = true;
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

            Brep br = null;
            DA.GetData(0, ref br);
            if (br == null)
                return;
            // The 5 survives only if GetData cannot read the input.
            var quality = 5; DA.GetData(1, ref quality);
            // Exactly mq without the pro flag still solves, with only a blank-level note; only
            // values above mq stop the solve.
            if (quality == mq && !p){
            AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "You can increase the maximal quality in the pro version.");}
            if(quality > mq){
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Maximal quality value " + (p ? "in the pro version " : " in the trial version ") + "is " + mq.ToString());
                return ;};
            var qpa = new QuadRemeshParameters();
            qpa.TargetQuadCount = TweenerG.quadCount(quality, true);
            qpa.DetectHardEdges = true;
            // The previous TR3Goo is disposed before remeshing, ahead of every check below that
            // can return.
            t?.Dispose();
            var mesh = Mesh.QuadRemeshBrep(br, qpa);
            // QuadRemeshBrep can return null; an invalid mesh or one with no vertices is handled
            // the same way.
            if (mesh == null || !mesh.IsValid || mesh.Vertices.Count == 0)
            {
             AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "could not generate a mesh for unknown reasons ... ");
                return;
            }

            // GetNakedEdges returns one polyline per boundary loop (null for a closed mesh), so a
            // count of 2 means a cylinder-like surface.
            if (mesh.GetNakedEdges()?.Count() != 2)
            {
               AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This brep does not have two components of naked boundaries (- like a cylinder).");
                return;
            }

            // The remeshed mesh is new to this solve, so it is passed on without a duplicate.
            t = new TR3Goo(mesh);
            if (!t.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, t.IsValidWhyNot);
                return;
            }
        
          t.Hide(Mode.byFaceColour);
          t.DisableMeshConduitWithoutRedraw();
            // The working mesh starts from the identity transform, and its texture coordinates are
            // solved before it is output.
            var sol = new TR3WorkingMeshGoo(t, Transform.Identity);
            sol.SolveIntoWorkingTextureCoordinates();
            sol.tr.DisableMeshConduitWithoutRedraw();
            DA.SetData(0, sol);
            // Each successful solve appends one Atom to the shared Atoms.atoms list, holding the
            // working mesh's vertex count and this component's type name.
            Atoms.atoms.Add(new Atom(sol.tr.ABM2.Vertices.Count, GetType().Name));
        }

        protected override System.Drawing.Bitmap Icon => TweenerG.GetIcon("1D", true);

        protected override void AfterSolveInstance()
        {
            // FindByName gives null when no display mode has that name.
            var shaded = Rhino.Display.DisplayModeDescription.FindByName("Shaded");
            if (shaded == null)
            {this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No shaded display available!");}
            else if (RhinoDoc.ActiveDoc.Views.ActiveView != null){
                RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.DisplayMode = shaded;}
            base.AfterSolveInstance();
        }
        public override bool IsBakeCapable => false;

        public override Guid ComponentGuid => new Guid("{8CC50ECC-8B8D-4A37-84AF-FA238F24189C}");
    }
}
