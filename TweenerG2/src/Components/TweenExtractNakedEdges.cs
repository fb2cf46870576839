/*
 * Wraps RhinoCommon's Mesh.GetNakedEdges as a component: a valid mesh goes in and its boundary
 * polylines come out as a list, which is an empty list rather than null when the mesh has no
 * boundary.
 */
using System;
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
    [IoId("6c4d8a91-3e25-4f76-8b13-2d6a5c9f4e87")]
    public sealed class TweenExtractNakedEdges : Component
    {
        public TweenExtractNakedEdges() : base(new Nomen(
            "Extract Naked Edges",
            "Extract the naked-edge polylines of a mesh.",
            "Tweener",
            "Utils",
            0,
            Grasshopper2.UI.Rank.S00_Alpha))
        {
        }

        public TweenExtractNakedEdges(IReader r) : base(r)
        {
        }

        protected override IIcon IconInternal => AbstractIcon.FromBitmap(Tinf.GetTweenerBitmap("NakedEdges"));

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddMesh("Mesh", "M",
                "Mesh whose naked edges should be extracted.",
                Grasshopper2.Parameters.Access.Item, Requirement.Required);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPolyline("Naked edges", "C",
                "Naked-edge polylines, one per connected boundary component.",
                Grasshopper2.Parameters.Access.List);
        }

        protected override void Process(IDataAccess access)
        {
            Mesh? mesh;
            // A missing, null or invalid mesh ends the run with an error before any edge query is
            // made.
            if (!access.GetItem(0, out mesh) || mesh is null || !mesh.IsValid)
            {
                access.AddError("Invalid mesh", "Input mesh is missing or invalid.");
                return;
            }

            // GetNakedEdges returns null on a closed (manifold, no boundary) mesh.
            var edges = mesh.GetNakedEdges();
            // Substituting an empty array keeps the output a defined, empty list for meshes
            // without naked edges.
            access.SetTwig(0, edges ?? System.Array.Empty<Polyline>());
            // Here the Atom records the number of polylines, zero when there are none, rather than
            // a vertex count as in the other components.
            Atoms.atoms.Add(new Atom(edges?.Length ?? 0, GetType().Name));
        }
    }
}
