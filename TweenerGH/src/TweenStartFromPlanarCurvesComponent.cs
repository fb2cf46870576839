/*
 * Builds a Tweener from closed planar curves: the curve with the largest area is taken as the
 * outer boundary, and every other curve must lie inside it. SolveInstance filters the input,
 * applies the pro and quality limits, computes areas, picks the outer curve and tests containment
 * in the world XY plane. It then extracts a meshed region at the chosen quality and wraps it in a
 * TR3Goo and a TR3WorkingMeshGoo. Four isolines of the solved result are kept in a field and drawn
 * by both preview overrides. Every path that fails after the curves are read clears them, so no
 * stale preview remains.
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
    public class TweenStartFromPlanarCurvesComponent : GH_Component
    {
        private TR3Goo t;
        /// <summary>
        /// Null until the first successful solve and emptied by the failure paths; drawn in
        /// SlateBlue by the preview overrides below.
        /// </summary>
        private List<TweenCurve> isolines;

        /// <summary>
        /// The same isolines are drawn in the wire pass and the mesh pass, so they show in
        /// wireframe and shaded viewports alike.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);
            if (isolines == null){return;}
            foreach(var item in isolines) {
            args.Display.DrawCurve(item.Value, System.Drawing.Color.SlateBlue);}
        }
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            base.DrawViewportMeshes(args);
            if (isolines == null){return;}
            foreach(var item in isolines) {
            args.Display.DrawCurve(item.Value, System.Drawing.Color.SlateBlue);}
        }
        private readonly int mq = TweenerG.Maxqual;
        private readonly bool p = TweenerG.Pro.Value;
        public TweenStartFromPlanarCurvesComponent()
          : base("     TweenerStartFromPlanarCurves", "     TweenPlanCurv",
              "Start a Tweener from at least two planar curves which don't intersect and one of which contains all others. Produces an abstract \"Tweener\" object which can be previewed with a TweenerPreview component.",
              "Tweener", "  Main")
        {
        }
     
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("TweenCurves", "A", "The planar curves you wish to tween between", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Quality", "Q", "The quality between 0 and " + TweenerG.Maxqual.ToString(), GH_ParamAccess.item, 8);
            this.Params.Input[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Tweener", "T", "A Tweener", GH_ParamAccess.item);
            pManager.AddTextParameter("debug info", "", "", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!this.CheckAgreed()){return;}

            if (TweenerG.Expired.GetValueOrDefault(false))
            {
                var oplit = TweenerG.Li;
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, oplit.Item2);
                return;
            }

            ClearRuntimeMessages();
          
            List<TweenCurve> tcurves = new List<TweenCurve>(); 
            DA.GetDataList(0, tcurves);         
                // An absent list, or one in which every curve is null or invalid, ends the solve
                // silently.
                if (tcurves == null || tcurves.Count == 0 || tcurves.All(c => c == null || !c.IsValid)){
                    isolines?.Clear();
            return; }
          // Only non-null, valid curves are used from here on, so all indices below refer to this
          // filtered list.
          List<TweenCurve> tcurves0 = tcurves.Where(c => c != null && c.IsValid).ToList();
          
            // At least two valid curves are needed: one outer curve and at least one inner curve.
            if (tcurves0.Count() < 2){
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Need at least two input curves.");
            isolines?.Clear();
            return; }
            if (!TweenerG.Pro.Value)
            {
                if (tcurves0.Any(y => y.precious == true)){
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "To re-use Tween curves, please contact sales@vendor.example for the pro version.");
                    isolines?.Clear();
                    return;
                }
            }
            // The 5 is kept only if GetData cannot read Q; an unconnected Q gives its default 8.
            var q = 5; 
            DA.GetData(1, ref q);
           
         
           if(q == mq && !p){
            AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "You can increase the maximal quality in the pro version.");}
            // Values above mq are rejected, while mq itself without the pro flag only adds a
            // blank-level note.
            if(q > mq){
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Maximal quality value " + (p ? "in the pro version " : " in the free license version ") + "is " + mq.ToString());
                isolines?.Clear();

                return ;};


            var areas = new double[tcurves0.Count];

            for (int i = 0; i < tcurves0.Count; i++)
            {
                // AreaMassProperties.Compute gives null for a curve that bounds no area, such as
                // an open one, and that stops the solve.
                var ap = AreaMassProperties.Compute(tcurves0[i].Value);
                if (ap == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not calculate the area content of your " + i.ToString() + "th input curve. Make sure all input curves are closed.");
                    isolines?.Clear();
                    return;
                }
                else
                    areas[i] = ap.Area;
            }

            // The strict comparison keeps the first of several equal largest areas; for areas 3,
            // 10, 10, Aind ends at 1 with A = 10.
            int Aind = 0;
            double A = 0;

            var Count = tcurves0.Count();
            for (int i = 0; i < Count; i++)
            {

                if (areas[i] > A)
                {
                    Aind = i;
                    A = areas[i];
                }
            }
       
            // Yields every index except the outer curve's, so with Count 3 and Aind 1 it gives 0
            // and 2.
            var indices = Enumerable.Range(0, Count).Where(i => i != Aind);
            foreach (int i in indices)
            {
                // Only each curve's relation to the outer one is tested, in the world XY plane
                // with the document's absolute tolerance; BInsideA is the only case that lets the
                // loop continue.
                switch (Curve.PlanarClosedCurveRelationship(tcurves0[Aind].Value, tcurves0[i].Value, Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance))
                {
                    // AInsideB means the largest-area curve lies inside another curve, which can
                    // happen when two curves almost coincide.
                    case RegionContainment.AInsideB:
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error ... can't determine which curve is within the other. Maybe they are too close, or the outer curve is present twice almost identically?");
                        isolines?.Clear();
                        return;
                    case RegionContainment.Disjoint:
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "One curve must contain all others.");
                        isolines?.Clear();
                        return;
                    case RegionContainment.MutualIntersection:
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failure - There is an intersection between the curve encompassing the largest area and another curve. Can't determine which is the outer curve.");
                        isolines?.Clear();
                        return;
                    case RegionContainment.BInsideA: break;
                }
            }

           
            // indices is a lazy query and is enumerated again here. The previous t is disposed
            // before it is replaced.
            t?.Dispose();
            // ExtractRegion receives the outer curve, the remaining curves and the quality q, and
            // the region it returns is wrapped in a new TR3Goo.
            t = new TR3Goo(TweenRegion.ExtractRegion(tcurves0[Aind].Value, indices.Select(i => tcurves0[i].Value), q));

            if (!t.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, t.IsValidWhyNot);
               isolines?.Clear();
                return;
            }

 
           t.Hide(Mode.byFaceColour);
           t.DisableMeshConduitWithoutRedraw();
            var sol = new TR3WorkingMeshGoo(t, Transform.Identity);
            sol.SolveIntoWorkingTextureCoordinates();
             // Isolines at the levels 0.2, 0.4, 0.6 and 0.8 of the solved working mesh replace the
             // previous preview curves.
             isolines = sol.Isolines(new List<double>(){0.2,0.4,0.6,0.8});

            // Flags the output as coming from this planar component.
            sol.MadeByPlanarComponent = true;
            sol.tr.DisableMeshConduitWithoutRedraw();
            DA.SetData(0, sol);
            Atoms.atoms.Add(new Atom(sol.tr.ABM2.Vertices.Count, GetType().Name));
        }

        protected override System.Drawing.Bitmap Icon => TweenerG.GetIcon("1F", true);

        public override bool IsBakeCapable => false;

        public override Guid ComponentGuid => new Guid("{9707DDFB-DFFB-40F3-B429-CA2DCA4B8D93}");
    }
}
