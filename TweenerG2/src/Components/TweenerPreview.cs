/*
 * Builds a coloured preview of a Tweener working mesh and, if asked, its isolines. The solver's
 * displayed value at each vertex is mapped through a gradient onto a copy of the working mesh, and
 * the factor list serves as band stops for discrete and zebra modes. The mesh is tagged so the
 * viewport shows those colours unshaded, and isolines are extracted at the same stops. Process
 * places the solution's cancellation token in the shared Cancel holder while the work runs, and
 * the core checks it between the heavy steps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Rhino.Geometry;
using Tweener;
using TweenerG2;

#nullable disable

namespace TweenerG2.Components
{
    [IoId("A1B8E394-6C7D-4F52-9A1E-3B8D5C6F2E91")]
    public sealed class TweenerPreview : Component
    {
        public TweenerPreview()
            : base(new Nomen(
                "Tweener Preview",
                "Preview a Tweener working mesh with per-vertex colours and the isoline curves at the supplied factor values.",
                "Tweener", "View"))
        {
        }

        public TweenerPreview(IReader r) : base(r) { }

        protected override IIcon IconInternal
            => AbstractIcon.FromBitmap(new[] { Tinf.GetTweenerBitmap("2B") });

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Tweener", "T",
                "A Tweener working mesh from a Start component.", Access.Item);
            inputs.AddGradient("Gradient", "G",
                    "Colour gradient. Defaults to Fire when unwired.", Access.Item,
                    Requirement.Optional)
                .Set(new[] { StandardGradients.Fire });
            // The wired default is nine values from 0.1 to 0.9. The ten sin²-spaced fallback in
            // ProcessCore only applies when this list arrives empty.
            inputs.AddNumber("Factors", "F",
                    "Tween factor values in [0,1] driving the discrete/zebra bands and the isolines. Defaults to ten sin²-spaced values when empty.",
                    Access.List, Requirement.Optional)
                .Set(new[] { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9 });
            inputs.AddBoolean("Discrete", "d",
                "Colour each band with its start-of-band colour (piecewise-constant).",
                Access.Item).Set(new[] { false });
            inputs.AddBoolean("Zebra", "z",
                "Alternate bands are painted black.",
                Access.Item).Set(new[] { false });
            inputs.AddNumber("Alpha", "a",
                    "Opacity (0 = fully transparent, 1 = fully opaque).",
                    Access.Item)
                .Set(new[] { 0.95 });
            inputs.AddBoolean("Isolines", "I",
                "Emit the isoline polylines at the supplied factors on the second output.",
                Access.Item).Set(new[] { true });
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Mesh", "M",
                "Coloured mesh — GH2's shader is told to render the vertex colours as-is (no re-shading).", Access.Item);
            outputs.AddCurve("Isolines", "I",
                "Isoline curves at the supplied factors. Empty when the Isolines toggle is off.", Access.List);
        }

        protected override void Process(IDataAccess access)
        {
            CancellationToken token = access.Solution.Token;
            Cancel.SetToken(token);
            // The finally block clears the token on every exit path, including early returns and
            // exceptions, so it does not outlive this solution.
            try
            {
                ProcessCore(access, token);
            }
            finally
            {
                Cancel.ClearToken();
            }
        }

        private void ProcessCore(IDataAccess access, CancellationToken token)
        {
            // Both the region and its working mesh must be present and valid, because the
            // colouring step duplicates that mesh.
            if (!access.GetItem(0, out TR3WorkingMesh wm) || wm is null || !wm.tr.IsValid || wm.WorkingABM2 is null || !wm.WorkingABM2.IsValid)
            {
                access.AddError("Invalid Tweener", "Input is missing or not a valid Tweener working mesh.");
                return;
            }

            access.GetItem(1, out Gradient gradient);
            Gradient g = gradient ?? StandardGradients.Fire;

            Twig<double> factorsTw;
            access.GetTwig(2, out factorsTw);
            double[] factorsArr = factorsTw?.Items?.ToArray();
            // Default to ten sin²-spaced stops (i = 1..10 over (N + 1),
            // sin² of π/2 · i/(N + 1)).
            var factors = factorsArr is null || factorsArr.Length == 0
                ? Enumerable.Range(1, 10)
                    .Select(i => Math.Pow(Math.Sin(i / 11.0 * Math.PI / 2), 2)).ToList()
                : factorsArr.ToList();

            // A single factor, or factors that are all equal within 1e-7, leave no range to band
            // over and are rejected.
            double fMin = factors.Min();
            double fMax = factors.Max();
            if (fMax < fMin + 1e-7)
            {
                access.AddError("Factors constant",
                    "Factors were constant.");
                return;
            }
            // Rescaling happens only when some factor lies outside [0,1]: for example, -1, 0, 1
            // becomes 0, 0.5, 1. Factors already inside [0,1] are used as given, even if they do
            // not span the whole range.
            if (fMin < 0 || fMax > 1.0)
            {
                for (int i = 0; i < factors.Count; i++)
                    factors[i] = (factors[i] - fMin) / (fMax - fMin);
            }
            double[] stops = factors.ToArray();

            access.GetItem(3, out bool discrete);
            access.GetItem(4, out bool zebra);
            access.GetItem(5, out double alpha);
            if (alpha < 0.0) alpha = 0.0;
            else if (alpha > 1.0) alpha = 1.0;
            // Alpha is clamped to [0,1] and scaled to a byte, so the default 0.95 gives 242.
            byte a = (byte)Math.Round(255.0 * alpha);

            access.GetItem(6, out bool emitIsolines);

            if (Cancel.IsCancelled) return;

            // Displayed must hold one value per mesh vertex. A null result means the solver has
            // nothing to show yet.
            double[] displayed = wm.tr.Displayed();
            if (displayed is null)
            {
                access.AddError("Solver state missing",
                    "The Tweener has no valid solution yet — cannot preview.");
                return;
            }

            // Colours are stamped on a duplicate, so the working mesh held by the input is not
            // modified.
            Mesh colorMesh = wm.WorkingABM2.DuplicateMesh();
            int n = colorMesh.Vertices.Count;
            if (displayed.Length != n)
            {
                access.AddError("Solver / mesh mismatch",
                    $"Displayed-solution length {displayed.Length} does not match mesh vertex count {n}.");
                return;
            }

            // The gradient is sampled at each value and converted to a System.Drawing colour,
            // which is the type StampVertexColors takes.
            Func<double, System.Drawing.Color> colourAtT = t => g.ColourAt(t).ToGdi();
            TweenerG.StampVertexColors(colorMesh, displayed, colourAtT, stops, discrete, zebra, a);

            if (Cancel.IsCancelled) return;

            // Only the created meta value is used, and the success flag of TryCreate is discarded.
            Grasshopper2.Data.Meta.MetaValue.TryCreate(false, out var shadeFalseColourValue, out _);
            var meta = new Grasshopper2.Data.Meta.MetaData(
                new System.ValueTuple<Grasshopper2.Data.Meta.MetaName, Grasshopper2.Data.Meta.MetaValue>(
                    new Grasshopper2.Data.Meta.MetaName("ShadeFalseColour"),
                    shadeFalseColourValue));
            access.SetItem(0, Grasshopper2.Data.Garden.Pear(colorMesh, meta));

            if (emitIsolines)
            {
                List<Tuple<Curve, double>> outcontours;
                try
                {
                    // Isolines use the normalised stops, so they sit at the same values as the
                    // colour bands.
                    outcontours = wm.Isolines(stops);
                }
                catch (Exception ex)
                {
                    // A failed extraction only warns. The coloured mesh is already set, the
                    // isoline output stays empty, and the usage atom is still recorded before
                    // returning.
                    access.AddWarning("Isoline extraction failed", ex.Message);
                    Tweener.Atoms.atoms.Add(new Tweener.Atom(n, GetType().Name));
                    return;
                }

                if (Cancel.IsCancelled) return;

                // Null tuples and tuples without a curve are dropped, and so is each isoline's
                // factor value.
                Curve[] curves = outcontours
                    .Where(t => t?.Item1 != null)
                    .Select(t => t.Item1)
                    .ToArray();
                access.SetTwig(1, curves);
            }

            // Returns on cancellation or on an error above skip this record.
            Tweener.Atoms.atoms.Add(new Tweener.Atom(n, GetType().Name));
        }
    }
}
