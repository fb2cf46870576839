/*
 * A Grasshopper component that turns a brep and two lists of tween curves into a working Tweener
 * object. It validates inputs and pro-only limits, then quad-remeshes the brep. Only for a
 * single-face brep are the curves pulled onto the face and used as remesh guides. It builds a
 * TR3Goo from the mesh and the unpulled curves, wraps it in a TR3WorkingMeshGoo, and solves its
 * texture coordinates. The previous TR3Goo is kept in a field and disposed on each rerun, and
 * every solve switches the active viewport to Shaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using System.Runtime.CompilerServices;
using System.Drawing;
using Tweener;

namespace TweenerGH
{
    public class TweenStartFromBrepNCurvesComponent : GH_Component
    {
        /// <summary>
        /// Holds the last TR3Goo this component built, so the next solve can dispose it before
        /// replacing it.
        /// </summary>
        TR3Goo t;
        readonly int mq = TweenerG.Maxqual; // This value sets the initial maximal quality lvl of the mesh rhmeRemeshing in the TweenerStartFromBrepNCurves component
        HashSet<Guid> curvesProducedByUs = new HashSet<Guid>();
        /// <summary>
        /// Read once at construction, so later changes to TweenerG.Pro are not seen by the quality
        /// messages below; the precious-curve check reads TweenerG.Pro directly instead.
        /// </summary>
        readonly bool p = TweenerG.Pro.Value;
        

        public TweenStartFromBrepNCurvesComponent()
            : base("  TweenerStartFromBrepAndCurves", "  TweenBrepNCurves", "Start a Tweener with a brep and two lists of curves. Produces an abstract \"Tweener\" object which can be previewed with a TweenerPreview component.", "Tweener", "  Main")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // add surface parameter
            pManager.AddBrepParameter("TweenRegionSurface", "S", "Surface of the tween region", GH_ParamAccess.item);
            pManager.AddCurveParameter("A", "A", "Curves to tween from. Need not be closed. Should be not too distant from the brep.", GH_ParamAccess.list);
            pManager.AddCurveParameter("B", "B", "Curves to tween to. Need not be closed. Should be not too distant from the brep.", GH_ParamAccess.list);
            // Registered with a default of 8, so an unconnected optional input yields 8 through
            // GetData, not the local initial value of 5.
            pManager.AddIntegerParameter("Quality", "Q", "The quality between 0 and " + TweenerG.Maxqual.ToString(), GH_ParamAccess.item, 8);
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Tweener", "T", "A Tweener", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!this.CheckAgreed()) return;
            if (TweenerG.Expired == true) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, TweenerG.Li.Item2); return; }
            if (!this.CheckAgreed()) return;
            this.ClearRuntimeMessages();
            #region input
            Brep brpSurface = null;
            DA.GetData(0, ref brpSurface);
            // With no brep, the component returns silently, with no error message.
            if (brpSurface == null) return;
            // if we're here, there is a surface

            // tweening curves
            List<TweenCurve> crvsAStart = new List<TweenCurve>();
            DA.GetDataList(1, crvsAStart);

            List<TweenCurve> crvsBEnd = new List<TweenCurve>();
            DA.GetDataList(2, crvsBEnd);

            //ONLY USE PRECIOUS CURVES A SINGLE TIME PER DOCUMENT!
            if (!TweenerG.Pro.Value && crvsAStart.Concat(crvsBEnd).Any(y => y.precious)){
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "To re-use Tween curves, please contact sales@tween-vendor.example for the pro version.");  return;}

            // visualisation quality
            int q = 5;
            DA.GetData(3, ref q);
            // At exactly the maximum, non-pro users get only a remark and the solve continues.
            // Above the maximum, the next line stops with an error.
            if (q == this.mq && !this.p) { AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "You can increase the maximal quality in the pro version."); }
            if (q > this.mq) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Maximal quality value " + (this.p ? "in the pro version " : " in the trial version ") + "is " + this.mq); return; }
            #endregion
            // Disposal happens before the new mesh is tried, so a failed remesh later in this run
            // still leaves the old Tweener disposed.
            if (t != null) t.Dispose();

            // new tweener
            Mesh m;
            QuadRemeshParameters f = new QuadRemeshParameters();
            // The target quad count comes from TweenerG.quadCount for the chosen quality level.
            f.TargetQuadCount = TweenerG.quadCount(q, true);
            f.DetectHardEdges = true;
            // Only a single-face brep gets guide curves. Each input curve is pulled onto Faces[0]
            // at document tolerance; one curve may yield several pieces, which SelectMany
            // flattens. A multi-face brep is remeshed without guides.
            if (brpSurface.IsSurface)
            {
                var a = crvsAStart.SelectMany(x => x.Value.PullToBrepFace(brpSurface.Faces[0], DocumentTolerance()));
                var b = crvsBEnd.SelectMany(     x => x.Value.PullToBrepFace(brpSurface.Faces[0], DocumentTolerance()));
                f.GuideCurveInfluence = 2;
                m = Mesh.QuadRemeshBrep(brpSurface, f, a.Concat(b));

            }
            else m = Mesh.QuadRemeshBrep(brpSurface,f);

            // Covers three failure cases: no mesh returned, an invalid mesh, and an empty mesh.
            if (m == null || !m.IsValid || m.Vertices.Count == 0) { this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "could not generate a mesh for unknown reasons ... "); return; }
            // Null entries are dropped, and the original curve values, not the pulled pieces, go
            // into the Tweener.
            t = new TR3Goo(m, crvsAStart.Where(x => x != null).Select(x=>x.Value).ToArray(), crvsBEnd.Where(x => x != null).Select(x => x.Value).ToArray());
            t.DisableMeshConduitWithoutRedraw();
            if (!t.IsValid) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, t.IsValidWhyNot); return; }
            // Starts from the identity transform. Texture coordinates are solved before output, so
            // downstream components receive a ready working mesh.
            var wmeshgoo = new TR3WorkingMeshGoo(t,Transform.Identity);
            wmeshgoo.SolveIntoWorkingTextureCoordinates();
            wmeshgoo.tr.DisableMeshConduitWithoutRedraw();
            DA.SetData(0,wmeshgoo);
            // Logs the vertex count of ABM2 as the first Atom value.
            Atoms.atoms.Add(new Atom(wmeshgoo.tr.ABM2.Vertices.Count,this.GetType().Name));
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return TweenerG.GetIcon("1C", true);
            }
        }

        /// <summary>
        /// Runs after every solve, including solves that returned early. It switches the active
        /// viewport to the Shaded display mode, and reports an error if no mode of that name
        /// exists.
        /// </summary>
        protected override void AfterSolveInstance()
        {
            Rhino.Display.DisplayModeDescription dd = Rhino.Display.DisplayModeDescription.FindByName("Shaded");
            if (dd == null) AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No shaded display available!");
            else if (RhinoDoc.ActiveDoc.Views.ActiveView != null)
                RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.DisplayMode = dd;
            base.AfterSolveInstance();
        }


        public override bool IsBakeCapable
        {
            get
            {
                return true;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("B43BC2EE-7423-4B2D-9670-1681FD5ED225"); }
        }
    }
}
