/*
 * Rebuilds a Tweener with new A and B curves. The input working mesh's WorkingABM2 is duplicated,
 * and a fresh TweenRegion3 is built from that copy and the valid new curves. A new working mesh
 * with the identity transform is then solved and output. The incoming working mesh is only read,
 * never changed, so other consumers of it keep their own result.
 */
using System;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;
using Tweener;
using static Rhino.Runtime.HostUtils;


namespace TweenerG2.Components
{
    [IoId("9d6e4f31-5c82-4b95-8a16-2f7d3e8c4b67")]
    public sealed class TweenerResetCurves : Component
    {
        public TweenerResetCurves() : base(new Nomen(
            "Tweener Reset Curves",
    "Replace the A/B boundary curves of a Tweener working mesh. The input is not mutated; a new Tweener is emitted.",
            "Tweener",
            "Modify",
            0,
            Grasshopper2.UI.Rank.S00_Alpha))
        {
        }

        public TweenerResetCurves(IReader r) : base(r)
        {
        }

        protected override IIcon IconInternal => AbstractIcon.FromBitmap(Tinf.GetTweenerBitmap("ResetCurves"));

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Tweener", "T",
                "The Tweener working mesh whose boundary curves should be replaced.",
                Grasshopper2.Parameters.Access.Item, Requirement.Required);

            inputs.AddCurve("A", "A",
                "New curves to tween from.",
                Grasshopper2.Parameters.Access.List, Requirement.Required);

            inputs.AddCurve("B", "B",
                "New curves to tween to.",
                Grasshopper2.Parameters.Access.List, Requirement.Required);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Tweener", "T",
                "Fresh Tweener working mesh with the new boundaries.",
                Grasshopper2.Parameters.Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            // Get the working mesh; it is duplicated below so the input is not mutated.
            TR3WorkingMesh? workingMesh;
            // Requires a working mesh whose region is valid; anything else stops with an error
            // before any curves are read.
            if (!access.GetItem(0, out workingMesh) || workingMesh is null || !workingMesh.tr.IsValid)
            {
                access.AddError("Invalid Tweener", "Input is missing or not a valid Tweener working mesh.");
                return;
            }

            // Collect A and B via the twig API.
            Grasshopper2.Data.Twig<Curve> aTwig, bTwig;
            access.GetTwig(1, out aTwig);
            access.GetTwig(2, out bTwig);
            Curve[] aItems = aTwig.Items.ToArray();
            Curve[] bItems = bTwig.Items.ToArray();

            // Invalid or null curves are discarded, and the run fails only when A or B ends up
            // empty.
            var aCurves = aItems.Where(static c => c is not null && c.IsValid).ToArray();
            var bCurves = bItems.Where(static c => c is not null && c.IsValid).ToArray();
            if (aCurves.Length == 0 || bCurves.Length == 0)
            {
                access.AddError("Empty curve list", "Need at least one valid curve in each of A and B.");
                return;
            }

            // Duplicate the underlying mesh from the input so we don't mutate it.
            Rhino.Geometry.Mesh inputMesh = workingMesh.WorkingABM2.DuplicateMesh();

            TweenRegion3 tr;
            try
            {
                // The region is built on the copy of WorkingABM2 rather than on the region's own
                // ABM2. Exceptions from construction are reported as a component error instead of
                // thrown.
                tr = new TweenRegion3(inputMesh, aCurves, bCurves);
            }
            catch (Exception ex)
            {
                access.AddError("Solver construction failed", ex.Message);
                return;
            }

            // A region that constructs but reports itself invalid is surfaced with its
            // IsValidWhyNot text.
            if (!tr.IsValid)
            {
                access.AddError("Invalid Tweener region", tr.IsValidWhyNot);
                return;
            }

            // New TR3WorkingMesh, un-transformed.
            var resultWorkingMesh = new TR3WorkingMesh(tr, Transform.Identity);
            // Solving before output means consumers receive a working mesh whose texture
            // coordinates are already computed for the new curves.
            resultWorkingMesh.SolveIntoWorkingTextureCoordinates();

            access.SetItem(0, resultWorkingMesh);
            // The Atom records the vertex count of the new region's ABM2 along with this
            // component's type name.
            Atoms.atoms.Add(new Atom(resultWorkingMesh.tr.ABM2.Vertices.Count, GetType().Name));
        }
        


    }
}
