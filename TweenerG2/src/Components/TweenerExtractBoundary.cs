/*
 * Reads a Tweener working mesh and outputs its boundary as polylines, one per entry of the mesh's
 * boundary list. It then records a usage atom with the mesh vertex count.
 */
using System;
using System.Linq;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Rhino.Geometry;
using Tweener;
using TweenerG2;

#nullable disable

namespace TweenerG2.Components
{
    [IoId("3F8C6D52-9E4A-4B71-8D25-6A3C5E8F9B14")]
    public sealed class TweenerExtractBoundary : Component
    {
        public TweenerExtractBoundary()
            : base(new Nomen(
                "Extract Boundary",
                "Extract the boundary polylines of a Tweener working mesh.",
                "Tweener", "Utils"))
        {
        }

        public TweenerExtractBoundary(IReader r) : base(r) { }

        protected override IIcon IconInternal
            => AbstractIcon.FromBitmap(new[] { Tinf.GetTweenerBitmap("NakedEdges") });

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Tweener", "T",
                "A Tweener working mesh from a Start component.", Access.Item);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPolyline("Boundaries", "B",
                "Boundary polylines, one per boundary component.", Access.List);
        }

        protected override void Process(IDataAccess access)
        {
            // The input must be present, non-null and wrap a valid region. Otherwise the component
            // stops with an error and outputs nothing.
            if (!access.GetItem(0, out TR3WorkingMesh wm) || wm is null || !wm.tr.IsValid)
            {
                access.AddError("Invalid Tweener", "Input is missing or not a valid Tweener working mesh.");
                return;
            }

            // Only the first item of each boundary tuple becomes the polyline's points, and any
            // other tuple items are discarded.
            Polyline[] polylines = wm.tr.BoundaryPolylines
                .Select(t => new Polyline(t.Item1))
                .ToArray();

            access.SetTwig(0, polylines);
            // The atom counts the vertices of the region's mesh, not the number of polylines
            // produced.
            Tweener.Atoms.atoms.Add(
                new Tweener.Atom(wm.tr.ABM2.Vertices.Count, GetType().Name));
        }
    }
}
