/*
 * Builds a stack of contour curves from a Tweener working mesh. Evenly spaced factors i/(n+1) are
 * raised to a shape gamma and passed to Isolines. Each curve returned is duplicated and moved up
 * in Z to a height inside the supplied domain. A bad domain, step count or gamma is reported as an
 * error rather than replaced. Since the lifted curves are copies, the curves Isolines returned
 * stay where they were.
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
    [IoId("3a5d8e91-6c4b-4f27-9d18-2e7a5b6f8c43")]
    public sealed class TweenExportTopoFromPlanar : Component
    {
        public TweenExportTopoFromPlanar() : base(new Nomen(
            "Tweener Topo From Planar",
            "Export a planar Tweener as a stack of contour curves lifted in Z across the supplied domain.",
            "Tweener",
            "View",
            0,
            Grasshopper2.UI.Rank.S00_Alpha))
        {
        }

        public TweenExportTopoFromPlanar(IReader r) : base(r)
        {
        }

        protected override IIcon IconInternal => AbstractIcon.FromBitmap(Tinf.GetTweenerBitmap("2E"));

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Tweener", "T",
                "The output of a planar Tweener Start component.",
                Grasshopper2.Parameters.Access.Item, Requirement.Required);

            var domain = inputs.AddInterval("Domain", "D",
                "Min-max Z range across which contour curves are lifted. Default 0..10.",
                Grasshopper2.Parameters.Access.Item, Requirement.Required);
            // With this default domain, a level whose z value is 0.2 ends up at height 2.
            domain.Set(new Interval(0.0, 10.0));

            var nSteps = inputs.AddInteger("Number of steps", "N",
                "Number of contour levels. Default 5.",
                Grasshopper2.Parameters.Access.Item, Requirement.Required);
            nSteps.Set(5);

            var gamma = inputs.AddNumber("Shape", "S",
                "Gamma factor: skews concavity / convexity of the level distribution. Default 1 (linear).",
                Grasshopper2.Parameters.Access.Item, Requirement.Required);
            gamma.Set(1.0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCurve("Curves", "C",
                "Topographic contour curves.",
                Grasshopper2.Parameters.Access.List);
        }

        protected override void Process(IDataAccess access)
        {
            TR3WorkingMesh? workingMesh;
            if (!access.GetItem(0, out workingMesh) || workingMesh is null || !workingMesh.tr.IsValid)
            {
                access.AddError("Invalid Tweener", "Input is missing or not a valid Tweener working mesh.");
                return;
            }

            Interval domain;
            if (!access.GetItem(1, out domain) || !domain.IsValid)
            {
                access.AddError("Invalid domain", "The Z domain interval is missing or invalid.");
                return;
            }

            // The read result isn't checked; zero or negative counts stop here, so the level list
            // below always has at least one factor.
            int numSteps; access.GetItem(2, out numSteps);
            if (numSteps < 1)
            {
                access.AddError("Invalid step count", "Need at least one contour level.");
                return;
            }

            double gamma; access.GetItem(3, out gamma);
            // Rejecting a gamma below 0.001 also keeps the 1/gamma used when lifting finite.
            if (gamma < 0.001)
            {
                access.AddError("Gamma too small", "Shape gamma must be positive and not negligible.");
                return;
            }

            // Level values: factors i/(n+1), i=1..n, gamma-applied; a level that gave no curve is
            // skipped.
            var levelFactors = Enumerable.Range(1, numSteps).Select(i => i / (double)(numSteps + 1));
            // With n = 4 and gamma 2, the factors 0.2, 0.4, 0.6 and 0.8 become 0.04, 0.16, 0.36
            // and 0.64 before extraction. Because null curves are filtered out, an index in levels
            // need not match the step index i.
            var levels = workingMesh.Isolines(levelFactors.Select(d => Math.Pow(d, gamma))).Where(t => t.Item1 is not null).ToList();

            // Lift each curve: duplicate it and translate it in Z by its factor mapped into [domain.T0, domain.T1].
            var outputs = new Curve[levels.Count];
            for (int i = 0; i < levels.Count; i++)
            {
                var (source, t) = levels[i];
                var dup = source.DuplicateCurve();
                // Raising the paired value to 1/gamma undoes the shape power: if a level carries
                // 0.04 from gamma 2, z comes back to 0.2. The heights therefore follow the evenly
                // spaced factors, while the curve positions follow the gamma.
                double z = Math.Pow(t, 1.0 / gamma);
                // Linear blend from T0 at z = 0 to T1 at z = 1; with the default 0..10 domain, z =
                // 0.2 gives a lift of 2. A domain with T0 above T1 puts higher factors lower.
                double liftZ = domain.T1 * z + domain.T0 * (1.0 - z);
                // The translation is relative, so a curve that already sat at some Z keeps that
                // offset on top of liftZ.
                dup.Transform(Transform.Translation(0.0, 0.0, liftZ));
                outputs[i] = dup;
            }

            access.SetTwig(0, outputs);
            Atoms.atoms.Add(new Atom(workingMesh.tr.ABM2.Vertices.Count, GetType().Name));
        }
    }
}
