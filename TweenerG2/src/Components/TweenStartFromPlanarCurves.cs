/*
 * Builds a solved Tweener working mesh from planar closed curves: the largest-area curve becomes
 * the outer boundary and the rest become holes. ProcessCore filters the curves, checks the quality
 * and computes each curve's area to pick the outer one. It checks on the world XY plane that every
 * other curve lies inside the outer one, then meshes the region between them at the chosen
 * quality. It then builds a TweenRegion3, checks it and solves a TR3WorkingMesh. Unlike the
 * mesh-based starts, it derives from Component and uses the plain input and output adders.
 */
using System.Threading;
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Rhino.Geometry;
using Tweener;

namespace TweenerG2.Components;

/// <summary>
/// Construct a Tweener region from two or more non-intersecting planar curves.
/// One curve encloses all the others (and is meshed as the outer boundary).
/// </summary>
[GrasshopperIO.IoId("a1c8e2d4-7f3b-4d56-9e21-3c8b5f7a4e91")]
public sealed class TweenStartFromPlanarCurves : Grasshopper2.Components.Component
{
    public TweenStartFromPlanarCurves() : base(
        new Nomen(
            "     Start From Planar Curves",
            "Construct a Tweener region from two or more non-intersecting planar curves, one of which must enclose all the others.",
            "Tweener", "Main", 0, Rank.Primary))
    { }

    public TweenStartFromPlanarCurves(GrasshopperIO.IReader r) : base(r) { }

    protected override IIcon IconInternal =>
        AbstractIcon.FromBitmap(Tinf.GetTweenerBitmap("1F"));

    private static Curve[] DefaultCurves() {
        // The default rectangle is 10 by 4 with area 40, against about 0.50 and 0.13 for the two
        // circles, so it is picked as the outer curve.
        Rectangle3d outer = new(Plane.WorldXY, new Interval(0, 10), new Interval(0, 4));
        Circle a = new(Plane.WorldXY, new Point3d(0.5, 2, 0), 0.4);
        Circle b = new(Plane.WorldXY, new Point3d(7, 0.5, 0), 0.2);
        return [outer.ToNurbsCurve(), a.ToNurbsCurve(), b.ToNurbsCurve()];
    }

    protected override void AddInputs(InputAdder inputs)
    {
        CurveParameter c = inputs.AddCurve(
            "Curves", "C",
            "Two or more planar curves. The largest-area curve is taken as the outer boundary; all others must lie inside it and must not intersect.",
            Grasshopper2.Parameters.Access.List,
            Grasshopper2.Parameters.Requirement.Mandatory);
        // The Curve[] goes in as object[] through array covariance, which gives the list parameter
        // three default items.
        object[] curves = DefaultCurves();
        c.Set(curves);

        inputs.AddInteger("Quality", "Q",
            "Mesh-resolution quality from 0 (coarsest) to " + TweenerG.Maxqual +
            " (finest). Default 8.",
            Grasshopper2.Parameters.Access.Item,
            Grasshopper2.Parameters.Requirement.Mandatory)
            .Set(8);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddGeneric("Tweener", "T",
            "The Tweener working mesh — feed this to downstream Modify or View components.",
            Grasshopper2.Parameters.Access.Item);
        outputs.AddMesh("Preview", "M",
            "Coloured preview mesh (blue → turquoise vertex colours) so the component is immediately useful without a Preview downstream.",
            Grasshopper2.Parameters.Access.Item);
    }

    protected override void Process(Grasshopper2.Components.IDataAccess access)
    {
        CancellationToken ct = access.Solution.Token;
        Cancel.SetToken(ct);
        // The finally clears the token however ProcessCore ends.
        try { ProcessCore(access, ct); }
        finally { Cancel.ClearToken(); }
    }

    private void ProcessCore(Grasshopper2.Components.IDataAccess access, CancellationToken ct)
    {
        access.GetTwig(0, out Twig<Curve> twig);
        Curve[] curves = twig.Items.ToArray() ?? [];
        if (curves.Length == 0) {
            access.AddError("No curves", "No curves were supplied.");
            return;
        }

        // Null and invalid curves are removed before counting, so three inputs with two invalid
        // ones leave one curve and fail here.
        List<Curve> valid = [.. curves.Where(c => c is not null && c.IsValid)];
        if (valid.Count < 2) {
            access.AddError("Too few curves",
                "At least two valid planar curves are required.");
            return;
        }

        access.GetItem(1, out int quality);
        int maxqual = TweenerG.Maxqual;
        // Bounds are inclusive: 0 and Maxqual are accepted.
        if (quality < 0 || quality > maxqual) {
            access.AddError("Quality out of range",
                $"Quality must be between 0 and {maxqual}; got {quality}.");
            return;
        }

        // 1. Areas (AreaMassProperties requires planar closed curves; nulls for
        //    non-planar open curves).
        double[] areas = new double[valid.Count];
        for (int i = 0; i < valid.Count; i++) {
            // Compute returns null when it can't give an area, such as for an open curve; the run
            // stops at the first such curve, and i counts positions in the filtered list.
            AreaMassProperties? mp = Rhino.Geometry.AreaMassProperties.Compute(valid[i]);
            if (mp is null) {
                access.AddError("Open curve",
                    $"Could not compute the area of input curve {i}. " +
                    "All inputs must be closed planar curves.");
                return;
            }
            areas[i] = mp.Area;
        }

        int outerIdx = 0;
        // The strict > keeps the earliest index on a tie; for areas [0.5, 40, 0.13], outerIdx ends
        // at 1.
        for (int i = 1; i < areas.Length; i++) {
            if (areas[i] > areas[outerIdx]) outerIdx = i;
        }
        Curve outer = valid[outerIdx];
        // inner keeps every remaining curve in its original order.
        List<Curve> inner = [.. Enumerable.Range(0, valid.Count).Where(i => i != outerIdx).Select(i => valid[i])];

        // 2. Containment: every inner curve must be inside outer.
        double tol = Rhino.RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 1e-6;
        for (int i = 0; i < inner.Count; i++) {
            // With outer passed as A and inner[i] as B, only BInsideA lets the loop go on;
            // AInsideB means a curve that is not larger appears to enclose the chosen outer one.
            RegionContainment rel = Curve.PlanarClosedCurveRelationship(
                outer, inner[i], Plane.WorldXY, tol);
            switch (rel) {
                case RegionContainment.BInsideA: break;
                case RegionContainment.Disjoint:
                    access.AddError("Disjoint curve",
                        $"Curve {i} is not enclosed by the outer curve. " +
                        "One curve must contain all others.");
                    return;
                case RegionContainment.MutualIntersection:
                    access.AddError("Intersecting curves",
                        "Input curves intersect each other.");
                    return;
                case RegionContainment.AInsideB:
                    access.AddError("Containment ambiguous",
                        "Could not determine the outer curve uniquely — " +
                        "another curve appears to enclose the largest-area one.");
                    return;
            }
        }

        if (ct.IsCancellationRequested) return;

        // 3. Mesh the region.
        Mesh? workingMesh;
        try {
            // A thrown exception and a null or invalid result are both reported as meshing
            // failures of the region between outer and the inner curves.
            workingMesh = TweenRegion.ExtractRegion(outer, inner, quality);
        } catch (Exception ex) {
            access.AddError("Meshing failed", ex.Message);
            return;
        }

        if (workingMesh is null || !workingMesh.IsValid) {
            access.AddError("Meshing failed",
                "Could not mesh the region between the input curves.");
            return;
        }

        // 4. Construct the region and TR3WorkingMesh.
        if (ct.IsCancellationRequested) return;

        TweenRegion3 region;
        try {
            // The mesh from ExtractRegion goes to the constructor as is, without the copy the
            // mesh-input starts make.
            region = new TweenRegion3(workingMesh);
        } catch (Exception ex) {
            access.AddError("Solver construction failed", ex.Message);
            return;
        }

        if (ct.IsCancellationRequested) return;
        // IsValidWhyNot supplies the message when the region constructs but is not valid.
        if (!region.IsValid) {
            access.AddError("Invalid Tweener region", region.IsValidWhyNot);
            return;
        }

        TR3WorkingMesh working = new(region, Transform.Identity);
        working.SolveIntoWorkingTextureCoordinates();

        if (ct.IsCancellationRequested) return;

        // 5. Output.
        access.SetItem(0, working);
        PreviewHelper.Emit(access, 1, working);
        // Only successful runs add an Atom, holding the vertex count of working.tr.ABM2 and the
        // type name.
        Atoms.atoms.Add(new Atom(working.tr.ABM2.Vertices.Count, GetType().Name));
    }
}
