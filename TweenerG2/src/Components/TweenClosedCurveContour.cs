/*
 * Turns a list of curves into closed planar outlines. Each valid curve is swept into a
 * round-capped pipe of the given radius, the pipes are merged by a Boolean union, and the union is
 * cut by the world XY plane. Each stage ends with an error if it yields nothing, and a usage atom
 * with the contour count is recorded once the output is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Rhino;
using Rhino.Geometry;
using TweenerG2;

#nullable disable

namespace TweenerG2.Components
{
    [IoId("A87C5E93-2D61-4F48-9C35-8B6A3D7E1F29")]
    public sealed class TweenClosedCurveContour : Component
    {
        public TweenClosedCurveContour()
            : base(new Nomen(
                "Closed Curve Contour",
                "Pipe + union + contour to turn one or more curves into a closed planar boundary on the world XY plane.",
                "Tweener", "Utils"))
        {
        }

        public TweenClosedCurveContour(IReader r) : base(r) { }

        protected override IIcon IconInternal
            => AbstractIcon.FromBitmap(new[] { Tinf.GetTweenerBitmap("3A") });

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCurve("Curves", "C", "Input curves to pipe + contour.", Access.List);
            inputs.AddNumber("Radius", "R", "Pipe radius.", Access.Item).Set(1.0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCurve("Contour", "C", "Closed contour curves on the world XY plane.", Access.List);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetTwig(0, out Twig<Curve> curvesTw);
            Curve[] curves = curvesTw.Items.ToArray();
            if (curves.Length == 0)
            {
                access.AddError("No curves", "No input curves were supplied.");
                return;
            }
            access.GetItem(1, out double radius);
            // Zero or negative radii are rejected before any geometry is built.
            if (radius <= 0)
            {
                access.AddError("Invalid radius", "Pipe radius must be positive.");
                return;
            }

            // The union tolerance follows the active Rhino document, or is 1e-6 when there is
            // none.
            double tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 1e-6;

            // Null and invalid curves are skipped without a message, and the pipe breps from all
            // curves are flattened into one array. Pipe fitting uses its own fixed tolerances of
            // 1e-6 and 0.01 radians, not the document tolerance.
            Brep[] pipes = curves
                .Where(c => c != null && c.IsValid)
                .SelectMany(c => Brep.CreatePipe(
                    c,
                    radius,
                    true,
                    PipeCapMode.Round,
                    true,
                    1e-6,
                    0.01))
                .ToArray();

            if (pipes.Length == 0)
            {
                access.AddError("Pipe failed", "Could not pipe any input curves.");
                return;
            }

            Brep[] unioned = Brep.CreateBooleanUnion(pipes, tol);
            if (unioned == null || unioned.Length == 0)
            {
                access.AddError("Union failed", "Boolean union of the pipes failed.");
                return;
            }

            Plane worldXY = Plane.WorldXY;
            // Only pipes that cross z = 0 produce section curves. A brep with no section adds
            // nothing, so the output can be empty without an error.
            Curve[] contour = unioned
                .SelectMany(b => Brep.CreateContourCurves(b, worldXY) ?? Array.Empty<Curve>())
                .ToArray();

            access.SetTwig(0, contour);
            Tweener.Atoms.atoms.Add(new Tweener.Atom(contour.Length, GetType().Name));
        }
    }
}
