/*
 * Applies a transform to a Tweener working mesh without touching the input: it copies the working
 * mesh's state into a new TR3WorkingMesh and transforms that copy. Process installs the solution's
 * cancellation token on Cancel for the run and clears it in finally. ProcessCore checks
 * Cancel.IsCancelled before building the copy and after transforming it.
 */
using System;
using System.Linq;
using System.Threading;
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
    [IoId("c4f5d8e1-2a93-4b67-8e51-3d6c9b8f2e74")]
    public sealed class TweenerTransform : Component
    {
        public TweenerTransform() : base(new Nomen(
            "Tweener Transform",
            "Apply a transform to a Tweener working mesh. The input is not mutated.",
            "Tweener",
            "Modify",
            0,
            Grasshopper2.UI.Rank.S00_Alpha))
        {
        }

        public TweenerTransform(IReader r) : base(r)
        {
        }

        protected override IIcon IconInternal => AbstractIcon.FromBitmap(Tinf.GetTweenerBitmap("TweenerTransform"));

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Tweener", "T",
                "The Tweener working mesh to transform.",
                Grasshopper2.Parameters.Access.Item, Requirement.Required);

            var xInput = inputs.AddTransform("Transform", "X",
                "Transform to apply. Defaults to identity (a passthrough).",
                Grasshopper2.Parameters.Access.Item, Requirement.Required);
            // With the identity default, the output is an unchanged copy of the input.
            xInput.Set(Transform.Identity);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Tweener", "T",
                "The transformed Tweener working mesh.",
                Grasshopper2.Parameters.Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            var token = access.Solution.Token;
            Cancel.SetToken(token);
            try { ProcessCore(access, token); }
            finally { Cancel.ClearToken(); }
        }

        private void ProcessCore(IDataAccess access, CancellationToken token)
        {
            TR3WorkingMesh? workingMesh;
            if (!access.GetItem(0, out workingMesh) || workingMesh is null || !workingMesh.tr.IsValid)
            {
                access.AddError("Invalid Tweener", "Input is missing or not a valid Tweener working mesh.");
                return;
            }

            Transform x = default;
            // If the transform can't be read, identity is used, so the component still outputs a
            // copy instead of failing.
            if (!access.GetTransform(1, ref x)) x = Transform.Identity;

            // Past this check the clone is built. Its constructor runs with identity first, and
            // the initializer then overwrites WorkingXform with the input's value. The mesh and
            // each rho and boundary-value array are copied, so transforming the clone leaves the
            // input's data alone, while tr is shared by reference between input and clone.
            if (Cancel.IsCancelled) return;

            // 1. Build an untransformed clone of the original working mesh.
            var clone = new TR3WorkingMesh(workingMesh.tr, Transform.Identity)
            {
                WorkingABM2 = workingMesh.WorkingABM2.DuplicateMesh(),
                WorkingXform = workingMesh.WorkingXform,
                WorkingBoundaryValuesAsArrays = workingMesh.WorkingBoundaryValuesAsArrays
                    .Select(static a => (double[])a.Clone()).ToList(),
                WorkingRho = (double[])workingMesh.WorkingRho.Clone(),
            };

            // 2. Apply the transform to the clone.
            clone.Transform(x);

            // A cancel that arrives during the transform discards the clone without setting any
            // output.
            if (Cancel.IsCancelled) return;
            access.SetItem(0, clone);
            // The Atom records the vertex count of the shared region's ABM2 along with this
            // component's type name.
            Atoms.atoms.Add(new Atom(clone.tr.ABM2.Vertices.Count, GetType().Name));
        }




    }
}
