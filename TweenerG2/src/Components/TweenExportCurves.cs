/*
 * Turns a Tweener working mesh into isoline curves. It reads the mesh, a factor list and a gamma,
 * clamps each factor to [0,1] and raises it to gamma, then passes the result to the mesh's
 * Isolines method and outputs the curves that are not null. An empty factor list falls back to the
 * same five sin²-spaced defaults the input is seeded with. The solution's cancellation token is
 * checked before and after extraction, so a cancelled run sets no output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Utilities;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;
using Tweener;
using static Rhino.Runtime.HostUtils;


namespace TweenerG2.Components
{
    [IoId("8e3d5b41-2c7f-4d96-8a51-9b3e6c4f1d28")]
    public sealed class TweenExportCurves : Component
    {
        public TweenExportCurves() : base(new Nomen(
            "Tweener Curves",
            "Extract isolines (tween curves) from a Tweener working mesh at the supplied factor values.",
            "Tweener",
            "View",
            0,
            Grasshopper2.UI.Rank.S00_Alpha))
        {
        }

        public TweenExportCurves(IReader r) : base(r)
        {
        }

        protected override IIcon IconInternal => AbstractIcon.FromBitmap(Tinf.GetTweenerBitmap("2C"));

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Tweener", "T",
                "The Tweener working mesh.",
                Grasshopper2.Parameters.Access.Item, Requirement.Required);

            var fInput = inputs.AddNumber("Factors", "F",
                "Tween factor values in [0,1] at which to extract isolines. Defaults to five sin²-spaced values when empty.",
                Grasshopper2.Parameters.Access.List, Requirement.Optional);

            // Default factors are sin²(f·π/12) for f = 1..5, symmetric about the middle: f = 3
            // gives sin²(π/4) = 0.5, f = 1 about 0.067 and f = 5 about 0.933, so they crowd toward
            // 0 and 1.
            fInput.Set(Enumerable.Range(start: 1, count: 5).Select(f => Math.Pow(Math.Sin(f / 6.0 * Math.PI / 2), 2)).ToArray());

            var gammaInput = inputs.AddNumber("Gamma", "G",
                "Gamma correction applied to the factors before extraction. Defaults to 1 (linear).",
                Grasshopper2.Parameters.Access.Item, Requirement.Required);
            // A gamma of 1 leaves the factors unchanged after clamping.
            gammaInput.Set(new[] { 1.0 });
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCurve("Curves", "C",
                "Isoline curves, one per factor.",
                Grasshopper2.Parameters.Access.List);
        }

        protected override void Process(IDataAccess access)
        {
            var token = access.Solution.Token;

            TR3WorkingMesh? workingMesh;
            // Any of the three checks failing ends the run with an error and no output; the null
            // test lets later lines use workingMesh without further checks.
            if (!access.GetItem(0, out workingMesh) || workingMesh is null || !workingMesh.tr.IsValid)
            {
                access.AddError("Invalid Tweener", "Input is missing or not a valid Tweener working mesh.");
                return;
            }

            // Real values at the input twig level.
            Grasshopper2.Data.Twig<Double> fInput;
            access.GetTwig(1, out fInput);
            double[]? factors = fInput.Items.ToArray();
            // The default list is rebuilt whenever the twig comes back empty, so wiring an empty
            // list behaves like leaving the input at its default.
            var fList = factors is { Length: > 0 } ? factors.ToList() : Enumerable.Range(start: 1, count: 5).Select(f => Math.Pow(Math.Sin(f / 6.0 * Math.PI / 2), 2)).ToList();

            // A gamma below 0.001, zero and negatives included, is quietly replaced by 1 rather
            // than reported, so the factors stay linear.
            double gamma; access.GetItem(2, out gamma); if (gamma < 0.001) gamma = 1.0;
            // Clamping comes before the power, so 1.4 becomes 1 and −0.2 becomes 0; with gamma 2 a
            // factor of 0.5 becomes 0.25. The sequence is lazy and is only evaluated inside
            // Isolines.
            var gammaAppliedFactors = fList.Select(f => Math.Pow(Rhino.RhinoMath.Clamp(f, 0.0, 1.0), gamma));

            if (token.IsCancellationRequested) return;
            List<Tuple<Curve?, double>> isolines;
            try
            {
                // Any exception thrown while Isolines runs, including one raised while enumerating
                // the lazy factor sequence, becomes a component error instead of escaping Process.
                isolines = workingMesh.Isolines(gammaAppliedFactors);
            }
            catch (Exception ex)
            {
                access.AddError("Isoline extraction failed", ex.Message);
                return;
            }

            if (token.IsCancellationRequested) return;
            // Entries with a null curve are dropped, so the output can hold fewer curves than
            // there were factors, and positions no longer line up with the factor list.
            var curves = isolines.Where(static t => t?.Item1 is not null).Select(static t => t.Item1).ToArray();
            

            access.SetTwig(0, curves);
            Atoms.atoms.Add(new Atom(workingMesh.tr.ABM2.Vertices.Count, GetType().Name));
        }
    }
}
