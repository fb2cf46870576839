/*
 * Replaces the A and B curves of an existing Tweener. The input TR3WorkingMeshGoo is duplicated,
 * the copy's boundary is reset to the new curve lists, and the copy is output. An invalid curve,
 * an input that is not a Tweener, or an invalid Tweener each adds an error and returns without
 * output.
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
    public class TweenerResetCurvesComponent : GH_Component
    {
        /// <summary>
        /// Holds the input as read on the latest solve; it carries nothing between solves because
        /// it is reset at the start of each one.
        /// </summary>
        private TR3WorkingMeshGoo sol;
        /// <summary>
        /// The duplicate built and modified on the latest solve.
        /// </summary>
        private TR3WorkingMeshGoo solcopy;
        public TweenerResetCurvesComponent()
          : base("TweenerResetCurves", "TweenerResetCurves",
              "Resets the curves to a tweener",
              "Tweener", "TweenerModify")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Tweener", "T", "A tweener, made by a component from TweenerStart.", GH_ParamAccess.item);
            // Curves are read as plain Curve here, not TweenCurve, so no precious check applies.
            pManager.AddCurveParameter("A", "A", "Curves to tween from. Need not be closed. Should be not too distant from the mesh.", GH_ParamAccess.list);
            pManager.AddCurveParameter("B", "B", "Curves to tween to. Need not be closed. Should be not too distant from the mesh.", GH_ParamAccess.list);

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Tweener", "T", "A tweener with modified curves", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // sol is cleared first, so an input that GetData cannot read leaves it null.
            sol = null;
            DA.GetData(0, ref sol);
            var newA = new List<Curve>();
            var newB = new List<Curve>();
            DA.GetDataList(1, newA);
            DA.GetDataList(2, newB);
         // One null or invalid curve in either list rejects the whole solve; empty lists pass this
         // test.
         if (newA.Any(a => a == null || !a.IsValid) || newB.Any(b => b == null || !b.IsValid))
            {
               AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "One or both curves are invalid.");
                return;
            }
            // A fresh duplicate each solve, so no two outputs share one instance; a null input
            // gives a null copy, and the check below reports it.
            solcopy = (TR3WorkingMeshGoo)sol?.Duplicate();
            if (solcopy == null){
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The input parameter is not a Tweener");
                return;}

            // A copy that reports itself invalid is rejected before its boundary is reset.
            if (!solcopy.IsValid){
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The input parameter is an invalid Tweener.");
                return;}
            // ResetBoundary modifies this solve's copy in place.
            solcopy.ResetBoundary(newA, newB);

            DA.SetData(0, solcopy);
            // Appends one Atom with the copy's vertex count and this type's name.
            Atoms.atoms.Add(new Atom(solcopy.tr.ABM2.Vertices.Count, GetType().Name));
        }

        protected override System.Drawing.Bitmap Icon => TweenerG.GetIcon("ResetCurves", true);

        public override Guid ComponentGuid => new Guid("{3A9BA064-5677-48C5-A280-F42B229C347E}");
    }
}
