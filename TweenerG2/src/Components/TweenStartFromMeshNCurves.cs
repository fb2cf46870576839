/*
 * Builds a solved Tweener working mesh from a mesh plus two lists of curves, marking where the
 * tween starts (A) and ends (B). ProcessCore validates the mesh, keeps only the non-null valid
 * curves of each list and requires at least one in each. It then builds a TweenRegion3 from a copy
 * of the mesh and both arrays, checks it and solves a TR3WorkingMesh. Cancellation is checked
 * between steps, and every failure adds an error and returns with no output. The defaults for all
 * three inputs come from one DefaultInputs call, so the curves line up with the default mesh.
 */
using System.Threading;
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Rhino.Geometry;
using Tweener;

namespace TweenerG2.Components;

/// <summary>
/// Construct a Tweener region from a mesh and two lists of curves to tween between.
/// </summary>
[GrasshopperIO.IoId("4b9d3e2a-7c81-4f56-8e3c-2a5d6b7f9c14")]
public sealed class TweenStartFromMeshNCurves : ModularComponent
{
    public TweenStartFromMeshNCurves() : base(
        new Nomen(
            "Start From Mesh + Curves",
            "Construct a Tweener region from a mesh and two curve lists (tween from A to B).",
            "Tweener", "Main", 0, Rank.Primary))
    { }

    public TweenStartFromMeshNCurves(GrasshopperIO.IReader r) : base(r) { }

    protected override IIcon IconInternal =>
        AbstractIcon.FromBitmap(Tinf.GetTweenerBitmap("1B"));

    /// <summary>
    /// A and B run along the minimum-X and maximum-X sides of the mesh's bounding box, both at its
    /// lowest Z; for a box from (0, 0, 0) to (4, 2, 1), A goes from (0, 0, 0) to (0, 2, 0) and B
    /// from (4, 0, 0) to (4, 2, 0).
    /// </summary>
    private static (Mesh, Curve, Curve) DefaultInputs() {
        ExampleMesh2 m = new();
        // GetBoundingBox(false) asks for the quick box rather than a tight one, which is enough to
        // place the default curves.
        BoundingBox bbox = m.GetBoundingBox(false);
        LineCurve A = new(new Point3d(bbox.Min.X, bbox.Min.Y, bbox.Min.Z), new Point3d(bbox.Min.X, bbox.Max.Y, bbox.Min.Z));
        LineCurve B = new(new Point3d(bbox.Max.X, bbox.Min.Y, bbox.Min.Z), new Point3d(bbox.Max.X, bbox.Max.Y, bbox.Min.Z));
        return (m, A, B);
    }

    protected override void AddInputs(ModularInputAdder inputs)
    {
        (Mesh m, Curve a, Curve b) = DefaultInputs();
        inputs.RegularAdder.AddMesh("Mesh", "M",
            "The mesh covering the Tweener region.",
            Grasshopper2.Parameters.Access.Item,
            Grasshopper2.Parameters.Requirement.Mandatory)
            .Set(m);
        // A and B are list inputs, and each default is a single line curve.
        inputs.RegularAdder.AddCurve("A", "A",
            "Curves to tween from (need not be closed; should lie close to the mesh).",
            Grasshopper2.Parameters.Access.List,
            Grasshopper2.Parameters.Requirement.Mandatory)
            .Set(a);
        inputs.RegularAdder.AddCurve("B", "B",
            "Curves to tween to (need not be closed; should lie close to the mesh).",
            Grasshopper2.Parameters.Access.List,
            Grasshopper2.Parameters.Requirement.Mandatory)
            .Set(b);
        // All three inputs, M, A and B, show their nicknames.
        for (int i = 0; i < 3; i++) {
            inputs[i].Display = Grasshopper2.Doc.ObjectDisplay.Nickname;
        }
    }

    protected override void AddOutputs(ModularOutputAdder outputs)
    {
        outputs.RegularAdder.AddGeneric("Tweener", "T",
            "The Tweener working mesh — feed to downstream View or Modify components.",
            Grasshopper2.Parameters.Access.Item);
        outputs.RegularAdder.AddMesh("Preview", "M",
            "Coloured preview mesh (blue → turquoise vertex colours).",
            Grasshopper2.Parameters.Access.Item);
    }

    protected override void Process(Grasshopper2.Components.IDataAccess access)
    {
        CancellationToken ct = access.Solution.Token;
        Cancel.SetToken(ct);
        // The finally clears the token on every exit from ProcessCore, including exceptions.
        try { ProcessCore(access, ct); }
        finally { Cancel.ClearToken(); }
    }

    private void ProcessCore(Grasshopper2.Components.IDataAccess access, CancellationToken token)
    {
        if (!access.GetItem(0, out Mesh? m) || m is null || !m.IsValid || m.Vertices.Count == 0)
        {
            access.AddError("Invalid mesh", "The input mesh is missing or invalid.");
            return;
        }

        access.GetTwig(1, out Twig<Curve> twig_a);
        access.GetTwig(2, out Twig<Curve> twig_b);
        Curve[] Acarray = twig_a.Items.ToArray() ?? [];
        Curve[] Bcarray = twig_b.Items.ToArray() ?? [];
        // Null or invalid curves are dropped silently, and the error below fires only when a list
        // ends up empty, for example when A holds just one invalid curve.
        Curve[]  A = [.. Acarray.Where(c => c is not null && c.IsValid)];
        Curve[]  B = [.. Bcarray.Where(c => c is not null && c.IsValid)];
        if (A.Length == 0 || B.Length == 0)
        {
            access.AddError("Empty curve list", "Need at least one curve in each of A and B.");
            return;
        }

        // ---- Process: mesh + region ---------------------------------------------
        if (token.IsCancellationRequested) return;
        // The region gets its own copy of the mesh, not the instance held by the input.
        m = m.DuplicateMesh();
        TweenRegion3 region;
        try
        {
            // The filtered arrays are passed, so A and B may have different lengths.
            region = new TweenRegion3(m, A, B);
        }
        catch (Exception ex)
        {
            access.AddError("Solver construction failed", ex.Message);
            return;
        }

        if (token.IsCancellationRequested) return;
        // A region that constructs may still be unusable; IsValidWhyNot explains why.
        if (!region.IsValid)
        {
            access.AddError("Invalid Tweener region", region.IsValidWhyNot);
            return;
        }

        // ---- Process: solve + atom record ---------------------------------------
        TR3WorkingMesh working = new(region, Transform.Identity);
        working.SolveIntoWorkingTextureCoordinates();

        if (token.IsCancellationRequested) return;

        // ---- Output -------------------------------------------------------------
        access.SetItem(0, working);
        PreviewHelper.Emit(access, 1, working);
        // Reached only on success; the Atom holds the vertex count of working.tr.ABM2 and the type
        // name.
        Atoms.atoms.Add(new Atom(working.tr.ABM2.Vertices.Count, GetType().Name));
    }
}
