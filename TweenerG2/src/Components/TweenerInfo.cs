/*
 * Exposes the diagnostic state of a Tweener working mesh on eight outputs: the native handle's
 * reference count, the solver status code, the lease window, vertex and boundary counts, and the
 * handle as text. After the input is validated, all values are read straight from the wrapped
 * region in one pass. A usage atom with the vertex count is recorded afterwards.
 */
using System;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Tweener;
using TweenerG2;

#nullable disable

namespace TweenerG2.Components
{
    [IoId("2F8B1E63-7C9D-4A52-8D34-6E1A3B5F7C92")]
    public sealed class TweenerInfo : Component
    {
        public TweenerInfo()
            : base(new Nomen(
                "Tweener Info",
                "Diagnostic information about a Tweener working mesh.",
                "Tweener", "View"))
        {
        }

        public TweenerInfo(IReader r) : base(r) { }

        protected override IIcon IconInternal
            => AbstractIcon.FromBitmap(new[] { Tinf.GetTweenerBitmap("2A") });

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Tweener", "T",
                "A Tweener working mesh from a Start component.", Access.Item);
        }

        /// <summary>
        /// The order of these outputs fixes the indices used by SetItem in Process, so adding or
        /// reordering outputs needs the matching index change there.
        /// </summary>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddInteger("Use count", "UC",
                "Reference count of the native handle.", Access.Item);
            outputs.AddInteger("Info code", "I",
                "Native solver status code.", Access.Item);
            outputs.AddDateTime("Lease begin", "LB",
                "Beginning of the current lease window.", Access.Item);
            outputs.AddDateTime("Lease end", "LE",
                "End of the current lease window.", Access.Item);
            outputs.AddInteger("Vertices", "NV",
                "Total number of mesh vertices.", Access.Item);
            outputs.AddInteger("Boundary verts", "NBV",
                "Number of boundary vertices.", Access.Item);
            outputs.AddInteger("Boundary components", "NBC",
                "Number of boundary polylines.", Access.Item);
            outputs.AddText("Handle", "H",
                "Native handle (debug identifier).", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            // This is the same validity gate as the other Tweener components: a missing, null or
            // invalid region stops with an error before any output is set.
            if (!access.GetItem(0, out TR3WorkingMesh wm) || wm is null || !wm.tr.IsValid)
            {
                access.AddError("Invalid Tweener", "Input is missing or not a valid Tweener working mesh.");
                return;
            }

            TweenRegion3 tr = wm.tr;
            // The lease is read once into a local, so both ends come from the same tuple.
            Tuple<DateTime, DateTime> lease = tr.LeasePeriod;

            access.SetItem(0, tr.UseCount);
            access.SetItem(1, tr.Info);
            // A null lease sets both lease outputs to DateTime.MinValue rather than leaving them
            // empty.
            access.SetItem(2, lease?.Item1 ?? DateTime.MinValue);
            access.SetItem(3, lease?.Item2 ?? DateTime.MinValue);
            access.SetItem(4, tr.ABM2.Vertices.Count);
            access.SetItem(5, tr.nbound);
            access.SetItem(6, tr.nboundcomp);
            access.SetItem(7, tr.Handle);

            Tweener.Atoms.atoms.Add(
                new Tweener.Atom(tr.ABM2.Vertices.Count, GetType().Name));
        }
    }
}
